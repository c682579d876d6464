using UnityEngine;

/// <summary>
/// Finish button on a building's progress bar: pays the skulls for the time left of the upgrade
/// (or of the raid camp's expedition), or opens the buy dialog for the skulls missing.
/// </summary>
public class ConstructionBarFinish : SkullFinishButton
{
	void OnClick()
	{
		if (_building != null && !_building.Upgrading && _building.Data != null && _building.Data.ActiveRaidMission != null)
		{
			_building.Data.InstantFinishRaidMission();
			return;
		}
		FinishWithSkulls();
	}
}
