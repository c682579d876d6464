/// <summary>
/// Building categories, NONE zero through PEARLSHOP eleven, with INVALID at ten.
/// </summary>
public enum eBuildingCategory
{
	NONE,
	ECONOMY,
	MILITARY,
	DEFENSIVE,
	SUPPORT,
	DECORATION,
	CUSTOMIZE,
	GOLD_RUM,
	IMMUNITY,
	SKULLS,
	INVALID,
	PEARLSHOP
}
