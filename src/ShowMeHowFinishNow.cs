/*
 * Instantly completes whatever work the ShowMeHowManager target building is busy with, all in a
 * single step. The camera first jumps to the building. Then an upgrade in progress is finished, or
 * else the building type picks what UnitManager finishes. A missing target, a target without a
 * Building, or a main camera without an RtsCamera is skipped silently, and the step advances in
 * every case.
 */
using UnityEngine;

public class ShowMeHowFinishNow : ShowMeHowBase
{
	public ShowMeHowFinishNow()
	{

	}

	public override ShowMeHowManager.ShowMeHow GetShowMeHowType()
	{
		return ShowMeHowManager.ShowMeHow.FinishNow;
	}

	public override bool ShouldAbort()
	{
		if(ShowMeHowManager.Instance == null ||
		   UnitManager.Instance == null)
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

		switch(_step)
		{
			case 0: //check the target
			{
				GameObject      target = ShowMeHowManager.Instance.Target;
				if(target)
				{
					Building    building = target.GetComponent<Building>();
					if(building)
					{
						RtsCamera   cam;

						cam = Camera.main.GetComponent<RtsCamera>();
						if(cam)
						{
							cam.JumpTo(building.gameObject, true);
							cam.ForcedUpdate();
						}

						// The building's own upgrade takes priority over the type-specific work
						// below.
						if(building.Upgrading)
						{
							building.InstantFinishUpgrade(false);
						}
						else
						{
							switch(building.buildingType)
							{
								case eBuildingType.BASIC_BARRACKS:
								case eBuildingType.BASIC_BARRACKS_ALIEN:
								case eBuildingType.SHOOTING_RANGE:
								case eBuildingType.SHOOTING_RANGE_ALIEN:
									UnitManager.Instance.InstantHireUnitsFrom(building);
								break;

								case eBuildingType.BLACKSMITH:
								case eBuildingType.BLACKSMITH_ALIEN:
									UnitManager.Instance.InstantFinishUpgrade();
								break;

								case eBuildingType.MAD_ALCHEMIST:
								case eBuildingType.MAD_ALCHEMIST_ALIEN:
									// Brews are finished first, and consumable upgrades are
									// finished only when nothing is brewing, so a single call
									// never finishes both.
									if(UnitManager.Instance.IsAnyConsumableBeingBrewed())
									{
										UnitManager.Instance.InstantFinishConsumableBrews();
									}
									else
									if(UnitManager.Instance.IsAnyConsumableBeingUpgraded())
									{
										UnitManager.Instance.InstantFinishConsumableUpgrades();
									}
								break;
							}
						}
					}
				}

				AdvanceStep();
			}
			break;

			default:
				Abort();
			break;
		}
	}
}
