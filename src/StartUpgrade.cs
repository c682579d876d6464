using UnityEngine;

/// <summary>
/// Upgrade button of the radial menu: opens the selected building's panel on its first tab, showing the
/// next level.
/// While disabled (e.g. a raid mission runs) a tap only says why.
/// </summary>
public class StartUpgrade : MonoBehaviour
{
	private bool _enabled = true;

	public void EnableUpgradeButton(bool enable)
	{
		_enabled = enable;
	}

	void OnClick()
	{
		if (!_enabled)
		{
			GUIManager.Instance.ShowImportantMessage(Language.Get("UI_RAID_IN_PROGRESS", "Text"), ShowMeHowManager.ShowMeHow.NONE, eBuildingType.NONE);
			return;
		}
		if (RadialMenu.current == null || RadialMenu.current.SelectedBuilding == null)
		{
			return;
		}
		RadialMenu.current.SelectedBuilding.OpenBuildingPanel(1);
		if (BuildingInfoPanel.instance != null)
		{
			BuildingInfoPanel.instance.ShowUpgradeInfos(true);
		}
	}
}
