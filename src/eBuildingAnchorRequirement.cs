/// <summary>
/// Building anchor requirements: NONE, WATER or GROUND, numbered zero to two.
/// </summary>
public enum eBuildingAnchorRequirement
{
	NONE,
	WATER,
	GROUND
}
