/*
 * Heals nearby player units other than the leader once per second for as long as the leader lives.
 * ActualAction checks the squad and the leader, attaches a particle to the leader and starts
 * HealTimer. HealTimer scans the PlayerInstances list on each tick and heals every unit within
 * range by a fraction of that unit's own max hitpoints.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using System;

public class GrogForAll : TalentEffectBase
{
	BaseSoldierAI leader;
	LeaderTalentValues m_values = new LeaderTalentValues();
	List<BaseSoldierAI> units = BaseSoldierAI.PlayerInstances;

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

		UnityEngine.Object leaderResource = Resources.Load("Particles/GrogForAllParticleLeader");
		if (leaderResource)
		{
			GameObject leaderParticle = GameObject.Instantiate(leaderResource, m_instigator.transform.position, Quaternion.identity) as GameObject;
			
			if ( leaderParticle )
			{
				leaderParticle.transform.parent = instigator.transform;
				leaderParticle.transform.localPosition = Vector3.zero;
				leaderParticle.transform.localScale = Vector3.one;
				leaderParticle.transform.localRotation = Quaternion.identity;
			}
			else
			{
				Debug.LogError("Unable to spawn Leader particles");
			}
		}
		
		StartCoroutine( HealTimer() );

	}

	IEnumerator HealTimer()
	{
		// effect and Timer
		float SQRrange = m_values.range * m_values.range;
		float healAmount =0;
		
		// If the list is empty when the coroutine starts, the healing loop never runs, even if
		// units join later.
		if(units.Count > 0)
		{
			while( leader.isAlive )
			{
				for(int i = 0 ; i < units.Count; i++)
				{
					// Range is compared squared on the 2D plane, so range 5 accepts a squared
					// distance of up to 25 without taking a square root.
					if( ToolKit.SqrDistance2D( m_instigator.transform.position, units[i].transform.position)<= SQRrange  && units[i]!= leader)
					{
						healAmount = m_values.heal * units[i].maxHitpoints;
						units[i].AddHitpoints((int)healAmount, false);
					}
				}
				
				yield return new WaitForSeconds(1.0f);
			}
		}
	}
}
