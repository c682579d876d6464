/*
 * The second tutorial in the chain, which starts after FTUE_Narrative. PrepareFirstRun opens the
 * construction HUD and picks the starting step from what is already built. Run then drives the
 * steps in order: speech, open the menu, buy, confirm and place the gold storage, speech, then
 * select and upgrade the distillery. While it runs, only these two buildings and the gold
 * storage's shop category are allowed. Completion, by passing END or by reward part 1 already
 * being collected, leads OnComplete to mark part 1.
 */
using UnityEngine;
using DeltaDNA;

/// <summary>
/// Builds the economy: the player buys and places a gold storage from the construction menu, then
/// upgrades the distillery to level 2. Finishing it claims tutorial reward part 1.
/// </summary>
public class FTUE_Storages : StrongholdTutorial
{
    private enum BasicTutorialSteps
    {
        INTRO = 0,
        OPEN_CONSTRUCTION_MENU = 1,
        BUY_STORAGE = 2,
        CONFIRM_STORAGE = 3,
        PLACE_STORAGE = 4,
        DISTILLERY_INTRO = 5,
        SELECT_DISTILLERY = 6,
        UPGRADE_DISTILLERY = 7,
        END = 8
    }

    /// <summary>
    /// Used for the allowed distillery level, the upgrade target, and the check for returning
    /// players.
    /// </summary>
    private const int DistilleryLevel = 2;

    public FTUE_Storages() { }
    public override int GetPriority() { return 10999; }
    public override TutorialsManager.Tutorial GetTutorialType()
    {
        return TutorialsManager.Tutorial.FTUE_Storages;
    }

    /// <summary>
    /// Resolved through GetCorrectBuildingType on every read, never cached.
    /// </summary>
    private static eBuildingType GoldStorage
    {
        get { return BuildingManager.GetCorrectBuildingType(eBuildingType.GOLD_STORAGE); }
    }

    private static eBuildingType Distillery
    {
        get { return BuildingManager.GetCorrectBuildingType(eBuildingType.DISTILLERY); }
    }

    public override bool AllowConstruction(eBuildingType building, int level)
    {
        // Gold storages are allowed up to level 1 and distilleries up to level 2. Every other
        // building is refused.
        return (BuildingManager.IsGoldStorage(building) && level <= 1)
            || (BuildingManager.IsDistillery(building) && level <= DistilleryLevel);
    }

    public override bool AllowBuildingShopCategory(eBuildingShopCategory category)
    {
        // Only the shop category that holds the resolved gold storage can be opened.
        return category == BuildingManager.Instance.GetBuildingShopCategoryFor(GoldStorage);
    }

    public override bool AllowBuildingRadialMenu(Building building)
    {
        return building != null && (BuildingManager.IsDistillery(building.buildingType) || BuildingManager.IsGoldStorage(building.buildingType));
    }

    public override bool AllowBuildingDestroying(Building building) { return false; }
    public override bool AllowBattleMenu() { return false; }

    public override bool IsReadyToStart()
    {
        return BuildingManager.Instance != null && IsStrongholdIdle() && TutorialsManager.Instance.IsTutorialComplete(TutorialsManager.Tutorial.FTUE_Narrative);
    }

    public override bool IsComplete()
    {
        if (CurrentTutorialStep > (int) BasicTutorialSteps.END)
        {
            return true;
        }

        // A collected reward part 1 ends the tutorial at any step, even before END.
        return TutorialProgress.isRewardCollected(1);
    }

    public override void PrepareFirstRun()
    {
        ShouldAbort = false;
        CurrentTutorialStep = 0;

        HUDElement.Unlock(eHUDElement.CONSTRUCTION, true);
        HUDElement.ShowElement(eHUDElement.CONSTRUCTION, true);

        // A player coming back mid-way continues after what is already built.
        if (TutorialsManager.Instance.IsBuildingUpgraded(Distillery, DistilleryLevel))
        {
            // A distillery already at level 2 skips everything. The next Run advances past END,
            // and the tutorial completes.
            JumpToStep((int) BasicTutorialSteps.END);
        }
        else if (TutorialsManager.Instance.IsBuildingConstructed(GoldStorage))
        {
            // An existing gold storage skips the purchase steps and starts at the distillery
            // speech.
            JumpToStep((int) BasicTutorialSteps.DISTILLERY_INTRO);
        }
        else
        {
            // Resources for the level 1 storage are ensured only when the purchase steps will
            // actually run.
            EnsureEnoughResources(BuildingManager.Instance.GetPriceForLevel(GoldStorage, 1));
        }
    }

    public override void OnComplete()
    {
        if (TutorialProgress.instance)
        {
            TutorialProgress.instance.Set(1);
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
            case (int) BasicTutorialSteps.INTRO: Speak("_TUTORIAL_04"); break;
            // FactionKey picks the text key for the speech shown with the menu prompt.
            case (int) BasicTutorialSteps.OPEN_CONSTRUCTION_MENU: GoToConstructionMenu(GoldStorage, FactionKey("_TUTORIAL_05")); break;
            case (int) BasicTutorialSteps.BUY_STORAGE: BuyBuilding(GoldStorage); break;
            case (int) BasicTutorialSteps.CONFIRM_STORAGE: PressBuyBuilding(GoldStorage); break;
            case (int) BasicTutorialSteps.PLACE_STORAGE: PlaceBuilding(GoldStorage); break;
            case (int) BasicTutorialSteps.DISTILLERY_INTRO: Speak("_TUTORIAL_06"); break;
            case (int) BasicTutorialSteps.SELECT_DISTILLERY: OpenBuildingRadialMenuForUpgrade(Distillery, DistilleryLevel); break;
            case (int) BasicTutorialSteps.UPGRADE_DISTILLERY: UpgradeBuilding(Distillery, DistilleryLevel); break;
            case (int) BasicTutorialSteps.END: AdvanceStep(1); break;
        }
    }
}
