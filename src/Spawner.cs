/*
 * Turns taps on the spawn zone, or target-directed requests, into squads of units taken from a
 * SquadBuilder. Level and attack events enable it on attack levels and disable it elsewhere, and a
 * camera drag sets a flag that suppresses taps until LateUpdate clears it. SpawnCrew places and
 * activates the members of the builder's single planned squad. SpawnAllCrew does the same for
 * every stored unit whose card is not already spawned or disabled, grouping members into one squad
 * per card name. Both spawn paths record replay events while recording, deduct the used units,
 * register the squads with SquadManager and reset the builder.
 */
using System.Collections.Generic;
using UnityEngine;

public class Spawner : MonoBehaviour
{
    /// <summary>
    /// Set when a touch moves the camera and cleared in every LateUpdate, so only a release that
    /// arrives before that frame's LateUpdate is ignored.
    /// </summary>
    bool m_bIgnoreClick = false;
    /// <summary>
    /// Limits the leader to one spawn per attack. OnLevelLoaded and AttackStarted reset it.
    /// </summary>
    bool leaderSpawned = false;

    /// <summary>
    /// Holds the per-type counts of units used in one spawn pass, which are then handed to
    /// UnitManager.RemoveUnits.
    /// </summary>
    Dictionary<UnitTypes, int> unitsToRemove = new Dictionary<UnitTypes, int>(UnitTypesComparer.Instance);

    /// <summary>
    /// OnClick fetches this from BattleControl when it is empty, and both spawn methods replace it
    /// with the builder they are given.
    /// </summary>
    SquadBuilder m_SquadBuilder = null;

	void Awake()
	{
		GameManager.OnLevelLoaded += OnLevelLoaded;
		TouchManager.onRelease += OnClick;
        TouchManager.onTouchMovesCamera += IgnoreClick;
        GameManager.onChangedFromVisitToAttack += AttackStarted;

    }// Awake()

    /// <summary>
    /// Removes each handler added in Awake, so these static events stop calling this component once
    /// it is destroyed.
    /// </summary>
    private void OnDestroy()
    {
        GameManager.OnLevelLoaded -= OnLevelLoaded;
        TouchManager.onRelease -= OnClick;
        TouchManager.onTouchMovesCamera -= IgnoreClick;
        GameManager.onChangedFromVisitToAttack -= AttackStarted;
    }

    void AttackStarted()
    {
        enabled = true;
        leaderSpawned = false;
    }

    public void IgnoreClick()
    {
        m_bIgnoreClick = true;
    }// IgnoreClick()

    void LateUpdate()
    {
        m_bIgnoreClick = false;
    }// LateUpdate()

    public void OnLevelLoaded(LevelData levelData)
    {
        // Level types not listed in either branch leave enabled and leaderSpawned unchanged.
        if (levelData.LevelType == LevelType.NONE ||
            levelData.LevelType == LevelType.FRIEND_STRONGHOLD ||
            levelData.LevelType == LevelType.MAP ||
            levelData.LevelType == LevelType.REPLAY)
        {
            enabled = false;
        }
        else if (levelData.LevelType == LevelType.ENEMY_STRONGHOLD ||
            levelData.LevelType == LevelType.EVIL_PIRATE_CAMP)
        {
            enabled = true;
            leaderSpawned = false;
        }
    }// OnLevelLoaded()

    private void OnClick(GameObject target)
	{
        // Checks run cheapest first: no camera, a drag in progress, a tutorial lock and a touch on
        // the GUI each end the tap before any raycast.
        if (Camera.main == null || m_bIgnoreClick)
        {
            return;
        }

        if (!TutorialsManager.Instance.CanSpawnUnits())
        {
            return;
        }

        if (TouchManager.Instance.TouchOnGUI)
        {
            return;
        }

        Vector3 clickLocation = TouchManager.Instance.MousePosOnRelease;
        Ray ray = Camera.main.ScreenPointToRay(clickLocation);

        int layerMask = 0;
        layerMask = 1 << LayerMask.NameToLayer("SpawnZone");

        RaycastHit hitData;

        // The ray only hits colliders on the SpawnZone layer, so taps elsewhere spawn nothing.
        if (!Physics.Raycast(ray, out hitData, float.PositiveInfinity, layerMask))
        {
            return;
        }

        if (m_SquadBuilder == null)
        {
            m_SquadBuilder = BattleControl.Instance ? BattleControl.Instance.builder : null;
        }

        if(m_SquadBuilder != null)
        {
			SpawnCrew(m_SquadBuilder, hitData.point);
        }
    }

	/// <summary>
	/// Picks an anchor point, using the touch hit point unless the target has a Building or
	/// BaseSoldierAI, projects it onto the spawn zone edge, then spawns one squad or all of them
	/// depending on AllSquadCardsSelected. Returns null when there is no spawn zone or the tutorial
	/// forbids spawning.
	/// </summary>
	public List<Squad> SpawnCrewToTarget(SquadBuilder builder, GameObject target)
	{
		if (SpawnZone.instance == null)
		{
			return null;
		}

		if (!TutorialsManager.Instance.CanSpawnUnits())
		{
			return null;
		}

		Vector3 clickLocation = TouchManager.Instance.HitData.point;

		Building building = target != null ? target.GetComponent<Building>() : null;
		BaseSoldierAI enemy = target != null  ? target.GetComponent<BaseSoldierAI>() : null;

		if (building != null)
		{
			clickLocation = building.cachedTransform.position;
		}
		else if (enemy != null)
		{
			clickLocation = enemy.cachedTransform.position;
		}


		Vector3 position = SpawnZone.instance.PointOnEdge(clickLocation);

		// A zero vector from PointOnEdge is read as "no edge point", so the zone's own position is
		// used instead.
		if (VectorExtensions.Compare(position, Vector3.zero))
		{
			position = SpawnZone.instance.cachedTransform.position;
		}

        if (!BattleControl.Instance.AllSquadCardsSelected)
        {
            return SpawnCrew(builder, position);
        }
        else
        {
            return SpawnAllCrew(builder, position);
        }
	}// SpawnCrewToTarget()

    /// <summary>
    /// Spawns the builder's planned members around the given point into one squad, then registers
    /// the squad and resets the builder. Returns null when there is no SquadManager, a retreat was
    /// ordered, the tutorial forbids spawning, the plan is empty or the crew limit is reached.
    /// </summary>
    private List<Squad> SpawnCrew(SquadBuilder builder, Vector3 position)
    {
        if (SquadManager.Instance == null || SquadManager.Instance.RetreatOrderGiven)
        {
            return null;
        }

        if (!TutorialsManager.Instance.CanSpawnUnits())
        {
            return null;
        }

        if (m_SquadBuilder != builder)
        {
            m_SquadBuilder = builder;
        }

        if (m_SquadBuilder != null)
        {
			// An empty plan returns before the crew-limit check, so no error message is shown in
			// that case.
			if (m_SquadBuilder.m_SquadPlanDict.Count < 1)
			{
				return null;
			}

            if (!SquadManager.Instance.CanSpawnSquad())
            {
                string reasonMessage = Language.Get("ERROR_CREW_LIMIT", "Errors");
                GUIManager.Instance.ShowImportantMessage(reasonMessage, ShowMeHowManager.ShowMeHow.NONE);

                return null;
            }

			List<Squad> squads = new List<Squad>(); 

			// An existing squad on the builder receives the new members; otherwise one is created
			// for the first member that is not null.
			Squad squad = m_SquadBuilder.m_Squad;
            unitsToRemove.Clear();

			foreach (KeyValuePair<GameObject, UnitTypes> keyValuePair in m_SquadBuilder.m_SquadPlanDict)
			{
				UnitTypes unitType = keyValuePair.Value;

                // Spawn reads SelectedUnit, so it is set before each call. Spawn's return value is
                // not checked, so placement below goes ahead either way.
                UnitManager.Instance.SelectedUnit = unitType;

                // The counts accumulate over the whole plan; for example, two ZEPPELIN entries and
                // one of another type give ZEPPELIN 2 and the other type 1.
                if (unitsToRemove.ContainsKey(unitType))
                {
                    unitsToRemove[unitType]++;
                }
                else
                {
                    unitsToRemove.Add(unitType, 1);
                }

                Spawn();

                GameObject member = keyValuePair.Key;

                // Counting and Spawn already ran for this entry, so a destroyed member is still
                // deducted even though it is not placed.
                if (member == null)
				{
					continue;
				}

				SquadMemberAI memberAI = member.GetComponent<SquadMemberAI>();
				CapsuleCollider cc = member.GetComponent<CapsuleCollider>();
				Vector3 offsetFromCapsuleCenter = Vector3.zero;

				if (cc != null)
				{
					offsetFromCapsuleCenter = cc.center;
				}

                Vector3 randomPosition = Vector3.zero;

                Vector3 actualPosition = position;
				bool alien = GameManager.Instance.Faction == Faction.ALIENS;

                #region GoBlimpGo

                // Zeppelins, sappers and, unless the player's faction is aliens, Calico Kongs are
                // placed in the air.
                bool airborne = unitType == UnitTypes.ZEPPELIN ||
                                unitType == UnitTypes.SAPPER ||
                                (unitType == UnitTypes.CALICO_KONG && alien == false);

                if (airborne)
                {
                    // Airborne members start 4 units up. Up to 50 random x/z offsets within ±1.5
                    // are tried until a 1.5-radius sphere at that offset plus the capsule centre
                    // overlaps nothing; if all 50 overlap, the last offset is used anyway.
                    randomPosition.y = 4.0f;
                    randomPosition.x = Random.Range(-1.5f, 1.5f);
                    randomPosition.z = Random.Range(-1.5f, 1.5f);

                    for (int iter = 50; iter > 0; --iter)
                    {
                        if (Physics.CheckSphere(position + randomPosition + offsetFromCapsuleCenter, 1.5f))
                        {
                            randomPosition.x = Random.Range(-1.5f, 1.5f);
                            randomPosition.z = Random.Range(-1.5f, 1.5f);
                        }
                        else
                        {
                            break;
                        }
                    }

                    actualPosition = position + randomPosition;
                }
                else
                {
                    // Ground members get a random x/z offset within ±1.5. If that leaves the zone,
                    // the point is pulled onto the zone edge, with the same zero-vector fallback
                    // to the zone position.
                    randomPosition.x = Random.Range(-1.5f, 1.5f);
                    randomPosition.z = Random.Range(-1.5f, 1.5f);
                    actualPosition = position + randomPosition;

                    if (!SpawnZone.instance.IsPointInside(actualPosition))
                    {
                        actualPosition = SpawnZone.instance.PointOnEdge(actualPosition);

                        if (VectorExtensions.Compare(actualPosition, Vector3.zero))
                        {
                            actualPosition = SpawnZone.instance.cachedTransform.position;
                        }
                    }
                }

				#endregion

				member.transform.position = actualPosition;
				// Rotate is relative, so this adds a half turn about Y to whatever rotation the
				// member already has.
				member.transform.Rotate(0f, 180f, 0f);

                if (ReplayManager.Instance.IsRecording())
                {
                    // These defaults go into the replay when a non-leader has no SquadMemberAI;
                    // missing upgrade entries stay 0.
                    int damageUpgrade = 0, hpUpgrade = 0;
                    float speed = 2.5f;
                    int hp = 400;

                    // Leader stats come from LeaderManager instead of the unit's AI and upgrade
                    // table.
                    if (!LeaderManager.Instance.UnitIsLeader(unitType))
                    {
                        var unitUpgrades = UnitManager.Instance.PlayerUpgrades;

                        if (unitUpgrades != null && unitUpgrades.ContainsKey(unitType))
                        {
                            if (unitUpgrades[unitType].ContainsKey(UpgradeType.Damage))
                            {
                                damageUpgrade = unitUpgrades[unitType][UpgradeType.Damage];
                            }

                            if (unitUpgrades[unitType].ContainsKey(UpgradeType.Hitpoints))
                            {
                                hpUpgrade = unitUpgrades[unitType][UpgradeType.Hitpoints];
                            }
                        }

                        if (memberAI != null)
                        {
                            speed = memberAI.walkSpeed;
                            hp = memberAI.m_iHitpoints;
                        }
                    }
                    else
                    {
                        // leader used
                        damageUpgrade = LeaderManager.Instance.Leader_Points_Damage;
                        hpUpgrade = LeaderManager.Instance.Leader_Points_Hitpoints;
                        speed = LeaderManager.Instance.Leader_Speed;
                        hp = LeaderManager.Instance.Leader_Hitpoints;
                    }

                    ReplayManager.Instance.RecordEvent(new SpawnUnitEvent(member, unitType, true, alien, hpUpgrade, damageUpgrade, speed, hp, member.transform.position, member.transform.rotation));
                }

				// The member is activated only after it is positioned and its spawn event is
				// recorded.
				member.SetActive(true);
				
				// The deploy event is recorded only when this call has to create the squad itself.
				if (squad == null)
				{
					PirateEventCreator.RecordBattleDeploy(m_SquadBuilder.squadCardName);
					GameObject squadGO = new GameObject("Squad");
					squad = squadGO.AddComponent<Squad>();
					squad.userTargetSearchRange = BattleControl.Instance ? BattleControl.Instance.currentRange : 5f;
				}
				
				squad.AddMember(memberAI);
				
			}

			// The card's spawn callback runs after every member has been added but before the
			// squad is registered and OnSpawn runs.
			if (squad != null && m_SquadBuilder.onSquadSpawnedDict.ContainsKey(m_SquadBuilder.squadCardName))
			{
				m_SquadBuilder.onSquadSpawnedDict[m_SquadBuilder.squadCardName].Invoke(squad);
			}

	        // Units are deducted with the free-unit flag set whenever the current level belongs to
	        // a different player than the local one.
	        bool ignoreFreeUnit = GameManager.Instance.CurrentLevel.PlayerId != GameManager.Instance.PlayerId;

            UnitManager.Instance.RemoveUnits(unitsToRemove, ignoreFreeUnit);

			// A squad that ended up with no members is neither registered nor cleared from the
			// builder.
			if (squad != null && squad.GetMemberCount() > 0)
			{
                SquadManager.Instance.ClearSelection();
                SquadManager.Instance.AddSquad(squad);
                m_SquadBuilder.m_Squad = null;
                squad.cardName = m_SquadBuilder.squadCardName;           
                squad.OnSpawn();
			}

            m_SquadBuilder.Reset(false);
			SquadManager.Instance.IgnoreClick();
            RaidManager.Instance.BulletTime(false);

			// The list always has one entry, which is null when every planned member was null and
			// the builder held no squad.
			squads.Add(squad);
            return squads;
        }
        else
        {
            Debug.LogWarning("Need SquadBuilder to spawn");
            return null;
        }
	}// SpawnCrew()


    /// <summary>
    /// Spawns every stored unit whose card is not yet spawned or disabled, with one new squad per
    /// card name, then registers each non-empty squad. Unlike SpawnCrew, a missing SquadManager
    /// does not return early here.
    /// </summary>
    private List<Squad> SpawnAllCrew(SquadBuilder builder, Vector3 position)
    {
        if (SquadManager.Instance != null && SquadManager.Instance.RetreatOrderGiven)
        {
            return null;
        }

        if (!TutorialsManager.Instance.CanSpawnUnits())
        {
            return null;
        }

        if (m_SquadBuilder != builder)
        {
            m_SquadBuilder = builder;
        }

        if (m_SquadBuilder != null)
        {
            if (!SquadManager.Instance.CanSpawnSquad())
            {
                string reasonMessage = Language.Get("ERROR_CREW_LIMIT", "Errors");
                GUIManager.Instance.ShowImportantMessage(reasonMessage, ShowMeHowManager.ShowMeHow.NONE);

                return null;
            }

            Dictionary<eCardName, Squad> spawnedSquads = new Dictionary<eCardName, Squad>();
            Squad squad;

            // Each entry maps a member GameObject to a pair of its card name (Value.Key) and unit
            // type (Value.Value).
            foreach (var squadParams in m_SquadBuilder.m_unitsInStorage)
            {     
                if (SquadManager.Instance.IsSquadSpawned(squadParams.Value.Key) || BattleControl.Instance.IsButtonDisable(squadParams.Value.Key))
                {
                    continue;
                }

                // The dictionary is cleared for each member, so every RemoveUnits call below
                // deducts a count of 1 for this unit type.
                unitsToRemove.Clear();

                var pair = squadParams.Value;
                var unitType = pair.Value;

                UnitManager.Instance.SelectedUnit = unitType;

                if (unitsToRemove.ContainsKey(unitType))
                {
                    unitsToRemove[unitType]++;
                }
                else
                {
                    unitsToRemove.Add(unitType, 1);
                }

                Spawn();

                var member = squadParams.Key;
                var memberAI = member.GetComponent<SquadMemberAI>();
                var cc = member.GetComponent<CapsuleCollider>();
                Vector3 offsetFromCapsuleCenter = Vector3.zero;

                if (cc)
                {
                    offsetFromCapsuleCenter = cc.center;
                }
                
                Vector3 randomPosition = Vector3.zero;
                Vector3 actualPosition = position;
                bool alien = GameManager.Instance.Faction == Faction.ALIENS;
                
                #region GoBlimpGo
                
                bool airborne = unitType == UnitTypes.ZEPPELIN ||
                                unitType == UnitTypes.SAPPER ||
                                (unitType == UnitTypes.CALICO_KONG && alien == false);

                if (airborne)
                {
                    randomPosition.x = Random.Range(-1.5f, 1.5f);
                    randomPosition.z = Random.Range(-1.5f, 1.5f);
                    randomPosition.y = 4.0f;

                    for (int iter = 50; iter > 0; --iter)
                    {
                        if (Physics.CheckSphere(position + randomPosition + offsetFromCapsuleCenter, 1.5f))
                        {
                            randomPosition.x = Random.Range(-1.5f, 1.5f);
                            randomPosition.z = Random.Range(-1.5f, 1.5f);
                        }
                        else
                        {
                            break;
                        }
                    }

                    actualPosition = position + randomPosition;
                }
                else
                {
                    randomPosition.x = Random.Range(-1.5f, 1.5f);
                    randomPosition.z = Random.Range(-1.5f, 1.5f);
                    actualPosition = position + randomPosition;

                    if (!SpawnZone.instance.IsPointInside(actualPosition))
                    {
                        actualPosition = SpawnZone.instance.PointOnEdge(actualPosition);

                        if (VectorExtensions.Compare(actualPosition, Vector3.zero))
                        {
                            actualPosition = SpawnZone.instance.cachedTransform.position;
                        }
                    }
                }
                
                #endregion
                
                member.transform.position = actualPosition;
                member.transform.Rotate(0f, 180f, 0f);

                if (ReplayManager.Instance.IsRecording())
                {
                    int damageUpgrade = 0, hpUpgrade = 0;
                    float speed = 2.5f;
                    int hp = 400;

                    if (!LeaderManager.Instance.UnitIsLeader(unitType))
                    {
                        var unitUpgrades = UnitManager.Instance.PlayerUpgrades;

                        if (unitUpgrades != null && unitUpgrades.ContainsKey(unitType))
                        {
                            if (unitUpgrades[unitType].ContainsKey(UpgradeType.Damage))
                            {
                                damageUpgrade = unitUpgrades[unitType][UpgradeType.Damage];
                            }

                            if (unitUpgrades[unitType].ContainsKey(UpgradeType.Hitpoints))
                            {
                                hpUpgrade = unitUpgrades[unitType][UpgradeType.Hitpoints];
                            }
                        }

                        speed = memberAI.walkSpeed;
                        hp = memberAI.m_iHitpoints;
                    }
                    else
                    {
                        // leader used
                        damageUpgrade = LeaderManager.Instance.Leader_Points_Damage;
                        hpUpgrade = LeaderManager.Instance.Leader_Points_Hitpoints;
                        speed = LeaderManager.Instance.Leader_Speed;
                        hp = LeaderManager.Instance.Leader_Hitpoints;
                    }

                    ReplayManager.Instance.RecordEvent(new SpawnUnitEvent(member, unitType, true, alien, hpUpgrade, damageUpgrade, speed, hp, member.transform.position, member.transform.rotation));
                }

                member.SetActive(true);

                // The first member of a card creates its squad and fires that card's callback at
                // once, so the callback sees the squad before any members are added.
                if (!spawnedSquads.ContainsKey(squadParams.Value.Key))
                {
                    PirateEventCreator.RecordBattleDeploy(squadParams.Value.Key);
                    GameObject squadGO = new GameObject("Squad");
                    squad = squadGO.AddComponent<Squad>();
                    squad.userTargetSearchRange = BattleControl.Instance ? BattleControl.Instance.currentRange : 5f;

                    spawnedSquads.Add(squadParams.Value.Key, squad);

                    if (m_SquadBuilder.onSquadSpawnedDict.ContainsKey(squadParams.Value.Key))
                    {
                        m_SquadBuilder.onSquadSpawnedDict[squadParams.Value.Key].Invoke(spawnedSquads[squadParams.Value.Key]);
                    }
                }

                spawnedSquads[squadParams.Value.Key].AddMember(memberAI); 

                bool ignoreFreeUnit = GameManager.Instance.CurrentLevel.PlayerId != GameManager.Instance.PlayerId;

                UnitManager.Instance.RemoveUnits(unitsToRemove, ignoreFreeUnit);            
            }

            // Each registration is preceded by ClearSelection, so the selection is cleared again
            // for every non-empty squad.
            foreach (var squadAsset in spawnedSquads)
            {
                if (squadAsset.Value != null && squadAsset.Value.GetMemberCount() > 0)
                {
                    SquadManager.Instance.ClearSelection();
                    SquadManager.Instance.AddSquad(squadAsset.Value);
                    m_SquadBuilder.m_Squad = null;
                    squadAsset.Value.cardName = squadAsset.Key;
                    squadAsset.Value.OnSpawn();
                }
            }

            m_SquadBuilder.Reset(false);
            SquadManager.Instance.IgnoreClick();
            RaidManager.Instance.BulletTime(false);

            // Returns every squad created, including empty ones; the list is empty when no card
            // was spawned.
            List<Squad> squads = new List<Squad>();
            foreach (var squadAsset in spawnedSquads)
            {
                squads.Add(squadAsset.Value);
            }

            return squads;
        }
        else
        {
            Debug.LogWarning("Need SquadBuilder to spawn");
            return null;
        }
    }

    /// <summary>
    /// Non-leader types fail when none of that type are left. A leader type is swapped for
    /// LeaderManager's chosen leader and allowed once per attack, and passes through unchanged when
    /// no leader is chosen. It returns true after notifying RaidManager.
    /// </summary>
    bool Spawn()
    {
        UnitTypes unitType = UnitManager.Instance.SelectedUnit;

        if (!LeaderManager.IsLeader(unitType))
        {
            if (UnitManager.Instance.GetUnitCountByType(unitType) <= 0)
            {
                return false;
            }
        }
        else if (LeaderManager.Instance.Leader != UnitTypes.NONE)
        {
            unitType = LeaderManager.Instance.Leader;

            if (leaderSpawned)
            {
                return false;
            }

            leaderSpawned = true;
        }

        RaidManager.Instance.UnitSpawned(unitType);

        return true;
    }
}
