/*
 * Shows the player where units are upgraded. The blacksmith is highlighted and the camera moved to
 * it. Once its radial menu opens, the quick hire button is highlighted. The walkthrough finishes
 * when the radial menu closes, after which the next call aborts via the default case.
 */
using UnityEngine;

public class ShowMeHowUpgradeUnits : ShowMeHowBase
{
	public override ShowMeHowManager.ShowMeHow GetShowMeHowType()
	{
		return ShowMeHowManager.ShowMeHow.UpgradeUnits;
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
			_toHighlight.element = eHLElement.BUILDING;
			_toHighlight.buildingType = BuildingManager.GetCorrectBuildingType(eBuildingType.BLACKSMITH);
			TutorialsManager.Instance.HighlightElement(ref _toHighlight, true);
			
			Building blacksmith = Building.GetBuilding(BuildingManager.GetCorrectBuildingType(eBuildingType.BLACKSMITH));
			// The camera move is skipped when there is no blacksmith or no RtsCamera.instance; the
			// highlight is still requested.
			if (blacksmith != null && RtsCamera.instance != null)
			{
				RtsCamera.instance.JumpTo(blacksmith.gameObject, false);
				RtsCamera.instance.ForcedUpdate();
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

				// A radial menu opened on any building that is not a blacksmith aborts the
				// walkthrough.
				if (BuildingManager.IsBlacksmith(selectedBuilding.buildingType))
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
			_toHighlight.element = eHLElement.QUICK_HIRE_UNIT_BUTTON;
			TutorialsManager.Instance.HighlightElement(ref _toHighlight, true);
			AdvanceStep();
			break;
			
		case 3:
			// Advances when the radial menu closes for any reason; the next call lands in the
			// default case and aborts.
			if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.RADIAL_MENU)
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
