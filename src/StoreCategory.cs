/// <summary>
/// Store categories numbered zero to seven, PREMIUM_CURRENCY through PEARL.
/// </summary>
public enum StoreCategory
{
	PREMIUM_CURRENCY,
	SOFT_CURRENCY,
	SHIELD,
	DECORATIVE_BUILDINGS,
	UNIT_CHEAT,
	EVENT,
	EVENT_EASTER,
	PEARL
}
