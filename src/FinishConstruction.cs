using UnityEngine;

/// <summary>
/// Finish-now button of the radial menu: pays the skulls for the time the building's upgrade has
/// left, or offers the missing skulls.
/// </summary>
public class FinishConstruction : MonoBehaviour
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
		if (_building.InstantFinishUpgrade(false))
		{
			GUIManager.Instance.HideCurrentInGamePanel();
		}
	}
}
