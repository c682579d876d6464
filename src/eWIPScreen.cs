/// <summary>
/// Screen kinds, WIP_SCREEN_NONE zero through WIP_SCREEN_COLONY three.
/// </summary>
public enum eWIPScreen
{
	WIP_SCREEN_NONE,
	WIP_SCREEN_STRONGHOLD,
	WIP_SCREEN_MAP,
	WIP_SCREEN_COLONY
}
