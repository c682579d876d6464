/// <summary>
/// Level kinds numbered zero to seven, with NONE last at 7 rather than at zero.
/// </summary>
public enum LevelType
{
	PLAYER_STRONGHOLD,
	FRIEND_STRONGHOLD,
	ENEMY_STRONGHOLD,
	EVIL_PIRATE_CAMP,
	NAVAL,
	MAP,
	REPLAY,
	NONE
}
