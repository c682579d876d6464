using UnityEngine;

public class UseConsumableDailyMission : BaseQuest
{
	public UseConsumableDailyMission(BaseQuest source) : base(source) { }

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
	/// <returns><c>true</c> if the alchemist is built and the consumable's brewing requirements are met. <c>false</c> otherwise</returns>
	public override bool Available()
	{
		// The building must have at least level 1, and a specific consumable must also be
		// brewable; NONE skips the brewing check.
		if (BuildingManager.Instance.GetBuildingLevel(eBuildingType.MAD_ALCHEMIST) < 1 ||
			(_consumable != PowerupType.NONE && !UnitManager.Instance.RequirementsMetForBrewing(_consumable)))
		{
			return false;
		}

		return base.Available();
	}

	public override void AddConsumableUsed(PowerupType consumable, int added)
	{
		// A hidden timed mission ignores uses, so it gains no progress while not shown.
		if (_category == MissionManager.QuestCategory.TIMED && !_visible)
		{
			return;
		}

		// NONE accepts any consumable, otherwise only the matching type counts.
		if (_consumable == PowerupType.NONE || _consumable == consumable)
		{
			_modified = true;
			_progress += added;
		}
	}

	public override BaseQuest CreateClone()
	{
		UseConsumableDailyMission useConsumableDailyMission = new UseConsumableDailyMission(this);
		return useConsumableDailyMission;
	}
}
