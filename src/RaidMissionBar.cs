using UnityEngine;

/// <summary>
/// Bar over the raid camp while a raid mission runs; Building feeds it the share done and the
/// time left.
/// </summary>
public class RaidMissionBar : TrainingPanelBar
{
	public RaidMissionBar(Building building) : base(building)
	{
	}
}
