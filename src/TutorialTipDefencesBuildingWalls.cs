/// <summary>
/// Follows wall placement in the player stronghold, aborting when the player is outside it or a
/// higher-priority tutorial is ready. Step 1 waits for the place-building button. Step 2 shows the
/// walls guide and waits for a cancel or a dismiss, and step 3 only marks itself displayed. If two
/// or more WALL_CORNER pieces exist at step 0, completedOnGetGo lets both waiting steps pass
/// without clicks.
/// </summary>
public class TutorialTipDefencesBuildingWalls : TutorialBase
{
	/// <summary>
	/// Set only at step 0 and never cleared in this class; while true, steps 1 and 2 advance on
	/// their first pass.
	/// </summary>
	private bool completedOnGetGo;

	public override int GetPriority()
	{
		return 8998;
	}

	public override bool IsComplete()
	{
		return true;
	}

	public override void PrepareFirstRun()
	{
		this.StartDelay = 0.2f;
		this.StartTime = UnityEngine.Time.time;
		this.ShouldAbort = false;
		this.CurrentTutorialStep = 0;
	}

	public override void CheckForAbort()
	{
		if (!TutorialsManager.Instance.InPlayerStronghold())
		{
			this.Abort();
		}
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
			if (BuildingManager.Instance.GetAmountOfBuilding(eBuildingType.WALL_CORNER, true) >= 2)
			{
				this.completedOnGetGo = true;
			}
			this.AdvanceStep(1);
			break;
		case 1:
			this.toCheckAdvancement.Clear();
			this.toCheckAdvancement.element = eHLElement.PLACE_BUILDING_BUTTON;
			this.toCheckBackTrack.Clear();
			this.toCheckBackTrack.element = eHLElement.CANCEL_PLACING_BUTTON;
			if (TutorialsManager.Instance.IsElementClicked(ref this.toCheckAdvancement) || this.completedOnGetGo)
			{
				this.AdvanceStep(1);
			}
			else if (TutorialsManager.Instance.IsElementClicked(ref this.toCheckBackTrack) && !(BuildingManager.Instance.GetPlayerBuildingOfType(eBuildingType.WALL_CORNER) != null))
			{
				this.Abort();
			}
			else if (this.CurrentDisplayedStep < this.CurrentTutorialStep)
			{
				this.CurrentDisplayedStep = this.CurrentTutorialStep;
			}
			break;
		case 2:
			this.toCheckAdvancement.Clear();
			this.toCheckAdvancement.element = eHLElement.CANCEL_PLACING_BUTTON;
			this.toCheckBackTrack.Clear();
			this.toCheckBackTrack.element = eHLElement.GUIDE_DISMISSED_BUTTON;
			if (TutorialsManager.Instance.IsElementClicked(ref this.toCheckAdvancement) || TutorialsManager.Instance.IsElementClicked(ref this.toCheckBackTrack) || this.completedOnGetGo)
			{
				this.AdvanceStep(1);
			}
			else if (this.CurrentDisplayedStep < this.CurrentTutorialStep)
			{
				// After a backtrack into this step the guide is not shown again, but tutorial
				// hints are still removed.
				if (!this.BacktrackedStep)
				{
					TutorialsManager.Instance.ShowTutorialGuide("TIP_DEFENCES_BUILDING_WALLS_01", false, null, false);
				}
				GUIManager.Instance.RemoveTutorialHints();
				this.CurrentDisplayedStep = this.CurrentTutorialStep;
			}
			break;
		case 3:
			if (this.CurrentDisplayedStep < this.CurrentTutorialStep)
			{
				this.CurrentDisplayedStep = this.CurrentTutorialStep;
			}
			break;
		}
	}
}
