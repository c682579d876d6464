/*
 * Guides the player to heal damaged unit cards. It highlights the barracks and the quick hire
 * button, moves the camera to the barracks, and waits for the production screen to open. It then
 * keeps the card heal button highlighted until that screen closes. ShouldAbort also reports true
 * once CardManager counts no damaged cards, so the guide aborts on the next call after the last
 * one is healed.
 */
using UnityEngine;

public class ShowMeHowRepairUnits : ShowMeHowBase
{
	public ShowMeHowRepairUnits()
	{

	}

	public override ShowMeHowManager.ShowMeHow GetShowMeHowType()
	{
		return ShowMeHowManager.ShowMeHow.RepairUnits;
	}

	public override bool ShouldAbort()
	{
		if(   TutorialsManager.Instance == null
           || GUIManager.Instance == null
           || CardManager.GetDamagedCardNumber() == 0)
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
			case 0: //highlight the barracks and the quick hire button
	        {
				_toHighlight.Clear();
                _toHighlight.element = eHLElement.BUILDING;
                _toHighlight.buildingType = BuildingManager.GetCorrectBuildingType(eBuildingType.BASIC_BARRACKS);
                TutorialsManager.Instance.HighlightElement(ref _toHighlight, true);

                // _toHighlight is cleared and reused for the second request, so both highlights
                // are requested from the same struct one after the other.
                _toHighlight.Clear();
                _toHighlight.element = eHLElement.QUICK_HIRE_UNIT_BUTTON;
                TutorialsManager.Instance.HighlightElement(ref _toHighlight, true);

                Building    building = Building.GetBuilding(BuildingManager.GetCorrectBuildingType(eBuildingType.BASIC_BARRACKS));
                if (building && RtsCamera.instance)
                {
                    RtsCamera.instance.JumpTo(building.gameObject, false);
                }

				AdvanceStep();
	        }
			break;

			case 1: //did the player open the unit production window?
				if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.PRODUCTION_SCREEN)
				{
					AdvanceStep();
				}
			break;

			case 2: //did the player close the unit production window?
				if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.PRODUCTION_SCREEN)
				{
					AdvanceStep();//Finished
				}
                
                // The card heal highlight is requested on every call during this step, including
                // the call that advances.
                _toHighlight.Clear();
                _toHighlight.element = eHLElement.CARD_HEAL;
                TutorialsManager.Instance.HighlightElement(ref _toHighlight, true);
			break;

			default:
				Abort();
			break;
		}
	}
}
