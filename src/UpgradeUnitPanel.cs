using UnityEngine;

/// <summary>
/// Blacksmith entry for one upgrade of one unit type: its button starts the upgrade, its cancel
/// button stops it (UnitManager checks the cost and the queue).
/// </summary>
public class UpgradeUnitPanel : MonoBehaviour
{
	public UnitTypes unitType;
	public UpgradeType upgradeType;
	public GameObject upgradeButton;
	public GameObject cancelButton;

	void Start()
	{
		if (upgradeButton)
		{
			UIEventListener.Get(upgradeButton).onClick += OnUpgradeClicked;
		}
		if (cancelButton)
		{
			UIEventListener.Get(cancelButton).onClick += OnCancelClicked;
		}
	}

	private void OnUpgradeClicked(GameObject go)
	{
		if (UnitManager.Instance)
		{
			UnitManager.Instance.StartUpgrading(unitType, upgradeType, this);
		}
	}

	private void OnCancelClicked(GameObject go)
	{
		if (UnitManager.Instance)
		{
			UnitManager.Instance.CancelUpgrade(unitType, upgradeType, this);
		}
	}
}
