/*
 * A tutorial step machine, driven by repeated Run calls, that waits for the player's stronghold
 * and then for a click on the regrow-forest element. It then shows the TIP_REGROW_FOREST guide
 * until that guide is dismissed. IsReadyToStart gates the start, CheckForAbort runs at the top of
 * every Run, and IsComplete turns true once step 4 has been both reached and marked displayed.
 * Run's cases move forward with AdvanceStep and fall back with BacktrackStep. CurrentDisplayedStep
 * lags behind CurrentTutorialStep until a step's one-time work has been done.
 */
using UnityEngine;

public class TutorialTipRegrowForest: TutorialBase
{
		
	public TutorialTipRegrowForest():
	base()
	{
	}
	
	public override int GetPriority()
	{
		return 4;
	}

	public override TutorialsManager.Tutorial GetTutorialType()
	{
		return TutorialsManager.Tutorial.TipRegrowForest;
	}
	
	
	public override bool IsReadyToStart()
	{
		//check that we've satisfied the conditions
		if(TutorialsManager.Instance == null || GUIManager.Instance == null || BuildingManager.Instance == null)	
		{
			return false;
		}
		if(!TutorialsManager.Instance.InPlayerStronghold())
		{
			return false;
		}
		
		if(GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.NONE)
		{
			return false;
		}
		
		if(TutorialsManager.Instance.IsTutorialComplete(TutorialsManager.Tutorial.TipRegrowForest))
		{
			return false;
		}
		
		// Needs at least two unblocked grid cells, so a count of 1 or 0 keeps the tutorial from
		// starting.
		if(BlockerManager.Instance.UnblockedGridCount() < 2)
		{
			return false;
		}
		return true;
	}
	
	public override bool IsComplete()
	{
		if(TutorialsManager.Instance == null)
		{
			return false;
		}
		
		// Both counters must reach 4. The dismissal in step 3 only advances CurrentTutorialStep,
		// and the next Run's case 4 copies it into CurrentDisplayedStep, so completion is reported
		// from that later Run onward.
		if(CurrentTutorialStep >= 4 && CurrentDisplayedStep >= 4)
		{
			return true;
		}
		return false;
	}
	
	public override void PrepareFirstRun()
	{
		StartDelay = 1.0f;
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
		// Run does nothing before AllowRunFromTime, but the CheckForAbort call above still runs on
		// every call during the wait.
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
				//wait till the player has entered his stronghold
				if(TutorialsManager.Instance.InPlayerStronghold())
				{
					AdvanceStep(1);

				}
				break;
			}
			
			
			//---STEP 2-----------------------------------------------------------------------
			case 2:
			{
				if(TutorialsManager.Instance.InPlayerStronghold())
				{
					toCheckAdvancement.Clear();
					toCheckAdvancement.element = eHLElement.REGROW_FOREST;
				
					if(TutorialsManager.Instance.IsElementClicked(ref toCheckAdvancement))
					{
						AdvanceStep(1);
					}					
					//player backtracked out
					else if(!TutorialsManager.Instance.InPlayerStronghold())
					{
						BacktrackStep(1);
					}
				}
				break;
			}	
			

			//---STEP 3-----------------------------------------------------------------------
			case 3:
			{
				if(!TutorialsManager.Instance.InPlayerStronghold())
				{
					// Leaving the stronghold while the guide step is active returns to step 2,
					// which waits for the regrow-forest click again.
					BacktrackStep(1);
				}
				else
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
						TutorialsManager.Instance.ShowTutorialGuide("TIP_REGROW_FOREST");
						
						CurrentDisplayedStep = CurrentTutorialStep;
					}
				}
				break;
			}
			
			
			case 4:
			{
				// Marking step 4 as displayed is what lets IsComplete return true.
				CurrentDisplayedStep = CurrentTutorialStep;
				break;
			}
		}
	}

}
