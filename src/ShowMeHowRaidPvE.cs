/*
 * Points the player to the battle menu and then to its map button in two highlight-and-wait pairs,
 * and finishes once the battle menu closes.
 */
using UnityEngine;

public class ShowMeHowRaidPvE : ShowMeHowBase
{
	public ShowMeHowRaidPvE()
	{

	}

	public override ShowMeHowManager.ShowMeHow GetShowMeHowType()
	{
		return ShowMeHowManager.ShowMeHow.RaidPvE;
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
		// Calls made before _allowRunFromTime return at once, before even the abort check.
		if(Time.time < _allowRunFromTime)
			return;

		if(ShouldAbort())
		{
			Abort();
			return;
		}

		switch(_step)
		{
			case 0: //make the player open the battle window
				_toHighlight.Clear();
				_toHighlight.element = eHLElement.BATTLE_MENU_BUTTON;
				TutorialsManager.Instance.HighlightElement(ref _toHighlight, true);
				AdvanceStep();
			break;

			case 1: //is the battle window open?
				// No open panel keeps waiting; any panel other than the battle menu ends the guide
				// with an abort.
				if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.BATTLE_MENU)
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

			case 2: //highlight map button
				_toHighlight.Clear();
				_toHighlight.element = eHLElement.MAP_BUTTON;
				TutorialsManager.Instance.HighlightElement(ref _toHighlight, true);

				AdvanceStep();
			break;

			case 3: //did the player leave the battle window?
				// Any change away from the battle menu counts as done, whether or not the map was
				// actually opened.
				if(GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.BATTLE_MENU)
				{
					ClearHighlights();
					AdvanceStep();//Finished
				}
			break;

			default:
				Abort();
			break;
		}
	}
}
