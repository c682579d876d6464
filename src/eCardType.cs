/// <summary>
/// Card kinds: NONE zero, then UNIT, POWERUP and LEADER one to three.
/// </summary>
public enum eCardType
{
	NONE,
	UNIT,
	POWERUP,
	LEADER
}
