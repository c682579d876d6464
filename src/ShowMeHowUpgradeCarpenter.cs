/*
 * Guides the player to build the carpenter from the construction menu. The player opens the build
 * menu and picks the carpenter's shop tab. The carpenter entry is then scrolled into view and
 * highlighted, and the walkthrough waits for the player to leave the menu. PrepareRun must run
 * before Run, because it fills category, which steps 2 to 6 compare against. ShouldAbort never
 * reports a failure, so only the panel and component checks inside the steps end the walkthrough
 * early.
 */
using UnityEngine;

public class ShowMeHowUpgradeCarpenter : ShowMeHowBase
{
	/// <summary>
	/// Shop tab of the carpenter, set in PrepareRun.
	/// </summary>
	private eBuildingShopCategory category;

	public override ShowMeHowManager.ShowMeHow GetShowMeHowType()
	{
		return ShowMeHowManager.ShowMeHow.UpgradeCarpenter;
	}
	
	public override void PrepareRun()
	{
		base.PrepareRun();
		
		category = BuildingManager.Instance.GetBuildingShopCategoryFor(eBuildingType.CARPENTER);
	}

	public override bool ShouldAbort()
	{
		return (false);
	}

	public override void Run()
	{
		if (Time.time < _allowRunFromTime)
		{
			return;
		}
		
		if (ShouldAbort())
		{
			Abort();
			return;
		}
		
		switch (_step)
		{
		case 0:
			_toHighlight.Clear();
			_toHighlight.element = eHLElement.BUILD_MENU_BUTTON;
			TutorialsManager.Instance.HighlightElement(ref _toHighlight, true);
			AdvanceStep();
			break;
			
		case 1:
			if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.CONSTRUCTION_MENU)
			{
				ClearHighlights();
				AdvanceStep();
			}
			else
			if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.NONE)
			{
				Abort();
			}
			break;
			
		case 2:
			_toHighlight.Clear();
			_toHighlight.element = eHLElement.BUILDING_CATEGORY_BUTTON;
			_toHighlight.buildingShopCategory = category;
			TutorialsManager.Instance.HighlightElement(ref _toHighlight, true);
			AdvanceStep();
			break;
			
		case 3:
			UIPanel menuPanel = GUIManager.Instance.GetCurrentInGameWindow();
			if (!menuPanel)
			{
				Abort();
				return;
			}
			
			BuildingMenu buildingMenu = menuPanel.GetComponent<BuildingMenu>();
			if (!buildingMenu)
			{
				Abort();
				return;
			}
			
			// Example: while the construction menu is open and _expectedCategory is still NONE,
			// the step keeps waiting; choosing another tab or closing the menu aborts.
			if (buildingMenu._expectedCategory == category)
			{
				ClearHighlights();
				AdvanceStep();
			}
			else
			if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.CONSTRUCTION_MENU ||
				buildingMenu._expectedCategory != eBuildingShopCategory.NONE)
			{
				Abort();
				return;
			}
			break;
			
		case 4:
			UIPanel menuPanel2 = GUIManager.Instance.GetCurrentInGameWindow();
			if (!menuPanel2)
			{
				Abort();
				return;
			}
			
			BuildingMenu buildingMenu2 = menuPanel2.GetComponent<BuildingMenu>();
			if (!buildingMenu2)
			{
				Abort();
				return;
			}
			
			if (buildingMenu2._currentCategory == category)
			{
				AdvanceStep();
			}
			else
			if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.CONSTRUCTION_MENU ||
				buildingMenu2._expectedCategory != category)
			{
				ClearHighlights();
				BacktrackStep();
			}
			break;

		case 5:
			_toHighlight.Clear();
			_toHighlight.element = eHLElement.BUILD_BUILDING_BUTTON;
			_toHighlight.buildingType = BuildingManager.GetCorrectBuildingType(eBuildingType.CARPENTER);
			TutorialsManager.Instance.HighlightElement(ref _toHighlight, true);
			
			// Scrolls the list so the carpenter item comes into view. The item is found by its
			// label text, the panel is moved by the negative of the item's local position, and
			// then RestrictWithinBounds(false) is called. If no label matches, nothing scrolls and
			// the step still advances.
			UIDraggablePanel dragPanel = GUIManager.Instance.GetCurrentInGameWindow().GetComponentInChildren<UIDraggablePanel>();
			ShopItem[] components = GUIManager.Instance.GetCurrentInGameWindow().GetComponentsInChildren<ShopItem>();
			foreach (ShopItem current in components)
			{
				if (current._name.text == "CARPENTER")
				{
					dragPanel.MoveRelative(-current.transform.localPosition);
					dragPanel.RestrictWithinBounds(false);
					break;
				}
			}

			AdvanceStep();
			break;
			
		case 6:
			UIPanel menuPanel3 = GUIManager.Instance.GetCurrentInGameWindow();
			if (!menuPanel3)
			{
				Abort();
				return;
			}
			
			BuildingMenu buildingMenu3 = menuPanel3.GetComponent<BuildingMenu>();
			if (!buildingMenu3)
			{
				Abort();
				return;
			}
			
			// Advances once the menu closes or the tab changes; the next call reaches the default
			// case and aborts.
			if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.CONSTRUCTION_MENU ||
				buildingMenu3._currentCategory != category)
			{
				AdvanceStep();
			}
			break;
			
		default:
			Abort();
			break;
		}
	}
}
