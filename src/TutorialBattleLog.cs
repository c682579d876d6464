/*
 * Runs a battle log tutorial that starts when the attack notice panel is up. It shows a
 * faction-specific guide, then highlights the revenge element while watching which panel is
 * current. It completes once the player is back in their stronghold with the step at 3 or more.
 */
using UnityEngine;

public class TutorialBattleLog : TutorialBase 
{
    public TutorialBattleLog() {}

    public override int GetPriority() { return 8000; }
    public override TutorialsManager.Tutorial GetTutorialType() { return TutorialsManager.Tutorial.BattleLog; }

    public override bool IsReadyToStart()
    {
        // Every check must pass: a valid age, both managers present and the attack notice panel
        // currently open.
        if (!GameDataManager.Instance.IsValidAge()) return false;
        if (TutorialsManager.Instance == null || GUIManager.Instance == null) return false;
        if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.ATTACK_NOTICE) return false;
        return true;
    }

    public override bool IsComplete()
    {
        if (TutorialsManager.Instance == null)
        {
            return false;
        }
        
        // Step 3 is reached after steps 0, 1 and 2 each advance once; the default case then idles
        // until the stronghold check passes.
        int step = 3;
        if (TutorialsManager.Instance.InPlayerStronghold() && CurrentTutorialStep >= step)
        {
            return true;
        }
        
        return false;
    }

    public override void PrepareFirstRun()
    {
        // StartDelay is set before StartTime, so AllowRunFromTime becomes Time.time plus 1 second.
        StartDelay = 1;
        StartTime = Time.time;
        ShouldAbort = false;
        CurrentTutorialStep = 0;
    }

    public override void Run()
    {
        CheckForAbort();
        if(Time.time < AllowRunFromTime) return;

        switch(CurrentTutorialStep)
        {
        // Shows the guide and advances in the same call, so this step has no separate display
        // branch.
        case 0:
            if(GameManager.Instance.Faction == Faction.HUMANS)
            {
                TutorialsManager.Instance.ShowTutorialGuide("HUMANS_BATTLE_LOG", false, null, true);
            }
            else
            {
                TutorialsManager.Instance.ShowTutorialGuide("ALIENS_BATTLE_LOG", false, null, true);
            }
            AdvanceStep();
            break;
        case 1:
            if(CurrentDisplayedStep < CurrentTutorialStep)
            {                
                toHighlight.Clear();
                toHighlight.element = eHLElement.BATTLE_LOG_Revenge;
                TutorialsManager.Instance.HighlightElement(ref toHighlight);
                CurrentDisplayedStep = CurrentTutorialStep;
            }
            // Advances as soon as the attack notice panel is no longer the current panel.
            if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.ATTACK_NOTICE)
            {
                AdvanceStep();
            }
            break;
        case 2:
            if (CurrentDisplayedStep < CurrentTutorialStep)
            {
                toHighlight.Clear();
                toHighlight.element = eHLElement.BATTLE_LOG_Revenge;
                TutorialsManager.Instance.HighlightElement(ref toHighlight);
                CurrentDisplayedStep = CurrentTutorialStep;
            }

            // Advances whenever the current panel isn't TOPLISTS, including on the very call that
            // first displays this step.
            if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.TOPLISTS)
            {
                AdvanceStep();
            }
            break;
        default:
            break;
        }
    }
}
