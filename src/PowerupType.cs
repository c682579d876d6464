/// <summary>
/// Powerup kinds with NONE at -1, so zero is BottleOfGrog; LAST_ITEM is 15, the count of the values
/// zero through fourteen.
/// </summary>
public enum PowerupType
{
	NONE = -1,
	BottleOfGrog = 0,
	FoofPowder = 1,
	ShipSupport = 2,
	InsultingSword = 3,
	FogInJar = 4,
	Repair = 5,
	EnchantedPowder = 6,
	TarPotion = 7,
	GrenadeBomb = 8,
	EnragePotion = 9,
	ControlBomb = 10,
	GangBottleOfGrog = 11,
	GangBombardment = 12,
	GangClusterBomb = 13,
	GangClusterBombPiece = 14,
	LAST_ITEM = 15
}
