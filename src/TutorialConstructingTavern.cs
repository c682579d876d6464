using UnityEngine;
using DeltaDNA;

/// <summary>
/// Guides the player through buying and placing the tavern from the construction menu. A player
/// who already has a tavern is done at once; the Show Me How tutorial follows it.
/// </summary>
public class TutorialConstructingTavern : StrongholdTutorial
{
	private enum Steps
	{
		INTRO = 0,
		OPEN_CONSTRUCTION_MENU = 1,
		BUY_BUILDING = 2,
		CONFIRM_BUILDING = 3,
		PLACE_BUILDING = 4,
		END = 5
	}

	public override int GetPriority()
	{
		return 9800;
	}

	public override TutorialsManager.Tutorial GetTutorialType()
	{
		return TutorialsManager.Tutorial.ConstructingTavern;
	}

	private static eBuildingType Tavern
	{
		get { return BuildingManager.GetCorrectBuildingType(eBuildingType.TAVERN); }
	}

	public override bool AllowConstruction(eBuildingType building, int level)
	{
		return BuildingManager.IsTavern(building) && level <= 1;
	}

	public override bool AllowBuildingShopCategory(eBuildingShopCategory category)
	{
		return category == BuildingManager.Instance.GetBuildingShopCategoryFor(Tavern);
	}

	public override bool IsReadyToStart()
	{
		return BuildingManager.Instance != null && IsStrongholdIdle() && TutorialsManager.Instance.ReadyToStartBuildingBase()
			&& TutorialsManager.Instance.IsTutorialComplete(TutorialsManager.Tutorial.FTUE_End);
	}

	public override bool IsComplete()
	{
		if (CurrentTutorialStep > (int) Steps.END)
			return true;

		// Waiting for the start, a tavern that already stands completes it.
		return CurrentTutorialStep == 0 && TutorialsManager.Instance != null && TutorialsManager.Instance.IsBuildingConstructed(Tavern);
	}

	public override void PrepareFirstRun()
	{
		base.PrepareFirstRun();
		EnsureEnoughResources(BuildingManager.Instance.GetPriceForLevel(Tavern, 1));
	}

	public override void CheckForAbort()
	{
		if (AbortOutsideStronghold())
			GUIManager.Instance.HideReminderMessage();
	}

	public override void Run()
	{
		if (!ReadyToRun())
			return;

		switch (CurrentTutorialStep)
		{
			case (int) Steps.INTRO:
			{
				Speak("_CONSTRUCT_TAVERN");
				break;
			}
			case (int) Steps.OPEN_CONSTRUCTION_MENU: GoToConstructionMenu(Tavern); break;
			case (int) Steps.BUY_BUILDING: BuyBuilding(Tavern); break;
			case (int) Steps.CONFIRM_BUILDING: PressBuyBuilding(Tavern); break;
			case (int) Steps.PLACE_BUILDING: PlaceBuilding(Tavern); break;
			case (int) Steps.END: AdvanceStep(1); break;
		}
	}

	public override void OnComplete()
	{
		// PressBuyBuilding hides the construction button while placing.
		HUDElement.Unlock(eHUDElement.CONSTRUCTION, true);
		HUDElement.ShowElement(eHUDElement.CONSTRUCTION, true);
	}
}
