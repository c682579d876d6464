/// <summary>
/// Tutorial guide kinds, NONE zero through EVENT three.
/// </summary>
public enum eTutorialGuide
{
	NONE,
	HUMAN_FACTION,
	ALIEN_FACTION,
	EVENT
}
