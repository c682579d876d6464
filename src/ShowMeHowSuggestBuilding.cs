/*
 * Guides the player either to construct a building type they have not built yet or to upgrade an
 * existing building. It does this by highlighting one interface element at a time and watching
 * which in-game panel is open. Run is a step machine on _step. Step 0 picks the target and stores
 * it in _buildingType and _buildingCategory, or in _building. Every later step is handed to
 * NewBuilding or UpgradeBuilding, depending on which of those was filled. Progress happens over
 * repeated calls. Leaving the expected panel path aborts, and a step past either method's last
 * case also aborts.
 */
using UnityEngine;

public class ShowMeHowSuggestBuilding : ShowMeHowBase
{
	/// <summary>
	/// Target type for the construction path; while it is NONE, Run's later steps fall through to
	/// the upgrade path or abort.
	/// </summary>
	private eBuildingType _buildingType;
	/// <summary>
	/// Shop tab that holds _buildingType, looked up once in step 0 so the category steps can
	/// compare against it.
	/// </summary>
	private eBuildingShopCategory _buildingCategory;
	private Building _building;

	public override ShowMeHowManager.ShowMeHow GetShowMeHowType()
	{
		return ShowMeHowManager.ShowMeHow.SuggestBuilding;
	}

	public override bool ShouldAbort()
	{
		if (TutorialsManager.Instance == null || GUIManager.Instance == null ||
			ShowMeHowManager.Instance == null || BuildingManager.Instance == null)
		{
			return true;
		}

		return (false);
	}

	public override void Run()
	{
		// Nothing runs, not even the abort check, until Time.time reaches _allowRunFromTime.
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
			// An unbuilt type takes priority. The upgrade path is used only when this returns
			// NONE.
			_buildingType = ShowMeHowManager.Instance.RandomUnbuildBuilding;
			if (_buildingType != eBuildingType.NONE)
			{
				_buildingCategory = BuildingManager.Instance.GetBuildingShopCategoryFor(_buildingType);
				AdvanceStep();
			}
			else
			{
				// Reached only when no unbuilt type was returned; if no upgradeable building comes
				// back either, there is nothing to suggest and the walkthrough aborts at once.
				_building = ShowMeHowManager.Instance.RandomUpgradeableBuilding;
				if (_building)
				{
					AdvanceStep();
				}
				else
				{
					Abort();
				}
			}
			break;

		default:
			// _buildingType is tested first, so once step 0 has filled it, _building is never
			// consulted.
			if (_buildingType != eBuildingType.NONE)
			{
				NewBuilding();
			}
			else
			if (_building != null)
			{
				UpgradeBuilding();
			}
			else
			{
				Abort();
			}
			break;
		}
	}

	public void NewBuilding()
	{
		UIPanel menuPanel;
		BuildingMenu buildingMenu;

		switch (_step)
		{
		case 1:
			_toHighlight.Clear();
			_toHighlight.element = eHLElement.BUILD_MENU_BUTTON;
			TutorialsManager.Instance.HighlightElement(ref _toHighlight, true);
			AdvanceStep();
			break;

		case 2:
			// While the panel ID is NONE, no panel is open yet and the player can still click the
			// highlighted button, so the step keeps waiting; any other panel means they went
			// elsewhere, and the walkthrough ends.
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
			
		case 3:
			_toHighlight.Clear();
			_toHighlight.element = eHLElement.BUILDING_CATEGORY_BUTTON;
			_toHighlight.buildingShopCategory = _buildingCategory;
			TutorialsManager.Instance.HighlightElement(ref _toHighlight, true);
			
			menuPanel = GUIManager.Instance.GetCurrentInGameWindow();
			if (!menuPanel)
			{
				Abort();
				return;
			}
			
			buildingMenu = menuPanel.GetComponent<BuildingMenu>();
			if (!buildingMenu)
			{
				Abort();
				return;
			}
			
			// Any open tab satisfies this step; whether it is the right one is checked in step 4.
			if (buildingMenu._currentCategory != eBuildingShopCategory.NONE)
			{
				ClearHighlights();
				AdvanceStep();
			}
			else
			if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.CONSTRUCTION_MENU)
			{
				Abort();
			}
			break;
			
		case 4:
			_toHighlight.Clear();
			_toHighlight.element = eHLElement.BUILDING_CATEGORY_BUTTON;
			_toHighlight.buildingShopCategory = _buildingCategory;
			TutorialsManager.Instance.HighlightElement(ref _toHighlight, true);
			
			menuPanel = GUIManager.Instance.GetCurrentInGameWindow();
			if (!menuPanel)
			{
				Abort();
				return;
			}
			
			buildingMenu = menuPanel.GetComponent<BuildingMenu>();
			if (!buildingMenu)
			{
				Abort();
				return;
			}
			
			// The tab was closed again, so BacktrackStep is used and the wait for a tab repeats
			// instead of aborting.
			if (buildingMenu._currentCategory == eBuildingShopCategory.NONE)
			{
				ClearHighlights();
				BacktrackStep();
			}
			else
			if (buildingMenu._expectedCategory == _buildingCategory)
			{
				ClearHighlights();
				AdvanceStep();
			}
			else
			if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.CONSTRUCTION_MENU)
			{
				Abort();
			}
			break;
			
		case 5:
			menuPanel = GUIManager.Instance.GetCurrentInGameWindow();
			if (!menuPanel)
			{
				Abort();
				return;
			}
			
			buildingMenu = menuPanel.GetComponent<BuildingMenu>();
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
			if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.CONSTRUCTION_MENU ||
				buildingMenu._expectedCategory != _buildingCategory)
			{
				ClearHighlights();
				BacktrackStep(2);
			}
			break;

		case 6:
			_toHighlight.Clear();
			_toHighlight.element = eHLElement.BUILD_BUILDING_BUTTON;
			_toHighlight.buildingType = _buildingType;
			TutorialsManager.Instance.HighlightElement(ref _toHighlight, true);
			AdvanceStep();
			break;
			
		case 7:
			menuPanel = GUIManager.Instance.GetCurrentInGameWindow();
			if (!menuPanel)
			{
				Abort();
				return;
			}
			
			buildingMenu = menuPanel.GetComponent<BuildingMenu>();
			if (!buildingMenu)
			{
				Abort();
				return;
			}
			
			// Advances once the menu closes or another tab is shown; the next call lands in the
			// default case and aborts, which ends this path.
			if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.CONSTRUCTION_MENU ||
				buildingMenu._currentCategory != _buildingCategory)
			{
				AdvanceStep();
			}
			break;
			
		default:
			Abort();
			break;
		}
	}

	private void UpgradeBuilding()
	{
		RtsCamera cam;
		
		switch (_step)
		{
		case 1:
			// The camera move is skipped when the main camera has no RtsCamera, but the building
			// highlight is still set.
			cam = Camera.main.GetComponent<RtsCamera>();
			if (cam)
			{
				cam.JumpTo(_building.gameObject, true);
				cam.ForcedUpdate();
			}
			
			_toHighlight.Clear();
			_toHighlight.element = eHLElement.BUILDING;
			_toHighlight.buildingType = _building.buildingType;
			_toHighlight.objectRef = _building.gameObject;
			TutorialsManager.Instance.HighlightElement(ref _toHighlight, true);
			AdvanceStep();
			break;
			
		case 2:
			// Opening the radial menu moves the highlight from the building to the upgrade button;
			// a still-closed panel keeps waiting.
			if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.RADIAL_MENU)
			{
				ClearHighlights();
				
				_toHighlight.Clear();
				_toHighlight.element = eHLElement.UPGRADE_BUILDING_BUTTON;
				TutorialsManager.Instance.HighlightElement(ref _toHighlight, true);
				AdvanceStep();
			}
			else
			if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.NONE)
			{
				Abort();
				return;
			}
			break;
			
		case 3:
			if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.BUILDING_INFO_WINDOW)
			{
				ClearHighlights();

				_toHighlight.Clear();
				_toHighlight.element = eHLElement.UPGRADE_BUILDING_BUTTON;
				TutorialsManager.Instance.HighlightElement(ref _toHighlight, true);
				AdvanceStep();
			}
			else
			if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.RADIAL_MENU)
			{
				Abort();
				return;
			}
			break;
			
		case 4:
			// Leaving the info window in any way, by upgrading or by closing it, finishes the
			// path.
			if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.BUILDING_INFO_WINDOW)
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
