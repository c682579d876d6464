/*
 * The third tutorial in the chain, which starts after FTUE_FirstAttack. Run walks the steps in
 * order: speech, open the construction menu, buy, confirm and place the blacksmith. While it runs,
 * only the blacksmith is allowed at level 1, only its shop category and radial menu are open, and
 * battle, destroying and bullet time are refused. It is complete once END is passed or reward part
 * 3 is collected, and OnComplete marks part 3.
 */
using UnityEngine;
using DeltaDNA;

/// <summary>
/// Back from the first raid, the player builds the blacksmith from the attack category of the
/// construction menu, where the crew's weapons are researched. Finishing it claims tutorial
/// reward part 3.
/// </summary>
public class FTUE_Tavern : StrongholdTutorial
{
    private enum BasicTutorialSteps
    {
        INTRO = 0,
        OPEN_CONSTRUCTION_MENU = 1,
        BUY_BUILDING = 2,
        CONFIRM_BUILDING = 3,
        PLACE_BUILDING = 4,
        END = 5
    }

    public FTUE_Tavern() { }
    public override int GetPriority() { return 10997; }
    public override TutorialsManager.Tutorial GetTutorialType()
    {
        return TutorialsManager.Tutorial.FTUE_Tavern;
    }

    private static eBuildingType Blacksmith
    {
        get { return BuildingManager.GetCorrectBuildingType(eBuildingType.BLACKSMITH); }
    }

    public override bool AllowConstruction(eBuildingType building, int level)
    {
        // Only level 1 blacksmiths can be built, and every other building is refused.
        return BuildingManager.IsBlacksmith(building) && level <= 1;
    }

    public override bool AllowBuildingShopCategory(eBuildingShopCategory category)
    {
        return category == BuildingManager.Instance.GetBuildingShopCategoryFor(Blacksmith);
    }

    public override bool AllowBuildingRadialMenu(Building building)
    {
        return building != null && BuildingManager.IsBlacksmith(building.buildingType);
    }

    public override bool AllowBuildingDestroying(Building building) { return false; }
    public override bool AllowBattleMenu() { return false; }
    /// <summary>
    /// Unlike the two earlier tutorials, this one also refuses bullet time.
    /// </summary>
    public override bool AllowBulletTime() { return false; }

    public override bool IsReadyToStart()
    {
        return BuildingManager.Instance != null && IsStrongholdIdle() && TutorialsManager.Instance.IsTutorialComplete(TutorialsManager.Tutorial.FTUE_FirstAttack);
    }

    public override bool IsComplete()
    {
        if (CurrentTutorialStep > (int) BasicTutorialSteps.END)
        {
            return true;
        }

        // A collected reward part 3 ends the tutorial at any step.
        return TutorialProgress.isRewardCollected(3);
    }

    public override void PrepareFirstRun()
    {
        ShouldAbort = false;
        CurrentTutorialStep = 0;

        // An existing blacksmith skips straight to END. The next Run then completes the tutorial
        // without taking any resources.
        if (TutorialsManager.Instance.IsBuildingConstructed(Blacksmith))
        {
            JumpToStep((int) BasicTutorialSteps.END);
            return;
        }

        // The resource top-up covers the level 1 price and only runs when the building still has
        // to be bought.
        EnsureEnoughResources(BuildingManager.Instance.GetPriceForLevel(Blacksmith, 1));
    }

    public override void OnComplete()
    {
        if (TutorialProgress.instance)
        {
            TutorialProgress.instance.Set(3);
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
            case (int) BasicTutorialSteps.INTRO: Speak("_TUTORIAL_13"); break;
            case (int) BasicTutorialSteps.OPEN_CONSTRUCTION_MENU: GoToConstructionMenu(Blacksmith, FactionKey("_TUTORIAL_14")); break;
            case (int) BasicTutorialSteps.BUY_BUILDING: BuyBuilding(Blacksmith); break;
            case (int) BasicTutorialSteps.CONFIRM_BUILDING: PressBuyBuilding(Blacksmith); break;
            case (int) BasicTutorialSteps.PLACE_BUILDING: PlaceBuilding(Blacksmith); break;
            case (int) BasicTutorialSteps.END: AdvanceStep(1); break;
        }
    }
}
