/*
 * Tip tutorial about base immunity. It starts in the player's stronghold after the first-time
 * tutorial has ended and once the shield has run out. `Run` waits for the start delay, then makes
 * every building look destroyed, shows a faction-specific speech bubble, restores the buildings
 * and shows a second bubble. It then highlights the battle button and completes at step 5, when
 * the squad selection screen opens. While `m_isWaitingOnBattle` is false, every building, hiring,
 * shop and spawning action this class overrides is refused.
 */
using UnityEngine;
using System.Collections.Generic;


public class TutorialTipImmunity : TutorialBase
{


    /// <summary>
    /// Returned by all the Allow overrides below. It is set to true when the player reaches the
    /// evil pirate camp and back to false when they return.
    /// </summary>
    private		bool		m_isWaitingOnBattle = false;


    public TutorialTipImmunity() : base()
    {

    }

    public override int GetPriority()
    {
        return 10;
    }

    public override TutorialsManager.Tutorial GetTutorialType()
    {
        return TutorialsManager.Tutorial.TipImmunity;
    }

    public override bool IsReadyToStart()
    {
        if (TutorialsManager.Instance == null || GUIManager.Instance == null || UnitManager.Instance == null)
        {
            return false;
        }


        //We need to figure out if the other tutorials are done. This is a priority tutorial

        if (!TutorialsManager.Instance.IsTutorialComplete(TutorialsManager.Tutorial.FTUE_End))
        {
            return false;
        }

        // Never restarts once it has been recorded as complete.
        if (TutorialsManager.Instance.IsTutorialComplete(TutorialsManager.Tutorial.TipImmunity))
        {
            return false;
        }

        // Doesn't start while the shield end time is still later than the network time.
        if (GameManager.Instance.ShieldEnd > NetworkManager.Now)
        {
            return false;
        }

        if (!TutorialsManager.Instance.InPlayerStronghold())
        {
            return false;
        }

        return true;

    }

    public override bool AllowBuildingRadialMenu(Building building)
    {
        return m_isWaitingOnBattle;
    }

    public override bool AllowConstruction(eBuildingType building, int level)
    {
        return m_isWaitingOnBattle;
    }

    public override bool AllowBuildingDestroying(Building building)
    {
        return m_isWaitingOnBattle;
    }

    public override bool AllowUnitHiring(UnitTypes type)
    {
        return m_isWaitingOnBattle;
    }

    public override bool AllowSpawning()
    {
        return m_isWaitingOnBattle;
    }

    public override bool AllowBulletTime()
    {
        return false;
    }

    public override bool AllowBuildingShopCategory(eBuildingShopCategory category)
    {
        return m_isWaitingOnBattle;
    }

    public override bool IsComplete()
    {
        if (TutorialsManager.Instance == null || GameManager.Instance == null)
        {
            return false;
        }

		// Step 5 is reached when `HighlightBattle` sees the squad selection screen. The `Run`
		// switch has no case for it.
		if (CurrentTutorialStep >= 5)
        {
            return true;
        }

        return false;
    }

    public override void PrepareFirstRun()
    {
        // Delays the first step by one second. `Run` returns early until `AllowRunFromTime`.
        StartDelay = 1.0f;
        StartTime = Time.time;
        ShouldAbort = false;
        CurrentTutorialStep = 0;
    }

    public override void Run()
    {
        CheckForAbort();

        if (Time.time < AllowRunFromTime)
        {
            return;
        }

        switch (CurrentTutorialStep)
        {
        
            case 0:
                MakeRubble();
                break;
            case 1:
                Intro();
                break;
            case 2:
                UndoRubble();
                break;
			case 3:
				FixedBuildings();
				break;
			case 4:
				HighlightBattle();
				break;
        }

    }



    void MakeRubble()
    {

        // Calls `FakeDestroy` on every non-null building, then moves on in the same call.
        List<Building> allBuildings = Building.AllInstances;
        for(int i = 0; i < allBuildings.Count; i++)
        {
            if(allBuildings[i] != null)
            {
                allBuildings[i].FakeDestroy();
            }
        }

        AdvanceStep(1);
    }

    void Intro()
    {
        // Uses the alien text key unless the player's faction is `HUMANS`. The returned result is
        // not used.
        string msg = "ALIEN_TUTORIAL_IMMUNITY_01";

        if (GameManager.Instance.Faction == Faction.HUMANS)
        {
			msg = "HUMAN_TUTORIAL_IMMUNITY_01";
        }

        SpeechResult result = ShowSpeechBubble(msg, false, null, TutorialGuideBase.GetFactionTutorialType(), true);
    }

    void UndoRubble()
    {

        // Reverses `MakeRubble` on every non-null building and moves on at once.
        List<Building> allBuildings = Building.AllInstances;
        for (int i = 0; i < allBuildings.Count; i++)
        {
            if (allBuildings[i] != null)
            {
                allBuildings[i].UndoFakeDestroy();
            }
        }

        AdvanceStep(1);
    }

    void FixedBuildings()
    {
        string msg = "ALIEN_TUTORIAL_IMMUNITY_02";

        if (GameManager.Instance.Faction == Faction.HUMANS)
        {
            msg = "HUMAN_TUTORIAL_IMMUNITY_02";
        }

        SpeechResult result = ShowSpeechBubble(msg, false, null, TutorialGuideBase.GetFactionTutorialType(), true);
    }


	void HighlightBattle()
	{
		//Highlight the button for initiating battle
		if (CurrentDisplayedStep < CurrentTutorialStep)
		{
			CurrentDisplayedStep = CurrentTutorialStep;
			
			toHighlight.Clear();
			toHighlight.element = eHLElement.BATTLE_MENU_BUTTON;
			
			TutorialsManager.Instance.HighlightElement(ref toHighlight, true);
		}		
		else
		{
			//Now figure out if the squad selection screen has opened
			if( SquadSelectionScreen.instance != null )
			{
				AdvanceStep(1);	
			}
		}		
	}

	void EnterBattle()
	{
		// Highlights the card apply element once. It advances when the battle menu panel is open
		// or that element was clicked, and steps back one when the squad selection screen has
		// closed.
		if (CurrentDisplayedStep < CurrentTutorialStep)
		{
			CurrentDisplayedStep = CurrentTutorialStep;
			
			toHighlight.Clear();
			toHighlight.element = eHLElement.CARD_APPLY;
			
			TutorialsManager.Instance.HighlightElement(ref toHighlight, true);
		}		
		else
		{
			//Now figure out if they've clicked an attack button
			toCheckAdvancement.Clear();
			toCheckAdvancement.element = eHLElement.CARD_APPLY;
			
			if(GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.BATTLE_MENU || TutorialsManager.Instance.IsElementClicked(ref toCheckAdvancement))
			{
				AdvanceStep(1);
			}
			else
			{
				if( SquadSelectionScreen.instance == null )
				{
					BacktrackStep(1);
				}
			}
		}		
	}	
	
	void SelectMap()
	{
		// Advances when the map view is open. If the player has left the battle menu panel
		// instead, it steps back four.
		if (TutorialsManager.Instance.InMapView())
		{
			AdvanceStep(1);
		}
		else if (CurrentDisplayedStep < CurrentTutorialStep)
		{
			CurrentDisplayedStep = CurrentTutorialStep;
			
			toHighlight.Clear();
			toHighlight.element = eHLElement.MAP_BUTTON;
			
			TutorialsManager.Instance.HighlightElement(ref toHighlight, true);
		}
		else
		{
			if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.BATTLE_MENU)
			{
				BacktrackStep(4);
			}
		}		
	}
	
	void SelectLevel()
	{
		if (CurrentDisplayedStep < CurrentTutorialStep)
		{
			CurrentDisplayedStep = CurrentTutorialStep;
			
			toHighlight.Clear();
			// Highlights both the first evil pirate camp and the map attack button. Reaching the
			// camp lets the blocked actions through again before it advances.
			toHighlight.element = eHLElement.FIRST_EVIL_PIRATE_CAMP;			
			TutorialsManager.Instance.HighlightElement(ref toHighlight, true);
			
			toHighlight.Clear();
			toHighlight.element = eHLElement.MAP_MENU_ATTACK_BUTTON;			
			TutorialsManager.Instance.HighlightElement(ref toHighlight, true);
		}		
		else
		{
			if (TutorialsManager.Instance.InEvilPirateCamp())
			{
				m_isWaitingOnBattle = true;
				AdvanceStep(1);
			}
			else if (!TutorialsManager.Instance.InMapView())
			{
				BacktrackStep(1);
			}
		}		
	}

	void WaitForBattle()
	{
		if (TutorialsManager.Instance.InEvilPirateCamp())
		{
			m_isWaitingOnBattle = true;
			AdvanceStep(1);
		}
	}


	void OnReturn()
	{
		// Does nothing while the player is still in the evil pirate camp. Otherwise it blocks the
		// gated actions again and shows the third speech bubble.
		if (TutorialsManager.Instance.InEvilPirateCamp())
		{
			return;
		}

		m_isWaitingOnBattle = false;

		string msg = "ALIEN_TUTORIAL_IMMUNITY_03";
        
        if (GameManager.Instance.Faction == Faction.HUMANS)
        {
			msg = "HUMAN_TUTORIAL_IMMUNITY_03";
        }

        SpeechResult result = ShowSpeechBubble(msg, false, null, TutorialGuideBase.GetFactionTutorialType(), true);

    }

    public override void OnComplete()
    {

        base.OnComplete();

    }


}
