using UnityEngine;

public class UpgradeUnitsDailyMission : BaseQuest
{
	public UpgradeUnitsDailyMission(BaseQuest source) : base(source) { }

	/// <summary>
	/// If this quest is completed.
	/// </summary>
	/// <returns><c>true</c> if this quest's progress is greater or equal to its rarity's requirement. <c>false</c> otherwise</returns>
	public override bool Completed()
	{
		if (_progress >= Rarity._requirement)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// If this quest should be available.
	/// </summary>
	/// <returns><c>true</c> if there are enough upgradable units to fulfil this quest. <c>false</c> otherwise</returns>
	public override bool Available()
	{
		int numberOfUpgradablesUnits = 0;

		// For each individual unit
		for (int i = 0; i < UnitManager.Units.Length; i++)
		{
			UnitTypes currentUnitType = UnitManager.Units[i];
			int currentLevel = UnitManager.Instance.GetUnitLevel(currentUnitType);
			int targetLvl = UnitManager.Instance.GetMaxUnitLevel(currentUnitType);
			// Units already at or above their max level add nothing rather than a negative amount,
			// so one unit cannot cancel another's remaining levels.
			numberOfUpgradablesUnits += Mathf.Max(0, targetLvl - currentLevel);
		}

		// Only the levels still missing count, e.g. requirement 10 with progress 4 needs at least
		// 6 upgrade levels left across all units.
		int lackinQuota = (int)_rarity._requirement - _progress;
		if (numberOfUpgradablesUnits < lackinQuota)
		{
			return false;
		}

		return base.Available();
	}

	/// <summary>
	/// Adds some progress to the mission.
	/// </summary>
	/// <param name="added">The amount of progress to be added.</param>
	public override void AddUnitUpgraded(int added)
	{
		// A hidden timed mission ignores upgrades, so it gains no progress while not shown.
		if (_category == MissionManager.QuestCategory.TIMED && !_visible)
		{
			return;
		}

		_modified = true;
		_progress += added;
	}

	public override BaseQuest CreateClone()
	{
		UpgradeUnitsDailyMission upgradeUnitsDailyMission = new UpgradeUnitsDailyMission(this);
		return upgradeUnitsDailyMission;
	}
}
