using System.Collections.Generic;

/// <summary>
/// All levels of one unit type: an entry of the "units" list of the "unitstats" dataset,
/// {"unit": UnitTypes name, "levels": [UnitLevelStat entries]}.
/// </summary>
public class UnitStat
{
	public UnitTypes type = UnitTypes.NONE;
	/// <summary>
	/// Levels in ascending order.
	/// </summary>
	public List<UnitLevelStat> levels = new List<UnitLevelStat>();

	/// <summary>
	/// Null when the unit type is missing or unknown or no level parses. The version is the data
	/// set's; every version so far shares this layout.
	/// </summary>
	internal static UnitStat CreateFromJson(JALROTIA_JSONObject j, int version)
	{
		if (!j)
		{
			return null;
		}
		UnitStat stat = new UnitStat();
		stat.type = j.GetEnum("unit", UnitTypes.NONE);
		if (stat.type == UnitTypes.NONE)
		{
			return null;
		}
		JALROTIA_JSONObject levelsJson = j.GetField("levels");
		if (levelsJson && levelsJson.list != null)
		{
			for (int i = 0; i < levelsJson.list.Count; i++)
			{
				UnitLevelStat levelStat = UnitLevelStat.CreateFromJson(levelsJson.list[i]);
				if (levelStat != null)
				{
					stat.levels.Add(levelStat);
				}
			}
		}
		if (stat.levels.Count == 0)
		{
			return null;
		}
		stat.levels.Sort((a, b) => a.level.CompareTo(b.level));
		return stat;
	}

	/// <summary>
	/// The stats of that level; a level at or below the first listed (0 for a locked unit or a
	/// leader's base) reads the first one; null above the last.
	/// </summary>
	public UnitLevelStat GetLevelStats(int level)
	{
		if (levels.Count == 0)
		{
			return null;
		}
		if (level <= levels[0].level)
		{
			return levels[0];
		}
		for (int i = 0; i < levels.Count; i++)
		{
			if (levels[i].level == level)
			{
				return levels[i];
			}
		}
		return null;
	}

	public UnitLevelStat GetMaxLevelStats()
	{
		return levels.Count == 0 ? null : levels[levels.Count - 1];
	}
}
