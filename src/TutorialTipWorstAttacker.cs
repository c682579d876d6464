using UnityEngine;



/// <summary>
/// Tip shown after seven or more failed attacks in a row, until the mansion is upgraded to level 5.
/// </summary>
public class TutorialTipWorstAttacker : TutorialBase
{
		
	public TutorialTipWorstAttacker():
	base()
	{
	}
	
	public override int GetPriority()
	{
		// One below the five-loss tips.
		return 7998;
	}
	
	public override TutorialsManager.Tutorial GetTutorialType()
	{
		return TutorialsManager.Tutorial.TipWorstAttacker;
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
		
		// Once the mansion is upgraded to level 5 this tip is never offered.
		if(TutorialsManager.Instance.IsBuildingUpgraded(eBuildingType.MANSION, 5))
		{
			return false;
		}	
		// Seven or more counts, so a player at seven also meets the five-loss attack tip's
		// condition.
		if(DeltaDNA.Singleton<GameManager>.Instance.FailedAttacksInRow >= 7)
		{
			return true;
		}
		return false;
	}
	
	public override bool IsComplete()
	{
		
		// Needs step 2 reached and displayed, and the player still in the stronghold.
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
	
	/// <summary>
	/// Only priority can abort it; open panels do not, unlike the defence tips.
	/// </summary>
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
			//wait till the player has entered his stronghold, then show the guide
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
						TutorialsManager.Instance.ShowTutorialGuide("TIP_SEVEN_ATTACK_LOSSES");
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
