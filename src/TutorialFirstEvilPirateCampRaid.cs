using UnityEngine;
using DeltaDNA;

/// <summary>
/// Sends the player from the map to the first evil pirate camp and back home after the raid. A
/// player whose first attack tutorial already raided it is done at once.
/// </summary>
public class TutorialFirstEvilPirateCampRaid : StrongholdTutorial
{
	public override int GetPriority()
	{
		return 9850;
	}

	public override TutorialsManager.Tutorial GetTutorialType()
	{
		return TutorialsManager.Tutorial.FirstEvilPirateCampRaid;
	}

	public override bool AllowBuildingDestroying(Building building)
	{
		return true;
	}

	public override bool AllowQuitting()
	{
		return true;
	}

	public override bool IsReadyToStart()
	{
		return IsStrongholdIdle() && TutorialsManager.Instance.IsTutorialComplete(TutorialsManager.Tutorial.HiringFirstBatchOfScallywags);
	}

	public override bool IsComplete()
	{
		if (CurrentTutorialStep >= 5)
			return true;

		return TutorialsManager.Instance != null && TutorialsManager.Instance.IsTutorialComplete(TutorialsManager.Tutorial.FTUE_FirstAttack);
	}

	public override void PrepareFirstRun()
	{
		base.PrepareFirstRun();
		HUDElement.Unlock(eHUDElement.BATTLE_MENU, true);
		HUDElement.ShowElement(eHUDElement.BATTLE_MENU, true);
	}

	public override void Run()
	{
		if (!ReadyToRun())
			return;

		switch (CurrentTutorialStep)
		{
			case 0:
			{
				Speak("_FIRST_RAID");
				break;
			}

			case 1:
			{
				// Open the map.
				if (TutorialsManager.Instance.InMapView())
				{
					AdvanceStep();
				}
				else if (CurrentDisplayedStep < CurrentTutorialStep)
				{
					CurrentDisplayedStep = CurrentTutorialStep;
					Highlight(eHLElement.MAP_BUTTON);
				}
				break;
			}

			case 2:
			{
				// Attack the first camp.
				if (TutorialsManager.Instance.InEvilPirateCamp())
				{
					AdvanceStep();
				}
				else if (CurrentDisplayedStep < CurrentTutorialStep)
				{
					CurrentDisplayedStep = CurrentTutorialStep;
					Highlight(eHLElement.FIRST_EVIL_PIRATE_CAMP);
					Highlight(eHLElement.MAP_MENU_ATTACK_BUTTON);
				}
				else if (!TutorialsManager.Instance.InMapView())
				{
					BacktrackStep();
				}
				break;
			}

			case 3:
			{
				// Raid until the camp's buildings are down or the raid ends.
				if (CurrentDisplayedStep < CurrentTutorialStep)
					CurrentDisplayedStep = CurrentTutorialStep;

				if (TutorialsManager.Instance.InPlayerStronghold())
					AdvanceStep(2);
				else if (RaidManager.Instance != null && !RaidManager.Instance.AreBuildingsAlive())
					AdvanceStep();
				break;
			}

			case 4:
			{
				// Back home ends the tutorial.
				if (TutorialsManager.Instance.InPlayerStronghold())
					AdvanceStep();
				break;
			}
		}
	}
}
