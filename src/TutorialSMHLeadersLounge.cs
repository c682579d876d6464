/*
 * Guides the player to build a leaders lounge. It highlights the build menu button and waits for
 * the construction menu, then highlights the lounge's shop category and waits for it to be
 * requested and then shown. Finally it highlights the build button and finishes once the
 * construction menu closes. The category is looked up in PrepareRun after the base preparation, so
 * BuildingManager.Instance must exist at that point.
 */
using UnityEngine;

public class TutorialSMHLeadersLounge : ShowMeHowBase
{
	/// <summary>
	/// Shop category of the leaders lounge, set in PrepareRun and compared with the menu's expected
	/// and current categories in steps 3 and 4.
	/// </summary>
	private eBuildingShopCategory category;

	public TutorialSMHLeadersLounge()
	{

	}

	public override ShowMeHowManager.ShowMeHow GetShowMeHowType()
	{
		return ShowMeHowManager.ShowMeHow.LeadersLounge;
	}

	public override void PrepareRun()
	{
		base.PrepareRun();

		category = BuildingManager.Instance.GetBuildingShopCategoryFor(eBuildingType.LEADERS_LOUNGE);
	}

	public override bool ShouldAbort()
	{
		if(TutorialsManager.Instance == null ||
			GUIManager.Instance == null)
			return true;

		return false;
	}

	public override void Run()
	{
		if(Time.time < _allowRunFromTime)
			return;

		if(ShouldAbort())
		{
			Abort();
			return;
		}

		switch(_step)
		{
		case 0: //highlight build menu button
			{
				_toHighlight.Clear();
				_toHighlight.element = eHLElement.BUILD_MENU_BUTTON;
				TutorialsManager.Instance.HighlightElement(ref _toHighlight, true);
				AdvanceStep();
			}
			break;

		case 1: //is construction menu opened?
			if(GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.CONSTRUCTION_MENU)
			{
				ClearHighlights();
				AdvanceStep();
			}
			else
			if(GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.NONE)
			{
				Abort();
			}
			break;

		case 2: //highlight building category
			{
				_toHighlight.Clear();
				_toHighlight.element = eHLElement.BUILDING_CATEGORY_BUTTON;
				_toHighlight.buildingShopCategory = category;
				TutorialsManager.Instance.HighlightElement(ref _toHighlight, true);

				AdvanceStep();
			}
			break;

		case 3: //did the player select the building category?
			{
				UIPanel panel = GUIManager.Instance.GetCurrentInGameWindow();
				if (!panel)
				{
					Abort();
					return;
				}

				BuildingMenu buildingMenu = panel.GetComponent<BuildingMenu>();
				if (!buildingMenu)
				{
					Abort();
					return;
				}

				// While the expected category is still NONE the step keeps waiting; a different
				// requested category, or leaving the construction menu, aborts.
				if (buildingMenu._expectedCategory == category)
				{
					ClearHighlights();
					AdvanceStep();
				}
				else
				if(GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.CONSTRUCTION_MENU ||
				   buildingMenu._expectedCategory != eBuildingShopCategory.NONE)
				{
					Abort();
				}
			}
			break;

		case 4: //is the building category shown?
			{
				UIPanel panel = GUIManager.Instance.GetCurrentInGameWindow();
				if (!panel)
				{
					Abort();
					return;
				}

				BuildingMenu buildingMenu = panel.GetComponent<BuildingMenu>();
				if (!buildingMenu)
				{
					Abort();
					return;
				}

				if (buildingMenu._currentCategory == category)
				{
					AdvanceStep();
				}
				else
				if(GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.CONSTRUCTION_MENU ||
				   buildingMenu._expectedCategory != category)
				{
					// If the menu closed or another category is requested, step back to the check
					// in step 3. That check aborts on a later call unless the expected category is
					// NONE or the lounge's category again.
					BacktrackStep();
					ClearHighlights();
				}
			}
			break;

		case 5: //highlight build button
			{
				_toHighlight.Clear();
				_toHighlight.element = eHLElement.BUILD_BUILDING_BUTTON;
				_toHighlight.buildingType = BuildingManager.GetCorrectBuildingType(eBuildingType.LEADERS_LOUNGE);
				TutorialsManager.Instance.HighlightElement(ref _toHighlight, true);

				AdvanceStep();
			}
			break;

		case 6: //check if player left the construction menu
			{
				// Leaving the construction menu by any route ends the guide, whether or not the
				// lounge was built.
				if(GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.CONSTRUCTION_MENU)
				{
					ClearHighlights();
					AdvanceStep();
				}
			}
			break;
		default:
			Abort();
			break;
		}
	}
}
