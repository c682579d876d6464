/*
 * Highlights the chest shop, then waits for any in-game panel to open and clears the highlight.
 * The step after that reaches the default case, whose Abort ends the guide.
 */
using UnityEngine;

public class ShowMeHowBuyChests : ShowMeHowBase
{
	public override ShowMeHowManager.ShowMeHow GetShowMeHowType()
	{
		return ShowMeHowManager.ShowMeHow.BuyChests;
	}

	public override bool ShouldAbort() {
		if (TutorialsManager.Instance == null || GUIManager.Instance == null)
			return true;
		return false;
	}

	public override void Run() {
		if (Time.time < _allowRunFromTime)
		{
			return;
		}

		if ( ShouldAbort() )
		{
			Abort();
			return;
		}
		
		// Step 0 runs for one call only, and from step 2 on the guide aborts.
		switch (_step) {
			case 0:
				_toHighlight.Clear();
				_toHighlight.element = eHLElement.CHEST_SHOP;
				TutorialsManager.Instance.HighlightElement(ref _toHighlight, true);
				AdvanceStep();
				break;

			case 1:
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
