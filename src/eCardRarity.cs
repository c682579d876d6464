/// <summary>
/// Card rarities after NONE, from COMMON at one up to LEGENDARY at five.
/// </summary>
public enum eCardRarity
{
	NONE,
	COMMON,
	UNCOMMON,
	RARE,
	EPIC,
	LEGENDARY
}
