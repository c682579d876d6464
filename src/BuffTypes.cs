/// <summary>
/// Bonus a building level gives ("buff_type" of a level's "buff" object). NONE, 0, means no bonus.
/// </summary>
public enum BuffTypes
{
	NONE,
	POP_CAP,
	SCALLYWAG_DAMAGE,
	SCOUNDREL_DAMAGE,
	CANNONEER_DAMAGE,
	CLUBBER_HITPOINTS,
	UNIT_SPEED,
	LEADER_XP,
	GOLD_STORAGE,
	RUM_STORAGE
}
