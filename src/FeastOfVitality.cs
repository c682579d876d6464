/*
 * Heals the leader for each unit death while the leader is alive. ActualAction checks the squad
 * and the leader, subscribes UnitDied to count deaths and parents a particle to the instigator. It
 * then starts HealTimer, which once per second heals a fraction of maxHitpoints for each counted
 * death and then resets the counter.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using System;

public class FeastOfVitality : TalentEffectBase
{
	BaseSoldierAI leader;
	GameObject particleEffect;
	int deaths;
	LeaderTalentValues m_values = new LeaderTalentValues();

	public override void ActualAction( GameObject instigator, Vector3 targetPos, LeaderTalentValues values  )
	{
		m_instigator = instigator;
		m_values = values;

		if( !CheckSquad() )
		{
			return;
		}

		leader = instigator.GetComponent<BaseSoldierAI>();
		
		if ( leader == null )
		{
			return;
		}
		
		BaseSoldierAI.UnitDied += UnitDied;
		
		UnityEngine.Object particleResource = Resources.Load("Particles/GrogForAllParticleLeader");
		
		if (particleResource)
		{
			particleEffect = GameObject.Instantiate(particleResource, m_instigator.transform.position, Quaternion.identity) as GameObject;
			if (particleEffect)
			{
				particleEffect.transform.parent = instigator.transform;
				particleEffect.transform.localPosition = Vector3.zero;
				particleEffect.transform.localScale = Vector3.one;
				particleEffect.transform.localRotation = Quaternion.identity;
			}
			else
			{
				Debug.LogError("Unable to spawn Leader particles");
			}
		}
		
		StartCoroutine(HealTimer());
	}
	
	IEnumerator HealTimer()
	{
		// This is computed once when the coroutine starts, as a fraction of max hitpoints; for
		// example, heal 0.05 with 400 max hitpoints gives 20 per death.
		float healAmount = m_values.heal * leader.maxHitpoints;
		
		while( leader.isAlive )
		{
			if( deaths > 0 )
			{
				// Two deaths within one second and a healAmount of 20 add 40 hitpoints; the
				// product is truncated to an int.
				leader.AddHitpoints( (int)(healAmount * deaths), false);
				deaths = 0;
			}

			yield return new WaitForSeconds(1.0f);
		}
	}
	
	void OnDestroy()
	{
		BaseSoldierAI.UnitDied -= UnitDied;
	}
	
	void UnitDied( BaseSoldierAI soldier )
	{
		deaths++;
	}
}
