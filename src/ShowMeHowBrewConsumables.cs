/*
 * Guides the player to brew a consumable at the mad alchemist. Step 0 moves the camera to a mad
 * alchemist that is not upgrading, highlights it, and picks the consumable from a USE_CONSUMABLES
 * timed quest. Steps 1–3 wait for that building's radial menu and its info button, and steps 4–7
 * highlight the category tab and the brew button while checking that the window stays open. Each
 * wait step aborts if the player moves to an unexpected panel. Reaching step 8 or higher falls to
 * the default case, which aborts and ends the guide.
 */
using System.Linq;
using UnityEngine;

public class ShowMeHowBrewConsumables : ShowMeHowBase
{
	private Building _building;
	private BuildingMadAlchemist madAlchemist;

	private PowerupType _powerupType = PowerupType.NONE;
	private PowerupCategory _powerupCategory = PowerupCategory.NONE;

	public override ShowMeHowManager.ShowMeHow GetShowMeHowType()
	{
		return ShowMeHowManager.ShowMeHow.BrewConsumables;
	}

	public override bool ShouldAbort()
	{
		if (TutorialsManager.Instance == null ||
			GUIManager.Instance == null ||
			ShowMeHowManager.Instance == null)
			return true;
		return false;
	}

	public override void Run()
	{
		if (Time.time < _allowRunFromTime)
		{
			return;
		}

		if ( ShouldAbort() )
		{
			Abort();
			return;
		}

		// These locals are reset on every call; only the fields carry data from one step to the
		// next.
		UIPanel panel = null;
		RadialMenu rMenu = null;
		Building b = null;
		PowerupCategory currentCategory = PowerupCategory.NONE;

		switch (_step)
		{
			case 0:
				// If no mad alchemist is built, the guide aborts at once.
				if (!BuildingManager.Instance.isBuildingConstructed(eBuildingType.MAD_ALCHEMIST))
				{
					Abort();
					return;
				}
			
				// FirstOrDefault returns null when no alchemist matches, for example when the only
				// one is upgrading, so the b != null check sees null.
				b = Building.AllInstances.FirstOrDefault(x => BuildingManager.IsMadAlchemist(x.buildingType) && !x.Upgrading);
				GameObject target = null;
				if (b != null)
				{
					target = b.gameObject;
				}
				if (target)
				{
					RtsCamera camera = Camera.main.GetComponent<RtsCamera>();
					if (camera)
					{
						camera.JumpTo(target, true);
						camera.ForcedUpdate();
					}

					_building = target.GetComponent<Building>();
					if (_building)
					{
						_toHighlight.Clear();
						_toHighlight.element = eHLElement.BUILDING;
						_toHighlight.buildingType = BuildingManager.GetCorrectBuildingType(eBuildingType.MAD_ALCHEMIST);
						_toHighlight.objectRef = target;
						TutorialsManager.Instance.HighlightElement(ref _toHighlight, true);
					}
				}

				// A quest whose consumable is NONE sets GrenadeBomb as a fallback and the loop
				// goes on, while a concrete consumable wins and stops the loop. For example,
				// [NONE, Healing] gives Healing and [NONE] gives GrenadeBomb.
				foreach (var timedQuest in MissionManager.Instance.CurrentTimedQuests)
				{
					if (timedQuest.QuestType == MissionManager.QuestTypes.USE_CONSUMABLES)
					{
						// even though NONE is actually a consumable we don't want to count it as the quest's consumable
						if (timedQuest.Consumable == PowerupType.NONE)
						{
							_powerupType = PowerupType.GrenadeBomb;
						}
						else
						{
							_powerupType = timedQuest.Consumable;
							break;
						}
					}
				}

				// With no USE_CONSUMABLES quest, _powerupType keeps its earlier value, which
				// starts as NONE, and the guide aborts.
				if (_powerupType != PowerupType.NONE)
				{
					_powerupCategory = UnitManager.Instance.GetCategoryForPowerup(_powerupType);
					AdvanceStep();
				}
				else
				{
					Abort();
				}
				break;

			case 1:
				// While no panel is open the step keeps waiting; any panel other than the radial
				// menu, or a radial menu for another building, aborts.
				if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.RADIAL_MENU)
				{
					panel = GUIManager.Instance.GetCurrentInGameWindow();
					if (!panel)
					{
						Abort();
						return;
					}
				
					rMenu = panel.GetComponent<RadialMenu>();
					if (!rMenu)
					{
						Abort();
						return;
					}
				
					b = rMenu.SelectedBuilding;
					if (!b)
					{
						Abort();
						return;
					}

					if (BuildingManager.IsMadAlchemist(b.buildingType))
					{
						ClearHighlights();
						AdvanceStep();
					}
					else
					{
						Abort();
					}
				}
				else if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.NONE)
				{
					Abort();
				}
				break;

			case 2:
				_toHighlight.Clear();
				// If the consumable is already brewing, the instant finish button is highlighted
				// instead of the info button.
				if (UnitManager.Instance.isBrewingConsumable(_powerupType))
				{
					_toHighlight.element = eHLElement.INSTANT_FINISH;
				}
				else
				{
					_toHighlight.element = eHLElement.RADIAL_INFO_BUTTON;
				}
				TutorialsManager.Instance.HighlightElement(ref _toHighlight, true);
				AdvanceStep();
				break;

			case 3:
				// wait for the building panel to come up
				// if the consumable is already brewing, skip to the end
				if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.RADIAL_MENU)
				{
					if (UnitManager.Instance.isBrewingConsumable(_powerupType))
					{
						ClearHighlights();
						// Jumping 5 from step 3 lands on step 8, the default case, so an already
						// brewing consumable ends the guide on the next call.
						AdvanceStep(5);
					}
					else if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.BUILDING_INFO_WINDOW)
					{
						ClearHighlights();
						AdvanceStep();
					}
					else
					{
						Abort();
					}
				}
				break;

			case 4:
				_toHighlight.Clear();
				_toHighlight.element = eHLElement.CONSUMABLE_CATEGORY_BUTTON;
				_toHighlight.powerupCategory = _powerupCategory;
				TutorialsManager.Instance.HighlightElement(ref _toHighlight, true);
				if (!madAlchemist)
				{
					// The component is looked up once in the current window's children and then
					// cached in the field, so step 5 can abort if it was not found.
					madAlchemist = GUIManager.Instance.GetCurrentInGameWindow().transform.GetComponentInChildren<BuildingMadAlchemist>();
				}
				AdvanceStep();
				break;

			case 5:
				if (!madAlchemist)
				{
					Abort();
					return;
				}

				if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.BUILDING_INFO_WINDOW)
				{
					Abort();
					return;
				}

				currentCategory = madAlchemist.currentCategory;
				// The step waits until the alchemist's selected category matches the quest
				// consumable's category.
				if (currentCategory == _powerupCategory)
				{
					ClearHighlights();
					AdvanceStep();
				}
				break;

			case 6:
				_toHighlight.Clear();
				_toHighlight.element = eHLElement.BREW_CONSUMABLE_BUTTON;
				_toHighlight.powerupType = _powerupType;
				TutorialsManager.Instance.HighlightElement(ref _toHighlight, true);
				AdvanceStep();
				break;

			case 7:
				// if window closes, or consumable is brewing, exit
				if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.BUILDING_INFO_WINDOW)
				{
					ClearHighlights();
					AdvanceStep();
				}
				if (UnitManager.Instance.isBrewingConsumable(_powerupType))
				{
					ClearHighlights();
					AdvanceStep();
				}

				// This check runs after the advance checks, so switching to another category
				// aborts even in a call that also advanced.
				currentCategory = madAlchemist.currentCategory;
				if (currentCategory != _powerupCategory)
				{
					Abort();
				}
				break;

			default:
				Abort();
				break;
		}
	}
}
