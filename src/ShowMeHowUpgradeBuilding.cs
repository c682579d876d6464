/*
 * Walks the player through upgrading the building of type _buildingType. The building is
 * highlighted and focused, then the step waits for its radial menu. The upgrade button is
 * highlighted, the step waits for the info window, and the upgrade button there is highlighted.
 * The walkthrough then waits for that window to close. The stored type and the selected building's
 * type are both compared after BuildingManager.GetCorrectBuildingType.
 */
using UnityEngine;

public class ShowMeHowUpgradeBuilding : ShowMeHowBase
{
	/// <summary>
	/// Must be set to something other than NONE before Run does anything; while it is NONE, Run
	/// returns before the time and abort checks.
	/// </summary>
	public eBuildingType _buildingType;

	public override ShowMeHowManager.ShowMeHow GetShowMeHowType()
	{
		return ShowMeHowManager.ShowMeHow.UpgradeBuilding;
	}

	public override bool ShouldAbort()
	{
		if (TutorialsManager.Instance == null || GUIManager.Instance == null)
		{
			return true;
		}
		
		return (false);
	}

	public override void Run()
	{
		if (_buildingType == eBuildingType.NONE)
		{
			return;
		}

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
			eBuildingType type = BuildingManager.GetCorrectBuildingType(_buildingType);
			_toHighlight.Clear();
			_toHighlight.element = eHLElement.BUILDING;
			_toHighlight.buildingType = type;
			TutorialsManager.Instance.HighlightElement(ref _toHighlight, true);

			Building building = Building.GetBuilding(type);
			if (building)
			{
				RtsCamera cam = Camera.main.GetComponent<RtsCamera>();
				if (cam)
				{
					cam.JumpTo(building.gameObject, true);
					cam.ForcedUpdate();
				}
			}
			AdvanceStep();
			break;

		case 1:
			if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.RADIAL_MENU)
			{
				UIPanel radialFrame = GUIManager.Instance.GetCurrentInGameWindow();
				if (!radialFrame)
				{
					Abort();
					return;
				}

				RadialMenu radialMenu = radialFrame.GetComponent<RadialMenu>();
				if (!radialMenu)
				{
					Abort();
					return;
				}

				Building selectedBuilding = radialMenu.SelectedBuilding;
				if (!selectedBuilding)
				{
					Abort();
					return;
				}

				// Opening the radial menu on a different building aborts instead of waiting.
				if (selectedBuilding.buildingType == BuildingManager.GetCorrectBuildingType(_buildingType))
				{
					ClearHighlights();
					AdvanceStep();
				}
				else
				{
					Abort();
				}
			}
			else
			if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.NONE)
			{
				Abort();
			}
			break;

		case 2:
			_toHighlight.Clear();
			_toHighlight.element = eHLElement.UPGRADE_BUILDING_BUTTON;
			TutorialsManager.Instance.HighlightElement(ref _toHighlight, true);
			AdvanceStep();
			break;
			
		case 3:
			if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.BUILDING_INFO_WINDOW)
			{
				ClearHighlights();
				AdvanceStep();
			}
			else
			if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.RADIAL_MENU)
			{
				Abort();
			}
			break;
			
		case 4:
			_toHighlight.Clear();
			_toHighlight.element = eHLElement.UPGRADE_BUILDING_BUTTON;
			TutorialsManager.Instance.HighlightElement(ref _toHighlight, true);
			AdvanceStep();
			break;
			
		case 5:
			// Leaving the info window for any reason ends the path; the next call aborts via the
			// default case.
			if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.BUILDING_INFO_WINDOW)
			{
				ClearHighlights();
				AdvanceStep();
			}
			break;
			
		default:
			Abort();
			break;
		}
	}
}
