/*
 * Shows the TIP_FIVE_DEFENSE_LOSSES guide after five or more failed defences in a row. It starts
 * only while the player is in the stronghold with no in-game panel open and IsBuildingUpgraded for
 * the mansion at level 5 is false. Each Run first calls CheckForAbort, which aborts when a
 * higher-priority tutorial is ready or any in-game panel is open. The steps then go from 0, to 1
 * where it waits for the guide to be dismissed, to 2 where it marks itself displayed so IsComplete
 * can return true.
 */
using UnityEngine;




public class TutorialTipWorseDefender : TutorialBase
{
		
	public TutorialTipWorseDefender():
	base()
	{
	}
	
	public override int GetPriority()
	{
		return 7999;
	}
	
	public override TutorialsManager.Tutorial GetTutorialType()
	{
		return TutorialsManager.Tutorial.TipWorseDefender;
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
		
		if(TutorialsManager.Instance.IsBuildingUpgraded(eBuildingType.MANSION, 5))
		{
			return false;
		}	
		// With a streak of 4 this returns false and with 5 it returns true, unless the mansion
		// check above has already returned false.
		if(DeltaDNA.Singleton<GameManager>.Instance.FailedDefencesInRow >= 5)
		{
			return true;
		}
		return false;
	}
	
	public override bool IsComplete()
	{
		
		// Both counters reach 2 only after the dismissal in step 1 and a following Run in step 2;
		// outside the stronghold this stays false.
		if(TutorialsManager.Instance.InPlayerStronghold() && CurrentTutorialStep >= 2 && CurrentDisplayedStep >= 2)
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
		// This check applies on every Run, so an in-game panel that opens after the start aborts
		// the tutorial.
		if(GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.NONE)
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
						TutorialsManager.Instance.ShowTutorialGuide("TIP_FIVE_DEFENSE_LOSSES");
						CurrentDisplayedStep = CurrentTutorialStep;
					}
				}
				break;
			}
			
			case 2:
			{
				if(CurrentDisplayedStep < CurrentTutorialStep)
				{
					CurrentDisplayedStep = CurrentTutorialStep;
				}
			break;
			}
		}
	}
}
