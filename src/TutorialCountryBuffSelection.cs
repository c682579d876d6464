using DeltaDNA;
using UnityEngine;

/// <summary>
/// Walks a country-less player in their stronghold through opening the mansion's info window and
/// picking a country. Steps 0 to 8 run in order, and they step back when the player closes a window
/// too early.
/// </summary>
public class TutorialCountryBuffSelection : TutorialBase
{
	private bool 			correctBuilding			= false;
	private COUNTRY			previouslySelectedCountry = COUNTRY.COUNTRYLESS;
	private float 			timePassed				= 0f;
	
	public override int GetPriority() 
	{ 
		// This is just BELOW the buff tutorial
		return 7000; 
	}
	
	public override TutorialsManager.Tutorial GetTutorialType() 
	{ 
		return TutorialsManager.Tutorial.CountryBuffSelection; 
	}
	
	public override bool IsReadyToStart()
	{
		if(TutorialsManager.Instance == null || GUIManager.Instance == null) return false;
		if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.NONE) return false;
		if (!TutorialsManager.Instance.InPlayerStronghold() || !TutorialsManager.Instance.ReadyToStartBuildingBase() ) return false;
		if(!TutorialsManager.Instance.IsTutorialComplete( TutorialsManager.Tutorial.FTUE_End ) ) return false;
		if(GameManager.Instance.Country != COUNTRY.COUNTRYLESS) return false;
		if(!CountryBuffs.CanBeAccessed()) return false;
		
		// Yeah let's start.
		return true;
	}
	
	public override bool IsComplete()
	{
		if(TutorialsManager.Instance == null) return false;
		// Completion needs a chosen country and step 9, which only step 8 reaches once the HUD is
		// restored. Picking a country alone is not enough.
		int lastValidStep = 9;
		if( TutorialsManager.Instance.InPlayerStronghold() && GameManager.Instance.Country != COUNTRY.COUNTRYLESS && CurrentTutorialStep >= lastValidStep ) 
		{
			GUIManager.Instance.HideReminderMessage();
			return true;
		}
		return false;
	}
		
	public override void PrepareFirstRun()
	{
		StartDelay = 1f;
		StartTime = Time.time;
		ShouldAbort = false;
		CurrentTutorialStep = 0;
		// Building moves stay locked for the whole tutorial until step 8 unlocks them.
		HUDElement.Lock(eHUDElement.BUILDING_MOVE, true);
	}
	
	public override bool AllowBuildingRadialMenu( Building building )
	{	
		// Only allow the manion to be selected for building info
		if (BuildingManager.IsMansion(building.buildingType)) return true;
		else return false;
	}
	
	public override void CheckForAbort()
	{ 
		// Check that we are still in the player's stronghold
		if (!TutorialsManager.Instance.InPlayerStronghold() )
		{ 
			ShouldAbort = true; 
			GUIManager.Instance.HideReminderMessage();
			GUIManager.Instance.ShowHUD();
		}
	
	}

	public override void Run()
	{
		CheckForAbort();
		// CheckForAbort runs before the AllowRunFromTime gate, so leaving the stronghold aborts
		// even during the wait.
		if (Time.time < AllowRunFromTime) return;
		switch (CurrentTutorialStep)
		{
			case 0:	// Hide all currently visible UI after delay
				GUIManager.Instance.HideCurrentInGamePanelImmediate();
				// An active destroy-building mode is left through its own click handler before the
				// HUD is hidden.
				if (HUDPanel.instance.destroyBuildingButton.gameObject.activeSelf) HUDPanel.instance.destroyBuildingButton.GetComponent<DestroyBuilding>().OnClick();
				GUIManager.Instance.HideHUD();
				toCheckAdvancement.Clear();
				toCheckAdvancement.element = eHLElement.GUIDE_DISMISSED_BUTTON; // if this changes, the advancement below needs changing as well
				correctBuilding = false;
				AdvanceStep();
			break;
				
			case 1:// Wait until player dismisses the instructions
				if (TutorialsManager.Instance.IsElementClicked(ref toCheckAdvancement))
				{
					AdvanceStep();
				}
				else if ( CurrentDisplayedStep < CurrentTutorialStep ) // the GUIDE HAS TO BE THE FIRST FIELD THAT IS SHOWN WITH THIS PATTERN
				{ 
					// After a backtrack the guide is not shown again; only the displayed step is
					// updated.
					if (!BacktrackedStep)
					{
						if( GameManager.Instance.Faction == Faction.HUMANS )
						{
							TutorialsManager.Instance.ShowTutorialGuide( "HUMAN_COUNTRY_TUTORIAL_01");
						}
						else
						{
							TutorialsManager.Instance.ShowTutorialGuide( "ALIEN_COUNTRY_TUTORIAL_01");
						}
					}
					CurrentDisplayedStep = CurrentTutorialStep;
				}
			break;
				
			case 2:// Check and tell player to open the mansion's info panel
				if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.RADIAL_MENU 
				&& RadialMenu.current != null && BuildingManager.IsMansion(RadialMenu.current.SelectedBuilding.buildingType) )
				{
					// correctBuilding records that the radial menu belonged to the mansion. Steps
					// 3 and 4 require it before they accept the info window.
					correctBuilding = true;
					AdvanceStep();
				}
				else if ( CurrentDisplayedStep < CurrentTutorialStep ) // the Building Info Button MUST BE THE FIRST FIELD THAT IS SHOWN WITH THIS PATTERN
				{ 
					correctBuilding = false;
					toHighlight.Clear();
					toHighlight.element = eHLElement.BUILDING;
					if( GameManager.Instance.Faction == Faction.HUMANS )
					{
						toHighlight.buildingType = eBuildingType.MANSION;
					}
					else
					{
						toHighlight.buildingType = eBuildingType.MANSION_ALIEN;	
					}
					TutorialsManager.Instance.HighlightElement( ref toHighlight );
					CurrentDisplayedStep = CurrentTutorialStep;
				}
			break;
			
			case 3:// Check for tab open, tell player to open the Country Select Tab
				if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.BUILDING_INFO_WINDOW && correctBuilding)
				{
					AdvanceStep();
				}
				else if(GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.NONE)
				{
					// Back in the game view means the radial menu was closed, so the earlier
					// prompt has to apply again.
					BacktrackStep();
				}
				else if ( CurrentDisplayedStep < CurrentTutorialStep ) // the BaseWindowTab2 Info Button MUST BE THE FIRST FIELD THAT IS SHOWN WITH THIS PATTERN
				{ 
					CurrentDisplayedStep = CurrentTutorialStep;
					toHighlight.Clear();
					toHighlight.element = eHLElement.RADIAL_INFO_BUTTON;
					TutorialsManager.Instance.HighlightElement( ref toHighlight );
				}
			break;
			
			case 4:// Check for country choice made
				if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.BUILDING_INFO_WINDOW)
				{
					toHighlight.Clear();
					// Leaving the info window clears the tab highlight before stepping back.
					BacktrackStep(2);
				}
				else if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.BUILDING_INFO_WINDOW && correctBuilding && CountryBuffPanel.countryPanelVisible)
				{
					toHighlight.Clear();
					AdvanceStep();
				}
				else if ( CurrentDisplayedStep < CurrentTutorialStep ) // the BaseWindowTab2 Info Button MUST BE THE FIRST FIELD THAT IS SHOWN WITH THIS PATTERN
				{ 
					CurrentDisplayedStep = CurrentTutorialStep;
					toHighlight.Clear();
					toHighlight.element = eHLElement.BASE_WINDOW_TAB2;
					TutorialsManager.Instance.HighlightElement( ref toHighlight );
				}
			break;
			
			case 5:// Wait for click on a prompt and show message
				// A change of selected country is only recorded in this frame. The other checks
				// run once the selection has stayed the same for a frame.
				if(previouslySelectedCountry != CountryBuffPanel.selectedCountry)
				{
					previouslySelectedCountry = CountryBuffPanel.selectedCountry;
				}
				else if (!CountryBuffPanel.selectingCountry)  
				{
					// Once selection has ended, a set country advances; with no country, a closed
					// info window steps back.
					if(GameManager.Instance.Country != COUNTRY.COUNTRYLESS)
					{
						AdvanceStep();
					}
					else if(GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.BUILDING_INFO_WINDOW)
					{
						BacktrackStep(3);
					}
				}
				else if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.BUILDING_INFO_WINDOW && !CountryBuffPanel.countryPanelVisible)
				{
					BacktrackStep();
				}
				else if ( CurrentDisplayedStep < CurrentTutorialStep ) 
				{ 
					CurrentDisplayedStep = CurrentTutorialStep;
				}
			break;
				
			case 6:
				if ( CurrentDisplayedStep < CurrentTutorialStep ) 
				{ 
					CurrentDisplayedStep = CurrentTutorialStep;
				}
				// The camera only moves after the OK dialog closes. Without a camera or a mansion
				// this step repeats every frame.
				if ( GUIManager.Instance._OkDialogOpen == false )
				{
					GUIManager.Instance.HideHUD();
					if(RtsCamera.instance)
					{
						Building mansion = Building.GetBuilding( BuildingManager.GetCorrectBuildingType( eBuildingType.MANSION ));
						if(mansion)
						{
							RtsCamera.instance.JumpTo(mansion.cachedTransform.position);
							timePassed = 0f;
							AdvanceStep();
						}
					}
				}
				break;
			case 7:     // highlight your mansion from above after short delay
				timePassed += Time.deltaTime;
				// Waits 0.2 s of frame time after the camera jump; timePassed was reset to 0 in
				// step 6.
				if( timePassed >= 0.2f )
				{
					Building mansion = Building.GetBuilding( BuildingManager.GetCorrectBuildingType( eBuildingType.MANSION ));
					MansionFlag flag = mansion.gameObject.transform.GetComponentInChildren<MansionFlag>();
					if( flag != null )
					{
						flag.Show( true );
					}
					timePassed = 0f;
					AdvanceStep();
				}
				break;
			case 8:	    // wait a moment and complete the tutorial
				timePassed += Time.deltaTime;
				if( timePassed >= 1f )
				{
					// Reaching step 9 here is what lets IsComplete return true, so the HUD and
					// building moves are restored at the same moment.
					AdvanceStep();
					GUIManager.Instance.ShowHUD();
					HUDElement.Lock(eHUDElement.BUILDING_MOVE, false);
				}
			break;
		
		}
	}
	

	public override void OnComplete()
	{
		// Step 0 hid the HUD, so completion shows it again.
		GUIManager.Instance.ShowHUD();
	}
}
