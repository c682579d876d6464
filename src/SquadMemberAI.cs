/*
 * Runs one squad soldier's AI through a finite state machine that a coroutine ticks every 0.05
 * seconds while the unit is alive. StartAI builds the machine once, choosing offensive or
 * defensive states by isDefensiveUnit, enters a first state and starts the loop; Revive starts a
 * new loop. Range checks, attacks and damage all read the target shared through the member's
 * Squad, and taking a hit can point that squad at the attacker. Attacks run as a Task coroutine
 * that repeats Attack at the unit's attack speed while in range, and StopAttack cancels it and
 * resets the damage or projectile events.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class SquadMemberAI : BaseSoldierAI
{
	public enum States
	{
		Idle,
		FindPath,
		Move,
		Attack,
		Retreat,
		SpecialAttack,
		WaitForOrders,
		/// <summary>
		/// Still dropping in; no state is registered for it, so no member enters it yet.
		/// </summary>
		Dropping
	}
	
	/// <summary>
	/// Squad whose shared target this member follows. Set by SetSquad; when it is still null,
	/// InitFSM creates a dynamic squad and adds this member to it.
	/// </summary>
	protected Squad m_Squad;
	
	public SquadMemberAI _squadAI = null;
	/// <summary>
	/// Wrapper around the running StartAttack coroutine. InitAttack replaces it and StopAttack
	/// stops and clears it.
	/// </summary>
	private Task AttackRoutine;
	
	public GameObject m_SpecialRangeIndicator;

	/// <summary>
	/// Null until StartAI calls InitFSM. Until then ChangeState does nothing and both state getters
	/// report Idle.
	/// </summary>
	protected FiniteStateMachine<SquadMemberAI, SquadMemberAI.States> FSM = null;

	/// <summary>
	/// Set by Retreat and not cleared in this class. While it is set, Idle marks the unit ready for
	/// extraction and StopSpecialAttack leaves the current state alone.
	/// </summary>
	protected bool m_bRetreat = false;
	
	public GameObject extractionPoint = null;
	public Vector3 extractionPos = Vector3.zero;

	#region Sounds
	public string ResponseSounds;
	public string ActivationSounds;

	/// <summary>
	/// Each list is passed by reference to PlaySound together with its matching sound string.
	/// </summary>
	private List<string> ResponseSoundList;
	private List<string> AttackOrderSoundSoundList;
	private List<string> ActivationSoundList;

    public string AttackOrderSound = string.Empty;
	#endregion

	public bool m_AutoStartAI = true;

    /// <summary>
    /// Nav agent speed seen on the previous replay playback tick. Walk and idle animations switch
    /// only when two samples in a row agree; attacking sets it to 2, so the first slow sample after
    /// an attack cannot drop straight to idle.
    /// </summary>
    private float _prevWalkVelocity = 1f;
	
	public void SetSquad(Squad squad)
	{
		m_Squad = squad;
	}

	public Squad GetSquad()
	{
		return m_Squad;
	}

	/// <summary>
	/// Leaves the enemy or player instance list, matching the unit's side, and leaves its squad
	/// before the base removal.
	/// </summary>
	public override void Remove()
	{
		if(m_Enemy){
			RemoveEnemyInstance(this);
		} else {
			RemovePlayerInstance(this);
		}
		
		if(m_Squad){
			m_Squad.RemoveMember(this);
		}
		
		base.Remove();
	}
	
	/// <summary>
	/// Mirrors Remove by rejoining the side's instance list and the squad. UpdateLoop exits once
	/// isAlive turns false, so a revived unit that already has a state machine needs a fresh loop.
	/// </summary>
	public override void Revive()
	{
		if(m_Enemy){
			AddEnemyInstance(this);
		} else {
			AddPlayerInstance(this);
		}
		
		if(m_Squad){
			m_Squad.AddMember(this);
		}
		
		base.Revive();
		
		m_bAttacking = false;

		if (FSM != null)
        {
			StartCoroutine(UpdateLoop());
		}
	}
	
	public void ChangeState(States newState)
	{
		if (FSM == null)
			return;

		FSM.ChangeState(newState);
	}

	public States GetPreviousState()
	{
		if (FSM == null)
			return States.Idle;
		
		return FSM.GetPreviousState();
	}

	public States GetCurrentState()
	{
		if (FSM == null)
			return States.Idle;
		
		return FSM.GetCurrentState();
	}

	/// <summary>
	/// Only the first call does anything. The type check is exact, so only HealingGroundUnitAI
	/// itself starts in FindPath; every other type, subclasses included, starts in Idle.
	/// </summary>
	public virtual void StartAI()
	{
		if (FSM == null)
		{
			InitFSM();

			if( this.GetType()==typeof(HealingGroundUnitAI) ){
				ChangeState(States.FindPath);
			} else {
				ChangeState(States.Idle);
			}
			
			StartCoroutine(UpdateLoop());
		}
	}

	/// <summary>
	/// Set by Idle once a retreating unit stops moving. While it is true, the StartAttack loop
	/// ends.
	/// </summary>
	public bool ReadyForExtraction { get; set; }

	public bool IsRetreating()
	{
		return m_bRetreat;
	}
	
	/** Initialization only Awake()*/
	public override void Awake()
	{
		base.Awake();
    }
	
	/** Initialization only Start() **/
	public override void Start()
	{
		// The base setup runs first, then the idle pose and the optional AI start; the squad's HP
		// total is refreshed last.
		base.Start();

		if (anims != null)
			anims.PlayIdle();

		if (m_AutoStartAI)
			StartAI();

		if (m_Squad != null){
			m_Squad.UpdateHP();
		}


	}
	
	/// <summary>
	/// Writes the enabled flag only when it would actually change.
	/// </summary>
	public void EnableNavAgent(bool status)
	{
		if(navAgent){
			if(navAgent.enabled!=status){
				navAgent.enabled = status;
			}
		}
	}
	
	/** NavMesh Obstacle ********************************************/
	public void DisableObstacleAvoidance(bool disableAgent=true)
	{
		if(!navAgent){
			return;
		}
		
		// Switches avoidance off. With the default argument the agent is disabled as well.
		navAgent.obstacleAvoidanceType = ObstacleAvoidanceType.NoObstacleAvoidance;
		
		if(disableAgent){
			EnableNavAgent(false);
		}
	}
	
	public void UseBetterObstacleAvoidance()
	{
		if(!navAgent){
			return;
		}
		
		navAgent.obstacleAvoidanceType = ObstacleAvoidanceType.LowQualityObstacleAvoidance;
		EnableNavAgent(true);
	}
	
	public void UseLowObstacleAvoidance()
	{
		if(!navAgent){
			return;
		}
		
		navAgent.obstacleAvoidanceType = ObstacleAvoidanceType.LowQualityObstacleAvoidance;
		EnableNavAgent(true);
	}
	
	public void ResetObstacleAvoidance()
	{
		if(!navAgent){
			return;
		}
		
		navAgent.obstacleAvoidanceType = ObstacleAvoidanceType.LowQualityObstacleAvoidance;
		EnableNavAgent(true);
	}
	
	protected virtual void InitFSM()
	{
		// Offensive units register seven states and defensive units register four defensive state
		// classes in their place.
		FSM = new FiniteStateMachine<SquadMemberAI, SquadMemberAI.States>(this);
		// Register offensive states
		if (isDefensiveUnit == false)
		{
			FSM.RegisterState(new StateIdle());
			FSM.RegisterState(new StateAttack());
			FSM.RegisterState(new StateFindPath());
			FSM.RegisterState(new StateMove());
			FSM.RegisterState(new StateRetreat());
			FSM.RegisterState(new StateSpecialAttack());	
			FSM.RegisterState(new StateWaitForOrders());
		}
		// Register defensive states
		else
		{
			FSM.RegisterState(new DefensiveStateWaitForTarget());
			FSM.RegisterState(new DefensiveStateFindPath());
			FSM.RegisterState(new DefensiveStateAttack());
			FSM.RegisterState(new DefensiveStateMove());
		}

		if (m_Squad == null)
		{
			// With no squad, a new "Dynamic Squad" object is created on the unit's side, this
			// member is added to it, and SquadManager is told about it.
			Debug.LogWarning("SquadMember has no Squad. Let's create one");
			GameObject obj = new GameObject("Dynamic Squad");
			Squad squad = obj.AddComponent<Squad>();
			
			if(m_Enemy){
				squad.SetEnemy();
			}
			
			squad.AddMember(this);
			SquadManager.Instance.AddDynamicSquad(squad);
		}
	}
	
	/** OnDestroy() is called when the object is destroyed. We use this to stop attacking and leave the instance lists and the squad **/
	protected override void OnDestroy()
	{	
		// Stopping the attack first ends the attack Task and resets the damage or projectile
		// events before the unit leaves its lists and squad.
		StopAttack();
		
		if(m_Enemy){
			RemoveEnemyInstance(this);
		} else {
			RemovePlayerInstance(this);
		}
		
		if(GetSquad() != null)
		{
			GetSquad().RemoveMember(this);
		}
		
		base.OnDestroy();
	}
	
	/** Main update loop */
	private	System.Collections.IEnumerator UpdateLoop()
	{
		// This gives about 20 AI ticks per second. The fixed interval is passed as deltaTime, not
		// the time that actually passed.
		float thinkInterval = 0.05f;
		while (isAlive)
		{			
			UpdateAI(thinkInterval);
			
			yield return Yielders.Get(thinkInterval);
		}
	}
	
	/// <summary>
	/// Nothing runs while the unit is stunned. During a replay the animations are adjusted before
	/// the state machine ticks.
	/// </summary>
	protected virtual void UpdateAI(float deltaTime)
	{
		if (FSM == null)
		    return;

		if (isAlive == false)
		    return;

		if (stunned == true)
			return;

        if (ReplayManager.Instance.IsReplaying())
        {
			UpdateReplayPlayback();
		}

		FSM.Update(deltaTime);

		UpdateSpecialAttack();
	}

	// Call this if state of the unit changed outside of the update loop, e.g. delayed attack
	public void ReplayStateChange()
    {
		UpdateReplayPlayback();
    }

	// Called when a replay is running
	private void UpdateReplayPlayback()
	{
		if (anims == null || !navAgent || IsCheering())
            return;

        float moveVelocity = navAgent.velocity.magnitude;

        if (IsAttack() || IsSpecialAttack())
            _prevWalkVelocity = 2f;
        else if (IsWalk())
        {
            if (moveVelocity < 0.1f && _prevWalkVelocity < 0.1f)
                anims.PlayIdle();

            _prevWalkVelocity = moveVelocity;
        }
        else if (IsIdle())
        {
            if (moveVelocity > 1f && _prevWalkVelocity > 1f)
                anims.PlayWalk();

            _prevWalkVelocity = moveVelocity;
        }
    }

    public virtual bool IsInAttackRange()
	{
		if( m_Squad == null )
			return false;
		
		return IsInAttackRange(m_Squad.GetTarget());
	}

	/// <summary>
	/// Returns false while a global retreat order is active. Units with a range of 1 or less get
	/// range 2 against walls and wall corners: range 1 becomes 2, rangeSqr 4, so a squared distance
	/// of 3.9 counts as in range. The distance call is told whether the range is at most 2.
	/// </summary>
	internal bool IsInAttackRange(Squad.TargetObjective target)
	{
		if (target == null)
			return false;
		
		if( SquadManager.Instance && SquadManager.Instance.RetreatOrderGiven )
			return false;
		
		GameObject targetGameObject = target.TargetGameObject;
		if (targetGameObject == null)
			return false;

		float targetAttackRange = AttackRange;
		if (targetAttackRange <= 1 && target.building)
		{
			if (BuildingManager.IsWall(target.building.buildingType) || BuildingManager.IsWallCorner(target.building.buildingType))
			{
				targetAttackRange = 2f;
			}
		}
		
		float rangeSqr = (targetAttackRange*targetAttackRange);

		float sqrDist = target.GetSqrDistanceToTarget(cachedTransform.position, targetAttackRange <= 2f);

		return ( (sqrDist) < rangeSqr );
	}

	public override void Takehit(int damage, eWeaponTypes attackerWeapon, GameObject instigator = null, bool showDamageMessage = true, bool bReplayHit = false)
	{
		// Hits are ignored once the raid has finished or the unit is already dead.
		if (RaidManager.Instance.IsRaidFinished(true))
        {
			return;
        }

        if (m_bDead)
			return;
		
		base.Takehit(damage, attackerWeapon, instigator, showDamageMessage, bReplayHit);

		// Only true when this hit killed the unit.
		if (m_bDead)
		{
			PlayDeathSound();

			HideSpecialRange();

			// The leader respawn timer is set only on a level owned by another player that is not
			// a replay.
			if (GameManager.Instance.CurrentLevel.PlayerId != GameManager.Instance.PlayerId && IsLeader() && GameManager.Instance.CurrentLevel.LevelType != LevelType.REPLAY)
			{
				LeaderManager.Instance.SetLeaderRespawnTime();
			}

			if (m_Squad != null && m_Squad.cardName != eCardName.NONE)
			{
				// A death records one point of damage against this unit type on the squad's card.
				PlayerCard tempCard = CardManager.GetPlayerCard(m_Squad.cardName);
				if (tempCard != null)
				{
					tempCard.AddDamage(unitType, 1);
				}
			}
		}

		if (m_Squad != null)
		{
			m_Squad.UpdateHP();
			
			bool bSquadAttackTarget = false;

			if (instigator == null)
				bSquadAttackTarget = false;

			// The squad turns on the attacker when this unit is waiting for orders, or when there
			// is no user target and the current target is missing, invalid, or neither a tower nor
			// a soldier.
			if (GetCurrentState() == States.WaitForOrders)
			{
				bSquadAttackTarget = true;
			}
			// Check if the attacker is out of range
			else
			{
				if (m_Squad.userTarget == null)
				{
					Squad.TargetObjective target = m_Squad.GetTarget();
					GameObject attackTarget = (target == null || target.IsValid == false) ? null : target.TargetGameObject;
					if (attackTarget == null || 
						(attackTarget.GetComponentInChildren<BaseTower>() == null && target.soldier == null))
					{
						// For now, switch to the attacker
						bSquadAttackTarget = true;
					}
				}
			}
			
			if (instigator != null)
			{
				if (bSquadAttackTarget)
				{
					// Player squads take the attacker as a user target. Enemy squads take it as an
					// override target, but only when they have no valid override already.
					if (m_Enemy == false)
					{
						m_Squad.SetUserTarget(instigator);
					}
					else
					{
						if (m_Squad.OverrideTarget == null || m_Squad.OverrideTarget.IsValid == false)
							m_Squad.SetOverrideTarget(instigator);
					}
				}
			}
		}
    }

	public override void Heal(int amount, GameObject source = null, bool bReplayHit = false)
	{
		base.Heal(amount, source, bReplayHit);
		
		if (m_Squad != null)
		{
			m_Squad.UpdateHP();
		}
	}

	public override void AddHitpoints(int amount, bool bReplayhit = false)
	{
		base.AddHitpoints(amount, false);
		
		if (m_Squad != null)
		{
			m_Squad.UpdateHP();
		}
	}

	public GameObject GetPotentialTarget()
	{
		// Use the closest target by default
		GameObject closestTarget = GetClosestTarget(true);
		return closestTarget;
	}

	/// <summary>
	/// Compares squared 2D distances. The building wins only when strictly closer, so with both at
	/// squared distance 9 the unit is returned.
	/// </summary>
	public GameObject GetClosestTarget(bool bIgnoreWalls = true)
	{
		Building building = GetClosestBuilding(false, bIgnoreWalls, m_Enemy, !m_Enemy, false);
		BaseSoldierAI unit = GetClosestUnit(m_Enemy, false, false);

		if (building == null && unit == null)
			return null;

		GameObject result = null;
		if (unit != null && building != null)
		{
			float unitDist = ToolKit.SqrDistance2D(cachedTransform.position, unit.cachedTransform.position);
			float buildingDist = ToolKit.SqrDistance2D(cachedTransform.position, building.cachedTransform.position);

			if (buildingDist < unitDist)
				result = building.cachedGameObject;
			else
				result = unit.cachedGameObject;
		}
		else if (unit != null)
		{
			result = unit.cachedGameObject;
		}
		else if (building != null)
		{
			result = building.cachedGameObject;
		}

		return result;
	}
	
	public void Idle()
	{
		if( anims != null )
		{
			anims.PlayIdle();
		}
		
		m_bAttacking = false;
		
		// The agent is reset and stopped only while it is enabled.
		if( navAgent != null && navAgent.enabled )
		{
			navAgent.ResetPath();
			navAgent.Stop();
		}
		
		// A retreating unit that goes idle is treated as having arrived and becomes ready for
		// extraction.
		if( m_bRetreat && !ReadyForExtraction )
		{
			ReadyForExtraction = true;
		}
	}
	
	/// <summary>
	/// Movement stops and the flags are set before the state change, so the SpecialAttack state
	/// sees which attack is meant.
	/// </summary>
	public void StartSpecialAttack(bool primary)
	{
		if (navAgent && navAgent.enabled)
		{
			navAgent.ResetPath();
			navAgent.Stop();
		}
		
		m_bSpecialAttacking = true;
		m_bPrimarySpecialAttack = primary;
		
		ChangeState(States.SpecialAttack);
		
		HideSpecialRange();
	}

	// Called every update while the unit is special attacking
	private void UpdateSpecialAttack()
	{
		if (!m_bSpecialAttacking)
			return;

		if (anims != null && anims.IsSpecialAttack())
		{
			Debug.Log(this.name + ": Special Attacking");
		}

		return;
	}

	/// <summary>
	/// A non-retreating unit goes back to its previous state, or to FindPath when that state was
	/// Idle or SpecialAttack. A retreating unit keeps its current state.
	/// </summary>
	public void StopSpecialAttack()
	{
		Debug.LogWarning("Special attacking stopped");
		m_bSpecialAttacking = false;
		
		if (IsRetreating() == false)
		{
			if (FSM != null)
			{
				if (FSM.GetPreviousState() != States.Idle && FSM.GetPreviousState() != States.SpecialAttack)
				{
					FSM.RevertToPreviousState();
				}
				else
				{
					FSM.ChangeState(States.FindPath);
				}
			}
			else
			{
				Debug.LogError("FSM is null");
			}
		}
	}
	
	public void ShowSpecialRange()
	{
		if( m_SpecialRangeIndicator == null )
		{
			// The indicator quad is created the first time only. A scale of twice AttackRange
			// spans the full diameter (range 5 gives 10 units), and the 90-degree X rotation lays
			// the quad flat, 1 unit above the unit.
			m_SpecialRangeIndicator = GameObject.CreatePrimitive(PrimitiveType.Quad);
			m_SpecialRangeIndicator.name = "Base Range";
			m_SpecialRangeIndicator.GetComponent<Renderer>().material = Resources.Load("Materials/Tower_Range", typeof(Material)) as Material;
			m_SpecialRangeIndicator.transform.parent = cachedTransform;
			m_SpecialRangeIndicator.transform.localPosition = new Vector3(0,1,0);
			m_SpecialRangeIndicator.transform.localScale = Vector3.one * this.AttackRange * 2;
			m_SpecialRangeIndicator.transform.Rotate(new Vector3(90,0,0));
		}
		
		Debug.LogWarning("Enabling Specialrange");
		m_SpecialRangeIndicator.SetActive(true);
	}
	
	public void HideSpecialRange()
	{
		Debug.LogWarning("Disabling Specialrange");
		if (m_SpecialRangeIndicator)
		{
			m_SpecialRangeIndicator.SetActive(false);
		}
	}
	
	// Orders the unit to retreat
	public void Retreat()
	{
		m_bRetreat = true;
		ChangeState(States.Retreat);
	}
	
	/// <summary>
	/// For retreating units only: a green sphere when ready for extraction and red otherwise, plus
	/// a blue sphere at extractionPos.
	/// </summary>
	public void OnDrawGizmos()
	{
		if( m_bRetreat )
		{
			if( ReadyForExtraction )
			{
				Gizmos.color = Color.green;
				Gizmos.DrawSphere(cachedTransform.position, 1f);
			}
			else
			{
				Gizmos.color = Color.red;
				Gizmos.DrawSphere(cachedTransform.position, 1f);
			}
			
			Gizmos.color = Color.blue;
			Gizmos.DrawSphere(extractionPos, 1f);
		}
	}
	
	/// <summary>
	/// False whenever there is no usable path. True only for an enabled agent whose current path is
	/// partial.
	/// </summary>
	public bool IsPathPartial()
	{
		if(!navAgent){
			return false;
		}
		
		if(!navAgent.enabled){
			return false;
		}
		
		if(!navAgent.hasPath){
			return false;
		}

		return (navAgent.pathStatus == NavMeshPathStatus.PathPartial);
	}
	
	/// <summary>
	/// A missing or invalid target counts as near. Otherwise the distance is measured to the
	/// closest point on the target's bounds.
	/// </summary>
	public virtual bool NearTarget(float nearDistance=1f)
	{
		Squad.TargetObjective target = m_Squad.GetTarget();
		if (target == null || target.IsValid == false)
		{
			Debug.LogWarning("Target invalid", this);
			return true;
		}

		return NearTarget(target.GetClosestTargetPositionOnBounds(cachedTransform.position), nearDistance);
	}

	/// <summary>
	/// The value compared is a plain 2D distance, not a squared one. The threshold is capped at 90%
	/// of AttackRange, so nearDistance 3 with range 2 becomes 1.8.
	/// </summary>
	public virtual bool NearTarget(Vector3 targetPosition, float nearDistance = 1f)
	{
		// Determine distance to target
		float distSqrTarget = ToolKit.Distance2D(cachedTransform.position, targetPosition);

		// Reduce near distance to 90% of attack range if near distance is greater than that
		float usedNearDistance = Mathf.Min(nearDistance, AttackRange * 0.9f);

		return (distSqrTarget <= usedNearDistance);
	}

	/// <summary>
	/// The unit waits for orders, its agent is stopped and disabled, and its squad component is
	/// turned off.
	/// </summary>
	public override void StartCheering()
	{
		if (FSM != null)
		{
			FSM.ChangeState(States.WaitForOrders);
		}

		base.StartCheering();
		
		// Disable navmeshagent
		if (navAgent != null && navAgent.enabled)
		{
			navAgent.Stop();
			navAgent.enabled = false;
		}

		m_Squad.enabled = false;
	}

	/// <summary>
	/// Resets the attack flag and Task and clears whichever event set is in use. Damage events take
	/// priority over projectile events.
	/// </summary>
	public void StopAttack()
	{		
		m_bAttacking = false;
		if (AttackRoutine != null)
			AttackRoutine.Stop();
		AttackRoutine = null;
		
		if (bUseDamageEvents)
		{
			for (int i = 0; i < DamageEvent.Length; ++i)
			{
				if (DamageEvent[i])
					DamageEvent[i].ResetValue();
			}
		}
		else if (bUseProjectileEvents)
		{
			for (int i = 0; i < ProjectileEvent.Length; ++i)
			{
				if (ProjectileEvent[i] != null)
					ProjectileEvent[i].ResetValue();
			}
		}
	}

	/// <summary>
	/// A new attack Task starts only when the unit is not already attacking. The replay records the
	/// attack whenever a target exists, even if an attack was already running.
	/// </summary>
	public void InitAttack()
	{
		if (!m_bAttacking){
			if (AttackRoutine != null)
				AttackRoutine.Stop();
			AttackRoutine = new Task(StartAttack(), true);
		}
		
	    if (ReplayManager.Instance.IsRecording() && m_Squad.GetTarget() != null)
			ReplayManager.Instance.RecordEvent(new AttackUnitEvent(cachedGameObject, m_Squad.GetTarget().TargetGameObject));
	}

	internal void SetReplayTarget(GameObject go)
	{
		m_Squad.SetReplayTarget(go);
	}

	/** Animations **/
	public void PlayIdle()
	{
		if (anims != null)
		{
			anims.PlayIdle();
		}
	}
	
	public bool IsIdle()
	{
		if( anims != null )
		{
			return anims.IsIdle();
		}
		
		return false;
	}

	protected void PlayAttack()
	{
		if (anims != null)
		{
			anims.PlayAttack();
		}
	}
	
	public bool IsAttack()
	{
		if( anims != null )
		{
			return anims.IsAttack();
		}
		
		return false;
	}

	public virtual void PlayWalk()
	{
		if (anims != null)
		{
			anims.PlayWalk();
		}
	}
	
	public bool IsWalk()
	{
		if( anims != null )
		{
			return anims.IsWalk();
		}
		
		return false;
	}

	public void PlaySpecialAttack()
	{
		if (anims != null)
		{
			anims.PlaySpecialAttack();
		}
	}
	
	public void PlaySpecialAttack2()
	{
		if (anims != null)
		{
			anims.PlaySpecialAttack2();
		}
	}

	public bool IsSpecialAttack()
	{
		if( anims != null )
		{
			return anims.IsSpecialAttack();
		}
		
		return false;
	}

	/// <summary>
	/// Clears invalid targets before reading the current one. Outside the player's stronghold,
	/// enemy units reject building targets and make the squad pick a new one. The crazy cannoneer
	/// rejects stunned soldiers.
	/// </summary>
	public virtual bool IsTargetValid()
	{
		if (!m_Squad)
		{
			return false;
		}

		m_Squad.ResetInvalidTargets();
		
		Squad.TargetObjective target = m_Squad.GetTarget();
		if (target != null && target.IsValid && GameManager.Instance)
		{
			if (GameManager.Instance && !GameManager.Instance.IsInPlayerStronghold() && m_Enemy && target.building)
			{
				m_Squad.RecalculateAiTarget(true);
				return false;
			}
			if (unitType == UnitTypes.DEFENSIVE_CRAZY_CANNONEER && target.soldier && target.soldier.stunned) return false;

			return true;
		}

		return false;
	}

	/// <summary>
	/// Each pass faces the target horizontally, deals damage and plays the attack. The period is
	/// 1/attackSpeed, so speed 2 gives 0.5 s, and zero or less gives 1 s. The loop ends when the
	/// target leaves range, a special attack starts, the unit cheers, or it becomes ready for
	/// extraction.
	/// </summary>
	public virtual System.Collections.IEnumerator StartAttack()
	{
		if (m_bAttacking)
			yield break;

		if (cachedTransform == null)
			yield break;

		m_bAttacking = true;
		float loopSpeed = attackSpeed > 0 ? 1f / attackSpeed : 1f;
		anims.SetAttackSpeed(1f);

		while (IsInAttackRange() && m_bSpecialAttacking == false && cheering == false && ReadyForExtraction == false)
		{
			// Look at the target
			Squad.TargetObjective target = m_Squad.GetTarget();
			if (target != null)
			{
				Vector3 lookAt = target.TargetPosition;
				lookAt.y = cachedTransform.position.y;
				cachedTransform.LookAt(lookAt);
			
				Attack();
				PlayAttack();
			}

			yield return Yielders.Get(loopSpeed);
		}
		
		m_bAttacking = false;
	}

	/// <summary>
	/// Deals one hit to the squad's current target, or to a wall in the way.
	/// </summary>
	public virtual void Attack()
	{
		Squad.TargetObjective target = m_Squad.GetTarget();

		// Early out if the unit cant attack, or hasnt got a target
		if (stunned == true || disableAttacking == true || target == null)
			return;

		// If a wall obstructs the path to a building target, attack the wall instead
		if (target.building != null && !BuildingManager.IsWall(target.building.buildingType))
		{
			// For a non-wall building target, a ray is cast from each squad member to the target.
			// Every wall it crosses becomes an override target, and the target is read again from
			// the squad.
			for (int squadIndex = 0; squadIndex < m_Squad.m_Members.Count; ++squadIndex)
			{
				Vector3 startPos = m_Squad.m_Members[squadIndex].cachedTransform.position;
				Vector3 targetPos = target.TargetTransform.position;
				Vector3 dir = Vector3.Normalize(targetPos - startPos);
				float distance = Vector3.Distance(startPos, targetPos);

				Ray ray = new Ray(startPos, dir);
				RaycastHit[] hits = Physics.RaycastAll(ray, distance);

				for (int hitIndex = 0; hitIndex < hits.Length; ++hitIndex)
				{
					Building building = hits[hitIndex].collider.GetComponent<Building>();
					if (building && BuildingManager.IsWall(building.buildingType))
					{
						m_Squad.AddOverrideTarget(building.gameObject);
						target = m_Squad.GetTarget();
					}
				}
			}
		}

		// Early out if the target is invalid
		if ((target.building && target.building.Destroyed == true) || 
			(target.soldier && target.soldier.isAlive == false))
			return;

		// Adjust attack value based on multipliers
		int attackValue = GetDamage(target);

		// Do a specil attack for any unit with these types
		// Early out if this was performed
		if (unitType == UnitTypes.CALICO_KONG)
		{
			if( bUseDamageEvents )
			{
				for (int i = 0; i < DamageEvent.Length; ++i)
				{
					if (DamageEvent[i])
						DamageEvent[i].SetValues(cachedTransform.position, attackValue, this.area, eWeaponTypes.CANNON);
				}
			}
			else
			{
				KongSmash smash = new KongSmash(cachedGameObject, cachedTransform.position, this.area, attackValue, "SFX/explosion_0", 375f, true, true);
			}

			// Early out
			return;
		}

		// Determine weapon type
		eWeaponTypes attackerWeapon = eWeaponTypes.NONE;
		// Only these three melee types hit with the sword type; all others use NONE.
		if (unitType == UnitTypes.COLONIAL_MELEE ||
		    unitType == UnitTypes.SCALLYWAG ||
			unitType == UnitTypes.DEFENSIVE_SCALLYWAG)
		{
			attackerWeapon = eWeaponTypes.SWORD;
		}

		// Apply the damage. Either immediately, or over a period of time using a projectile event
		if( bUseDamageEvents )
		{
			for (int i = 0; i < DamageEvent.Length; ++i)
			{
				if (DamageEvent[i])
					DamageEvent[i].SetValues(target, attackValue, attackerWeapon, false);
			}
		}
		else if (bUseProjectileEvents)
		{
			for (int i = 0; i < ProjectileEvent.Length; ++i)
			{
				float attackDuration = attackSpeed > 0 ? 1f / attackSpeed : 1f;
				if (ProjectileEvent[i] != null)
					ProjectileEvent[i].SetValues(target.TargetGameObject, base.gameObject, attackValue, attackDuration, this.area, duration);
			}
		}
		else
		{
			if( target.soldier )
			{
				target.soldier.Takehit(attackValue, attackerWeapon, cachedGameObject, true, false);
			}
			else if( target.building )
			{
				target.building.Takehit(attackValue, cachedGameObject, attackerWeapon, false);
			}
		}
		
	}

	/// <summary>
	/// Returns 0 for a null or invalid target, or one that is neither a soldier nor a building.
	/// Buildings use a multiplier for their class times the unit-against-building multiplier;
	/// leaders use leaderMul; other soldiers keep 1.
	/// </summary>
	public int GetDamage(Squad.TargetObjective target)
	{
		if (target == null)
			return 0;

		if (target.IsValid == false)
			return 0;

		if (target.soldier == null && target.building == null)
			return 0;
		
		float damageMul = 1f;
		
		if (target.building)
		{
			switch(target.building.buildingClass)
			{
				case eBuildingClass.GENERIC:
					damageMul = militaryMul;
					break;
				case eBuildingClass.RESOURCE:
					damageMul = economyMul;
					break;
				case eBuildingClass.DEFENCE:
					damageMul = defensiveMul;
					break;
				case eBuildingClass.WALL:
					damageMul = wallMul;
					break;
				case eBuildingClass.CONSTRUCTION:
					damageMul = constructionMul;
					break;
				case eBuildingClass.IMPORTANT:
					damageMul = importantMul;
					break;
				default:
					break;
			}

			damageMul *= UnitManager.Instance.GetDamageAgainstBuildingMultiplier(unitType, target.building.buildingType, -1);
		}
		else if( target.soldier && target.soldier.IsLeader())
		{
			damageMul = leaderMul;
		}
		
		// Add extra damage for those enraged
		float enrageMul = EnragePotionDamageInc + ZombiePowderDamageInc;
		
		// Buffs add to the multiplier rather than multiply it. An active shield adds its
		// multiplier minus 1. Example: baseDamage 10, GENERIC class with militaryMul 1, building
		// multiplier 1 and enrage 0.25 give 1.25, and the ceiling of 12.5 is 13.
		damageMul += enrageMul;
		damageMul += this.SharpenSwordsDamageInc;
		
		damageMul += Country_defensive_buff;
		damageMul += Country_offensive_buff;
		
		if (target.building != null && target.building.hasShield == true && target.building.shieldDestroyed == false)
		{
			damageMul += UnitManager.Instance.GetDamageAgainstBuildingShieldMultiplier(unitType, target.building.buildingType, -1) - 1f;
		}
		
		bool bApplyMul = damageMul > 1f;
		int attackValue = Mathf.CeilToInt(baseDamage*damageMul);

		return attackValue;
	}

    /// <summary>
    /// True while either damage bonus, from the enrage potion or the zombie powder, is positive.
    /// </summary>
    public bool IsEnraged()
    {
        if (EnragePotionDamageInc > 0 || ZombiePowderDamageInc > 0)
            return true;

        return false;
    }
	
	/// <summary>
	/// The three sound players share one volume of 1 and the DontCare interrupt type.
	/// </summary>
	public void PlayResponseSound()
	{
		PlaySound(ResponseSounds, ref ResponseSoundList, 1f, SoundInterruptType.DontCare);
	}
	
	public void PlayAttackOrderSound()
	{
		PlaySound(AttackOrderSound, ref AttackOrderSoundSoundList, 1f, SoundInterruptType.DontCare);
	}

	public void PlayActivationSound()
	{
		PlaySound(ActivationSounds, ref ActivationSoundList, 1f, SoundInterruptType.DontCare);
	}
}
