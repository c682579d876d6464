using UnityEngine;

/// <summary>
/// One-message tip shown in the stronghold; finishing it unlocks and shows the switch and
/// consumables HUD elements.
/// </summary>
public class TutorialTipMadAlchemistFirstTime : TutorialBase
{
	
	public TutorialTipMadAlchemistFirstTime():
	base()
	{
	}
	
	public override int GetPriority()
	{
		// Priority 10; this is the only abort check, so leaving the stronghold just pauses step 1.
		return 10;
	}
	
	/// <summary>
	/// Always true; the base class decides when this tip is over.
	/// </summary>
	public override bool IsComplete()
	{
		//if the tutorial isn't already complete but it isn't ready to start, it means it isn't going to
		//so it has been completed
		return true;
	}
	
	public override void PrepareFirstRun()
	{
		StartDelay = 0.0f;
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
		//just gets the tutorial started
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
				//wait till the player has entered his stronghold, then show the guide
				if(TutorialsManager.Instance.InPlayerStronghold())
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
						TutorialsManager.Instance.ShowTutorialGuide("TIP_MAD_ALCHEMIST_01");
						CurrentDisplayedStep = CurrentTutorialStep;
					}
				}
				break;
			}
		}	
	}

	/// <summary>
	/// Runs when the tip completes, so both HUD elements are unlocked and then made visible
	/// together.
	/// </summary>
	public override void OnComplete()
	{
		//make sure the switch and consumables are turned on now
		HUDElement.Unlock(eHUDElement.SWITCH, true);
		HUDElement.Unlock(eHUDElement.CONSUMABLES, true);
		HUDElement.ShowElement(eHUDElement.SWITCH, true);
		HUDElement.ShowElement(eHUDElement.CONSUMABLES, true);
	}
}
