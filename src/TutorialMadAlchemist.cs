/*
 * Run moves a step counter forward: the intro speech, then waiting for the alchemist's radial
 * menu, then the info window, then a click on the brew button. Each waiting step highlights its
 * target once, when CurrentDisplayedStep lags behind the current step, and steps back when the
 * player leaves the screen that the step needs. The step after END marks the tutorial complete.
 */
using UnityEngine;
using DeltaDNA;

/// <summary>
/// Once the Mad Alchemist stands, shows the player how to open it and brew a consumable: select
/// the building, open its info window, press a brew button.
/// </summary>
public class TutorialMadAlchemist : StrongholdTutorial
{
	private enum Steps
	{
		INTRO = 0,
		SELECT_BUILDING = 1,
		OPEN_INFO = 2,
		BREW = 3,
		END = 4
	}

	public override int GetPriority()
	{
		return 8500;
	}

	public override TutorialsManager.Tutorial GetTutorialType()
	{
		return TutorialsManager.Tutorial.MadAlchemist;
	}

	private static eBuildingType Alchemist
	{
		get { return BuildingManager.GetCorrectBuildingType(eBuildingType.MAD_ALCHEMIST); }
	}

	public override bool AllowBuildingRadialMenu(Building building)
	{
		// While this tutorial runs, only alchemist buildings may open their radial menu.
		return building != null && BuildingManager.IsMadAlchemist(building.buildingType);
	}

	public override bool IsReadyToStart()
	{
		return IsStrongholdIdle() && TutorialsManager.Instance.IsBuildingConstructed(Alchemist);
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
				ShowSpeechBubble("MAD_ALCHEMIST_TUTORIAL_01", false, null, TutorialGuideBase.GetFactionTutorialType(), false);
				break;

			case (int) Steps.SELECT_BUILDING:
				if (RadialMenu.current && RadialMenu.current.IsBuildingOfType(Alchemist))
				{
					AdvanceStep();
				}
				else if (CurrentDisplayedStep < CurrentTutorialStep)
				{
					CurrentDisplayedStep = CurrentTutorialStep;
					HighlightBuilding(Alchemist);
				}
				break;

			case (int) Steps.OPEN_INFO:
				if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.BUILDING_INFO_WINDOW)
				{
					AdvanceStep();
				}
				else if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.RADIAL_MENU && CurrentDisplayedStep == CurrentTutorialStep)
				{
					BacktrackStep();
				}
				else if (CurrentDisplayedStep < CurrentTutorialStep)
				{
					CurrentDisplayedStep = CurrentTutorialStep;
					Highlight(eHLElement.RADIAL_INFO_BUTTON);
				}
				break;

			case (int) Steps.BREW:
				// The check object is reset and pointed at the brew button on every call, before
				// asking whether that button was clicked.
				toCheckAdvancement.Clear();
				toCheckAdvancement.element = eHLElement.BREW_CONSUMABLE_BUTTON;
				if (TutorialsManager.Instance.IsElementClicked(ref toCheckAdvancement))
				{
					AdvanceStep();
				}
				else if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.BUILDING_INFO_WINDOW && CurrentDisplayedStep == CurrentTutorialStep)
				{
					// Leaving the info window goes back two steps, to selecting the building,
					// because the radial menu is gone as well.
					BacktrackStep(2);
				}
				else if (CurrentDisplayedStep < CurrentTutorialStep)
				{
					CurrentDisplayedStep = CurrentTutorialStep;
					Highlight(eHLElement.BREW_CONSUMABLE_BUTTON);
				}
				break;

			case (int) Steps.END:
				// Pushes the step past END, which is what IsComplete tests.
				AdvanceStep(1);
				break;
		}
	}
}
