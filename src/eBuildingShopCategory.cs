/// <summary>
/// Building shop categories, NONE zero through SETTINGS eleven.
/// </summary>
public enum eBuildingShopCategory
{
	NONE,
	ATTACK,
	DEFENSE,
	PRODUCTION,
	DECORATIVE,
	CURRENCY,
	IMMUNITY,
	SKULLS,
	PEARLSHOP,
	VIDEO_ADS,
	BUILDINGS,
	SETTINGS
}
