/// <summary>
/// Buffs by name; the name is the "buffid" the back end stores. NONE, 0, is what an unset
/// StaticBuff holds.
/// </summary>
public enum BuffID
{
	NONE,
	BOLSTER_LOCKS,
	FORTIFY_WALLS,
	ADJUST_SIGHTS,
	HIDDEN_STASH,
	CLEVER_ACCOUNTING,
	WATER_IT_DOWN,
	SHARPEN_SWORDS,
	KELPLAR_VESTS,
	OFFER_GOLD_BOOST,
	OFFER_RUM_BOOST
}
