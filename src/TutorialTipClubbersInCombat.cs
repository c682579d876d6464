/// <summary>
/// A one-off tip for the evil pirate camp. After step 0, Run shows the TIP_CLUBBER_FIRST guide once
/// while the player is in that camp and advances when its dismiss button is clicked. IsComplete
/// returns true in every case, and a ready higher-priority tutorial aborts it.
/// </summary>
public class TutorialTipClubbersInCombat : TutorialBase
{
	public override int GetPriority()
	{
		return 100;
	}

	public override bool IsComplete()
	{
		return true;
	}

	public override void PrepareFirstRun()
	{
		this.StartDelay = 0.5f;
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
			// Outside the camp, step 1 does nothing, so the tip waits until the player is there.
			if (TutorialsManager.Instance.InEvilPirateCamp())
			{
				this.toCheckAdvancement.Clear();
				this.toCheckAdvancement.element = eHLElement.GUIDE_DISMISSED_BUTTON;
				if (TutorialsManager.Instance.IsElementClicked(ref this.toCheckAdvancement))
				{
					this.AdvanceStep(1);
				}
				else if (this.CurrentDisplayedStep < this.CurrentTutorialStep)
				{
					TutorialsManager.Instance.ShowTutorialGuide("TIP_CLUBBER_FIRST", false, null, false);
					this.CurrentDisplayedStep = this.CurrentTutorialStep;
				}
			}
			break;
		}
	}
}
