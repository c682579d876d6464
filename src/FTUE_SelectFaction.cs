using UnityEngine;
using DeltaDNA;

/// <summary>
/// First step of a new player's tutorial: the age gate, then the faction of the stronghold the
/// fresh beginning loaded (the human one), saved with the player data.
/// </summary>
public class FTUE_SelectFaction : TutorialBase
{
    private enum BasicTutorialSteps
    {
        AGE_GATE = 0,
        SELECT_FACTION = 1,
        END = 2
    }

    public FTUE_SelectFaction() { }
    public override int GetPriority() { return 11001; }
    public override TutorialsManager.Tutorial GetTutorialType()
    {
        return TutorialsManager.Tutorial.FTUE_SelectFaction;
    }

    public override bool AllowConstruction(eBuildingType building, int level) { return false; }
    public override bool AllowBuildingRadialMenu(Building building) { return false; }
    public override bool AllowBuildingShopCategory(eBuildingShopCategory category) { return false; }
    public override bool AllowBuildingDestroying(Building building) { return false; }
    public override bool AllowBattleMenu() { return false; }

    public override bool IsReadyToStart()
    {
        if (TutorialsManager.Instance == null || GUIManager.Instance == null)
        {
            return false;
        }

        // The GUIManager keeps the loading screen up until this step runs.
        return TutorialsManager.Instance.InPlayerStronghold();
    }

    public override bool IsComplete()
    {
        return CurrentTutorialStep > (int) BasicTutorialSteps.END;
    }

    public override void PrepareFirstRun()
    {
        ShouldAbort = false;
        CurrentTutorialStep = 0;
        GUIManager.Instance.HideHUD();
    }

    public override void Run()
    {
        CheckForAbort();
        if (WaitForRun() == true)
        {
            return;
        }

        switch (CurrentTutorialStep)
        {
            case (int) BasicTutorialSteps.AGE_GATE: AgeGate(); break;
            case (int) BasicTutorialSteps.SELECT_FACTION: SelectFaction(); break;
            case (int) BasicTutorialSteps.END: AdvanceStep(1); break;
        }
    }

    /// <summary>
    /// Shows the age gate once and waits until the player has confirmed an age.
    /// </summary>
    private void AgeGate()
    {
        if (GameDataManager.Instance.HasAgeCheckBeenShown())
        {
            AdvanceStep(1);
            return;
        }

        if (CurrentDisplayedStep < CurrentTutorialStep)
        {
            CurrentDisplayedStep = CurrentTutorialStep;
            GUIManager.Instance.ShowInGamePanel(PanelContainer.ContainerID.AGE_GATING, true);
        }
    }

    /// <summary>
    /// A fresh beginning always loads the human stronghold, so that is the faction recorded.
    /// </summary>
    private void SelectFaction()
    {
        GameManager.Instance.Faction = Faction.HUMANS;
        GameManager.Instance.SavePlayerData(true);
        NextStepDelay(0.5f);
        AdvanceStep(1);
    }
}
