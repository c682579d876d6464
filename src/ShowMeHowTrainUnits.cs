/*
 * Points the player at unit training. Step 0 highlights the barracks, shooting range and outpost
 * buildings plus the quick hire button, and moves the camera to the barracks. Step 1 then waits
 * until the production screen is open. Any call after that reaches the default case and aborts.
 */
using UnityEngine;

public class ShowMeHowTrainUnits : ShowMeHowBase
{
	public override ShowMeHowManager.ShowMeHow GetShowMeHowType()
	{
		return ShowMeHowManager.ShowMeHow.TrainUnits;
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
			_toHighlight.buildingType = BuildingManager.GetCorrectBuildingType(eBuildingType.BASIC_BARRACKS);
			TutorialsManager.Instance.HighlightElement(ref _toHighlight, true);
			// The same _toHighlight value is reused with only buildingType changed, so one
			// BUILDING highlight is requested for each of the three types.
			_toHighlight.buildingType = BuildingManager.GetCorrectBuildingType(eBuildingType.SHOOTING_RANGE);
			TutorialsManager.Instance.HighlightElement(ref _toHighlight, true);
			_toHighlight.buildingType = BuildingManager.GetCorrectBuildingType(eBuildingType.OUTPOST);
			TutorialsManager.Instance.HighlightElement(ref _toHighlight, true);
			
			_toHighlight.Clear();
			_toHighlight.element = eHLElement.QUICK_HIRE_UNIT_BUTTON;
			TutorialsManager.Instance.HighlightElement(ref _toHighlight, true);

			Building barracks = Building.GetBuilding(BuildingManager.GetCorrectBuildingType(eBuildingType.BASIC_BARRACKS));
			// The camera jump is skipped when no barracks exists or RtsCamera.instance is null;
			// the highlights stay in place.
			if (barracks != null && RtsCamera.instance != null)
			{
				RtsCamera.instance.JumpTo(barracks.gameObject, false);
			}

			AdvanceStep();
			break;
			
		case 1:
			// Any other panel, or none, simply keeps this step waiting; it never aborts on its
			// own.
			if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.PRODUCTION_SCREEN)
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
