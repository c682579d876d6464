/// <summary>
/// Building classes numbered zero to seven, NONE through EVENT.
/// </summary>
public enum eBuildingClass
{
	NONE,
	GENERIC,
	RESOURCE,
	DEFENCE,
	WALL,
	CONSTRUCTION,
	IMPORTANT,
	EVENT
}
