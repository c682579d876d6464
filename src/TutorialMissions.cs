/*
 * Starts once the stronghold is idle and the tavern construction tutorial is complete. Run moves
 * from the intro speech to highlighting the missions indicator until the missions panel opens. It
 * then waits until another panel is current and finally steps past END, so IsComplete holds.
 */
using UnityEngine;
using DeltaDNA;

/// <summary>
/// Points the player at the missions indicator; opening the missions panel and closing it again
/// finishes it.
/// </summary>
public class TutorialMissions : StrongholdTutorial
{
	private enum Steps
	{
		INTRO = 0,
		OPEN_MISSIONS = 1,
		CLOSE_MISSIONS = 2,
		END = 3
	}

	public override int GetPriority()
	{
		return 9700;
	}

	public override TutorialsManager.Tutorial GetTutorialType()
	{
		return TutorialsManager.Tutorial.Missions;
	}

	public override bool IsReadyToStart()
	{
		return IsStrongholdIdle() && TutorialsManager.Instance.IsTutorialComplete(TutorialsManager.Tutorial.ConstructingTavern);
	}

	public override bool IsComplete()
	{
		return CurrentTutorialStep > (int) Steps.END;
	}

	public override void CheckForAbort()
	{
		AbortOutsideStronghold();
	}

	public override void Run()
	{
		if (!ReadyToRun())
			return;

		switch (CurrentTutorialStep)
		{
			case (int) Steps.INTRO:
			{
				Speak("_MISSIONS");
				break;
			}

			case (int) Steps.OPEN_MISSIONS:
			{
				if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.MISSIONS_PANEL)
				{
					AdvanceStep();
				}
				else if (CurrentDisplayedStep < CurrentTutorialStep)
				{
					CurrentDisplayedStep = CurrentTutorialStep;
					Highlight(eHLElement.MISSION_INDICATOR);
				}
				break;
			}

			case (int) Steps.CLOSE_MISSIONS:
			{
				// Marks the step as shown, so nothing is highlighted here. There is no backtrack:
				// closing the panel is all this step needs.
				if (CurrentDisplayedStep < CurrentTutorialStep)
					CurrentDisplayedStep = CurrentTutorialStep;

				if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.MISSIONS_PANEL)
					AdvanceStep();
				break;
			}

			case (int) Steps.END:
				AdvanceStep(1);
				break;
		}
	}
}
