using System.Collections;
using UnityEngine;

/// <summary>
/// Upgrade button of a consumable in the Mad Alchemist. The first tap shows what the next level
/// adds; the next pays the rum (offering the missing rum first) and starts the upgrade. While
/// another consumable upgrade runs, the offer to finish it with skulls shows instead.
/// </summary>
public class UpgradePowerupButton : UIButton
{
	private BuyPowerupPanel ParentPanel;
	private bool _upgrading;

	private void Awake()
	{
		ParentPanel = NGUITools.FindInParents<BuyPowerupPanel>(gameObject);
	}

	public void Init()
	{
		TutorialElement element = GetComponent<TutorialElement>();
		if (element && ParentPanel)
		{
			element.descriptor.powerupType = ParentPanel.powerupType;
		}
	}

	protected override void OnClick()
	{
		if (!ParentPanel || _upgrading)
		{
			return;
		}
		if (UnitManager.Instance.IsAnyConsumableBeingUpgraded())
		{
			GUIManager.Instance.ShowFinishConsumableUpgrade();
			return;
		}
		if (!ParentPanel.InConfirmUpgradeMode)
		{
			ParentPanel.SetConfirmUpgradeMode();
			return;
		}
		StartCoroutine(Upgrade());
	}

	private IEnumerator Upgrade()
	{
		_upgrading = true;
		PowerupType type = ParentPanel.powerupType;
		int price = UnitManager.Instance.GetConsumableUpgradePrice(type);
		if (GameManager.Instance.GetRumAmount() < price)
		{
			UIPanel panel = GUIManager.Instance.ShowNotEnoughResourcesDialog(0, price - GameManager.Instance.GetRumAmount());
			while (GUIManager.Instance.NotEnoughDialogOpen)
			{
				yield return null;
			}
			if (panel)
			{
				Destroy(panel.gameObject);
			}
		}
		// Rum is taken only once the upgrade has really started.
		if (GameManager.Instance.GetRumAmount() >= price && UnitManager.Instance.StartUpgradingConsumable(type))
		{
			GameManager.Instance.RemoveRum(price);
		}
		ParentPanel.Refresh();
		_upgrading = false;
	}
}
