/*
 * Keeps track of the player's squads, the current squad selection, colour slots, the leader's
 * state and the retreat sequence, as a single instance that persists across scenes. Managed squads
 * join through AddSquad and leave through RemoveSquad, claiming and freeing a colour slot on the
 * way; dynamic squads are held separately and only have their targets checked. Touch releases
 * reach SetTarget, which gives the tapped object to every selected squad, and building or unit
 * deaths reach SquadTargetDies, which clears stale targets and asks for new paths. The colour
 * pools are built in Start, so colour requests made before then get magenta. Retreat orders every
 * squad out and starts a coroutine that finishes the raid.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DeltaDNA;
using System;

public class SquadManager : MonoBehaviour {

	/// <summary>
	/// In this class it serves only as the starting capacity of the lists; nothing here limits the
	/// number of squads to it.
	/// </summary>
	public static int MAX_SQUADS = 4;		// per player

	/// <summary>
	/// Managed squads: they hold a colour slot, are counted for selection-all, retreat and
	/// extraction, and raise SquadSpawned/SquadRemoved.
	/// </summary>
	private List<Squad> m_Squads = new List<Squad>(MAX_SQUADS);
	/// <summary>
	/// Squads added through AddDynamicSquad: they get no colour and no events, and SquadTargetDies
	/// handles them separately.
	/// </summary>
	private List<Squad> m_DynamicSquads = new List<Squad>();
	/// <summary>
	/// Current selection; SetTarget passes every accepted tap target to each entry.
	/// </summary>
	private List<Squad> m_SelectedSquads = new List<Squad>(MAX_SQUADS);

	private static SquadManager s_Instance;

	public static SquadManager Instance { get { return s_Instance; } }
	private bool CreateSingleton()
	{
		if (s_Instance != null)
		{
			Destroy(this.gameObject);
			return false;
		}

		ToolKit.DontDestroyOnLoad(this.gameObject);
		s_Instance = this;
		return true;
	}

    // Selection states
    public bool cancelTouch = false;
    /// <summary>
    /// Set during a camera-moving touch and cleared in LateUpdate, so it suppresses only releases
    /// handled in the same frame as a camera move.
    /// </summary>
    bool m_bIgnoreClick = false;
    /// <summary>
    /// One-shot suppression: the next release SetTarget sees is dropped and this flag is cleared.
    /// </summary>
    public bool m_bIgnoreRelease = false;

    // Squad color assignments
    public List<Color> SquadColors;
	public List<Color> GroupColors;
	public Color DefensiveSquadColor = Color.red;
	
	/// <summary>
	/// Colour slots, each pairing a colour with the squad holding it, or null when free; built once
	/// in Start from SquadColors.
	/// </summary>
	List<Tuple<Color, Squad>> m_AllSquadColors = null;
	List<Tuple<Color, AttackGroup>> m_AllGroupColors = null;

	// Leader
    private SquadMemberAI m_Leader = null;
	public bool m_LeaderUseSkill = false;
	bool retreatOrderGiven = false;
	float retreatTime = 0;


	/// <summary>
	/// Written only through IsLeaderSpawned so that the leader events fire.
	/// </summary>
	private bool _isLeaderSpawned = false;
	
    // EVENTS 

    public static System.Action onLeaderSpawned;
	public static System.Action onLeaderDied;
	public static Action SquadSpawned;
	public static Action SquadRemoved;

	// Leader accessor
    public SquadMemberAI GetLeader()
    {
        return m_Leader;
    }

    /// <summary>
    /// A null leader raises onLeaderDied only if a leader was spawned; a non-null member raises
    /// onLeaderSpawned only if IsLeader() is true and no leader was flagged yet. A non-leader
    /// member is stored without changing the flag.
    /// </summary>
    public void SetLeader(SquadMemberAI leader)
    {
        m_Leader = leader;
		if (m_Leader == null)
		{
			if (IsLeaderSpawned)
            {
                IsLeaderSpawned = false;
            }
			return;
		}

		if (leader.IsLeader() && !IsLeaderSpawned)
            IsLeaderSpawned = true;
    }

	public bool RetreatOrderGiven
	{
		get { return retreatOrderGiven;  }
	}

	public bool IsLeaderSpawned 
	{
		get
		{
			return _isLeaderSpawned;
		}
		// The event fires before the field is stored, so handlers reading IsLeaderSpawned still
		// see the old value; the setter fires even when the value is unchanged.
		set
		{
			if (value)
			{
			   if (onLeaderSpawned!= null)
			      onLeaderSpawned();
			}
			else
			{
				if (onLeaderDied != null)
			      onLeaderDied();
			}
			_isLeaderSpawned = value;
		}
	}

    // Selection
	public bool IsSelected (Squad squad)
	{
		for (int i = 0; i < m_SelectedSquads.Count; ++i)
		{
			if (m_SelectedSquads[i] == squad)
				return true;
		}

		return false;
	}

	public bool IsAnySelected ()
	{
		return (m_SelectedSquads.Count > 0);
	}

	public void SelectSquad (Squad squad, bool notifySquad = true)
	{
		if (squad == null)
			return;

		// A member of an attack group hands selection to its group instead of being selected on
		// its own.
		if (squad.attackGroup)
		{
			squad.attackGroup.SetSelected();
			return;
		}

		if (squad.IsDead() || squad.IsRetreating)
			return;

		// Tapping an already selected squad also makes the camera follow it; the selection is then
		// rebuilt with this squad alone.
		if (IsSelected(squad))
		{
			RtsCamera camera = RtsCamera.instance;
			if (camera != null)
				camera.Follow(squad.centerObject);
		}

		ClearSelection();
		m_SelectedSquads.Add(squad);
		ShowSquadReticle(squad, true);

		if (notifySquad)
			squad.OnActivate();
	}

	/// <summary>
	/// Searches managed squads only, matching by card name.
	/// </summary>
	public bool IsSquadSpawned (eCardName name)
	{
		for (int i = 0; i < m_Squads.Count; ++i)
		{
			if (m_Squads[i].cardName == name)
			{
				return true;
			}
		}

		return false;
	}

	void ShowSquadReticle (Squad squad, bool show)
	{
		if (squad != null)
			squad.ShowReticle(show);
	}

	public void SelectAllSquads (bool notifySquad = true)
	{
		SelectSquads(m_Squads, notifySquad);
	}

	/// <summary>
	/// Replaces the selection; a null list leaves it empty. Unlike SelectSquad this shows no
	/// reticles and does not skip retreating squads or hand off to attack groups.
	/// </summary>
	public void SelectSquads (List<Squad> squads, bool notifySquad = true)
	{
		ClearSelection();

		int count = (squads == null) ? 0 : squads.Count;
		for (int i = 0; i < count; ++i)
		{
			Squad squad = squads[i];

			if (!squad)
				continue;

			if (squad.IsDead())
				continue;

			m_SelectedSquads.Add(squad);

			if (notifySquad)
				squad.OnActivate();
		}
	}

	/// <summary>
	/// Hands back a new list holding the same squad references, so later selection changes leave it
	/// unchanged.
	/// </summary>
	public void SaveSquadSelection (out List<Squad> result)
	{
		result = new List<Squad>(m_SelectedSquads.Count);
		for (int i = 0; i < m_SelectedSquads.Count; ++i)
		{
			result.Add(m_SelectedSquads[i]);
		}
	}

	public void ClearSelection ()
	{
		for (int i = 0; i < m_SelectedSquads.Count; ++i)
		{
			Squad squad = m_SelectedSquads[i];

			// Destroyed Unity objects test false and are skipped, but the list is still emptied
			// below.
			if (!squad)
				continue;

			squad.OnDeactivate();
			ShowSquadReticle(squad, false);
		}

		m_SelectedSquads.Clear();
	}

	public bool CanSpawnSquad()
	{
		return true;
	}
	

	// --------------------------------------

	void Awake ()
	{
		if (!CreateSingleton())
			return;

        RegisterEvents();

    }


    void Start ()
    {
		// The pools are built only once; if the inspector list is null the pool stays null and
		// every colour request returns magenta.
		if (m_AllSquadColors == null && SquadColors != null)
		{
			// Add all squad colors to static array
			m_AllSquadColors = new List<Tuple<Color, Squad>>(SquadColors.Count);
			foreach (var color in SquadColors)
			{
				m_AllSquadColors.Add(new Tuple<Color, Squad>(color, null));
			}
		}

		if (m_AllGroupColors == null && GroupColors != null)
		{
			// Add all group colors to static array
			m_AllGroupColors = new List<Tuple<Color, AttackGroup>>(GroupColors.Count);
			foreach (var color in GroupColors)
			{
				m_AllGroupColors.Add(new Tuple<Color, AttackGroup>(color, null));
			}
		}
    }

    private void OnDestroy()
	{
		if (s_Instance == this)
		{
			s_Instance = null;

			UnregisterEvents();
		}
	}

	/// <summary>
	/// Must mirror UnregisterEvents; duplicates never reach this because Awake returns early.
	/// </summary>
	void RegisterEvents ()
    {
        TouchManager.onRelease += SetTarget;
		TouchManager.onTouchMovesCamera += IgnoreClick;
        BuildingManager.onBuildingDestroyed += OnBuildingDestroyed;
        BaseSoldierAI.UnitDied += OnUnitDestroyed;
    }

	void UnregisterEvents ()
	{
        TouchManager.onRelease -= SetTarget;
		TouchManager.onTouchMovesCamera -= IgnoreClick;
        BuildingManager.onBuildingDestroyed -= OnBuildingDestroyed;
        BaseSoldierAI.UnitDied -= OnUnitDestroyed;
    }

	void OnLevelWasLoaded (int level)
	{
		// Resets the static squad counter on every level load.
		Squad.s_SquadIndex = 0;
	}

	public void IgnoreClick ()
	{
		m_bIgnoreClick = true;
	}

	void LateUpdate ()
	{
		// Runs after the frame's touch handling, ending the camera-move suppression.
		m_bIgnoreClick = false;
		SquadMarker.UpdateInstances();
	}

	// Squad management
	public void AddSquad(Squad squad)
	{
        // The squad is added before colouring and selection, and SquadSpawned fires last, after
        // the squad is selected and activated.
        m_Squads.Add(squad);
        squad.SquadColor = InitializeSquadColor(squad);

		ClearSelection();
		SelectSquad(squad, true);

		if (SquadSpawned != null)
			SquadSpawned();
		
	}

	public void AddDynamicSquad (Squad squad)
	{
		m_DynamicSquads.Add(squad);
		// Dynamic squads are selected without OnActivate and receive no colour.
		SelectSquad(squad, false);
	}

	public void RemoveSquad(Squad squad)
	{
		// A squad not in the dynamic list is treated as managed: its colour is released and
		// SquadRemoved is raised even if it was not in m_Squads.
		if (m_DynamicSquads.Contains(squad))
		{
			m_DynamicSquads.Remove(squad);
		}
		else
		{
			ReleaseSquadColor(squad);

			m_Squads.Remove(squad);
			if (SquadRemoved != null)
				SquadRemoved ();

			Debug.Log(this.name + ".RemoveSquad()");
		}
	}

    /// <summary>
    /// Takes the first free slot. Example: with slots [blue, green] and blue held, green is claimed
    /// and returned. Enemy squads get white; a missing pool or a full one gives magenta.
    /// </summary>
    public Color InitializeSquadColor(Squad squad)
    {
        if (squad.IsEnemy)
            return Color.white;

        if (m_AllSquadColors == null)
            return Color.magenta;

        for (int i = 0; i < m_AllSquadColors.Count; ++i)
        {
            var color = m_AllSquadColors[i];

            if (color.Second == null)
            {
                m_AllSquadColors[i] = new Tuple<Color, Squad>(color.First, squad);
                return color.First;
            }
        }

        return Color.magenta;
    }

	/// <summary>
	/// Same first-free-slot rule as squads, using the group pool; there is no enemy check.
	/// </summary>
	public Color InitializeGroupColor (AttackGroup group)
	{
		if (m_AllGroupColors == null)
			return Color.magenta;

		for (int i = 0; i < m_AllGroupColors.Count; ++i)
		{
			var color = m_AllGroupColors[i];

			if (color.Second == null)
			{
				m_AllGroupColors[i] = new Tuple<Color, AttackGroup>(color.First, group);
				return color.First;
			}
		}

		return Color.magenta;
	}

    public void ReleaseSquadColor(Squad squad)
    {
		if (squad.IsEnemy)
			return;

		if (m_AllSquadColors == null)
			return;

        // Scans every slot and frees each one this squad holds.
        for (int i = 0; i < m_AllSquadColors.Count; ++i)
        {
            var color = m_AllSquadColors[i];

            if (color.Second == squad)
            {
                m_AllSquadColors[i] = new Tuple<Color, Squad>(color.First, null);
            }
        }
    }

	public void ReleaseGroupColor(AttackGroup group)
	{
		if (m_AllGroupColors == null)
			return;

		for (int i = 0; i < m_AllGroupColors.Count; ++i)
		{
			var color = m_AllGroupColors[i];

			if (color.Second == group)
			{
				m_AllGroupColors[i] = new Tuple<Color, AttackGroup>(color.First, null);
			}
		}
	}

	public int GetSquadCount()
	{
		return m_Squads.Count;
	}

	public Squad GetSquadAt(int idx)
	{
		// Returns null when idx is past the end.
		if (idx >= m_Squads.Count)
			return null;

		return m_Squads[idx];
	}
    // target management
    private void SetTarget(GameObject target)
    {
        // Guards run in order: cancelTouch swallows one release, no current level or a stronghold
        // level ignores it, then the camera-move and ignore flags, then taps on pickups or on
        // locked blockers.
        if (cancelTouch)
        {
            cancelTouch = false;
            return;
        }
        if (GameManager.Instance.CurrentLevel == null)
            return;
        if (GameManager.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD)
            return;

        if (m_bIgnoreClick || m_bIgnoreRelease)
        {
            m_bIgnoreRelease = false;
            return;
        }

		if (TouchManager.Instance != null)
		{
			if (TouchManager.Instance.HitData.collider != null)
			{
				if (TouchManager.Instance.HitData.collider.GetComponent<Pickup>() != null)
				{
					return;
				}
				GridBlocker blocker = TouchManager.Instance.HitData.collider.GetComponent<GridBlocker>();
				if (blocker != null)
				{
					if (!BlockerManager.Instance.IsBlockerUnlocked(blocker.UniqueID))
						return;
				}
			}
		}
			

		// Every selected squad that still exists receives the same target.
		for (int i = 0; i < m_SelectedSquads.Count; ++i)
		{
			Squad squad = m_SelectedSquads[i];

			if (squad)
				squad.SetUserTarget(target);
		}
    }

    bool CheckSelectionClick(GameObject target)
    {
        if (target != null)
        {
            // in this scenario it can only be a player unit squad member

            SquadMemberAI member = target.GetComponent<SquadMemberAI>();
            // A direct hit on a living friendly member with a squad selects that squad; otherwise
            // the nearest squad near the touch point is tried.
            if (member && member.isAlive && member.GetSquad() && !member.IsEnemy())
            {
                SelectSquad(member.GetSquad());
				return true;
            }
        }
		
		// find closest squad and select it

		Vector3 pos = TouchManager.Instance.HitData.point;
		Squad squad = GetClosestSquadFromPosition(pos, 3);
		
		if (squad)
		{
			SelectSquad(squad);
			return true;
		}

		return false;
    }

	// utility methods

	public void KillAllPlayerUnits (bool damageMessage = true)
	{
		List<BaseSoldierAI> playerUnits = BaseSoldierAI.PlayerInstances;
		int numPlayerUnits = playerUnits.Count;

		// Walks from the end over a count taken once, so if Takehit removes the unit from
		// PlayerInstances, entries not yet visited are not skipped.
		for (int i = numPlayerUnits - 1; i >= 0; --i)
		{
			BaseSoldierAI unit = playerUnits[i];

			if (!unit)
				continue;

			// Deals damage equal to the unit's maximum hitpoints, with no attacker.
			unit.Takehit(unit.maxHitpoints, eWeaponTypes.SWORD, null, damageMessage);
		}
	}

	public Squad GetClosestSquadFromPosition (Vector3 position, float fRange)
	{
		SquadMemberAI member = GetClosestPlayerUnitFromPosition(position, fRange) as SquadMemberAI;
		if (member != null)
			return member.GetSquad();

		return null;
	}

	public BaseSoldierAI GetClosestPlayerUnitFromPosition (Vector3 position, float fRange)
	{
		List<BaseSoldierAI> playerUnits = BaseSoldierAI.PlayerInstances;
		if (playerUnits.Count <= 0)
			return null;

		// The squared 2D distance is compared with fRange itself, not its square: fRange 3 accepts
		// units within about 1.73 units. Units that are not SquadMemberAI, are dead or are
		// dropping are skipped.
		float sqDistance = fRange;
		BaseSoldierAI closest = null;

		for (int i = 0; i < playerUnits.Count; ++i)
		{
			SquadMemberAI unit = playerUnits[i] as SquadMemberAI;
			if (unit == null)
				continue;

			if (!unit.isAlive)
				continue;

			if (unit.GetCurrentState() == SquadMemberAI.States.Dropping) // ignore dropping squad members
				continue;

			float curSqDist = ToolKit.SqrDistance2D(position, unit.cachedTransform.position);
			if (curSqDist < sqDistance)
			{
				sqDistance = curSqDist;
				closest = unit;
			}
		}

		return closest;
	}

	public BaseSoldierAI GetClosestEnemyUnitFromPosition (Vector3 position, float fRange)
	{
		List<BaseSoldierAI> enemyUnits = BaseSoldierAI.EnemyInstances;
		if (enemyUnits.Count <= 0)
			return null;

		// Here the range is squared: fRange 3 gives 9, so units within 3 units qualify.
		float sqDistance = fRange * fRange;
		BaseSoldierAI closest = null;

		for (int i = 0; i < enemyUnits.Count; ++i)
		{
			BaseSoldierAI unit = enemyUnits[i];
			if (unit == null)
				continue;

			if (!unit.isAlive)
				continue;

			float curSqDist = ToolKit.SqrDistance2D(position, unit.cachedTransform.position);
			if (curSqDist < sqDistance)
			{
				sqDistance = curSqDist;
				closest = unit;
			}
		}

		return closest;
	}

	/// <summary>
	/// Distance is measured to the nearest point of the AI collider's bounds when there is one, so
	/// large buildings count from their edge; bIgnoreCanAttack skips the Attackable check.
	/// </summary>
	public Building GetClosestBuildingFromPosition (Vector3 position, float fRange, bool bIgnoreWalls = false, bool bDefensiveOnly = false, bool bIgnoreCanAttack = false)
	{
		List<Building> buildings = Building.AllInstances;
		if (buildings.Count <= 0)
			return null;

		float sqDistance = fRange * fRange;
		Building closest = null;

		for (int i = 0, icount = buildings.Count; i < icount; ++i)
		{
			Building building = buildings[i];
			if (building == null)
				continue;

			if (building.Destroyed)
				continue;

            // quick fix for Scarecrow
            if (!bIgnoreCanAttack && !building.Attackable())
                continue;

			if (bIgnoreWalls && building.buildingClass == eBuildingClass.WALL)
				continue;

			if (bDefensiveOnly && building.buildingClass != eBuildingClass.DEFENCE)
				continue;

            if (building.Hitpoints <= 0)
                continue;

            Vector3 point = (!building.HasAiCollider) ? building.position : building.AiCollider.ClosestPointOnBounds(position);
			
			float curSqDist = ToolKit.SqrDistance2D(position, point);
			if (curSqDist < sqDistance)
			{
				sqDistance = curSqDist;
				closest = building;
			}
		}

		return closest;
	}

    /// <summary>
    /// Uses the same filters and distance as GetClosestBuildingFromPosition, appending each
    /// qualifying building to the caller's list without clearing it first.
    /// </summary>
    public Building GetAllBuildingsInRange(Vector3 position, float fRange, ref List<Building> buildingsInRange, bool bIgnoreWalls = false, bool bDefensiveOnly = false, bool bIgnoreCanAttack = false)
    {
        List<Building> buildings = Building.AllInstances;
        if (buildings.Count <= 0)
            return null;

        float sqDistance = fRange * fRange;
        Building closest = null;

        for (int i = 0, icount = buildings.Count; i < icount; ++i)
        {
            Building building = buildings[i];
            if (building == null)
                continue;

            if (building.Destroyed)
                continue;

            // quick fix for Scarecrow
            if (!bIgnoreCanAttack && !building.Attackable())
                continue;

            if (bIgnoreWalls && building.buildingClass == eBuildingClass.WALL)
                continue;

            if (bDefensiveOnly && building.buildingClass != eBuildingClass.DEFENCE)
                continue;

            if (building.Hitpoints <= 0)
                continue;

            Vector3 point = (!building.HasAiCollider) ? building.position : building.AiCollider.ClosestPointOnBounds(position);

            float curSqDist = ToolKit.SqrDistance2D(position, point);
            if (curSqDist < sqDistance)
            {
                buildingsInRange.Add(building);
            }
        }

        if (buildingsInRange.Count <= 0)
            return null;

        return closest;
    }

    /// <summary>
    /// Selects the first managed squad with a leader among its members; does nothing if none has
    /// one.
    /// </summary>
    public void SelectSquadWithLeader()
	{
		for (int i = 0; i < m_Squads.Count; i++)
		{
			if( m_Squads[i] != null && m_Squads[i].m_Members != null )
			{
				for( int j = 0; j < m_Squads[i].m_Members.Count; j++ )
				{
					if( m_Squads[i].m_Members[j].IsLeader() )
					{
						SelectSquad(m_Squads[i]);
						return;
					}
				}
			}
		}
	}

    /// <summary>
    /// Runs once until ClearRetreat: updates building cost overrides, orders every managed squad to
    /// retreat, resets squad builders, ends bullet time and then waits for extraction.
    /// </summary>
    public void Retreat()
    {
        if (retreatOrderGiven)
            return;

        retreatOrderGiven = true;

        for (int i = 0; i < Building.AllInstances.Count; i++)
        {
            Building building = Building.AllInstances[i];

            if (building)
                building.UpdateCostOverride();
        }
		
        for (int i = 0; i < m_Squads.Count; i++)
        {
            Squad squad = m_Squads[i];
            

            if (squad)
                squad.Retreat();
        }
		SquadBuilder.ResetAll(false);

		if (RaidManager.Instance)
			RaidManager.Instance.BulletTime(false);


		// Example: a retreat at t=100 finishes the raid by about t=120 even if some squads never
		// become ready.
		retreatTime = Time.time + 20f;

		StartCoroutine(CheckReadyForExtraction());
    }

	/// <summary>
	/// Checks every half second and finishes the raid as soon as all living friendly squads are
	/// ready or the deadline passes.
	/// </summary>
	IEnumerator CheckReadyForExtraction()
	{
		while (!AllSquadsReadyForExtraction() && retreatTime > Time.time)
		{
			yield return Yielders.Get(0.5f);
		}

		if (RaidManager.Instance)
			RaidManager.Instance.InstantFinish();
	}

	bool AllSquadsReadyForExtraction()
	{
		// Dead and enemy squads never block; with no squads this returns true, so the raid
		// finishes at the first check.
		for (int i = 0; i < m_Squads.Count; i++)
		{
			Squad squad = m_Squads[i];

			if (squad.IsDead()) // squad is dead skip
				continue;

			if (squad.IsEnemy) // skip enemy squads
				continue;

			if (!squad.IsReadyForExtraction)
				return false;
		}

		return true;
	}

	/// <summary>
	/// Lets Retreat run again; a running extraction check keeps going.
	/// </summary>
	public void ClearRetreat()
	{
		retreatOrderGiven = false;
		retreatTime = 0;
	}

	public void OnBuildingDestroyed(Building building)
	{
		SquadTargetDies(building.cachedGameObject);
	}

	public void OnUnitDestroyed (BaseSoldierAI unit)
	{
		SquadTargetDies(unit.cachedGameObject);
	}

	/// <summary>
	/// Dynamic squads recalculate their AI target whenever it is missing, invalid or the dying
	/// object, even if no other target was cleared. Managed squads recalculate only after clearing
	/// a user or override target while holding an AI target. Any change leads to FindNewPath.
	/// </summary>
	void SquadTargetDies (GameObject target)
	{
		// check the non-managed squads for invalid targets
		// these users may chase their target outside of the squad manager bounds
		for (int i = 0; i < m_DynamicSquads.Count; ++i)
		{
			Squad foo = m_DynamicSquads[i];

			if (foo == null)
				continue;
			
			bool valid = false;

			if (foo.userTarget != null)
			{
				if (foo.userTarget.TargetGameObject == target || !foo.userTarget.IsValid)
				{
					foo.ResetUserTarget(false);
					valid = true;
				}
			}

			// validate override
			if (foo.OverrideTarget != null)
			{
				if (foo.OverrideTarget.TargetGameObject == target || !foo.OverrideTarget.IsValid)
				{
					foo.ResetOverrideTarget();
					valid = true;
				}
			}

			if (foo.aiTarget == null || foo.aiTarget.TargetGameObject == target || !foo.aiTarget.IsValid)
			{
				if (foo.RecalculateAiTarget(false))
					valid = true;
			}

			if (valid)
				foo.FindNewPath();
		}

		for (int i = 0; i < m_Squads.Count; ++i)
		{
			Squad squad = m_Squads[i];

			if (squad == null)
				continue;

			bool valid = false;
			
			Squad.TargetObjective currentUserTarget = squad.userTarget;

			if (currentUserTarget != null)
			{
				if (currentUserTarget.TargetGameObject == target || !currentUserTarget.IsValid)
				{
					squad.ResetUserTarget(false);
					valid = true;
				}
			}

			// validate override
			Squad.TargetObjective currentOverrideTarget = squad.OverrideTarget;

			if (currentOverrideTarget != null)
			{
				if (currentOverrideTarget.TargetGameObject == target || !currentOverrideTarget.IsValid)
				{
					squad.ResetOverrideTarget();
					valid = true;
				}
			}

			Squad.TargetObjective currentAiTarget = squad.aiTarget;

			// valid is already true inside this branch, so the squad repaths whatever
			// RecalculateAiTarget returns.
			if (valid && currentAiTarget != null)
			{
				if (squad.RecalculateAiTarget(true))
					valid = true;
			}

			if (valid)
				squad.FindNewPath();
		}
	}
}
