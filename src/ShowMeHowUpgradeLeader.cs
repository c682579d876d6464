/*
 * Leads the player to the leaders lounge. Step 0 highlights it and moves the camera to it, and
 * step 1 waits for its radial menu. Step 2 highlights the radial info button, and step 3 waits for
 * the radial menu to close. The next call then aborts via the default case.
 */
using UnityEngine;

public class ShowMeHowUpgradeLeader : ShowMeHowBase
{
	public override ShowMeHowManager.ShowMeHow GetShowMeHowType()
	{
		return ShowMeHowManager.ShowMeHow.UpgradeLeader;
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
			eBuildingType type = BuildingManager.GetCorrectBuildingType(eBuildingType.LEADERS_LOUNGE);
			_toHighlight.Clear();
			_toHighlight.element = eHLElement.BUILDING;
			_toHighlight.buildingType = type;
			TutorialsManager.Instance.HighlightElement(ref _toHighlight, true);
			
			// Focusing the camera needs both the building and an RtsCamera on Camera.main;
			// otherwise only the highlight is set.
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
				
				// A radial menu on some other building neither advances nor aborts, so the step
				// keeps waiting while that menu is open.
				if (BuildingManager.IsLeadersLounge(selectedBuilding.buildingType))
				{
					ClearHighlights();
					AdvanceStep();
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
			_toHighlight.element = eHLElement.RADIAL_INFO_BUTTON;
			TutorialsManager.Instance.HighlightElement(ref _toHighlight, true);
			AdvanceStep();
			break;
			
		case 3:
			// Any change away from the radial menu counts, whether the info window opened or the
			// menu was simply closed.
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
