using System.Collections.Generic;

/// <summary>
/// A tiered achievement on one of the player's stats: each level has a target value and a skull
/// and xp reward; CurrentLevel counts the levels already collected.
/// </summary>
public class BaseAchievement
{
	public string Id = string.Empty;
	/// <summary>
	/// Localization key of the name ("Missions" sheet).
	/// </summary>
	public string Name = string.Empty;
	public MissionManager.AchievementTypes MissionType = MissionManager.AchievementTypes.NONE;
	public MissionManager.StatsTypes Stat = MissionManager.StatsTypes.NONE;
	public int CurrentLevel;
	public List<int> Targets = new List<int>();
	public List<int> SkullRewards = new List<int>();
	public List<int> XpRewards = new List<int>();

	/// <summary>
	/// All levels collected.
	/// </summary>
	public bool FullyCompleted
	{
		get { return CurrentLevel >= Targets.Count; }
	}

	/// <summary>
	/// The current level's target is reached (always, once fully completed).
	/// </summary>
	public bool Completed
	{
		get { return FullyCompleted || GetCurrentValue() >= GetTargetValue(); }
	}

	/// <summary>
	/// The player's value of the stat this achievement follows.
	/// </summary>
	public virtual int GetCurrentValue()
	{
		return MissionManager.Instance != null ? MissionManager.Instance.GetStat(Stat) : 0;
	}

	/// <summary>
	/// Target of the current level; the last level's once all are collected, 0 with none.
	/// </summary>
	public int GetTargetValue()
	{
		return LevelValue(Targets);
	}

	public int GetSkullAmount()
	{
		return LevelValue(SkullRewards);
	}

	public int GetXpAmount()
	{
		return LevelValue(XpRewards);
	}

	private int LevelValue(List<int> values)
	{
		if (values == null || values.Count == 0)
		{
			return 0;
		}
		return values[CurrentLevel < values.Count ? CurrentLevel : values.Count - 1];
	}
}
