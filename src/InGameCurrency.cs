/// <summary>
/// Currencies a price can be paid in; the names are the keys of price objects in the data.
/// NONE is the default, 0.
/// </summary>
public enum InGameCurrency
{
	NONE,
	GOLD,
	RUM,
	SKULLS,
	PEARLS,
	SPECIAL,
	DECORATIVE,
	LEADERXP
}
