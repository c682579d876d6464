/// <summary>
/// Runs the St Patrick's greeting through TutorialBase with the same gates as the Easter tutorial,
/// but requires the ST_PATRICK event. It starts only when the event is running, the player is in
/// the stronghold, main tutorials are done, a SPECIAL_SHOP exists, it is not yet complete and no
/// panel is open. Run checks for abort, waits for AllowRunFromTime, then shows three guide messages
/// in turn, each advanced by the guide's dismiss button. Reaching step 4, with the displayed step
/// synced, makes IsComplete true.
/// </summary>
public class TutorialStPatrick : TutorialBase
{
    public override int GetPriority()
    {
        // Same priority as the Easter tutorial; CheckForAbort compares it against other ready
        // tutorials.
        return 8998;
    }

    public override TutorialsManager.Tutorial GetTutorialType()
    {
        return TutorialsManager.Tutorial.StPatrick;
    }

    public override bool IsReadyToStart()
    {
        if (TutorialsManager.Instance == null || GUIManager.Instance == null || BuildingManager.Instance == null)
            return false;

        if (!DeltaDNA.Singleton<GameManager>.Instance.isEventRunning || (DeltaDNA.Singleton<GameManager>.Instance.currentEvent != eEventType.ST_PATRICK))
            return false;

        if (!TutorialsManager.Instance.InPlayerStronghold())
            return false;

        if (TutorialsManager.Instance.AnyMainTutorialsLeftToDo())
            return false;

        bool foundit = false;
        // Any SPECIAL_SHOP building satisfies the check; the loop does not break early.
        foreach (Building building in Building.AllInstances)
        {
            if (building.buildingType == eBuildingType.SPECIAL_SHOP)
                foundit = true;
        }

        if (!foundit)
            return false;

        if (TutorialsManager.Instance.IsTutorialComplete(TutorialsManager.Tutorial.StPatrick))
            return false;

        // Refuses to start while any in-game panel is open.
        if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.NONE)
            return false;

        return true;
    }

    public override bool IsComplete()
    {
        // Requires being in the stronghold and both step counters at 4 or above; the counters
        // reach 4 only after the third greeting is dismissed and case 4 has run.
        if (TutorialsManager.Instance.InPlayerStronghold() && CurrentTutorialStep >= 4 && CurrentDisplayedStep >= 4)
            return true;

        return false;
    }

    public override void PrepareFirstRun()
    {
        // Resets the abort flag and step to 0, and records the start time with a 0.2 second delay.
        StartDelay = 0.2f;
        StartTime = UnityEngine.Time.time;
        ShouldAbort = false;
        CurrentTutorialStep = 0;
    }

    public override void CheckForAbort()
    {
        // Calls Abort directly, whereas the Easter tutorial only sets ShouldAbort.
        if (!TutorialsManager.Instance.InPlayerStronghold())
            Abort();

        if (TutorialsManager.Instance.IsHigherPriorityReadyToStart(GetPriority()))
            Abort();
    }

    public override void Run()
    {
        CheckForAbort();

        // Nothing advances before AllowRunFromTime, even though the abort check has already run.
        if (UnityEngine.Time.time < AllowRunFromTime)
            return;

        switch (CurrentTutorialStep)
        {
            // The first allowed run moves straight from step 0 to step 1.
            case 0:
                AdvanceStep(1);
                break;
            // In steps 1 to 3, a dismiss click advances, leaving the stronghold steps back by one,
            // and otherwise the greeting is shown just once. The CurrentDisplayedStep guard stops
            // repeated calls from re-showing it; e.g. with step 2 and displayed step 1, greeting 2
            // appears and the displayed step becomes 2.
            case 1:
                this.toCheckAdvancement.Clear();
                this.toCheckAdvancement.element = eHLElement.GUIDE_DISMISSED_BUTTON;
                if (TutorialsManager.Instance.IsElementClicked(ref this.toCheckAdvancement))
                    AdvanceStep(1);
                else if (!TutorialsManager.Instance.InPlayerStronghold())
                    BacktrackStep(1);
                else if (CurrentDisplayedStep < CurrentTutorialStep)
                {
                    // All three St Patrick's greetings pass false as the third argument.
                    TutorialsManager.Instance.ShowTutorialGuide(eTutorialGuide.EVENT, "ST_PATRICK_GREETINGS_1", false, "vo_butler_oui_03", false);
                    CurrentDisplayedStep = CurrentTutorialStep;
                }
                break;

            case 2:
                this.toCheckAdvancement.Clear();
                this.toCheckAdvancement.element = eHLElement.GUIDE_DISMISSED_BUTTON;
                if (TutorialsManager.Instance.IsElementClicked(ref this.toCheckAdvancement))
                    AdvanceStep(1);
                else if (!TutorialsManager.Instance.InPlayerStronghold())
                    BacktrackStep(1);
                else if (CurrentDisplayedStep < CurrentTutorialStep)
                {
                    TutorialsManager.Instance.ShowTutorialGuide(eTutorialGuide.EVENT, "ST_PATRICK_GREETINGS_2", false, "vo_butler_oui_03", false);
                    CurrentDisplayedStep = CurrentTutorialStep;
                }
                break;

            case 3:
                this.toCheckAdvancement.Clear();
                this.toCheckAdvancement.element = eHLElement.GUIDE_DISMISSED_BUTTON;
                if (TutorialsManager.Instance.IsElementClicked(ref this.toCheckAdvancement))
                    AdvanceStep(1);
                else if (!TutorialsManager.Instance.InPlayerStronghold())
                    BacktrackStep(1);
                else if (CurrentDisplayedStep < CurrentTutorialStep)
                {
                    TutorialsManager.Instance.ShowTutorialGuide(eTutorialGuide.EVENT, "ST_PATRICK_GREETINGS_3", false, "vo_butler_oui_03", false);
                    CurrentDisplayedStep = CurrentTutorialStep;
                }
                break;

            // Only syncs the displayed step so IsComplete sees both counters at 4.
            case 4:
                if (CurrentDisplayedStep < CurrentTutorialStep)
                    CurrentDisplayedStep = CurrentTutorialStep;
                break;
        }
    }
}
