using UnityEngine;
using DeltaDNA;

/// <summary>
/// Hands out the end-of-tutorial chest: the guide announces it, the last reward part is claimed
/// and the tutorial complete window opens; closing the window finishes the step.
/// </summary>
public class FTUE_Reward : StrongholdTutorial
{
    private enum BasicTutorialSteps
    {
        ANNOUNCE = 0,
        OPEN_REWARD = 1,
        COLLECT_REWARD = 2,
        END = 3
    }

    private const int RewardPart = 4;

    public FTUE_Reward() { }
    public override int GetPriority() { return 10996; }
    public override TutorialsManager.Tutorial GetTutorialType()
    {
        return TutorialsManager.Tutorial.FTUE_Reward;
    }

    public override bool AllowConstruction(eBuildingType building, int level) { return false; }
    public override bool AllowBuildingShopCategory(eBuildingShopCategory category) { return false; }
    public override bool AllowBuildingRadialMenu(Building building) { return false; }
    public override bool AllowBuildingDestroying(Building building) { return false; }
    public override bool AllowBattleMenu() { return false; }

    public override bool IsReadyToStart()
    {
        return IsStrongholdIdle() && TutorialsManager.Instance.IsTutorialComplete(TutorialsManager.Tutorial.FTUE_Tavern);
    }

    public override bool IsComplete()
    {
        return CurrentTutorialStep > (int) BasicTutorialSteps.END;
    }

    public override void PrepareFirstRun()
    {
        ShouldAbort = false;
        CurrentTutorialStep = 0;

        // A reward already claimed is not handed out twice.
        if (TutorialProgress.isRewardCollected(RewardPart))
        {
            JumpToStep((int) BasicTutorialSteps.END);
        }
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
            case (int) BasicTutorialSteps.ANNOUNCE: Announce(); break;
            case (int) BasicTutorialSteps.OPEN_REWARD: OpenReward(); break;
            case (int) BasicTutorialSteps.COLLECT_REWARD: CollectReward(); break;
            case (int) BasicTutorialSteps.END: AdvanceStep(1); break;
        }
    }

    private void Announce()
    {
        Speak("_TUTORIAL_16");
    }

    /// <summary>
    /// Claims the last reward part and opens the chest window; the window's Complete unlocks
    /// what FinalReward locked.
    /// </summary>
    private void OpenReward()
    {
        if (CurrentDisplayedStep < CurrentTutorialStep)
        {
            CurrentDisplayedStep = CurrentTutorialStep;
            if (TutorialProgress.instance)
            {
                TutorialProgress.instance.Set(RewardPart);
                TutorialProgress.instance.FinalReward();
                TutorialProgress.instance.OpenTutorialCompletePanel();
            }
            else
            {
                GUIManager.Instance.ShowInGamePanel(PanelContainer.ContainerID.TUTORIAL_COMPLETE, true);
            }
        }

        if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.TUTORIAL_COMPLETE)
        {
            AdvanceStep(1);
        }
        else if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.NONE && CurrentDisplayedStep == CurrentTutorialStep)
        {
            // The window never came up (e.g. no panel could be loaded): the reward is claimed, move on.
            AdvanceStep(2);
        }
    }

    private void CollectReward()
    {
        if (CurrentDisplayedStep < CurrentTutorialStep)
        {
            CurrentDisplayedStep = CurrentTutorialStep;
        }

        if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.TUTORIAL_COMPLETE)
        {
            AdvanceStep(1);
        }
    }
}
