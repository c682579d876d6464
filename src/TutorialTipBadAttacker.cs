/// <summary>
/// A tip that becomes ready in the player stronghold with no in-game panel open and at least one
/// failed attack in a row, unless the MANSION passes IsBuildingUpgraded at level 5. Run moves
/// straight from step 0 through 1 to 2 without showing anything, and IsComplete needs both step
/// counters at 2 while in the stronghold.
/// </summary>
public class TutorialTipBadAttacker : TutorialBase
{
	public override int GetPriority()
	{
		return 8000;
	}

	public override TutorialsManager.Tutorial GetTutorialType()
	{
		return TutorialsManager.Tutorial.TipBadAttacker;
	}

	public override bool IsReadyToStart()
	{
		// A missing manager means not ready, which also keeps the calls below from running on null
		// instances.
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
		return DeltaDNA.Singleton<GameManager>.Instance.FailedAttacksInRow >= 1;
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
			this.AdvanceStep(1);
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
