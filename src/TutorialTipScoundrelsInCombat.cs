using UnityEngine;

/// <summary>
/// Faction-specific tip shown on first entering the pirate camp.
/// </summary>
public class TutorialTipScoundrelsInCombat : TutorialBase
{

	
	
	public TutorialTipScoundrelsInCombat():
	base()
	{
	}
	
	public override int GetPriority()
	{
		// Priority 100, so it can be aborted by any tip that IsHigherPriorityReadyToStart ranks
		// above it.
		return 100;
	}
	
	
	/// <summary>
	/// Always true; the base class decides when this tip is over.
	/// </summary>
	public override bool IsComplete()
	{
			return true;
	}
	
	public override void PrepareFirstRun()
	{
		// Half a second of delay after start before steps run.
		StartDelay = 0.5f;
		StartTime = Time.time;
		ShouldAbort = false;
		CurrentTutorialStep = 0;
	}
	

	
	public override void CheckForAbort()
	{
		if(TutorialsManager.Instance.IsHigherPriorityReadyToStart(GetPriority()))
		{
			Abort();
		}
	}
	
	public override void Run()
	{
		//---STEP 0-----------------------------------------------------------------------
		//first advance gets this tutorial going.
		CheckForAbort();
		if(Time.time < AllowRunFromTime)
			return;
					
		switch( CurrentTutorialStep)
		{
			case 0:
			{
				//tutorial is not yet ready to start
				AdvanceStep(1);
				break;
			}
			
			//---STEP 1-----------------------------------------------------------------------
			case 1:
			{
				//wait till the player has entered the pirate camp, then show the guide
				if(TutorialsManager.Instance.InEvilPirateCamp())
				{
					toCheckAdvancement.Clear();
					toCheckAdvancement.element = eHLElement.GUIDE_DISMISSED_BUTTON;
				
					if(TutorialsManager.Instance.IsElementClicked(ref toCheckAdvancement))
					{
						AdvanceStep(1);
					}
					//this check exists to make sure we only display the guide once
					//since we're updating the tutorial every frame
					else if(CurrentDisplayedStep < CurrentTutorialStep)
					{
						// The HUMANS faction gets one message; every other faction gets the alien
						// one.
						if(DeltaDNA.Singleton<GameManager>.Instance.Faction == Faction.HUMANS)
						{
							TutorialsManager.Instance.ShowTutorialGuide("TIP_SCOUNDREL_FIRST");
						}
						else
						{
							TutorialsManager.Instance.ShowTutorialGuide("TIP_SCOUNDREL_FIRST_ALIEN");
						}
						
						CurrentDisplayedStep = CurrentTutorialStep;
					}
				}
				break;
			}
		}
	}

}
