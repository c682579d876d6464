/*
 * Targets and heals friendly units from the air, registering healing attack, path and move states
 * next to air idle, wait-for-orders and retreat states. SetNewTarget asks
 * FindWeakestDamagedUnitInRange for the most hurt eligible ally and stores it in currentTarget; if
 * none is found, it falls back to the squad's Position objective. IsInAttackRange and NearTarget
 * answer range questions about that shared target. Attack applies the heal and starts
 * StretchParticles, which stretches a beam effect toward the target for 1.5 seconds. Only
 * Transform targets can be healed; Position targets only steer movement.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;


/**
 * AI for Healing Air units
 */
public class HealingAirUnitAI : AirUnitAI 
{

    #region animation
    //components for healing animation
	public GameObject healingRes;
	/// <summary>
	/// Created from healingRes on the first heal and then reused; each heal switches it on, and
	/// StretchParticles switches it off.
	/// </summary>
	private GameObject healingParticle;
	/// <summary>
	/// Renderer of the effect's Ring/Beam child, whose lengthScale is set so the beam reaches the
	/// target; the effect is shown only if this renderer was found.
	/// </summary>
	private ParticleSystemRenderer particleRend;
	#endregion

    #region targeting
    [HideInInspector]
    public Squad.TargetObjective currentTarget = null;
    //last enemy transform
    private Transform lastTarget;
    /// <summary>
    /// Fallback points for the beam if the target's transform disappears while StretchParticles
    /// runs.
    /// </summary>
    private Vector3 lastPosition = Vector3.zero;
    #endregion

    #region FSM setup

    protected override void InitFSM()
    {
        FSM = new FiniteStateMachine <SquadMemberAI, SquadMemberAI.States>(this);
        FSM.RegisterState(new AirUnitStateIdle());
        FSM.RegisterState(new AirUnitStateWaitForOrders());
        FSM.RegisterState(new HealingAirUnitStateAttack());
        FSM.RegisterState(new HealingAirUnitStateFindPath());
        FSM.RegisterState(new HealingAirUnitStateMove());
        FSM.RegisterState(new StateRetreat());

        // A unit with no squad gets a new one placed at its own position and marked as enemy when
        // this unit is. The unit is added as its member, and the squad is registered with
        // SquadManager as dynamic.
        if (m_Squad == null)
        {
            Debug.LogWarning("AirUnit has no Squad. Let's create one");
            GameObject gObj = new GameObject("Dynamic Squad");
            gObj.transform.position = cachedTransform.position;
            Squad squad = gObj.AddComponent<Squad>();
            if (m_Enemy)
            {
                squad.SetEnemy();
            }
            squad.AddMember(this);
            SquadManager.Instance.AddDynamicSquad(squad);
        }
    }
    #endregion


    #region targeting methods
    public Squad.TargetObjective GetTarget()
    {
        return currentTarget;
    }


    /// <summary>
    /// Only a Transform target can be in healing range; Position and None targets return false even
    /// when the unit stands on them.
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
	 * Has air unit reached it's destination. Modified near distance on target
	 * @param nearDistance Distance from walk path destination on which soldier is already at destination
	 */
    public override bool NearTarget(float nearDistance = 1f)
    {
        if (currentTarget == null)
        {
            return false;
        }

        float searchDistance = nearDistance;

        // A None target switches the unit to Idle but still falls through to the distance test
        // with the caller's nearDistance. A Transform target uses three quarters of AttackRange
        // instead: with AttackRange 8, the unit counts as arrived at 6 units, inside its reach
        // rather than at its edge.
        if (currentTarget.TargetObjectiveType == Squad.TargetObjective.ObjectiveType.None)
        {
            ChangeState(SquadMemberAI.States.Idle);
        }
        else if (currentTarget.TargetObjectiveType == Squad.TargetObjective.ObjectiveType.Transform)
        {
            //if we are targeting transform the path around a particle must be less
            searchDistance = AttackRange * 0.75f;
        }
        else
        {
            // A Position target uses the same shortened radius when the squad as a whole is
            // chasing a Transform, so members heading for a point stop at that radius too. Without
            // a squad, the unit never counts as near.
            Squad squad = GetSquad();

            if (!squad)
            {
                return false;
            }

            Squad.TargetObjective squadTarget = squad.GetTarget();


            if (squadTarget != null && squadTarget.TargetObjectiveType == Squad.TargetObjective.ObjectiveType.Transform)
            {
                //if we are targeting transform the path around a particle must be less
                searchDistance = AttackRange * 0.75f;
            }
        }
        return NearTarget(currentTarget.TargetPosition, searchDistance);
    }

	
	/**
	 * Remove target from singleplayer AI air unit
	 **/
	public void ResetTarget()
	{
		currentTarget = null;
	}


	/** 
	 * Setting up target unit
	 * @param unit New tartget unit 
	 */
	public void setTargetUnit(SquadMemberAI unit)
	{
		// A missing or destroyed unit clears the target; otherwise the target wraps the unit's
		// GameObject.
		if (unit)
		{
			currentTarget = new Squad.TargetObjective(unit.cachedGameObject);
		}
		else
		{
			currentTarget = null;
		}
	}


	/**
	 * Setting up target position
	 * @param position - Position to target
	 */
	public void setTargetPosition(Vector3 position)
	{
        currentTarget = new Squad.TargetObjective(position);
	}

    #endregion

    #region attacking methods

    /// <summary>
    /// Guards run in order: not stunned, a Transform target, in range, and a SquadMemberAI that is
    /// still alive. Any failure returns before healing or effects.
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

        SquadMemberAI enemy = currentTarget.soldier as SquadMemberAI;
        if (enemy == null)
        {
            return;
        }

        if (!enemy.isAlive)
        {
            return;
        }

        // GetDamage's result is the heal amount; when damage events are enabled they receive it,
        // and Heal is not called here.
        int damage = GetDamage(currentTarget);

        if (bUseDamageEvents == true)
        {
            for (int e = 0; e < DamageEvent.Length; e++)
            {
                if (DamageEvent[e])
                {
                    DamageEvent[e].SetValues(enemy, damage);
                }
            }
        }
        else
            enemy.Heal(damage, cachedGameObject, false);

        // The effect is instantiated only once, parented to this unit with zero offset, unit scale
        // and no rotation, so it moves with the unit.
        if (healingParticle == null && healingRes)
        {
            healingParticle = Instantiate(healingRes) as GameObject;
            if (healingParticle)
            {
                healingParticle.transform.parent = cachedTransform;
                healingParticle.transform.localPosition = Vector3.zero;
                healingParticle.transform.localScale = Vector3.one;
                healingParticle.transform.localRotation = Quaternion.identity;
                Transform beam = healingParticle.transform.FindChild("Ring/Beam");
                if (beam)
                {
                    particleRend = beam.GetComponent<ParticleSystemRenderer>();
                }
            }
        }
        // The effect is shown only when both it and its beam renderer exist, because
        // StretchParticles writes to the renderer every frame.
        if (healingParticle && particleRend)
        {
            healingParticle.SetActive(true);
            StartCoroutine(StretchParticles());
        }
    }


    /// <summary>
    /// Reads the target's transform at start, so it must only start for a Transform target, which
    /// Attack ensures. It runs for about 1.5 seconds of frames and then hides the effect.
    /// </summary>
    private IEnumerator StretchParticles()
    {
        float timer = 0.0f;
        float dist = 0;
        lastTarget = currentTarget.TargetTransform;
        lastPosition = currentTarget.TargetTransform.position;

        while (timer < 1.5f)
        {
            // Each frame sets the beam length to twice the distance, so a target 5 units away
            // gives lengthScale 10. If the target object is gone, it uses the transform captured
            // at start, and after that the last position seen.
            if (currentTarget != null && currentTarget.TargetTransform != null)
            {
                dist = Vector3.Distance(cachedTransform.position, currentTarget.TargetTransform.position);
                particleRend.lengthScale = dist * 2;
                lastPosition = currentTarget.TargetTransform.position;
            }
            else if (lastTarget != null)
            {
                dist = Vector3.Distance(cachedTransform.position, lastTarget.position);
                particleRend.lengthScale = dist * 2;
                lastPosition = lastTarget.position;
            }
            else
            {
                dist = Vector3.Distance(cachedTransform.position, lastPosition);
                particleRend.lengthScale = dist * 2;
            }
            timer += Time.deltaTime;
            yield return null;
        }
        healingParticle.SetActive(false);
    }


    /// <summary>
    /// Returns true when it sets a target: an injured ally first, otherwise the squad's Position
    /// objective. In any other case it returns false and leaves currentTarget unchanged.
    /// </summary>
    public bool SetNewTarget()
    {
        SquadMemberAI bestTargetUnit = null;

        bestTargetUnit = FindWeakestDamagedUnitInRange();
        Vector3 Destination;
        if (bestTargetUnit != null)
        {
            setTargetUnit(bestTargetUnit);
            return true;
        }
        else
        {
            // no target squads nor enemies nearby: return to pick up path Step ahead
            Squad squad = GetSquad();
            Squad.TargetObjective squadTarget = squad.GetTarget();
            Vector3 SquadPosition = squad.SquadPosition;


            if (squadTarget != null && squadTarget.TargetObjectiveType == Squad.TargetObjective.ObjectiveType.Position)
            {
                Destination = squadTarget.TargetPosition;
                setTargetPosition(Destination);
                return true;
            }
            Destination = SquadPosition;
        }
        return false;
    }

    /**
     * Find damaged unit around air unit
     **/
    public SquadMemberAI FindWeakestDamagedUnitInRange()
    {
        Squad squad = GetSquad();
        // Distances are compared squared to avoid a square root: a TargetingRange of 10 admits
        // squared distances up to 100.
        float targetingRangeSqr = TargetingRange * TargetingRange;

        SquadMemberAI bestTargetHealth = null;
        int weakestFoundHealth = int.MaxValue;


        // Scans every registered player instance, not only this unit's squad.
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

            // These are exact type comparisons, so units of these two healer classes are skipped,
            // but subclasses of them are not.
            if (memberAI.GetType() == typeof(HealingAirUnitAI))
            {
                continue;
            }

            if (memberAI.GetType() == typeof(HealingGroundUnitAI))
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

            //dont heal dudes at full health
            if (memberAI.m_iHitpoints >= memberAI.maxHitpoints)
            {
                continue;
            }

            // is target inside our squad?
            if (squad != memberAI.GetSquad())
            {
                // Only units outside this unit's squad must be within range, measured in 2D; squad
                // mates are eligible at any distance.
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
                // The strict comparison keeps the first of equally hurt units: hitpoints 40, 25,
                // 25 select the first unit with 25.
                weakestFoundHealth = memberAI.m_iHitpoints;
            }
        }


        // Null when no unit passes every filter.
        return bestTargetHealth;
    }
    #endregion



}
