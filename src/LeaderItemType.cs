/// <summary>
/// Four leader item kinds, WEAPON zero through ACCESSORY three.
/// </summary>
public enum LeaderItemType
{
	WEAPON,
	ARMOR,
	HEADGEAR,
	ACCESSORY
}
