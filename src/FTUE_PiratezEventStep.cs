/// <summary>
/// First-time-experience analytics points of the tutorial steps, passed to
/// PirateEventCreator.FirstTimeExperience. END follows 47, the tutorial complete window.
/// </summary>
public static class FTUE_PiratezEventStep
{
	public const int END = 48;
}
