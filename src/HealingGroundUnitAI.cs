/*
 * Heals friendly units on foot, registering healing attack, path-finding and move states next to
 * StateIdle, StateRetreat, StateSpecialAttack and StateWaitForOrders. currentTarget holds the unit
 * or point being pursued. FindWeakestDamagedUnitInRange picks the most injured eligible ally,
 * setTargetUnit and setTargetPosition store a choice, and IsTargetValid, IsInAttackRange and
 * NearTarget judge it. Attack heals a Transform target either through damage events or once per
 * filled projectile event slot.
 */
using UnityEngine;
using System.Collections;

/**
 * AI for healing ground units
 */
public class HealingGroundUnitAI : SquadMemberAI
{

	#region animation components
    public GameObject healingRes;
    private GameObject healingParticle;
    #endregion

    #region targeting
    /**
     * Last transform for targeting particle
     **/
    private Transform lastTarget;
    private Vector3 lastPosition = Vector3.zero;
    #endregion
	
    protected override void InitFSM()
    {
        FSM = new FiniteStateMachine <SquadMemberAI, SquadMemberAI.States>(this);
        FSM.RegisterState(new StateIdle());
        FSM.RegisterState(new HealingGroundUnitStateAttack());
        FSM.RegisterState(new HealingGroundUnitStateFindPath());
        FSM.RegisterState(new HealingGroundUnitStateMove());
        FSM.RegisterState(new StateRetreat());
        FSM.RegisterState(new StateSpecialAttack());
        FSM.RegisterState(new StateWaitForOrders());
		
        // A unit with no squad gets a new one, left at the world origin because its position is
        // never set. The squad is marked as enemy when this unit is and registered with
        // SquadManager as dynamic.
        if (m_Squad == null)
        {
            Debug.LogWarning("SquadMember has no Squad. Let's create one");
            GameObject gObj = new GameObject("Dynamic Squad");
            Squad squad = gObj.AddComponent<Squad>();
            if (m_Enemy)
            {
                squad.SetEnemy();
            }
            squad.AddMember(this);
			SquadManager.Instance.AddDynamicSquad(squad);
        }
    }


    #region targeting methods
    /// <summary>
    /// Other code can read this, but it is only assigned through the set and reset methods in this
    /// class.
    /// </summary>
    public Squad.TargetObjective currentTarget {get; private set;}


	public void setTargetUnit(SquadMemberAI unit)
	{
		// A missing or destroyed unit clears the target instead of storing one.
		if (unit)
		{
			currentTarget = new Squad.TargetObjective(unit.cachedGameObject);
		}
		else
		{
			currentTarget = null;
		}
	}

	
	public void setTargetPosition(Vector3 position)
	{
        currentTarget = new Squad.TargetObjective(position);
	}
	
	/** 
	 * Reset target
	 */
	public void resetTarget()
	{
		currentTarget = null;
	}
	
	
	/// <summary>
	/// Position targets are always valid. A Transform target is invalid once it is not a living
	/// SquadMemberAI, or once its hitpoints are back at the maximum.
	/// </summary>
	public override bool IsTargetValid()
    {
        if (currentTarget == null)
        {
            return false;
        }

        if (currentTarget.TargetObjectiveType == Squad.TargetObjective.ObjectiveType.Transform)
        {
            SquadMemberAI memberAI = currentTarget.soldier as SquadMemberAI;
            if (!memberAI)
            {
                return false;
            }

            if (!memberAI.isAlive)
            {
                return false;
            }

            //dont target at full health
            if (memberAI.m_iHitpoints >= memberAI.maxHitpoints)
            {
                return false;
            }
        }
		
        return true;
    }
	
	
	/// <summary>
	/// Only Transform targets can be in range; points never are.
	/// </summary>
	public override bool IsInAttackRange()
    {
        if (currentTarget == null)
        {
            return false;
        }

        if (currentTarget.TargetObjectiveType != Squad.TargetObjective.ObjectiveType.Transform)
        {
            return false;
        }

        return IsInAttackRange(currentTarget);
    }
	
	
    /**
     * Setting up near distance = following radius from destination target
     **/
    public override bool NearTarget(float nearDistance = 1f)
    {
        if (currentTarget == null)
        {
            return false;
        }

        // Unlike the air healer there is no None case: any non-Transform target takes the squad
        // branch. With AttackRange 4, a Transform target is reached at 3 units.
        float searchDistance = nearDistance;


        if (currentTarget.TargetObjectiveType == Squad.TargetObjective.ObjectiveType.Transform)
        {
            //if we are targeting transform the path around a particle must be less
            searchDistance = AttackRange * 0.75f;
        }
        else
        {
            Squad squad = GetSquad();

            // Without a squad, a non-Transform target never counts as reached.
            if (!squad)
            {
                return false;
            }

            Squad.TargetObjective squadTarget = squad.GetTarget();

			// if squad is targeting transform, set NearTarget dist to particle range for all squad members
			if (squadTarget != null && squadTarget.TargetObjectiveType == Squad.TargetObjective.ObjectiveType.Transform)
            {
                searchDistance = AttackRange * 0.75f;
            }
        }

        return NearTarget(currentTarget.TargetPosition, searchDistance);
    }


    /// <summary>
    /// Same selection as the air healer's, but healer types are not skipped, so another healer can
    /// be chosen. Squad mates qualify at any distance and others only within TargetingRange in 2D;
    /// the lowest hitpoints wins, and the first one found wins a tie.
    /// </summary>
    public SquadMemberAI FindWeakestDamagedUnitInRange()
    {
        Squad squad = GetSquad();
        float targetingRangeSqr = TargetingRange * TargetingRange;

        SquadMemberAI bestTargetHealth = null;
        int weakestFoundHealth = int.MaxValue;


        for (var squadPlayers = 0; squadPlayers < BaseSoldierAI.PlayerInstances.Count; squadPlayers++)
        {
            SquadMemberAI memberAI = BaseSoldierAI.PlayerInstances[squadPlayers] as SquadMemberAI;

            if (memberAI == null)
            {
                continue;
            }
            //skip me
            if (memberAI == this)
            {
                continue;
            }

            // do not target corpses
            if (!memberAI.isAlive)
            {
                continue;
            }

            // do not target enemy squad members
            if (memberAI.IsEnemy())
            {
                continue;
            }

            //dont target a dude at full health
            if (memberAI.m_iHitpoints >= memberAI.maxHitpoints)
            {
                continue;
            }

            // is target inside our squad?
            if (squad != memberAI.GetSquad())
            {
                float targetSqrDist = ToolKit.SqrDistance2D(cachedTransform.position, memberAI.cachedTransform.position);

                // is target in range? --> skip target if it is not in range
                if (targetSqrDist > targetingRangeSqr)
                {
                    continue;
                }
            }

            //is target weaker?
            if (weakestFoundHealth > memberAI.m_iHitpoints)
            {
                //yes: remember it
                bestTargetHealth = memberAI;
                weakestFoundHealth = memberAI.m_iHitpoints;
            }
        }
		
        return bestTargetHealth;
    }
	
    #endregion
	
	#region attacking methods

    /// <summary>
    /// Guards match the air healer's: not stunned, and a Transform target in range that is a living
    /// SquadMemberAI.
    /// </summary>
    public override void Attack()
    {
        if (stunned)
            return;

        if (currentTarget == null)
        {
            return;
        }

        if (currentTarget.TargetObjectiveType != Squad.TargetObjective.ObjectiveType.Transform)
        {
            return;
        }

        if (!IsInAttackRange())
        {
            return;
        }

        SquadMemberAI memberAI = currentTarget.soldier as SquadMemberAI;
        if (memberAI == null)
        {
            return;
        }

        if (!memberAI.isAlive)
        {
            return;
        }

        // Mathf.Abs keeps the heal amount non-negative whatever sign GetDamage returns; for
        // example, -12 heals 12.
        int damage = Mathf.Abs(GetDamage(currentTarget));

        // Damage events take precedence, and projectile events are used only when damage events
        // are off. With neither enabled, no heal happens.
        if (bUseDamageEvents)
        {
            for (int e = 0; e < DamageEvent.Length; e++)
            {
                if (DamageEvent[e])
                {
                    DamageEvent[e].SetValues(memberAI, damage);
                }
            }
        }
        else if (bUseProjectileEvents)
        {
            for (int j = 0; j < ProjectileEvent.Length; j++)
            {
                float attackLambda;
                // attackLambda is the reciprocal of attackSpeed, so a speed of 2 gives 0.5; a zero
                // or negative speed falls back to 1.
                if(attackSpeed>0)
                    attackLambda = 1 / attackSpeed;
                else
                    attackLambda = 1f;
                if (ProjectileEvent[j] != null)
                {
                    ProjectileEvent[j].SetValues(currentTarget.TargetGameObject, this.gameObject, 0, attackLambda, area, duration);
                    // The heal is applied once per filled projectile event slot, as each of an
                    // attacker's projectile events carries its own hit.
                    memberAI.Heal(damage, cachedGameObject, false);
                }
            }
        }

        if (healingParticle)
        {
            Destroy(healingParticle,5);
        }
    }

	private IEnumerator StretchParticles()
    {
		float timer= 0.0f;
		float dist = 0;
        lastTarget = currentTarget.TargetTransform;
        lastPosition = currentTarget.TargetTransform.position;

		while(timer < 1.5f)
        {
            if (currentTarget != null && currentTarget.TargetTransform != null)
            {
                dist = Vector3.Distance(cachedTransform.position, currentTarget.TargetTransform.position);
                lastPosition = currentTarget.TargetTransform.position;
            }
            else if (lastTarget != null)
            {
                dist = Vector3.Distance(cachedTransform.position, lastTarget.position);
                lastPosition = lastTarget.position;
            }
            else
            {
                dist = Vector3.Distance(cachedTransform.position, lastPosition);
            }
            timer += Time.deltaTime;
            yield return null;
        }
        healingParticle.SetActive(false);
    }
	#endregion
}
