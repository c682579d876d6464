/// <summary>
/// The level asked for: scene index, kind, and whose stronghold it is.
/// </summary>
public class LevelData
{
	public int LevelIdx;
	public LevelType LevelType;
	public string PlayerId;
	public string PlayerName;

	public LevelData(int levelIdx, LevelType levelType, string playerId, string playerName)
	{
		LevelIdx = levelIdx;
		LevelType = levelType;
		PlayerId = playerId ?? string.Empty;
		PlayerName = playerName ?? string.Empty;
	}

	/// <summary>
	/// True where the player fights: another player's stronghold, a camp, the sea, or a replay of
	/// such a fight.
	/// </summary>
	public bool IsHostile()
	{
		return LevelType == LevelType.ENEMY_STRONGHOLD || LevelType == LevelType.EVIL_PIRATE_CAMP
			|| LevelType == LevelType.NAVAL || LevelType == LevelType.REPLAY;
	}
}
