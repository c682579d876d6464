/*
 * Walks the player through constructing the building type that ShowMeHowManager names, as a step
 * machine driven by the inherited _step counter. Each Run call handles only the current step.
 * Setup steps place a highlight and advance at once, while check steps poll GUIManager and the
 * open BuildingMenu and then advance, step back or abort. The path goes from the build menu button
 * to the shop category, the building in the scroller, its buy button and the construct button. It
 * ends once the construction menu closes or shows another category.
 */
using UnityEngine;

public class ShowMeHowConstructBuilding : ShowMeHowBase
{
	/// <summary>
	/// Copied from ShowMeHowManager in step 0; if it is NONE, the guide aborts before any highlight
	/// appears.
	/// </summary>
	private eBuildingType       _buildingType;
	/// <summary>
	/// Shop category of _buildingType, resolved once in step 0 and compared with the menu's current
	/// and expected categories in the later steps.
	/// </summary>
	private eBuildingShopCategory _buildingCategory;

	public ShowMeHowConstructBuilding()
	{

	}

	public override ShowMeHowManager.ShowMeHow GetShowMeHowType()
	{
		return ShowMeHowManager.ShowMeHow.ConstructBuilding;
	}

	public override bool ShouldAbort()
	{
		if(TutorialsManager.Instance == null ||
			GUIManager.Instance == null ||
			ShowMeHowManager.Instance == null ||
			BuildingManager.Instance == null)
			return true;

		return false;
	}

	public override void Run()
	{
		// Before _allowRunFromTime the call returns at once, so neither a step nor the abort check
		// runs.
		if(Time.time < _allowRunFromTime)
			return;

		if(ShouldAbort())
		{
			Abort();
			return;
		}

		//temps
		UIPanel         panel;
		BuildingMenu    buildingMenu;

		switch(_step)
		{
			case 0: //init
				_buildingType = ShowMeHowManager.Instance._buildingType;
				if (_buildingType != eBuildingType.NONE)
				{
					_buildingCategory = BuildingManager.Instance.GetBuildingShopCategoryFor(_buildingType);
					AdvanceStep();
				}
				else
					Abort();
			break;

			case 1: //highlight build menu button
			{
				_toHighlight.Clear();
				_toHighlight.element = eHLElement.BUILD_MENU_BUTTON;
				TutorialsManager.Instance.HighlightElement(ref _toHighlight, true);
				AdvanceStep();
			}
			break;

			case 2: //is construction menu opened?
				// Any other open panel means the player went elsewhere, so the guide aborts; with
				// no panel open it keeps waiting.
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

			case 3: //highlight building category
			{
				_toHighlight.Clear();
				_toHighlight.element = eHLElement.BUILDING_CATEGORY_BUTTON;
				_toHighlight.buildingShopCategory = _buildingCategory;
				// The highlight is set again on every call while this step waits, because
				// _toHighlight is cleared and refilled each time.
				TutorialsManager.Instance.HighlightElement(ref _toHighlight, true);

				panel = GUIManager.Instance.GetCurrentInGameWindow();
				if (!panel)
				{
					Abort();
					return;
				}

				buildingMenu = panel.GetComponent<BuildingMenu>();
				if (!buildingMenu)
				{
					Abort();
					return;
				}

				// Any open category is enough here; whether it is the right one is checked in step
				// 4.
				if (buildingMenu._currentCategory != eBuildingShopCategory.NONE)
				{
                    ClearHighlights();
					AdvanceStep();
				}
				else
				if(GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.CONSTRUCTION_MENU)
				{
					Abort();
				}
			}
			break;

			case 4: //highlight building category
			{
				_toHighlight.Clear();
				_toHighlight.element = eHLElement.BUILDING_CATEGORY_BUTTON;
				_toHighlight.buildingShopCategory = _buildingCategory;
				TutorialsManager.Instance.HighlightElement(ref _toHighlight, true);

				panel = GUIManager.Instance.GetCurrentInGameWindow();
				if (!panel)
				{
					Abort();
					return;
				}

				buildingMenu = panel.GetComponent<BuildingMenu>();
				if (!buildingMenu)
				{
					Abort();
					return;
				}

				// The player closed the category, so step back and wait for a category to be
				// chosen again.
				if (buildingMenu._currentCategory == eBuildingShopCategory.NONE)
				{
					ClearHighlights();
					BacktrackStep();
				}
				else
				if(buildingMenu._expectedCategory == _buildingCategory)
				{
					ClearHighlights();
					AdvanceStep();
				}
				else
				if(GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.CONSTRUCTION_MENU)
				{
					Abort();
				}
			}
			break;


			case 5: //highlight specific building in the category scroller
			{
				_toHighlight.Clear();
				_toHighlight.element = eHLElement.BUILDING;
				_toHighlight.buildingType = _buildingType;
				_toHighlight.DestroyOnDisable = false;
				TutorialsManager.Instance.HighlightElement(ref _toHighlight, true);

				panel = GUIManager.Instance.GetCurrentInGameWindow();
				if (!panel)
				{
					Abort();
					return;
				}

				buildingMenu = panel.GetComponent<BuildingMenu>();
				if (!buildingMenu)
				{
					Abort();
					return;
				}

				if (buildingMenu._currentCategory == _buildingCategory)
				{
					AdvanceStep();
				}
				else
				if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.CONSTRUCTION_MENU || buildingMenu._expectedCategory != _buildingCategory)
				{
					ClearHighlights();
					BacktrackStep(2);
				}
			}
			break;

			case 6: //highlight the buy button
			{
				_toHighlight.Clear();
				_toHighlight.element = eHLElement.STORE_ITEM_BUTTON;
				_toHighlight.buildingType = _buildingType;
				_toHighlight.DestroyOnDisable = false;
				TutorialsManager.Instance.HighlightElement(ref _toHighlight, true);

				// Only a click on the highlighted store item advances; clearing the clicked
				// elements afterwards keeps that click from counting in a later check.
				if(TutorialsManager.Instance.IsElementClicked(ref _toHighlight))
				{
					ClearHighlights();
					TutorialsManager.Instance.ClearClickedElements();
					AdvanceStep();
				}
			}
			break;

			case 7: //highlight the construct button
			{
				_toHighlight.Clear();
				_toHighlight.element = eHLElement.BUILD_BUILDING_BUTTON;
				_toHighlight.buildingType = _buildingType;
				TutorialsManager.Instance.HighlightElement(ref _toHighlight, true);

				// Advances at once and leaves the construct button highlighted while step 8 waits.
				AdvanceStep();
			}
			break;

			case 8: //did the player finish buying?
			{
				panel = GUIManager.Instance.GetCurrentInGameWindow();
				if (!panel)
				{
					Abort();
					return;
				}

				buildingMenu = panel.GetComponent<BuildingMenu>();
				if (!buildingMenu)
				{
					Abort();
					return;
				}

				// Closing the construction menu or switching to another category both count as
				// done; the construct highlight is not cleared in this step.
				if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.CONSTRUCTION_MENU ||
					buildingMenu._currentCategory != _buildingCategory)
				{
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
