/*
 * Guides an upgrade of the faction's blacksmith to level 2, then the unlocking of the SCOUNDRELL
 * unit there. Run dispatches on CurrentTutorialStep: 0 hides the HUD, 1 shows a speech bubble, 2
 * and 3 open the blacksmith menu and upgrade it, 4 shows a second bubble, and 5 and 6 lead into
 * the blacksmith panel. Step 8 waits for the unit. When the expected panel is closed, the helpers
 * call BacktrackStep so the player is led round again. Each stage logs begin and end markers
 * through PirateEventCreator.RecordFTUE.
 */
using UnityEngine;

public class TutorialTipBlacksmith : TutorialBase
{
	public override int GetPriority()
	{
		return 1;
	}

	public override bool IsComplete()
	{
		return true;
	}

	public override bool AllowBuildingRadialMenu(Building building)
	{
		// From step 8 on, any building's radial menu is allowed while a SCOUNDRELL upgrade runs.
		// Otherwise only the faction's blacksmith is allowed, and a null building gives false.
		if (this.CurrentTutorialStep >= 8)
		{
			bool flag = UnitManager.Instance.GetUpgradeUpgrading() != null && UnitManager.Instance.GetUpgradeUpgrading().unitType == UnitTypes.SCOUNDRELL;
			if (flag)
			{
				return true;
			}
		}
		return building && building.buildingType == BuildingManager.GetCorrectBuildingType(eBuildingType.BLACKSMITH);
	}

	public override bool AllowConstruction(eBuildingType building, int level)
	{
		// Construction is allowed for the BLACKSMITH type alone, whatever the level.
		return building == eBuildingType.BLACKSMITH;
	}

	public override void PrepareFirstRun()
	{
		this.StartDelay = 1f;
		this.StartTime = UnityEngine.Time.time;
		this.ShouldAbort = false;
		this.CurrentTutorialStep = 0;
		// A blacksmith already above level 1 skips steps 0 to 3, including the HUD hide, and
		// starts at the SCOUNDRELL reminder.
		if (BuildingManager.Instance.GetBuildingLevel(eBuildingType.BLACKSMITH) > 1)
		{
			this.CurrentTutorialStep = 4;
		}
	}

	public override void CheckForAbort()
	{
		if (TutorialsManager.Instance.IsHigherPriorityReadyToStart(this.GetPriority()))
		{
			this.Abort();
		}
	}

	public override void Run()
	{
		this.CheckForAbort();
		if (UnityEngine.Time.time < this.AllowRunFromTime)
		{
			return;
		}
		switch (this.CurrentTutorialStep)
		{
		case 0:
			GUIManager.Instance.HideHUD();
			this.AdvanceStep(1);
			break;
		case 1:
			this.ShowReminderForBlacksmith();
			break;
		case 2:
			this.OpenBuildingRadialMenuForUpgrade(BuildingManager.GetCorrectBuildingType(eBuildingType.BLACKSMITH), 2);
			break;
		case 3:
			this.UpgradeBuilding(BuildingManager.GetCorrectBuildingType(eBuildingType.BLACKSMITH), 2);
			break;
		case 4:
			this.ShowReminderForScoundrell();
			break;
		case 5:
			this.OpenBuildingRadialMenu(BuildingManager.GetCorrectBuildingType(eBuildingType.BLACKSMITH));
			break;
		case 6:
			this.OpenBlacksmithPanel();
			break;
		case 7:
			this.AdvanceStep(1);
			break;
		case 8:
			this.UnlockScoundrel();
			break;
		}
	}

	private void ShowReminderForBlacksmith()
	{
		TutorialBase.SpeechResult speechResult = this.ShowSpeechBubble("TUTORIAL_TIP_UPGRADE_BLACKSMITH", false, null, eTutorialGuide.HUMAN_FACTION, false);
		if (speechResult == TutorialBase.SpeechResult.SHOW_BUBBLE)
		{
			PirateEventCreator.RecordFTUE("82 - BLACKSMITH_TIP Reminder for BLACKSMITH upgrade tip speech begin");
		}
		else if (speechResult == TutorialBase.SpeechResult.ADVANCE)
		{
			PirateEventCreator.RecordFTUE("83 - BLACKSMITH_TIP Reminder for BLACKSMITH upgrade tip speech end");
		}
	}

	private void ShowReminderForScoundrell()
	{
		// If a SCOUNDRELL upgrade is already running, the bubble is skipped and AdvanceStep(4)
		// jumps past the menu and panel steps.
		if (UnitManager.Instance.GetUpgradeUpgrading() != null && UnitManager.Instance.GetUpgradeUpgrading().unitType == UnitTypes.SCOUNDRELL)
		{
			this.AdvanceStep(4);
			return;
		}
		TutorialBase.SpeechResult speechResult = this.ShowSpeechBubble("TUTORIAL_BLACKSMITH_UNLOCK_SCOUNDREL", false, null, eTutorialGuide.HUMAN_FACTION, false);
		if (speechResult == TutorialBase.SpeechResult.SHOW_BUBBLE)
		{
			PirateEventCreator.RecordFTUE("86 - BLACKSMITH_TIP Reminder for SCOUNDRELL upgrade tip speech begin");
		}
		else if (speechResult == TutorialBase.SpeechResult.ADVANCE)
		{
			PirateEventCreator.RecordFTUE("87 - BLACKSMITH_TIP Reminder for SCOUNDRELL upgrade tip speech end");
		}
	}

	protected void OpenBuildingRadialMenu(eBuildingType buildingType)
	{
		// The begin marker is logged only the first time this step is shown; the camera jump and
		// highlight below repeat on every call.
		if (this.CurrentDisplayedStep < this.CurrentTutorialStep)
		{
			PirateEventCreator.RecordFTUE("88 - BLACKSMITH_TIP Opening BLACKSMITH radial menu begin");
			this.CurrentDisplayedStep = this.CurrentTutorialStep;
		}
		if (RtsCamera.instance)
		{
			Building building = Building.GetBuilding(BuildingManager.GetCorrectBuildingType(buildingType));
			if (building)
			{
				RtsCamera.instance.JumpTo(building.cachedTransform.position, false);
			}
		}
		this.toHighlight.Clear();
		this.toHighlight.element = eHLElement.BUILDING;
		this.toHighlight.buildingType = buildingType;
		TutorialsManager.Instance.HighlightElement(ref this.toHighlight, true);
		// The step advances once the open radial menu belongs to a building of the highlighted
		// type; the end marker is logged only for a blacksmith.
		if (RadialMenu.current && RadialMenu.current.IsBuildingOfType(buildingType))
		{
			if (BuildingManager.IsBlacksmith(buildingType))
			{
				PirateEventCreator.RecordFTUE("89 - BLACKSMITH_TIP Opening BLACKSMITH radial menu end");
			}
			this.AdvanceStep(1);
		}
	}

	protected void OpenBlacksmithPanel()
	{
		// With neither the radial menu nor the blacksmith panel open, the step backs up one, to
		// reopening the radial menu.
		if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.RADIAL_MENU && GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.BLACKSMITH)
		{
			this.BacktrackStep(1);
			return;
		}
		if (this.CurrentDisplayedStep < this.CurrentTutorialStep)
		{
			PirateEventCreator.RecordFTUE("90 - BLACKSMITH_TIP Opening BLACKSMITH panel begin");
			this.CurrentDisplayedStep = this.CurrentTutorialStep;
			this.toHighlight.Clear();
			this.toHighlight.element = eHLElement.QUICK_HIRE_UNIT_BUTTON;
			TutorialsManager.Instance.HighlightElement(ref this.toHighlight, true);
		}
		// The quick-hire highlight is set while the radial menu is still open; reaching the
		// BLACKSMITH panel ends the step.
		if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.BLACKSMITH)
		{
			PirateEventCreator.RecordFTUE("91 - BLACKSMITH_TIP Opening BLACKSMITH panel end");
			this.AdvanceStep(1);
		}
	}

	protected void ShowReminderForUnlockScoundrel()
	{
		if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.BLACKSMITH)
		{
			this.BacktrackStep(1);
			return;
		}
		TutorialBase.SpeechResult speechResult = this.ShowSpeechBubble("TUTORIAL_BLACKSMITH_UNLOCK_SCOUNDREL2", false, null, eTutorialGuide.HUMAN_FACTION, true);
		if (speechResult == TutorialBase.SpeechResult.SHOW_BUBBLE)
		{
			PirateEventCreator.RecordFTUE("92 - BLACKSMITH_TIP Opening BLACKSMITH tip panel dialog begin");
		}
		else if (speechResult == TutorialBase.SpeechResult.ADVANCE)
		{
			PirateEventCreator.RecordFTUE("93 - BLACKSMITH_TIP Opening BLACKSMITH tip panel dialog end");
		}
	}

	protected void UnlockScoundrel()
	{
		bool flag = UnitManager.Instance.GetUpgradeUpgrading() != null && UnitManager.Instance.GetUpgradeUpgrading().unitType == UnitTypes.SCOUNDRELL;
		// It backs up two steps only when no SCOUNDRELL upgrade runs, the blacksmith panel is
		// closed and some other upgrade is in progress. With no upgrade at all, it stays on this
		// step.
		if (!flag && GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.BLACKSMITH && UnitManager.Instance.GetUpgradeUpgrading() != null)
		{
			this.BacktrackStep(2);
			return;
		}
		if (this.CurrentDisplayedStep < this.CurrentTutorialStep)
		{
			PirateEventCreator.RecordFTUE("94 - BLACKSMITH_TIP Upgrading Scoundrel begin");
			// EnsureEnoughResources runs once, on the first display of this step, before the
			// SCOUNDRELL hire button is highlighted.
			this.EnsureEnoughResources(0, 1500);
			this.toHighlight.Clear();
			this.toHighlight.unitType = UnitTypes.SCOUNDRELL;
			this.toHighlight.element = eHLElement.HIRE_UNIT_BUTTON;
			TutorialsManager.Instance.HighlightElement(ref this.toHighlight, true);
			this.CurrentDisplayedStep = this.CurrentTutorialStep;
		}
		// Any SCOUNDRELL level above 0 ends the step, clears highlights and shows the HUD again,
		// whether or not step 0 hid it.
		if (UnitManager.Instance.GetUnitLevel(UnitTypes.SCOUNDRELL) > 0)
		{
			PirateEventCreator.RecordFTUE("95 - BLACKSMITH_TIP Upgrading Scoundrel end");
			GUIManager.Instance.RemoveTutorialHighlights();
			GUIManager.Instance.ShowHUD();
			this.AdvanceStep(1);
		}
	}
}
