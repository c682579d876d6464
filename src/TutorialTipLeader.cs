/// <summary>
/// A single tip. Once the player is in the stronghold after step 0, Run shows the
/// TIP_SELECT_LEADER_01 guide, marks it displayed and advances with no click needed. Step 2 does
/// nothing, and IsComplete is always true.
/// </summary>
public class TutorialTipLeader : TutorialBase
{
	public override int GetPriority()
	{
		return 3;
	}

	public override bool IsComplete()
	{
		return true;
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
			// The stronghold check and the display check must both pass, so the guide is shown at
			// most once per entry to step 1.
			if (TutorialsManager.Instance.InPlayerStronghold() && this.CurrentDisplayedStep < this.CurrentTutorialStep)
			{
				TutorialsManager.Instance.ShowTutorialGuide("TIP_SELECT_LEADER_01", false, null, false);
				this.CurrentDisplayedStep = this.CurrentTutorialStep;
				this.AdvanceStep(1);
			}
			break;
		case 2:
			break;
		}
	}
}
