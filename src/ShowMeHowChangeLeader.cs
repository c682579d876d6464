/*
 * Guides the player to switch to the leader named by a DESTROY_BUILDINGS_WITH_LEADER timed quest.
 * It focuses and highlights the leaders lounge, waits for its radial menu, info button and leader
 * tab, and highlights that leader. It then leads through unlocking the leader if needed and
 * pressing switch. The panel fields are reset at the top of each Run, so they hold only what this
 * call fetched, while shopTab and _leaderType persist between calls. Steps 7, 9 and 11 refresh the
 * panels and abort if the window or tab is left.
 */
using UnityEngine;

public class ShowMeHowChangeLeader : ShowMeHowBase
{
	private UnitTypes _leaderType;

	private LeaderShopLeaderTab shopTab;
	private UIPanel panel;
	private RadialMenu menu;
	private Building building;
	private BuildingPanel bPanel;
	private int tabIndex;

	public override ShowMeHowManager.ShowMeHow GetShowMeHowType()
	{
		return ShowMeHowManager.ShowMeHow.ChangeLeader;
	}

	public override bool ShouldAbort() {
		if (TutorialsManager.Instance == null || GUIManager.Instance == null)
			return true;
		return false;
	}

	public override void Run() {
		if (Time.time < _allowRunFromTime)
		{
			return;
		}

		if ( ShouldAbort() )
		{
			Abort();
			return;
		}

		// Resetting here means steps 5, 7, 9 and 11 rely on UpdatePanels to fill bPanel again in
		// the same call.
		panel = null;
		menu = null;
		building = null;
		bPanel = null;
		tabIndex = 0;

		switch (_step)
		{
			// focus on and highlight the leaders lounge
			case 0:
			{
				eBuildingType loungeType = BuildingManager.GetCorrectBuildingType(eBuildingType.LEADERS_LOUNGE);

				_toHighlight.Clear();
				_toHighlight.element = eHLElement.BUILDING;
				_toHighlight.buildingType = loungeType;
				TutorialsManager.Instance.HighlightElement(ref _toHighlight, true);

				// The highlight is set even if the building is not found; only the camera jump
				// depends on it.
				Building target = Building.GetBuilding(loungeType);
				if (target)
				{
					RtsCamera camera = Camera.main.GetComponent<RtsCamera>();
					if (camera)
					{
						camera.JumpTo(target.gameObject, true);
						camera.ForcedUpdate();
					}
				}

				AdvanceStep();
				break;
			}

			// radial menu for lounge comes up
			case 1:
				if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.RADIAL_MENU)
				{
					// AbortIfNull still returns null, so each result is checked before the next
					// dereference.
					panel = AbortIfNull(GUIManager.Instance.GetCurrentInGameWindow());
					if (panel == null)
						break;
					menu = AbortIfNull(panel.GetComponent<RadialMenu>());
					if (menu == null)
						break;
					building = AbortIfNull(menu.SelectedBuilding);
					if (building == null)
						break;

					// A radial menu for a different building does not abort here; the step keeps
					// waiting.
					if (BuildingManager.IsLeadersLounge(building.buildingType))
					{
						ClearHighlights();
						AdvanceStep();
					}
				}
				else if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.NONE)
				{
					Abort();
				}
				break;

			// highlight info button on radial menu
			case 2:
				_toHighlight.Clear();
				_toHighlight.element = eHLElement.RADIAL_INFO_BUTTON;
				TutorialsManager.Instance.HighlightElement(ref _toHighlight, true);
				AdvanceStep();
				break;

			// waiting for building panel to come up
			case 3:
				// Nothing happens while the radial menu is still open; any panel other than the
				// building info window aborts.
				if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.RADIAL_MENU)
				{
					if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.BUILDING_INFO_WINDOW)
					{
						ClearHighlights();
						AdvanceStep();
					}
					else
					{
						Abort();
						return;
					}
				}
				break;

			// highlight the leader tab
			case 4:
				_toHighlight.Clear();
				_toHighlight.element = eHLElement.TAB_INFO_BUTTON;
				TutorialsManager.Instance.HighlightElement(ref _toHighlight, true);
				AdvanceStep();
				break;

			// waiting for leader tab
			case 5:
				UpdatePanels();
				if (bPanel == null)
					break;
				tabIndex = bPanel.GetSelectedTabIndex();
				// Tab index 1 is the leader tab; step 5 waits here without aborting until it is
				// chosen.
				if (tabIndex == 1)
				{
					ClearHighlights();
					AdvanceStep();
				}
				break;

			case 6:
			{
				// The leader is looked up only once. Each matching quest overwrites _leaderType,
				// so the last one with a leader wins.
				if (_leaderType == UnitTypes.NONE)
				{
					foreach(var timedQuest in MissionManager.Instance.CurrentTimedQuests)
					{
						if (timedQuest.QuestType == MissionManager.QuestTypes.DESTROY_BUILDINGS_WITH_LEADER)
						{
							if (timedQuest.Unit != UnitTypes.NONE)
							{
								_leaderType = timedQuest.Unit;
							}
							else
							{
								// Abort only sets the flag, so the rest of this case, including
								// AdvanceStep, still runs in this call.
								Abort();
							}
						}
					}
				}

				shopTab = AbortIfNull(GUIManager.Instance.GetCurrentInGameWindow().GetComponentInChildren<LeaderShopLeaderTab>());

				_toHighlight.Clear();
				// The descriptor picks out the leader by unitType alone after Clear.
				_toHighlight.unitType = _leaderType;
				TutorialsManager.Instance.HighlightElement(ref _toHighlight, true);
				AdvanceStep();
				break;
			}

			// wait for appropriate leader to be active
			case 7:
				if (shopTab.selectedLeader == _leaderType)
				{
					ClearHighlights();
					// A leader that is already unlocked skips the unlock steps: 7 plus 3 gives
					// step 10, which highlights the switch button.
					if (LeaderManager.Instance.GetLeaderBuyState(_leaderType) == BuyStates.UNLOCKED)
					{
						AdvanceStep(3);
					}
					else
					{
						AdvanceStep();
					}
				}
				// The panels are refreshed after the leader check, so leaving the building window
				// or the leader tab aborts in the same call.
				UpdatePanels();
				CheckIfOutOfTab();
				break;

			// highlight the unlock button
			case 8:
				_toHighlight.Clear();
				_toHighlight.element = eHLElement.UNLOCK_BUTTON;
				TutorialsManager.Instance.HighlightElement(ref _toHighlight, true);
				AdvanceStep();
				break;
			
			// wait for the leader to be unlocked
			case 9:
				// Selecting another leader in the shop while the unlock is pending aborts the
				// guide.
				if (shopTab.selectedLeader != _leaderType)
				{
					Abort();
				}

				UpdatePanels();
				CheckIfOutOfTab();

				if (LeaderManager.Instance.GetLeaderBuyState(_leaderType) == BuyStates.UNLOCKED)
				{
					ClearHighlights();
					AdvanceStep();
				}
				break;

			// highlight switch button
			case 10:
				_toHighlight.Clear();
				_toHighlight.element = eHLElement.SWITCH_BUTTON;
				TutorialsManager.Instance.HighlightElement(ref _toHighlight, true);
				AdvanceStep();
				break;

			// wait for leader to be switched
			case 11:
				if (shopTab.selectedLeader != _leaderType)
				{
					Abort();
				}

				UpdatePanels();
				CheckIfOutOfTab();

				// Once the active leader is the target, step 12 is reached and the default case
				// ends the guide.
				if (LeaderManager.Instance.Leader == _leaderType)
				{
					ClearHighlights();
					AdvanceStep();
				}
				break;

			default:
				Abort();
				break;
		}
	}

	/// <summary>
	/// If there is no current window or it has no BuildingPanel, the abort flag is set and bPanel
	/// stays null.
	/// </summary>
	private void UpdatePanels()
	{
		panel = AbortIfNull(GUIManager.Instance.GetCurrentInGameWindow());
		if (panel == null)
			return;
		bPanel = AbortIfNull(panel.GetComponent<BuildingPanel>());
	}

	private void CheckIfOutOfTab()
	{
		// A null bPanel means UpdatePanels has already flagged the abort, so this method has
		// nothing left to check.
		if (bPanel == null)
			return;
		tabIndex = bPanel.GetSelectedTabIndex();
		if (tabIndex != 1)
		{
			Abort();
		}
	}
}
