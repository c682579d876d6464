/// <summary>
/// Guides the player through healing a damaged squad. Run is called repeatedly and moves
/// CurrentTutorialStep from 0 to 3, while CurrentDisplayedStep trails it so each guide or highlight
/// is shown once per step. Step 1 waits for the conquered-colony panel with a damaged card, then
/// for the return to the stronghold. Step 2 highlights the faction's barracks until its radial menu
/// is open. IsReadyToStart returns false in every case, and OnComplete restores the HUD.
/// </summary>
public class TutorialSquadHeal : TutorialBase
{
	/// <summary>
	/// True once step 2 ends on a barracks radial menu; set back to false whenever the barracks
	/// highlight is shown.
	/// </summary>
	private bool correctBuilding;

	public override int GetPriority()
	{
		return 7001;
	}

	public override TutorialsManager.Tutorial GetTutorialType()
	{
		return TutorialsManager.Tutorial.NONE;
	}

	public override bool IsReadyToStart()
	{
		return false;
	}

	public override bool IsComplete()
	{
		if (TutorialsManager.Instance == null)
		{
			return false;
		}
		// Both counters must reach 3, so completion waits for Run's case 3 to copy the step into
		// the displayed step; each true result also hides the reminder message.
		if (TutorialsManager.Instance.InPlayerStronghold() && this.CurrentTutorialStep >= 3 && this.CurrentDisplayedStep >= 3)
		{
			GUIManager.Instance.HideReminderMessage();
			return true;
		}
		return false;
	}

	public override void PrepareFirstRun()
	{
		this.StartDelay = 1f;
		this.StartTime = UnityEngine.Time.time;
		this.ShouldAbort = false;
		this.CurrentTutorialStep = 0;
	}

	public override bool AllowBuildingRadialMenu(Building building)
	{
		return BuildingManager.IsBarracks(building.buildingType);
	}

	public override void CheckForAbort()
	{
	}

	public override void Run()
	{
		this.CheckForAbort();
		if (UnityEngine.Time.time < this.AllowRunFromTime)
		{
			return;
		}
		switch (this.CurrentTutorialStep)
		{
		case 0:
			this.AdvanceStep(1);
			break;
		case 1:
			// Before the guide is shown, the step waits for the conquered-colony panel with a
			// damaged card; after that, being back in the stronghold advances it.
			if (this.CurrentDisplayedStep < this.CurrentTutorialStep)
			{
				if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.COLONY_CONQUERED && CardManager.IsDamagedCard())
				{
					if (DeltaDNA.Singleton<GameManager>.Instance.Faction == Faction.HUMANS)
					{
						TutorialsManager.Instance.ShowTutorialGuide("HUMAN_SQUAD_HEAL_1", false, null, false);
					}
					else
					{
						TutorialsManager.Instance.ShowTutorialGuide("ALIEN_SQUAD_HEAL_1", false, null, false);
					}
					this.CurrentDisplayedStep = this.CurrentTutorialStep;
				}
			}
			else if (TutorialsManager.Instance.InPlayerStronghold())
			{
				this.AdvanceStep(1);
			}
			break;
		case 2:
			// The open radial menu is checked first, so opening the barracks menu advances even if
			// this step's highlight was never shown.
			if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.RADIAL_MENU && RadialMenu.current != null && BuildingManager.IsBarracks(RadialMenu.current.SelectedBuilding.buildingType))
			{
				this.correctBuilding = true;
				this.AdvanceStep(1);
			}
			else if (this.CurrentDisplayedStep < this.CurrentTutorialStep)
			{
				this.correctBuilding = false;
				this.toHighlight.Clear();
				this.toHighlight.element = eHLElement.BUILDING;
				if (DeltaDNA.Singleton<GameManager>.Instance.Faction == Faction.HUMANS)
				{
					this.toHighlight.buildingType = eBuildingType.BASIC_BARRACKS;
				}
				else
				{
					this.toHighlight.buildingType = eBuildingType.BASIC_BARRACKS_ALIEN;
				}
				TutorialsManager.Instance.HighlightElement(ref this.toHighlight, true);
				// The HUMANS faction gets the HUMAN text keys and every other faction gets the
				// ALIEN keys, matching the barracks type chosen just above.
				if (DeltaDNA.Singleton<GameManager>.Instance.Faction == Faction.HUMANS)
				{
					TutorialsManager.Instance.ShowTutorialGuide("HUMAN_SQUAD_HEAL_2", false, null, false);
				}
				else
				{
					TutorialsManager.Instance.ShowTutorialGuide("ALIEN_SQUAD_HEAL_2", false, null, false);
				}
				this.CurrentDisplayedStep = this.CurrentTutorialStep;
			}
			break;
		case 3:
			if (this.CurrentDisplayedStep < this.CurrentTutorialStep)
			{
				this.CurrentDisplayedStep = this.CurrentTutorialStep;
			}
			break;
		}
	}

	public override void OnComplete()
	{
		GUIManager.Instance.ShowHUD();
	}
}
