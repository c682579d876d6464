using System;
using UnityEngine;

/// <summary>
/// Bar over the barracks while units train (the unit being trained) or over the blacksmith while
/// a unit upgrade runs. The time text is rebuilt when the shown unit of time ticks over.
/// </summary>
public class TrainingBar : TrainingPanelBar
{
	private TimeSpan updateCheck;

	public TrainingBar(Building building) : base(building)
	{
		if (barScript == null)
		{
			return;
		}
		ConstructionBarFinish finish = barScript.gameObject.GetComponentInChildren<ConstructionBarFinish>();
		if (finish)
		{
			finish._building = building;
		}
	}

	public void Refresh()
	{
		Update(true);
	}

	public void Update(bool forceUpdate)
	{
		if (bar == null || barScript == null || building == null)
		{
			return;
		}

		TimeSpan timeLeft;
		float totalSeconds;
		if (BuildingManager.IsBlacksmith(building.buildingType))
		{
			UnitUpgrade upgrade = UnitManager.Instance != null ? UnitManager.Instance.GetUpgradeUpgrading() : null;
			if (upgrade == null)
			{
				return;
			}
			timeLeft = UnitManager.Instance.GetUpgradeTimeLeft();
			totalSeconds = upgrade.upgradeTime;
		}
		else
		{
			BuildingData data = BuildingManager.mainBarracks != null ? BuildingManager.mainBarracks.Data : building.Data;
			if (data == null || data.GetUnitQueueCount() == 0)
			{
				return;
			}
			timeLeft = data.GetCurrentQueueTimeLeft();
			totalSeconds = data.GetCurrentUnitTrainingTime();
		}

		if (timeLeft < TimeSpan.Zero)
		{
			timeLeft = TimeSpan.Zero;
		}
		// Elapsed share of the whole time, e.g. 15 s left of 60 s gives 0.75.
		float progress = totalSeconds > 0f ? Mathf.Clamp01(1f - (float)timeLeft.TotalSeconds / totalSeconds) : 1f;

		double diff;
		if (timeLeft.TotalDays >= 1)
		{
			diff = Math.Floor(updateCheck.TotalHours) - Math.Floor(timeLeft.TotalHours);
		}
		else if (timeLeft.TotalMinutes >= 10)
		{
			diff = Math.Floor(updateCheck.TotalMinutes) - Math.Floor(timeLeft.TotalMinutes);
		}
		else
		{
			diff = Math.Floor(updateCheck.TotalSeconds) - Math.Floor(timeLeft.TotalSeconds);
		}

		if (forceUpdate || Math.Abs(diff) >= 1)
		{
			string timeStr = ToolKit.GetTimeAsString(timeLeft);
			UpdateBar(progress, ref timeStr);
			updateCheck = timeLeft;
		}
		else
		{
			UpdateBar(progress);
		}
	}
}
