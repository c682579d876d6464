/*
 * Lowers the damage taken by player units near the instigator for a limited time, as a leader
 * special attack. After the squad check, ActualAction attaches a timed particle to each in-range
 * unit and to the leader, plays a sound, starts ShieldTimer and ends the special attack.
 * ShieldTimer checks range again once per second, so units that enter or leave the radius gain or
 * lose mitigation. When the duration ends, it resets every unit to a factor of 1.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using System;

public class ShieldOthers : TalentEffectBase
{
	LeaderTalentValues m_values = new LeaderTalentValues();
	List<BaseSoldierAI> units = BaseSoldierAI.PlayerInstances;
	
	public override void ActualAction( GameObject instigator,  Vector3 targetPos, LeaderTalentValues values  )
	{
		m_instigator = instigator;
		m_values = values;

		// Skip all shield setup if not squad AI is controlling this unit.
		if( !CheckSquad() )
		{
			if( m_squadAI )
			{
				m_squadAI.StopSpecialAttack();
			}
			
			return;
		}

		// Prespawn particles on any units being affected.
		if(units.Count > 0)
		{
			UnityEngine.Object particlePrefab = Resources.Load("Particles/ShieldothersParticleUnit");
			
			for(int i = 0 ; i < units.Count; i++)
			{
				BaseSoldierAI soldier = units[i];
				
				// Using the squared range avoids a square root; range 6 is compared against a
				// squared 2D distance of 36.
				float SQRrange = m_values.range * m_values.range;

				if(ToolKit.SqrDistance2D( m_instigator.transform.position,soldier.transform.position)<= SQRrange && particlePrefab)
				{
					GameObject particle = GameObject.Instantiate(particlePrefab, soldier.transform.position, Quaternion.identity) as GameObject;
					particle.transform.parent = soldier.transform;
					particle.transform.position = Vector3.zero;
					
					if ( particle )
					{
						particle.transform.parent = units[i].transform;
						particle.transform.localPosition = Vector3.zero;
						particle.transform.localScale = Vector3.one;
						particle.transform.localRotation = Quaternion.identity;
						
						// The particles disappear after the duration, at about the time
						// ShieldTimer clears the mitigation.
						GameObject.Destroy(particle, m_values.duration);
					}
					else
					{
						Debug.LogError("Unable to spawn unit particles");
					}
				}
			}
		}
	
		UnityEngine.Object leaderResource = Resources.Load("Particles/ShieldothersParticleLeader");
		
		if (leaderResource)
		{
			GameObject leaderParticle = GameObject.Instantiate(leaderResource, m_instigator.transform.position, Quaternion.identity) as GameObject;
			
			if ( leaderParticle )
			{
				leaderParticle.transform.parent = instigator.transform;

				GameObject.Destroy(leaderParticle, m_values.duration);
			}
			else
			{
				Debug.LogError("Unable to spawn Leader particles");
			}
		}

		AudioManager.sharedInstance.PlaySound( "SFX/brewmaster_shield", true );

		StartCoroutine(ShieldTimer());

		// Stop the attack after setting up all effects.
		if( m_squadAI )
		{
			m_squadAI.StopSpecialAttack();
		}
	}
	
	IEnumerator ShieldTimer()
	{
		// effect and Timer

		float timer = Time.time + m_values.duration;
		float SQRrange = m_values.range * m_values.range;
		
		if(units.Count > 0)
		{
			while( Time.time <  timer)
			{
				for(int i = 0 ; i < units.Count; i++)
				{
					if(ToolKit.SqrDistance2D(m_instigator.transform.position,units[i].transform.position)<= SQRrange)
					{
						// In-range units get receivedDamage as their mitigation factor, and units
						// outside the radius get the neutral SetMitigate(1.0f, false) call.
						units[i].SetMitigate( m_values.receivedDamage, true );
					}
					else
					{
						units[i].SetMitigate( 1.0f, false );
					}
				}
				
				// The last tick happens before the timer runs out, so mitigation is cleared
				// once the effect ends.
				yield return new WaitForSeconds(1.0f);
			}

			// Resets every unit that is in the list now, including any that joined after the
			// effect started.
			for(int i = 0 ; i < units.Count; i++)
			{
				units[i].SetMitigate( 1.0f, false );
			}
		}
	}
}
