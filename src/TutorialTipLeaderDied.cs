using UnityEngine;

/// <summary>
/// Step-driven tip shown after the leader dies: diary entries, then the radial menu and info screen
/// of the leaders lounge. Any step that sees the leader alive again moves straight on.
/// </summary>
public class TutorialTipLeaderDied : TutorialBase
{
	private RadialMenu menu;
	private bool tutorialContinue = false;
	/// <summary>
	/// Time at which the step 6 guide was shown, or -1 when no close-button highlight is pending.
	/// </summary>
	private float closeTheWindowAlready = -1;
	
	
	public TutorialTipLeaderDied():
	base()
	{
	}
	
	public override int GetPriority()
	{
		// Lower than the attack and defence loss tips, so any tip that compares priorities with
		// IsHigherPriorityReadyToStart treats this one accordingly.
		return 3;
	}
	
	/// <summary>
	/// Always true, so this tip gives no progress-based completion of its own.
	/// </summary>
	public override bool IsComplete()
	{
		//if the tutorial isn't already complete but it isn't ready to start, it means it isn't going to
		//so it has been completed
		return true;
			
	}
	
	public override void PrepareFirstRun()
	{
		StartDelay = 0.0f;
		StartTime = Time.time;
		ShouldAbort = false;
		CurrentTutorialStep = 0;
	}
	

	
	/// <summary>
	/// Both checks run every frame; leaving the stronghold aborts this tip even mid-step, unlike
	/// the others that only backtrack.
	/// </summary>
	public override void CheckForAbort()
	{
		if(TutorialsManager.Instance.IsHigherPriorityReadyToStart(GetPriority()))
		{
			Abort();
		}
		if(!TutorialsManager.Instance.InPlayerStronghold())
		{
			Abort();
		}
		
	}
	
	public override void Run()
	{
		//---STEP 0-----------------------------------------------------------------------
		//before we start anything
		CheckForAbort();
		// Abort is checked before this wait, so the tip can abort during its start delay.
		if(Time.time < AllowRunFromTime)
			return;
					
		switch( CurrentTutorialStep)
		{
			case 0:
			{
				//tutorial is not yet ready to start
				AdvanceStep(1);
				break;
			}
			//---STEP 1-----------------------------------------------------------------------
			//player is in the stronghold, leader died diary pops up
			case 1:
			{
				toCheckAdvancement.Clear();
				toCheckAdvancement.element = eHLElement.GUIDE_DISMISSED_BUTTON;
				// A living leader also advances, so every step runs through to the end instead of
				// stalling once the leader is raised.
				if(TutorialsManager.Instance.IsElementClicked(ref toCheckAdvancement) || DeltaDNA.Singleton<GameManager>.Instance.IsLeaderAlive())
				{
					AdvanceStep(1);
				}
				//this check exists to make sure we only display the guide once
				//since we're updating the tutorial every frame
				else if(CurrentDisplayedStep < CurrentTutorialStep)
				{
					TutorialsManager.Instance.ShowTutorialGuide("TIP_LEADER_DIED_01");
					CurrentDisplayedStep = CurrentTutorialStep;
				}
				break;
			}
			
			//---STEP 2-----------------------------------------------------------------------
			//player is in the stronghold, show the next diary entry
			case 2:
			{
				toCheckAdvancement.Clear();
				toCheckAdvancement.element = eHLElement.GUIDE_DISMISSED_BUTTON;
				if(TutorialsManager.Instance.IsElementClicked(ref toCheckAdvancement) || DeltaDNA.Singleton<GameManager>.Instance.IsLeaderAlive())
				{
					AdvanceStep(1);
				}
				//the player we opened a different window may be
				else if(!TutorialsManager.Instance.InPlayerStronghold())
				{
					// Going back one step lets step 1 run again once the player returns;
					// CurrentDisplayedStep is already 2, so step 1 does not re-show its guide.
					BacktrackStep(1);
				}
				//this check exists to make sure we only display the guide once
				//since we're updating the tutorial every frame
				else if(CurrentDisplayedStep < CurrentTutorialStep)
				{
					// After a backtrack the diary entry is not shown again, only the displayed
					// step is recorded.
					if(!BacktrackedStep)
					{
						TutorialsManager.Instance.ShowTutorialGuide("TIP_LEADER_DIED_02");
					}
					CurrentDisplayedStep = CurrentTutorialStep;
				
					
				}
				break;
			}
			
			//---STEP 3-----------------------------------------------------------------------
			//player is in the stronghold.  open the radial menu window.
			case 3:
			{
				if(GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.RADIAL_MENU || DeltaDNA.Singleton<GameManager>.Instance.IsLeaderAlive())
				{
					AdvanceStep(1);
				}
				//the player we opened a different window may be
				else if(!TutorialsManager.Instance.InPlayerStronghold())
				{
					BacktrackStep(1);
				}
				//this check exists to make sure we only display the guide once
				//since we're updating the tutorial every frame
				else if(CurrentDisplayedStep < CurrentTutorialStep)
				{
					 toHighlight.Clear();
					 toHighlight.element = eHLElement.BUILDING;
					 toHighlight.buildingType = eBuildingType.LEADERS_LOUNGE;
				 	 // Highlights the leaders lounge building; step 3 ends once the radial menu is
				 	 // the current panel.
				 	 TutorialsManager.Instance.HighlightElement(ref toHighlight, true);
					 CurrentDisplayedStep = CurrentTutorialStep;
				}
				break;
			}
			
			//---STEP 4-----------------------------------------------------------------------
			//open up the info screen
			case 4:
			{
				toCheckAdvancement.Clear();
				toCheckAdvancement.element = eHLElement.RADIAL_INFO_BUTTON;
				// Works out whether the open radial menu belongs to the leaders lounge; the info
				// click only counts when it does.
				UIPanel inGameGUI = GUIManager.Instance.GetCurrentInGameWindow();
				bool correct = false;
				if(inGameGUI != null)
				{
					if(inGameGUI.gameObject.GetComponent<RadialMenu>() != null)
					{
						menu = inGameGUI.gameObject.GetComponent<RadialMenu>();
						if(menu.SelectedBuilding.buildingType == eBuildingType.LEADERS_LOUNGE)
						{
							correct = true;
							tutorialContinue = true;
						}
						else
						{
							correct = false;
							// tutorialContinue keeps its last value when no radial menu is open,
							// so a click is judged by the last menu seen.
							tutorialContinue = false;
						}
					}
					else
					{
						menu = null;
						correct = false;
					}
					
				}
				
					
				
				if(TutorialsManager.Instance.IsElementClicked(ref toCheckAdvancement) || DeltaDNA.Singleton<GameManager>.Instance.IsLeaderAlive())
				{
					// A living leader advances the step whatever menu was last seen.
					if(tutorialContinue || DeltaDNA.Singleton<GameManager>.Instance.IsLeaderAlive())
					{
						AdvanceStep(1);
					}
				}
				//the player we opened a different window may be
				else if(!TutorialsManager.Instance.InPlayerStronghold() || !correct || GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.NONE)
				{
					// Closing the menu or picking another building drops back to step 3 so the
					// lounge is highlighted again.
					BacktrackStep(1);
				}
				//this check exists to make sure we only display the guide once
				//since we're updating the tutorial every frame
				else if(CurrentDisplayedStep < CurrentTutorialStep)
				{
					// The displayed step is only recorded when the highlight is placed, so this
					// retries every frame until the right menu is open.
					if(correct)
					{
						toHighlight.Clear();
						toHighlight.element = eHLElement.RADIAL_INFO_BUTTON;
					 	TutorialsManager.Instance.HighlightElement(ref toHighlight, true);
						CurrentDisplayedStep = CurrentTutorialStep;
					}
				}
				break;
			}
			
			//---STEP 5------------------------------------------------------------------------
			//show diary warning that you can't raise again until the cooldown expires
			case 5:
			{
				toCheckAdvancement.Clear();
				toCheckAdvancement.element = eHLElement.GUIDE_DISMISSED_BUTTON;
				if(TutorialsManager.Instance.IsElementClicked(ref toCheckAdvancement) || DeltaDNA.Singleton<GameManager>.Instance.IsLeaderAlive())
				{
					AdvanceStep(1);
				}
				//the player we opened a different window may be
				else if(!TutorialsManager.Instance.InPlayerStronghold())
				{
					BacktrackStep(1);
				}
				//this check exists to make sure we only display the guide once
				//since we're updating the tutorial every frame
				else if(CurrentDisplayedStep < CurrentTutorialStep)
				{
					if(!BacktrackedStep)
					{
						TutorialsManager.Instance.ShowTutorialGuide("TIP_LEADER_DIED_03");
					}
					CurrentDisplayedStep = CurrentTutorialStep;
				
					
				}
				break;
			}
			
			//---STEP 6-----------------------------------------------------------------------
			//player is in the stronghold.  GUI info screen is open.  highlight the close button
			case 6:
			{
				// Advances as soon as the info window is no longer the current panel, that is,
				// once the player closes it.
				if(GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.BUILDING_INFO_WINDOW || DeltaDNA.Singleton<GameManager>.Instance.IsLeaderAlive())
				{
					AdvanceStep(1);
				}
				//the player we opened a different window may be
				else if(!TutorialsManager.Instance.InPlayerStronghold())
				{
					BacktrackStep(1);
				}
				//this check exists to make sure we only display the guide once
				//since we're updating the tutorial every frame
				else if(CurrentDisplayedStep < CurrentTutorialStep)
				{
					TutorialsManager.Instance.ShowTutorialGuide("TIP_LEADER_DIED_04");
					closeTheWindowAlready = Time.time;
					CurrentDisplayedStep = CurrentTutorialStep;
				}
				else if(closeTheWindowAlready >= 0 && closeTheWindowAlready + 3 <= Time.time)
				{
					closeTheWindowAlready = -1;
					
					toHighlight.Clear();
					toHighlight.element = eHLElement.CLOSE_WINDOW_BUTTON;
				 	TutorialsManager.Instance.HighlightElement(ref toHighlight, true);
				}
				break;
			}
			
			//---STEP 7-----------------------------------------------------------------------
			//just use this to stop the highlighting
			case 7:
			{
				// Final step; it only records the display so nothing more is highlighted.
				if(CurrentDisplayedStep < CurrentTutorialStep)
				{
					CurrentDisplayedStep = CurrentTutorialStep;
				}
				break;
			}

		}
	}
}
