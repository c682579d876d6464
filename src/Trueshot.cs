/*
 * ActualAction checks the squad and starts the Shoot coroutine. Shoot reads the squad's target
 * once, turns toward it, spawns the pooled aim particle, waits AimTime and then deals the damage.
 * Every path ends the squad's special attack and destroys this effect object.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// The leader aims at the squad's target and, after a short aim, hits it once with the talent's
/// final damage. The special attack ends afterwards.
/// </summary>
public class Trueshot : TalentEffectBase
{
	public const float AimTime = 0.5f;

	LeaderTalentValues m_values = new LeaderTalentValues();

	public override void ActualAction(GameObject instigator, Vector3 targetPos, LeaderTalentValues values)
	{
		m_instigator = instigator;
		m_values = values;

		if (!CheckSquad())
		{
			if (m_squadAI)
				m_squadAI.StopSpecialAttack();
			Destroy(gameObject);
			return;
		}

		StartCoroutine(Shoot());
	}

	IEnumerator Shoot()
	{
		Squad.TargetObjective target = m_squadAI.GetSquad().GetTarget();
		GameObject victim = target == null ? null : target.TargetGameObject;
		if (victim)
			cachedTransform.LookAt(victim.transform.position);

		Object particle = Resources.Load("Particles/TrueshotParticleLeader");
		if (particle)
			ObjectPoolManager.CreatePooledParticle(particle as GameObject, cachedTransform.position, cachedTransform.rotation, 1f, 3f);

		yield return new WaitForSeconds(AimTime);

		// After the wait the shot lands only if the leader's squad AI is still alive. A living
		// soldier comes before a building, and a dead soldier or a destroyed building gets no hit.
		if (target != null && m_squadAI && m_squadAI.isAlive)
		{
			if (target.soldier && target.soldier.isAlive)
				target.soldier.Takehit(m_values.finalDamage, eWeaponTypes.ARROW, m_instigator, true, false);
			else if (target.building && !target.building.Destroyed)
				target.building.Takehit(m_values.finalDamage, m_instigator, eWeaponTypes.ARROW, false);
		}

		if (m_squadAI)
			m_squadAI.StopSpecialAttack();
		Destroy(gameObject);
	}
}
