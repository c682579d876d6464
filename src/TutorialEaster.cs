/// <summary>
/// Runs the Easter greeting as a TutorialBase tutorial. IsReadyToStart allows it only when all of
/// these hold: the Easter event is running, the player is in their stronghold, no main tutorials
/// remain, a SPECIAL_SHOP building exists, it is not yet complete, and no in-game panel is open.
/// Run is called repeatedly; it checks for abort, waits until AllowRunFromTime, then steps through
/// three guide messages, each shown once and advanced when the guide's dismiss button is clicked.
/// IsComplete reports done once both the tutorial step and the displayed step reach 4.
/// </summary>
public class TutorialEaster : TutorialBase
{
    public override int GetPriority()
    {
        // Passed to IsHigherPriorityReadyToStart in CheckForAbort; the St Patrick tutorial returns
        // the same value.
        return(8998);
    }

    public override TutorialsManager.Tutorial GetTutorialType()
    {
        return(TutorialsManager.Tutorial.Easter);
    }

    public override bool IsReadyToStart()
    {
        if (TutorialsManager.Instance == null || GUIManager.Instance == null || BuildingManager.Instance == null)
            return(false);

        if (!DeltaDNA.Singleton<GameManager>.Instance.isEventRunning || (DeltaDNA.Singleton<GameManager>.Instance.currentEvent != eEventType.EASTER))
            return(false);

        if (!TutorialsManager.Instance.InPlayerStronghold())
            return(false);

        if (TutorialsManager.Instance.AnyMainTutorialsLeftToDo())
            return(false);

        bool foundit = false;
        // Becomes true if any building is SPECIAL_SHOP; the loop keeps going after a match.
        foreach (Building building in Building.AllInstances)
        {
            if (building.buildingType == eBuildingType.SPECIAL_SHOP)
                foundit = true;
        }

        if (!foundit)
            return(false);

        if (TutorialsManager.Instance.IsTutorialComplete(TutorialsManager.Tutorial.Easter))
            return(false);

        // Requires that no in-game panel is open at the moment of starting.
        if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.NONE)
            return(true);

        return(false);
    }

    public override bool IsComplete()
    {
        // Needs both counters at 4 or more: step 4 is reached after the third dismissal, and case
        // 4 in Run then raises CurrentDisplayedStep to match.
        if (!TutorialsManager.Instance.InPlayerStronghold() || ((CurrentTutorialStep < 4) || (CurrentDisplayedStep < 4)))
            return(false);

        return(true);
    }

    public override void PrepareFirstRun()
    {
        StartDelay = 0.2f;
        StartTime = UnityEngine.Time.time;
        ShouldAbort = false;
        CurrentTutorialStep = 0;
    }

    public override void CheckForAbort()
    {
        // Only raises the ShouldAbort flag, when the player leaves the stronghold or a
        // higher-priority tutorial is ready, rather than calling Abort.
        if (!TutorialsManager.Instance.InPlayerStronghold())
            ShouldAbort = true;

        if (TutorialsManager.Instance.IsHigherPriorityReadyToStart(GetPriority()))
            ShouldAbort = true;
    }

    public override void Run()
    {
        CheckForAbort();

        // Before AllowRunFromTime no step runs, though the abort check above has already run.
        if (UnityEngine.Time.time < AllowRunFromTime)
            return;

        switch (CurrentTutorialStep)
        {
            // Step 0 moves straight to step 1 on the first allowed run.
            case 0:
                AdvanceStep(1);
                break;

            // Steps 1 to 3 share one pattern: a dismiss click advances, leaving the stronghold
            // backs up one step, and otherwise the guide is shown once. For example, at step 1
            // with displayed step 0, greeting 1 is shown and the displayed step becomes 1. Later
            // calls do nothing until the click moves to step 2, where 1 < 2 shows greeting 2.
            case 1:
                toCheckAdvancement.Clear();
                toCheckAdvancement.element = eHLElement.GUIDE_DISMISSED_BUTTON;
                if (TutorialsManager.Instance.IsElementClicked(ref toCheckAdvancement))
                    AdvanceStep(1);
                else if (!TutorialsManager.Instance.InPlayerStronghold())
                    BacktrackStep(1);
                else if (CurrentDisplayedStep < CurrentTutorialStep)
                {
                    TutorialsManager.Instance.ShowTutorialGuide(eTutorialGuide.EVENT, "EASTER_GREETINGS_1", true, "vo_butler_oui_03", false);
                    CurrentDisplayedStep = CurrentTutorialStep;
                }
                break;

            case 2:
                toCheckAdvancement.Clear();
                toCheckAdvancement.element = eHLElement.GUIDE_DISMISSED_BUTTON;
                if (TutorialsManager.Instance.IsElementClicked(ref toCheckAdvancement))
                    AdvanceStep(1);
                else if (!TutorialsManager.Instance.InPlayerStronghold())
                    BacktrackStep(1);
                else if (CurrentDisplayedStep < CurrentTutorialStep)
                {
                    TutorialsManager.Instance.ShowTutorialGuide(eTutorialGuide.EVENT, "EASTER_GREETINGS_2", true, "vo_butler_oui_03", false);
                    CurrentDisplayedStep = CurrentTutorialStep;
                }
                break;

            case 3:
                toCheckAdvancement.Clear();
                toCheckAdvancement.element = eHLElement.GUIDE_DISMISSED_BUTTON;
                if (TutorialsManager.Instance.IsElementClicked(ref toCheckAdvancement))
                    AdvanceStep(1);
                else if (!TutorialsManager.Instance.InPlayerStronghold())
                    BacktrackStep(1);
                else if (CurrentDisplayedStep < CurrentTutorialStep)
                {
                    // Unlike steps 1 and 2, this last greeting passes false as the third argument.
                    TutorialsManager.Instance.ShowTutorialGuide(eTutorialGuide.EVENT, "EASTER_GREETINGS_3", false, "vo_butler_oui_03", false);
                    CurrentDisplayedStep = CurrentTutorialStep;
                }
                break;

            // The final step only brings CurrentDisplayedStep up to 4 so that IsComplete can
            // return true.
            case 4:
                if (CurrentDisplayedStep < CurrentTutorialStep)
                    CurrentDisplayedStep = CurrentTutorialStep;
                break;
        }
    }
}
