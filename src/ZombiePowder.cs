using UnityEngine;

/// <summary>
/// Thrown on the ground: the player's units within the area get faster and hit harder for the
/// talent's duration and shrug off part of the damage they take.
/// </summary>
public class ZombiePowder : TalentEffectBase
{
	LeaderTalentValues m_values = new LeaderTalentValues();

	public int UnitsAffected { get; private set; }

	public override void ActualAction(GameObject instigator, Vector3 targetPos, LeaderTalentValues values)
	{
		m_instigator = instigator;
		m_values = values;

		Object particle = Resources.Load("Particles/ZombiePowderParticle");
		if (particle)
			ObjectPoolManager.CreatePooledParticle(particle as GameObject, targetPos, Quaternion.identity, 1f, Mathf.Max(1f, values.duration));

		float areaSqr = values.area * values.area;
		foreach (BaseSoldierAI unit in BaseSoldierAI.PlayerInstances)
		{
			if (unit == null || !unit.isAlive)
				continue;
			if (ToolKit.SqrDistance2D(targetPos, unit.cachedTransform.position) > areaSqr)
				continue;

			unit.SetEnrageZombie(values.damage, values.receivedDamage, values.speedUp, values.duration);
			UnitsAffected++;
		}

		if (CheckSquad())
			m_squadAI.StopSpecialAttack();
		Destroy(gameObject, 0.1f);
	}
}
