using UnityEngine;

/// <summary>
/// Finish button on a building's progress bar: pays the skulls for the time left of the upgrade,
/// or opens the buy dialog for the skulls missing.
/// </summary>
public class ConstructionBarFinish : MonoBehaviour
{
	public Building _building;

	void OnClick()
	{
		if (_building == null || !_building.Upgrading)
		{
			return;
		}
		int skullCost = NetworkManager.Instance.TimeToSkulls((_building.ConstructionReady - NetworkManager.Now).TotalMinutes, true);
		if (GameManager.Instance.Skulls < skullCost)
		{
			GUIManager.Instance.ShowNotEnoughSkullsDialog(skullCost - GameManager.Instance.Skulls);
			return;
		}
		_building.InstantFinishUpgrade(false);
	}
}
