/// <summary>
/// Unit requirement kinds: NONE zero, IMPOSSILE one, BUILDING_LEVEL two.
/// </summary>
public enum UnitRequirementType
{
	NONE,
	IMPOSSILE,
	BUILDING_LEVEL
}
