/*
 * Guides the player from the battle menu button through squad selection and the card apply button
 * to the attack button. Highlight steps alternate with steps that poll GUIManager's current panel.
 * The guide finishes as soon as the battle menu is left after the attack highlight.
 */
using UnityEngine;

public class ShowMeHowRaidPvP : ShowMeHowBase
{
	public ShowMeHowRaidPvP()
	{

	}

	public override ShowMeHowManager.ShowMeHow GetShowMeHowType()
	{
		return ShowMeHowManager.ShowMeHow.RaidPvP;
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
			case 0: //make the player open the battle window
				_toHighlight.Clear();
				_toHighlight.element = eHLElement.BATTLE_MENU_BUTTON;
				TutorialsManager.Instance.HighlightElement(ref _toHighlight, true);
				AdvanceStep();
			break;

			case 1: //is the squad selection screen open?
				// Here the battle menu button is expected to lead to the squad selection screen;
				// no panel keeps waiting, and any other panel aborts.
				if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.SQUAD_SELECTION_SCREEN)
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

			case 2: //highlight card apply button
				_toHighlight.Clear();
				_toHighlight.element = eHLElement.CARD_APPLY;
				TutorialsManager.Instance.HighlightElement(ref _toHighlight, true);

				AdvanceStep();
			break;

			case 3: //is the battle window open?
				// Unlike step 1, other panels do not abort here; the step simply waits until the
				// battle menu appears.
				if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.BATTLE_MENU)
				{
					ClearHighlights();
					AdvanceStep();
				}
			break;

			case 4: //highlight 'attack player' button
				_toHighlight.Clear();
				_toHighlight.element = eHLElement.ATTACK_PLAYER;
				TutorialsManager.Instance.HighlightElement(ref _toHighlight, true);

				AdvanceStep();
			break;

			case 5: //did the player leave the battle window?
				// Leaving the battle menu in any direction ends the guide.
				if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.BATTLE_MENU)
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
