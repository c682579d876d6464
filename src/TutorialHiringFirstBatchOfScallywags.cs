using UnityEngine;
using DeltaDNA;

/// <summary>
/// Has the player hire a first batch of scallywags at the barracks. A player whose first attack
/// tutorial already hired them is done at once.
/// </summary>
public class TutorialHiringFirstBatchOfScallywags : StrongholdTutorial
{
	/// <summary>
	/// Size of the first batch; the same count the first attack asks for.
	/// </summary>
	public const int BatchSize = 5;

	public override int GetPriority()
	{
		return 9900;
	}

	public override TutorialsManager.Tutorial GetTutorialType()
	{
		return TutorialsManager.Tutorial.HiringFirstBatchOfScallywags;
	}

	private static eBuildingType Barracks
	{
		get { return BuildingManager.GetCorrectBuildingType(eBuildingType.BASIC_BARRACKS); }
	}

	public override bool AllowBuildingRadialMenu(Building building)
	{
		return building != null && BuildingManager.IsBarracks(building.buildingType);
	}

	public override bool AllowUnitHiring(UnitTypes type)
	{
		return type == UnitTypes.SCALLYWAG || type == UnitTypes.NONE;
	}

	public override bool IsReadyToStart()
	{
		return UnitManager.Instance != null && IsStrongholdIdle() && UnitManager.Instance.IsDataLoadedFromBackend();
	}

	public override bool IsComplete()
	{
		if (CurrentTutorialStep >= 3)
			return true;

		if (TutorialsManager.Instance != null && TutorialsManager.Instance.IsTutorialComplete(TutorialsManager.Tutorial.FTUE_FirstAttack))
			return true;

		return UnitManager.Instance != null && UnitManager.Instance.GetNumberOfUnitsReadyAndInQueue(UnitTypes.SCALLYWAG) >= BatchSize;
	}

	public override void CheckForAbort()
	{
		AbortOutsideStronghold();
	}

	public override void Run()
	{
		if (!ReadyToRun())
			return;

		switch (CurrentTutorialStep)
		{
			case 0:
			{
				Speak("_HIRE_SCALLYWAGS");
				break;
			}

			case 1:
			{
				// Open the barracks.
				if (CurrentDisplayedStep < CurrentTutorialStep)
				{
					CurrentDisplayedStep = CurrentTutorialStep;
					HighlightBuilding(Barracks);
				}
				else if (RadialMenu.current && RadialMenu.current.IsBuildingOfType(Barracks))
				{
					AdvanceStep();
				}
				break;
			}

			case 2:
			{
				// Hire until the batch is ready or queued.
				if (CurrentDisplayedStep < CurrentTutorialStep)
				{
					CurrentDisplayedStep = CurrentTutorialStep;
					Highlight(eHLElement.QUICK_HIRE_UNIT_BUTTON);
				}

				if (UnitManager.Instance.GetNumberOfUnitsReadyAndInQueue(UnitTypes.SCALLYWAG) >= BatchSize)
					AdvanceStep();
				else if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.NONE)
					BacktrackStep();
				break;
			}
		}
	}
}
