/*
 * Highlights the battle log button, then waits until any panel is open, and at that point clears
 * the highlight and advances.
 */
using UnityEngine;

public class ShowMeHowOpenDailyMissions : ShowMeHowBase
{
	public ShowMeHowOpenDailyMissions()
	{

	}

	public override ShowMeHowManager.ShowMeHow GetShowMeHowType()
	{
		return ShowMeHowManager.ShowMeHow.OpenDailyMissions;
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
			case 0: //highlight mission button
				_toHighlight.Clear();
				_toHighlight.element = eHLElement.BATTLE_LOG_BUTTON;
				TutorialsManager.Instance.HighlightElement(ref _toHighlight, true);
				AdvanceStep();
			break;

			case 1: //open the mission window
				// Any open panel ends this step, not only the missions window, and no panel state
				// makes this step abort.
				if(GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.NONE)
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
