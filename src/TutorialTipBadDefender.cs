/// <summary>
/// A tip for repeated lost defences, ready in the player stronghold with no panel open and the
/// MANSION not past IsBuildingUpgraded at level 5. At step 1, Run shows the
/// TIP_THREE_DEFENSE_LOSSES guide and waits for its dismiss button before moving to step 2, where
/// IsComplete can succeed.
/// </summary>
public class TutorialTipBadDefender : TutorialBase
{
	public override int GetPriority()
	{
		return 8000;
	}

	public override TutorialsManager.Tutorial GetTutorialType()
	{
		return TutorialsManager.Tutorial.TipBadDefender;
	}

	public override bool IsReadyToStart()
	{
		if (TutorialsManager.Instance == null || GUIManager.Instance == null || BuildingManager.Instance == null)
		{
			return false;
		}
		if (!TutorialsManager.Instance.InPlayerStronghold())
		{
			return false;
		}
		if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.NONE)
		{
			return false;
		}
		if (TutorialsManager.Instance.IsBuildingUpgraded(eBuildingType.MANSION, 5))
		{
			return false;
		}
		// Example: FailedDefencesInRow of 1 gives false, and 2 or more gives true; the attacker
		// tip uses a threshold of 1.
		return DeltaDNA.Singleton<GameManager>.Instance.FailedDefencesInRow >= 2;
	}

	public override bool IsComplete()
	{
		return TutorialsManager.Instance.InPlayerStronghold() && this.CurrentTutorialStep >= 2 && this.CurrentDisplayedStep >= 2;
	}

	public override void PrepareFirstRun()
	{
		this.StartDelay = 1f;
		this.StartTime = UnityEngine.Time.time;
		this.ShouldAbort = false;
		this.CurrentTutorialStep = 0;
	}

	public override void CheckForAbort()
	{
		if (TutorialsManager.Instance.IsHigherPriorityReadyToStart(this.GetPriority()))
		{
			this.Abort();
		}
		// Opening any in-game panel aborts the tip, matching the NONE panel check in
		// IsReadyToStart.
		if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.NONE)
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
			this.AdvanceStep(1);
			break;
		case 1:
			if (TutorialsManager.Instance.InPlayerStronghold())
			{
				this.toCheckAdvancement.Clear();
				this.toCheckAdvancement.element = eHLElement.GUIDE_DISMISSED_BUTTON;
				// The dismiss click is tested before the guide is shown, so the guide appears on
				// the first pass and the step advances on a later one.
				if (TutorialsManager.Instance.IsElementClicked(ref this.toCheckAdvancement))
				{
					this.AdvanceStep(1);
				}
				else if (this.CurrentDisplayedStep < this.CurrentTutorialStep)
				{
					TutorialsManager.Instance.ShowTutorialGuide("TIP_THREE_DEFENSE_LOSSES", false, null, false);
					this.CurrentDisplayedStep = this.CurrentTutorialStep;
				}
			}
			break;
		case 2:
			if (this.CurrentDisplayedStep < this.CurrentTutorialStep)
			{
				this.CurrentDisplayedStep = this.CurrentTutorialStep;
			}
			break;
		}
	}
}
