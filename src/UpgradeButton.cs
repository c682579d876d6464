using System.Collections;
using UnityEngine;

/// <summary>
/// Upgrade button of the building info panel. The first tap asks for confirmation and shows the
/// next level's values; the second checks requirements, resources and a free carpenter, pays and
/// starts the upgrade.
/// </summary>
public class UpgradeButton : MonoBehaviour
{
	public BuildingInfoPanel InfoPanel;

	public bool RequestConfirmation { get; private set; }

	private bool _enabled = true;
	private bool _busy;

	public void EnableUpgradeButton(bool enable)
	{
		_enabled = enable;
		if (!enable)
		{
			RequestConfirmation = false;
		}
		UIButton button = GetComponent<UIButton>();
		if (button)
		{
			button.isEnabled = enable;
		}
	}

	void OnClick()
	{
		if (!_enabled || _busy || InfoPanel == null || InfoPanel.ParentBuilding == null)
		{
			return;
		}
		if (!RequestConfirmation)
		{
			RequestConfirmation = true;
			InfoPanel.ShowUpgradeInfos(true);
			return;
		}
		StartCoroutine(Upgrade(InfoPanel.ParentBuilding));
	}

	private IEnumerator Upgrade(Building building)
	{
		_busy = true;
		eBuildingType type = building.buildingType;
		int level = building.Level + 1;
		string message = string.Empty;

		if (BuildingManager.Instance.IsBuildingBeingMoved() || !BuildingManager.Instance.CanBuild(type, level, ref message, true))
		{
			if (!string.IsNullOrEmpty(message))
			{
				GUIManager.Instance.ShowImportantMessage(message, ShowMeHowManager.ShowMeHow.NONE, eBuildingType.NONE);
			}
			_busy = false;
			yield break;
		}

		// May show the not-enough dialog; affordability is checked again after it.
		yield return StartCoroutine(BuildingManager.Instance.CheckEnoughResources(type, level));
		if (!BuildingManager.Instance.CanAfford(type, level))
		{
			_busy = false;
			yield break;
		}

		if (!BuildingManager.Instance.IsCarpenterAvailable(type))
		{
			GUIManager.Instance.PlayHudAnimation("Stronghold_Carpenters_Busy");
			GUIManager.Instance.ShowNotEnoughCarpentersDialog();
			while (GUIManager.Instance.NotEnoughCarpentersDialogOpen)
			{
				yield return null;
			}
			if (!BuildingManager.Instance.IsCarpenterAvailable(type) || !BuildingManager.Instance.CanAfford(type, level))
			{
				_busy = false;
				yield break;
			}
		}

		BuildingManager.Instance.PayBuilding(type, level);
		building.BeginUpgrading();
		RequestConfirmation = false;
		_busy = false;
		GUIManager.Instance.HideCurrentInGamePanel();
	}
}
