/// <summary>
/// Weapon kinds, NONE zero through VOODOO_BOTTLE four.
/// </summary>
public enum eWeaponTypes
{
	NONE,
	SWORD,
	CANNON,
	ARROW,
	VOODOO_BOTTLE
}
