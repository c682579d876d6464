/*
 * Tutorial step machine for the raid on the evil pirate camp. It teaches the player to plan a
 * squad of scallywags and deploy it near a rifle tower. `PrepareFirstRun` gives the player ten
 * scallywags, and each `Run` call first checks for abort and then handles the current step. Steps
 * advance on guide dismissal, on the planned unit count and on deployed squads, and step 3 falls
 * back to step 2 when the plan drops below the required count. `AllowSpawning` blocks deployment
 * until the squad step is met.
 */
using UnityEngine;


public class TutorialRifleTower : TutorialBase
{


    /// <summary>
    /// Threshold used by both `AllowSpawning` and steps 2 and 3.
    /// </summary>
    int requiredScallywags = 10;

    public TutorialRifleTower() : base()
    {

    }

    public override int GetPriority()
    {
        return 9000;
    }

    public override bool AllowBulletTime()
    {
        return false;
    }

    //------------------------------------------
    // Methods:
    
    public override bool IsComplete()
    {
        // Always reports complete, so completion is not gated by the step reached.
        return true;
    }

    public override void PrepareFirstRun()
    {
        StartDelay = 0.0f;
        StartTime = Time.time;
        ShouldAbort = false;
        CurrentTutorialStep = 0;

        if (RaidManager.Instance != null)
        {
            RaidManager.Instance.IncColonyTries();
        }


        // Grants ten scallywags, the same count as `requiredScallywags`, so the step 2 requirement
        // can be met.
        UnitManager.Instance.CheatUnit(UnitTypes.SCALLYWAG, 10, true);
    }

    public override void CheckForAbort()
    {
        // Aborts when the player is no longer in the evil pirate camp or has retreated from the
        // raid. Both checks run, so a single call can abort twice.
        if (!TutorialsManager.Instance.InEvilPirateCamp())
        {
            this.Abort();
            GUIManager.Instance.HideReminderMessage();
        }

        if (RaidManager.Instance.Retreated == true)
        {
            this.Abort();
            GUIManager.Instance.HideReminderMessage();
        }

    }

    public override bool AllowSpawning()
    {
		// Spawning is blocked in steps 0 and 1. In step 2 it is blocked while fewer than 10 units
		// are planned, and from step 3 on it is always allowed.
		if (CurrentTutorialStep < 2)
		{
			return false;
		}

		if (CurrentTutorialStep == 2 && SquadBuilder.UnitCountInPlans() < requiredScallywags)
        {
            return false;
        }

        return true;
    }

    public override void Run()
    {

        CheckForAbort();

        switch(CurrentTutorialStep)
        {
			//*********************
			//Start Raid
			//*********************
			case 0:				
			{
				AdvanceStep(1);
			}
			break;
			
			
			//*********************
			//Check dialog advancement for attack greeting
			//*********************
			case 1:
			{
				toCheckAdvancement.Clear();
				toCheckAdvancement.element = eHLElement.GUIDE_DISMISSED_BUTTON;
				
				if (TutorialsManager.Instance.IsElementClicked(ref toCheckAdvancement))
				{
					AdvanceStep(1);
				}
				else
				{
					//Display Dialog and animate the guide into the right part of the screen
					if (CurrentDisplayedStep < CurrentTutorialStep)
					{
                        // The guide text key differs by faction, and the animation is the same for
                        // both.
                        if (DeltaDNA.Singleton<GameManager>.Instance.Faction == Faction.HUMANS)
                        {
                            TutorialsManager.Instance.ShowTutorialGuide("TUTORIAL_MORTUGA_1", false, "victory_cheering");
                        }
                        else
                        {
                            TutorialsManager.Instance.ShowTutorialGuide("TUTORIAL_MORTUGA_1_ALIEN", false, "victory_cheering");	
                        }
						
						CurrentDisplayedStep = CurrentTutorialStep;
					}
				}
			}
			break;
			
			
			//*********************
			//Get scallywags
			//*********************			
			case 2:
			{
				// Either ten planned scallywags or an already deployed squad moves the tutorial
				// on.
				if (SquadBuilder.UnitCountInPlans() >= requiredScallywags || SquadManager.Instance.GetSquadCount() > 0)
				{
					GUIManager.Instance.HideReminderMessage();
					AdvanceStep(1);	
				}
				else
				{
					if (CurrentDisplayedStep < CurrentTutorialStep)
					{
						string message = Language.Get("TUTORIAL_MORTUGA_2", "Tutorial");
						GUIManager.Instance.ShowReminderMessage(message, 0, -210);
						
						//Highlight Squad card when carddeck has opened
						toHighlight.Clear();
						toHighlight.element = eHLElement.CARD;
						toHighlight.cardName = eCardName.SQUAD1;
						toHighlight.cardType = eCardType.UNIT;
						TutorialsManager.Instance.HighlightElement(ref toHighlight, true);
						
						CurrentDisplayedStep = CurrentTutorialStep;
					}
				}
			}
			break;
			
			
			case 3:
			{
				if (SquadManager.Instance.GetSquadCount() > 0)
				{
					GUIManager.Instance.HideReminderMessage();
					AdvanceStep(1);	
				}
				else if (SquadManager.Instance.GetSquadCount() <= 0 && SquadBuilder.UnitCountInPlans() < requiredScallywags)
                {
					GUIManager.Instance.HideReminderMessage();
					BacktrackStep(1);	
				}
				else
				{
					if (CurrentDisplayedStep < CurrentTutorialStep)
					{
						//Highlight the rifle tower
						toHighlight.Clear();

                        toHighlight.element = eHLElement.BUILDING;
						toHighlight.buildingType = eBuildingType.RIFLE_TOWER;
						
						TutorialsManager.Instance.HighlightElement(ref toHighlight, true);
						
                        string message = Language.Get("TUTORIAL_BATTLE_7", "Tutorial");
						GUIManager.Instance.ShowReminderMessage(message, 0, -210);
						
						CurrentDisplayedStep = CurrentTutorialStep;
					}
				}
			}
			break;
			
			//*********************
			//Wait for their first deployment
			//*********************			
			case 4:
			{
				// Last step: it only hides the reminder once and never advances.
				if (CurrentDisplayedStep < CurrentTutorialStep)
				{
					GUIManager.Instance.HideReminderMessage();
					
					CurrentDisplayedStep = CurrentTutorialStep;
				}
			}
			break;
		}
    }

    public override void OnComplete()
    {
        base.OnComplete();

    }


}
