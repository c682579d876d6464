/*
 * Moves the camera to the ShowMeHowManager target, highlights it as a building, and waits for the
 * radial menu to open. If the selected building matches, the building type decides the follow-up.
 * Some types get the info button highlighted, others get FocusUnits called on the radial menu, and
 * the rest get nothing. Each branch moves _step by a different amount, and step 4 waits for the
 * radial menu to close.
 */
using UnityEngine;

public class ShowMeHowShowBuilding : ShowMeHowBase
{
	/// <summary>
	/// The target's Building component, kept from step 0 for the checks in steps 2 and 3; it is
	/// null when the target has none or there is no target.
	/// </summary>
	private Building _building;

	public ShowMeHowShowBuilding()
	{

	}

	public override ShowMeHowManager.ShowMeHow GetShowMeHowType()
	{
		return ShowMeHowManager.ShowMeHow.ShowBuilding;
	}

	public override bool ShouldAbort()
	{
		if(TutorialsManager.Instance == null ||
			GUIManager.Instance == null ||
			ShowMeHowManager.Instance == null)
			return true;

		return false;
	}

	public override void Run()
	{
		if(Time.time < _allowRunFromTime)
			return;

		if(ShouldAbort())
		{
			Abort();
			return;
		}

		//temps
		UIPanel         panel = null;
		RadialMenu      radMenu = null;

		switch(_step)
		{
			case 0: //init
				{
					GameObject      target = ShowMeHowManager.Instance.Target;
					if(target)
					{
						RtsCamera   cam;

						cam = Camera.main.GetComponent<RtsCamera>();
						if(cam)
						{
							cam.JumpTo(target, true);
							cam.ForcedUpdate();
						}

						_building = target.GetComponent<Building>();
						if(_building)
						{
							_toHighlight.Clear();
							_toHighlight.element = eHLElement.BUILDING;
							_toHighlight.buildingType = _building.buildingType;
							_toHighlight.objectRef = target;
							TutorialsManager.Instance.HighlightElement(ref _toHighlight, true);
						}
					}
					
					// Advances even without a target, and _building then stays null; step 2 aborts
					// in that case.
					AdvanceStep();
				}
			break;

			case 1: //did open the selection window?
				// No open panel keeps waiting; any panel other than the radial menu aborts.
				if(GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.RADIAL_MENU)
				{
					ClearHighlights();
					AdvanceStep();
				}
				else
				if(GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.NONE)
				{
					Abort();
				}
			break;

			case 2: //did a building get selected? check if it's the correct one.
			{
				panel = GUIManager.Instance.GetCurrentInGameWindow();
				if (!panel)
				{
					Abort();
					return;
				}

				radMenu = panel.GetComponent<RadialMenu>();
				if (!radMenu)
				{
					Abort();
					return;
				}

				if(!_building)
				{
					Abort();
					return;
				}

				// Only building types are compared, so any building of the same type as the target
				// also counts as correct.
				if (radMenu.SelectedBuilding.buildingType == _building.buildingType)
				{
					ClearHighlights();
					AdvanceStep();
				}
				else
				{
					ClearHighlights();
					// A different building type takes AdvanceStep(3) instead of moving on to step
					// 3's type-specific highlight.
					AdvanceStep(3);
				}
			}
			break;

			case 3://determine if dmg or def and highlight the appropriate button
			{
				if(!_building)
				{
					Abort();
					return;
				}

				switch (_building.buildingType)
				{
					// These types get the info button highlighted and then move to step 4, which
					// waits for the radial menu to close.
					case eBuildingType.RAID_CAMP:
					case eBuildingType.RAID_CAMP_ALIEN:
					case eBuildingType.BLACKSMITH:
					case eBuildingType.BLACKSMITH_ALIEN:
					case eBuildingType.MAD_ALCHEMIST:
					case eBuildingType.MAD_ALCHEMIST_ALIEN:
					{
						_toHighlight.Clear();
						_toHighlight.element = eHLElement.RADIAL_INFO_BUTTON;
						TutorialsManager.Instance.HighlightElement(ref _toHighlight, true);

						AdvanceStep();
					}
					break;

					case eBuildingType.BASIC_BARRACKS:
					case eBuildingType.BASIC_BARRACKS_ALIEN:
					case eBuildingType.SHOOTING_RANGE:
					case eBuildingType.SHOOTING_RANGE_ALIEN:
					case eBuildingType.OUTPOST:
					case eBuildingType.OUTPOST_ALIEN:
					{
						panel = GUIManager.Instance.GetCurrentInGameWindow();
						if (!panel)
						{
							Abort();
							return;
						}

						radMenu = panel.GetComponent<RadialMenu>();
						if (!radMenu)
						{
							Abort();
							return;
						}

						// These types call FocusUnits on the open radial menu and place no
						// highlight.
						radMenu.FocusUnits();

						AdvanceStep(2);
					}
					break;

					default:
						// Any other type places nothing and takes the same AdvanceStep(2) as the
						// FocusUnits branch.
						AdvanceStep(2);
					break;
				}
			}
			break;

			case 4: //check if player closed menu
			{
				if(GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.RADIAL_MENU)
				{
					ClearHighlights();
					AdvanceStep();
				}
			}
			break;

			default:
				Abort();
			break;
		}
	}
}
