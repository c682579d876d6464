/// <summary>
/// Event kinds: NONE zero, then three events numbered one to three.
/// </summary>
public enum eEventType
{
	NONE,
	VALENTINE,
	ST_PATRICK,
	EASTER
}
