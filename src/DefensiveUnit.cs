/*
 * Defends with a squad of spawned units instead of a model effect. SpawnDefenders builds a dormant
 * squad beside the building. TriggerLoop waits for a player unit within range while that squad has
 * members, and Trigger wakes the defenders and lets them go. While the squad is still held,
 * destroying the building also destroys the defenders and the squad object; after Trigger the
 * reference is dropped, so the released defenders outlive the building.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DefensiveUnit : DefensiveBuilding
{
	public UnitTypes UnitToSpawn;
	public int SpawnAmount = 2;
	/// <summary>
	/// Set by SpawnDefenders and cleared by Trigger; null means there is nothing to wake or clean
	/// up.
	/// </summary>
	protected Squad m_DefenderSquad;
	public int playerWeaponLevel;
	public int playerArmorLevel;

	public override void OnDestroy ()
	{
		RemoveDefenders();
		
		base.OnDestroy ();
	}

	public override void SpawnDefenders()
	{
		Dictionary<UnitTypes, Dictionary<UpgradeType, int>> upgrades;
		// In the player's own stronghold the player's upgrades apply; elsewhere the defender
		// upgrades do.
		if (DeltaDNA.Singleton<GameManager>.Instance.IsInPlayerStronghold())
		{
			Debug.Log(this.name+": Spawning defenders using PlayerUpgrades");
			upgrades = UnitManager.Instance.PlayerUpgrades;	
		}
		else
		{
			Debug.Log(this.name+": Spawning defenders using DefenderUpgrades");
			upgrades = UnitManager.Instance.DefenderUpgrades;
		}

		if(upgrades == null)
		{
			// The whole spawn is retried every half second until the upgrade data exists.
			Invoke("SpawnDefenders", 0.5f);
			Debug.LogWarning(this.name+".SpawnDefenders() No upgrade data yet, retrying later.");
			return;
		}

		GameObject defenderSquadObject = new GameObject("Defender Squad");
		m_DefenderSquad = defenderSquadObject.AddComponent<Squad>();
		m_DefenderSquad.SquadColor = SquadManager.Instance.DefensiveSquadColor;
		SquadManager.Instance.AddDynamicSquad(m_DefenderSquad);
		// In hostile levels the squad is marked as enemy.
		if (DeltaDNA.Singleton<GameManager>.Instance.CurrentLevel.IsHostile())
		{
			m_DefenderSquad.SetEnemy();
		}

		playerWeaponLevel = 0;
		playerArmorLevel = 0;
		// Both levels default to 0 when the unit type or an upgrade kind is absent.
		if (upgrades.ContainsKey(UnitToSpawn))
		{
			if (upgrades[UnitToSpawn].ContainsKey(UpgradeType.Damage) )
			{
				playerWeaponLevel = upgrades[UnitToSpawn][UpgradeType.Damage];
			}
			if (upgrades[UnitToSpawn].ContainsKey(UpgradeType.Hitpoints) )
			{
				playerArmorLevel = upgrades[UnitToSpawn][UpgradeType.Hitpoints];
			}
		}

		// The armour level goes into the prefab lookup. A missing prefab aborts before any unit is
		// made, leaving an empty registered squad.
		Object unitType = UnitManager.Instance.GetPrefabForUnitType(UnitToSpawn, DeltaDNA.Singleton<GameManager>.Instance.Faction != Faction.ALIENS, playerArmorLevel, null);
		if(unitType == null)
		{
			return;
		}

		Vector3 towardsPoint = Vector3.zero;
		SpawnZone sz = SpawnZone.instance;
		if (sz)
		{
			// Defenders face a point on the spawn zone's edge derived from the building position,
			// or the world origin when there is no spawn zone.
			towardsPoint = sz.PointOnEdge(this.Data.Position);
		}

		for(int i = 0; i < SpawnAmount; i++)
		{
			GameObject prefabInstance = Object.Instantiate(unitType) as GameObject;
			if(prefabInstance == null)
				continue;
				
			// Each unit is scattered up to 0.75 on x and z around the building, for example (0.3,
			// 0, -0.6).
			Vector3 offset = new Vector3(UnityEngine.Random.Range(-0.75f, 0.75f), 0,UnityEngine.Random.Range(-0.75f, 0.75f));
			
			SquadMemberAI squadAI = prefabInstance.GetComponent<SquadMemberAI>();
			if(squadAI == null)
				continue;
				// AI stays off until Trigger starts it, so the defenders wait in place.
				squadAI.m_AutoStartAI = false;
				squadAI.cachedTransform.position = this.Data.Position + offset;
				squadAI.cachedTransform.LookAt(towardsPoint);
				m_DefenderSquad.AddMember(squadAI);

				// Replay stats data.
				squadAI.LoadStats(UnitToSpawn, 1, false);
				if (ReplayManager.Instance.IsRecording())
				{
					// Spawns made while the event timer isn't running are logged but not recorded.
					if (ReplayManager.Instance.IsEventTimerRunning())
					{
						ReplayManager.Instance.RecordEvent(new SpawnUnitEvent(prefabInstance, 
						                                                      UnitToSpawn,
						                                                      false == DeltaDNA.Singleton<GameManager>.Instance.CurrentLevel.IsHostile(),
						                                                      true,
						                                                      playerArmorLevel,
						                                                      playerWeaponLevel,
						                                                      squadAI.walkSpeed,
						                                                      squadAI.maxHitpoints,
						                                                      prefabInstance.transform.position,
						                                                      prefabInstance.transform.rotation));
					}
					else
					{
						Debug.Log("*** Not recording defender spawn event: Event timer not running.");
					}
				}
		}

		m_DefenderSquad.MergeChildren();
	}
	
	protected override IEnumerator TriggerLoop()
	{
		if(triggerLoopRunning)
			yield break;
		triggerLoopRunning = true;
		
		// Unlike the base loop this one never stops by itself; it keeps polling every half second
		// until a unit is found.
		while(true)
        {
			if(m_DefenderSquad && m_DefenderSquad.GetMemberCount() > 0 )
			{
				// Uses the attack range rather than the trigger range, squared for the distance
				// query.
				float range = GetRange();
	
				SquadMemberAI unit = SquadManager.Instance.GetClosestPlayerUnitFromPosition(position, range * range) as SquadMemberAI;
					
				if(unit != null)
				{
					Trigger(unit);
					break;
				}
			}

			yield return Yielders.Get(0.5f);
		}
		
		triggerLoopRunning = false;
	}

	/// <summary>
	/// Replaces the base trigger entirely: there is no retreat check, replay event, unhide or
	/// Activated, so the building itself stays in place.
	/// </summary>
	public override void Trigger(SquadMemberAI unit)
	{
		if(m_DefenderSquad == null || m_DefenderSquad.GetMemberCount() == 0)
			return;

		for( int i = 0; i < m_DefenderSquad.GetMemberCount(); i++ )
		{
			SquadMemberAI defender = m_DefenderSquad.GetMemberAt(i);
			defender.StartAI();
		}
		
		m_DefenderSquad.RecalculateAiTarget(true);
		
		// Releasing the squad makes later triggers return early and stops RemoveDefenders from
		// destroying units now in play.
		m_DefenderSquad = null;


		Debug.Log(this.name+": Defenders Triggered");
	}

	protected override void RemoveDefenders()
	{
		if(m_DefenderSquad == null)
			return;
			
		for( int i = 0; i < m_DefenderSquad.GetMemberCount(); i++ )
		{
			SquadMemberAI defender = m_DefenderSquad.GetMemberAt(i);
			// This destroys the unit's whole GameObject.
			GameObject.Destroy(defender.gameObject);
		}
		// The squad's own object is destroyed after its members.
		GameObject.Destroy(m_DefenderSquad.gameObject);
	}
}
