using UnityEngine;

/// <summary>
/// Upgrade button of a consumable in the Mad Alchemist. The first tap shows what the next level
/// adds; the next pays the rum (offering the missing rum first) and starts the upgrade. While
/// another consumable upgrade runs, the offer to finish it with skulls shows instead.
/// </summary>
public class UpgradePowerupButton : UIButton
{
	private BuyPowerupPanel ParentPanel;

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
		if (!ParentPanel)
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
		ParentPanel.UpgradePowerup();
	}
}
