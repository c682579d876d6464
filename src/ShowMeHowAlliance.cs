/*
 * Highlights the social hub, then waits for any in-game panel to open and clears the highlight.
 * The step after that hits the default case, whose Abort ends the guide.
 */
using UnityEngine;

public class ShowMeHowAlliance : ShowMeHowBase
{
	public override ShowMeHowManager.ShowMeHow GetShowMeHowType()
	{
		return ShowMeHowManager.ShowMeHow.Alliance;
	}

	public override bool ShouldAbort ()
	{
		if (TutorialsManager.Instance == null || GUIManager.Instance == null)
			return true;
		return false;
	}

	public override void Run ()
	{
		// Run does nothing until the delay set by PrepareRun has passed.
		if (Time.time < _allowRunFromTime)
		{
			return;
		}

		if ( ShouldAbort() )
		{
			Abort();
			return;
		}

		switch (_step)
		{
			case 0:
				_toHighlight.Clear();
				_toHighlight.element = eHLElement.SOCIAL_HUB;
				TutorialsManager.Instance.HighlightElement(ref _toHighlight, true);
				AdvanceStep();
				break;

			case 1:
				// Any panel at all ends the wait, not only the social hub's panel.
				if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.NONE)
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
