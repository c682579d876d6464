/// <summary>
/// Groups of buffs. The shop lists its categories in this order, so NONE, 0, sorts first.
/// </summary>
public enum BuffCategory
{
	NONE,
	BUFF_SHOP_STRONGHOLD,
	BUFF_SHOP_TACTICS,
	BUFF_SHOP_UNITS,
	OFFERS
}
