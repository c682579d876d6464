/*
 * The last stage of the first-time tutorial, stepped by Run, which dispatches on
 * CurrentTutorialStep. It can start only in the player's stronghold, with no in-game panel open,
 * and after FTUE_Reward is complete. PrepareFirstRun resets the step, sets up the HUD and creates
 * any of three default buildings not yet constructed. The steps then show a reminder bubble,
 * highlight Show Me How until its panel opens, and highlight its close control until the panel
 * closes. OnComplete restores the HUD and sets tutorial progress.
 */
using UnityEngine;
using DeltaDNA;

public class FTUE_End : TutorialBase
{
    /// <summary>
    /// The values are the step numbers held in CurrentTutorialStep; IsComplete treats any step
    /// above END as finished.
    /// </summary>
    private enum BasicTutorialSteps
    {
        SHOW_REMINDER = 0,
        CLICK_SHOW_ME_HOW = 1,
        END = 2
    }

    public FTUE_End() { }
    public override int GetPriority() { return 10995; }
    public override TutorialsManager.Tutorial GetTutorialType()
    {
        return TutorialsManager.Tutorial.FTUE_End;
    }
    
    public override bool IsReadyToStart()
    {
        // Returns false until all four singletons exist; the checks below dereference
        // TutorialsManager and GUIManager.
        if (TutorialsManager.Instance == null || GUIManager.Instance == null 
            || UnitManager.Instance == null || BattleControl.Instance == null)
        {
            return false;
        }
        
        if (TutorialsManager.Instance.InPlayerStronghold() == false)
        {
            return false;
        }
        
        // Any open in-game panel holds off the start, so the tutorial waits until the player has
        // closed every panel.
        if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.NONE)
        {
            return false;
        }

        if (!TutorialsManager.Instance.IsTutorialComplete(TutorialsManager.Tutorial.FTUE_Reward))
        {
            return false;
        }
        
        return true;
    }

    public override bool IsComplete()
    {
        // Step 2 (END) is still running, so it does not count as complete; only a step past it,
        // reached when TheEnd calls AdvanceStep, returns true.
        if (CurrentTutorialStep > (int) BasicTutorialSteps.END)
        {
            return true;
        }
        
        return false;
    }
    
    public override void PrepareFirstRun()
    {
        ShouldAbort = false;
        CurrentTutorialStep = 0;
        
        // Everything is unlocked, then the player name element is locked and hidden for the rest
        // of this tutorial; OnComplete passes HasPlayerName for it instead.
        HUDElement.UnlockAll();
        HUDElement.Lock(eHUDElement.PLAYER_NAME, true);
        HUDElement.ShowHud();
        HUDElement.HideElement(eHUDElement.PLAYER_NAME);
        
        // Each building type is created only when it is not already constructed, so running this
        // again adds no duplicates.
        if (!TutorialsManager.Instance.IsBuildingConstructed(eBuildingType.GOLD_STORAGE))
        {
            var building = BuildingManager.Instance.CreateDefaultBuilding(BuildingManager.GetCorrectBuildingType(eBuildingType.GOLD_STORAGE), false, false, true, true);
        }
        if (!TutorialsManager.Instance.IsBuildingConstructed(eBuildingType.RIFLE_TOWER))
        {
            var building = BuildingManager.Instance.CreateDefaultBuilding(BuildingManager.GetCorrectBuildingType(eBuildingType.RIFLE_TOWER), false, false, true, true);
        }
        if (!TutorialsManager.Instance.IsBuildingConstructed(eBuildingType.BLACKSMITH))
        {
            var building = BuildingManager.Instance.CreateDefaultBuilding(BuildingManager.GetCorrectBuildingType(eBuildingType.BLACKSMITH), false, false, true, true);
        }
    }

    public override void OnComplete()
    {
        Debug.Log("Main tutorial ended!");
        
        HUDElement.UnlockAll();
        HUDElement.Unlock(eHUDElement.PLAYER_NAME, DeltaDNA.Singleton<GameManager>.Instance.HasPlayerName);
        HUDElement.ShowHud();
        HUDElement.ShowElement(eHUDElement.PLAYER_NAME, DeltaDNA.Singleton<GameManager>.Instance.HasPlayerName);
        
        if (TutorialProgress.instance)
        {
            TutorialProgress.instance.Set(5);
        }
    }

    public override void Run()
    {
        // The abort check comes before the wait check, so it runs on every call, even while
        // WaitForRun holds back the step logic.
        CheckForAbort();
        if (WaitForRun() == true)
        {
            return;
        }

        switch (CurrentTutorialStep)
        {
            case (int) BasicTutorialSteps.SHOW_REMINDER: ShowReminder(); break;
            case (int) BasicTutorialSteps.CLICK_SHOW_ME_HOW: ClickShowMeHow(); break;
            case (int) BasicTutorialSteps.END: TheEnd(); break;
        }
    }
    
    /// <summary>
    /// This method never advances the step itself. The mission event, button unlock and highlight
    /// happen only when ShowSpeechBubble returns SHOW_BUBBLE.
    /// </summary>
    private void ShowReminder()
    {
        PirateEventCreator.FirstTimeExperience(FTUE_PiratezEventStep.END);
        
        var text = (DeltaDNA.Singleton<GameManager>.Instance.Faction == Faction.HUMANS ? "HUMAN_TUTORIAL_19" : "ALIEN_TUTORIAL_19");
        var ret = ShowSpeechBubble(text, false, null, TutorialGuideBase.GetFactionTutorialType(), false);
        if (ret == SpeechResult.SHOW_BUBBLE)
        {
            var eventMessage = (DeltaDNA.Singleton<GameManager>.Instance.Faction == Faction.ALIENS ? "640_FTUE_ALIENS_QUEEN_MISSIONS" : "640_FTUE_HUMAN_WHITMORE_MISSIONS");
            PirateEventCreator.RecordFTUE(eventMessage);
            
            HUDElement.Unlock(eHUDElement.SHOW_ME_HOW, true);
            HUDElement.ShowElement(eHUDElement.SHOW_ME_HOW, true);
            
            toHighlight.Clear();
            toHighlight.element = eHLElement.SHOW_ME_HOW;
            TutorialsManager.Instance.HighlightElement(ref toHighlight, true);
        }
    }
    
    private void ClickShowMeHow()
    {
        // The guard makes the analytics event and highlight run once for this step, while the
        // panel check below runs on every call.
        if (CurrentDisplayedStep < CurrentTutorialStep)
        {
            var eventMessage = ((DeltaDNA.Singleton<GameManager>.Instance.Faction == Faction.ALIENS) ? "650_FTUE_ALIENS_MISSIONS" : "650_FTUE_HUMAN_MISSIONS");
            PirateEventCreator.RecordFTUE(eventMessage);
            
            CurrentDisplayedStep = CurrentTutorialStep;
            toHighlight.Clear();
            toHighlight.element = eHLElement.SHOW_ME_HOW;
            TutorialsManager.Instance.HighlightElement(ref toHighlight, true);
        }
        
        // Advances only once the Show Me How panel is the open in-game panel.
        if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.SHOW_ME_HOW)
        {
            AdvanceStep(1);
        }
    }

    private void TheEnd()
    {
        if (CurrentDisplayedStep < CurrentTutorialStep)
        {
            CurrentDisplayedStep = CurrentTutorialStep;
            toHighlight.Clear();
            toHighlight.element = eHLElement.CLOSE_SHOW_ME_HOW;
            TutorialsManager.Instance.HighlightElement(ref toHighlight, true);
        }
        
        // This is the opposite test to ClickShowMeHow: it advances once that panel is no longer
        // open. The step then moves past END, so IsComplete returns true.
        if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.SHOW_ME_HOW)
        {
            AdvanceStep(1);
        }
    }
}
