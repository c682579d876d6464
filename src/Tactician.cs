using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Passive talent: while the leader lives, the player's units within range of the leader take only
/// the talent's share of received damage. Units leaving the range, and all of them when the leader
/// falls, take full damage again.
/// </summary>
public class Tactician : TalentEffectBase
{
	public const float CheckInterval = 0.5f;

	LeaderTalentValues m_values = new LeaderTalentValues();
	BaseSoldierAI leader;
	List<BaseSoldierAI> covered = new List<BaseSoldierAI>();

	public override void ActualAction(GameObject instigator, Vector3 targetPos, LeaderTalentValues values)
	{
		m_instigator = instigator;
		m_values = values;
		leader = instigator != null ? instigator.GetComponent<BaseSoldierAI>() : null;
		if (leader == null)
		{
			Destroy(gameObject);
			return;
		}

		StartCoroutine(Cover());
	}

	IEnumerator Cover()
	{
		float rangeSqr = m_values.range * m_values.range;
		while (leader != null && leader.isAlive)
		{
			List<BaseSoldierAI> units = BaseSoldierAI.PlayerInstances;
			for (int i = 0; i < units.Count; i++)
			{
				BaseSoldierAI unit = units[i];
				if (unit == null || !unit.isAlive)
					continue;

				bool inRange = ToolKit.SqrDistance2D(leader.cachedTransform.position, unit.cachedTransform.position) <= rangeSqr;
				if (inRange && !covered.Contains(unit))
				{
					unit.SetMitigate(m_values.receivedDamage, true);
					covered.Add(unit);
				}
				else if (!inRange && covered.Contains(unit))
				{
					unit.SetMitigate(1f, false);
					covered.Remove(unit);
				}
			}
			yield return new WaitForSeconds(CheckInterval);
		}

		Uncover();
		Destroy(gameObject);
	}

	void Uncover()
	{
		foreach (BaseSoldierAI unit in covered)
		{
			if (unit != null)
				unit.SetMitigate(1f, false);
		}
		covered.Clear();
	}

	void OnDestroy()
	{
		Uncover();
	}
}
