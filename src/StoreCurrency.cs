/// <summary>
/// Four store currencies, SKULLS zero through PEARLS three.
/// </summary>
public enum StoreCurrency
{
	SKULLS,
	MONEY,
	SPECIAL,
	PEARLS
}
