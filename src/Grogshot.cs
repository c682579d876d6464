/*
 * Gives player units near the instigator a timed heal-over-time as a leader special attack. Once
 * the squad check passes, ActualAction attaches a timed particle to each in-range unit and to the
 * leader, plays a sound and starts HealTimer. It then ends the special attack right away, so
 * healing goes on after the attack state is cleared. HealTimer heals every in-range unit once per
 * second until the duration runs out, with no check that leaves out the instigator.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using System;

public class Grogshot : TalentEffectBase
{
	// Leader Stuff
	LeaderTalentValues m_values = new LeaderTalentValues();
	List<BaseSoldierAI> units = BaseSoldierAI.PlayerInstances;
	
	public override void ActualAction( GameObject instigator, Vector3 targetPos, LeaderTalentValues values  )
	{
		m_instigator = instigator;
		
		if( !CheckSquad() )
		{
			if( m_squadAI )
			{
				m_squadAI.StopSpecialAttack();
			}
			
			return;
		}

		// The values are stored only after the squad check, so a failed check leaves the earlier
		// m_values in place.
		m_values = values;
		
		if(units.Count > 0)
		{		
			UnityEngine.Object prefabParticle = Resources.Load("Particles/GrogParticleUnit");
			
			for(int i = 0 ; i < units.Count; i++)
			{
				BaseSoldierAI soldier = units[i];
				
				float SQRrange = m_values.range * m_values.range;
				// A unit gets a particle only when the prefab loaded; the squared 2D distance is
				// compared with the squared range, so range 4 accepts up to 16.
				if(ToolKit.SqrDistance2D( m_instigator.transform.position,soldier.transform.position)<= SQRrange && prefabParticle)
				{
					GameObject particle = GameObject.Instantiate(prefabParticle, soldier.transform.position, Quaternion.identity) as GameObject;
					particle.transform.parent = soldier.transform;
					particle.transform.position = Vector3.zero;
					

					
					if ( particle )
					{
						particle.transform.parent = units[i].transform;
						particle.transform.localPosition = Vector3.zero;
						particle.transform.localScale = Vector3.one;
						particle.transform.localRotation = Quaternion.identity;

						// The particle's lifetime matches the heal duration, so the visual ends
						// along with the effect.
						GameObject.Destroy(particle, m_values.duration);
					}
					else
					{
						Debug.LogError("Unable to spawn unit particles");
					}
				}
			}
		}
		
		UnityEngine.Object leaderResource = Resources.Load("Particles/GrogshotParticleLeader");
		if (leaderResource)
		{
			GameObject leaderParticle = GameObject.Instantiate(leaderResource, m_instigator.transform.position, Quaternion.identity) as GameObject;
			
			if (leaderParticle)
			{
				leaderParticle.transform.parent = instigator.transform;
				GameObject.Destroy(leaderParticle, m_values.duration);
			}
			else
			{
				Debug.LogError("Unable to spawn Leader particles");
			}
		}

		AudioManager.sharedInstance.PlaySound( "SFX/brewmaster_grogshot", true );

		StartCoroutine(HealTimer());

		if( m_squadAI )
		{
			m_squadAI.StopSpecialAttack();
		}
	}
	
	IEnumerator HealTimer()
	{
		// effect and Timer
		
		float timer = Time.time + m_values.duration;
		float SQRrange = m_values.range * m_values.range;
		float healAmount =0;
		
		if(units.Count > 0)
		{
			while( Time.time <  timer)
			{
				for(int i = 0 ; i < units.Count; i++)
				{
					if(ToolKit.SqrDistance2D(m_instigator.transform.position,units[i].transform.position)<= SQRrange)
					{
						healAmount = m_values.heal * units[i].maxHitpoints;
						Debug.Log ("Grogshot healing: " + healAmount );
						units[i].AddHitpoints((int)healAmount, false);
					}
				}
				
				yield return new WaitForSeconds(1.0f);
			}
		}
	}
}
