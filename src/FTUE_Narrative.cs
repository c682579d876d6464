/*
 * The first tutorial in the chain. Once faction selection is done and the stronghold is idle, Run
 * is called repeatedly and walks the steps in order. The steps are two speeches, the naming
 * window, and a greeting that uses the name. The END step then advances once more, which makes
 * IsComplete true. Construction, menus, destroying and battle are all refused while it runs.
 */
using UnityEngine;
using DeltaDNA;

/// <summary>
/// The opening story: the guide greets the new captain, the player picks a name, and the guide
/// speaks again using it. Completing it ends the fresh beginning.
/// </summary>
public class FTUE_Narrative : StrongholdTutorial
{
    private enum BasicTutorialSteps
    {
        WELCOME = 0,
        STORY = 1,
        NAME_PLAYER = 2,
        GREET_BY_NAME = 3,
        END = 4
    }

    private bool namingShown;

    public FTUE_Narrative() { }
    /// <summary>
    /// Its priority of 11000 is above those of FTUE_Storages (10999) and FTUE_Tavern (10997).
    /// </summary>
    public override int GetPriority() { return 11000; }
    public override TutorialsManager.Tutorial GetTutorialType()
    {
        return TutorialsManager.Tutorial.FTUE_Narrative;
    }

    public override bool AllowConstruction(eBuildingType building, int level) { return false; }
    public override bool AllowBuildingRadialMenu(Building building) { return false; }
    public override bool AllowBuildingShopCategory(eBuildingShopCategory category) { return false; }
    public override bool AllowBuildingDestroying(Building building) { return false; }
    public override bool AllowBattleMenu() { return false; }

    public override bool IsReadyToStart()
    {
        return IsStrongholdIdle() && TutorialsManager.Instance.IsTutorialComplete(TutorialsManager.Tutorial.FTUE_SelectFaction);
    }

    public override bool IsComplete()
    {
        // END itself does not count as complete. Completion comes after its AdvanceStep(1) moves
        // the step to 5.
        return CurrentTutorialStep > (int) BasicTutorialSteps.END;
    }

    public override void PrepareFirstRun()
    {
        ShouldAbort = false;
        CurrentTutorialStep = 0;
        // Cleared so that a fresh run can open the naming window again.
        namingShown = false;
    }

    public override void OnComplete()
    {
        // The name element on the HUD is unlocked and shown only if a name exists. Otherwise it is
        // locked and hidden.
        bool named = DeltaDNA.Singleton<GameManager>.Instance.HasPlayerName;
        HUDElement.Unlock(eHUDElement.PLAYER_NAME, named);
        HUDElement.ShowElement(eHUDElement.PLAYER_NAME, named);
    }

    public override void Run()
    {
        CheckForAbort();
        // While WaitForRun reports true, no step runs on this call.
        if (WaitForRun() == true)
        {
            return;
        }

        switch (CurrentTutorialStep)
        {
            case (int) BasicTutorialSteps.WELCOME: Speak("_TUTORIAL_01"); break;
            case (int) BasicTutorialSteps.STORY: Speak("_TUTORIAL_02"); break;
            case (int) BasicTutorialSteps.NAME_PLAYER: NamePlayer(); break;
            case (int) BasicTutorialSteps.GREET_BY_NAME: Speak("_TUTORIAL_03"); break;
            case (int) BasicTutorialSteps.END: AdvanceStep(1); break;
        }
    }

    /// <summary>
    /// Opens the naming window once; a player who already has a name skips it.
    /// </summary>
    private void NamePlayer()
    {
        if (DeltaDNA.Singleton<GameManager>.Instance.HasPlayerName)
        {
            AdvanceStep(1);
            return;
        }

        // Run keeps landing here every call until a name exists. The flag makes sure the window
        // opens only once. Once a name is set, the check above moves on.
        if (!namingShown)
        {
            namingShown = true;
            CurrentDisplayedStep = CurrentTutorialStep;
            GUIManager.Instance.ShowTutorialPlayerNaming(null);
        }
    }
}
