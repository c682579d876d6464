using UnityEngine;

/// <summary>
/// A button that finishes the upgrade of _building at once for skulls: it pays the skulls for the
/// time left, or opens the buy dialog for the skulls missing.
/// </summary>
public abstract class SkullFinishButton : MonoBehaviour
{
	public Building _building;

	/// <summary>
	/// True when the upgrade was finished.
	/// </summary>
	protected bool FinishWithSkulls()
	{
		if (_building == null || !_building.Upgrading)
		{
			return false;
		}
		int skullCost = NetworkManager.Instance.TimeToSkulls((_building.ConstructionReady - NetworkManager.Now).TotalMinutes, true);
		if (GameManager.Instance.Skulls < skullCost)
		{
			GUIManager.Instance.ShowNotEnoughSkullsDialog(skullCost - GameManager.Instance.Skulls);
			return false;
		}
		return _building.InstantFinishUpgrade(false);
	}
}
