/// <summary>
/// Upgrade kinds, from NONE at zero through UnitDamage at eight.
/// </summary>
public enum UpgradeType
{
	NONE,
	Level,
	Hitpoints,
	Damage,
	MovementSpeed,
	SpecialPassive,
	SpecialActive,
	BuildingDamage,
	UnitDamage
}
