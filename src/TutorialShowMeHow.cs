/*
 * Tutorial that points the player to the Show Me How HUD button in their stronghold once the
 * tavern tutorial is done. `IsReadyToStart` waits for a quiet moment with no in-game panel open.
 * `Run` shows a guide, unlocks and highlights the button, and finishes after the guide is
 * dismissed. `IsComplete` needs step 2 both reached and displayed while the player is in the
 * stronghold.
 */
using UnityEngine;


public class TutorialShowMeHow : TutorialBase
{

    public TutorialShowMeHow() : base()
    {

    }

    public override int GetPriority() 
    {
        return 9000;
    }

    public override TutorialsManager.Tutorial GetTutorialType()
    {
        return TutorialsManager.Tutorial.ShowMeHow;
    }

    /// <summary>
    /// Needs both managers, the player's stronghold, base building ready, no in-game panel open and
    /// the tavern tutorial complete. Each check that fails returns false.
    /// </summary>
    public override bool IsReadyToStart()
    {
        if (TutorialsManager.Instance == null || GUIManager.Instance == null)
        {
            return false;
        }

        if (!TutorialsManager.Instance.InPlayerStronghold() || !TutorialsManager.Instance.ReadyToStartBuildingBase())
        {
            return false;
        }

        if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.NONE)
        {
            return false;
        }

        if (TutorialsManager.Instance.IsTutorialComplete(TutorialsManager.Tutorial.ConstructingTavern))
        {
            return true;
        }

        return false;
    }
    public override bool IsComplete()
    {
        if (TutorialsManager.Instance == null)
        {
            return false;
        }
        // Requires both counters at 2, so completion comes only after step 2 has run once. Outside
        // the stronghold this returns false even at step 2.
        if (TutorialsManager.Instance.InPlayerStronghold() && CurrentTutorialStep >= 2 && CurrentDisplayedStep >= 2)
        {
            return true;
        }

        return false;
    }

    public override void PrepareFirstRun()
    {
        StartDelay = 0.0f;
        StartTime = Time.time;
        ShouldAbort = false;
        CurrentTutorialStep = 0;
    }

    public override void Run()
    {
        CheckForAbort();

        switch (CurrentTutorialStep)
        {
            case 0:
                {
                    AdvanceStep(1);
                }
                break;
        


            case 1:      

                toCheckAdvancement.Clear();
                toCheckAdvancement.element = eHLElement.GUIDE_DISMISSED_BUTTON;

                if (TutorialsManager.Instance.IsElementClicked(ref toCheckAdvancement))
                {
                    AdvanceStep(1);
                }

                else if(!TutorialsManager.Instance.InPlayerStronghold())
                {
                    BacktrackStep(1);
                }

                else if (CurrentDisplayedStep < CurrentTutorialStep)
                {
                    TutorialsManager.Instance.ShowTutorialGuide("TUTORIAL_STORY_20", true);

                    // The button is unlocked and shown before it is highlighted, so the highlight
                    // has a visible target.
                    HUDElement.Unlock(eHUDElement.SHOW_ME_HOW, true);
                    HUDElement.ShowElement(eHUDElement.SHOW_ME_HOW, true);

                    toHighlight.Clear();
                    toHighlight.element = eHLElement.SHOW_ME_HOW;
                    TutorialsManager.Instance.HighlightElement(ref toHighlight, true);

                    CurrentDisplayedStep = CurrentTutorialStep;
                }
                break;

            case 2:
                // Only records step 2 as displayed, which is the last condition `IsComplete` waits
                // for.
                if (CurrentDisplayedStep < CurrentTutorialStep)
                {
                    CurrentDisplayedStep = CurrentTutorialStep;
                }
                break;
        }
    }



    public override void OnComplete()
    {
        // Also unlocks and shows the Show Me How button on completion.
        PirateEventCreator.FirstTimeExperience( 49 );
		HUDElement.Unlock(eHUDElement.SHOW_ME_HOW, true);
        HUDElement.ShowElement(eHUDElement.SHOW_ME_HOW, true);

    }
}
