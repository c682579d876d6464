/*
 * Performs a single-target melee hit as a leader special attack. After the squad check, Shoot
 * turns the instigator toward the squad's current target and shows a leader particle and a
 * particle on the right forearm bone. It plays a sound and waits one second. It then applies
 * finalDamage to a SquadMemberAI or Building found on the target and ends the special attack.
 */
using UnityEngine;
using System.Collections;

public class Smash : TalentEffectBase
{
	LeaderTalentValues m_values = new LeaderTalentValues();

	public override void ActualAction( GameObject instigator, Vector3 targetPos, LeaderTalentValues values  )
	{
		m_instigator = instigator;
		m_values = values;

		// Skip everything if no squad. Stop Special Attack anyway if specified.
		if( !CheckSquad( ) )
		{
			if( m_squadAI )
			{
				m_squadAI.StopSpecialAttack();
			}
			
			return;
		}

		StartCoroutine( Shoot() );
	}

	IEnumerator Shoot()
	{	
		// Ends the coroutine if the squad AI or the instigator is already gone by the time it
		// runs.
		if( !m_squadAI || !m_instigator )
		{
			yield break;
		}

		bool stop = false;

		Squad.TargetObjective target = m_squadAI.GetSquad().GetTarget();
		// The target is read once, at the start; if it is destroyed during the one-second wait,
		// the later victim check skips the damage.
		GameObject victim = target == null? null : target.TargetGameObject;
		
		if ( victim 	) 	
		{
			m_instigator.transform.LookAt(victim.transform.position);
		} 
		
		Object particleLeaderResource = Resources.Load("Particles/SmashParticleLeader");
		if (particleLeaderResource)
		{
			GameObject leaderParticle = GameObject.Instantiate(particleLeaderResource, m_instigator.transform.position, Quaternion.identity) as GameObject;
			
			if ( victim )
			{
				leaderParticle.transform.LookAt( victim.transform );
			}
			
			if ( leaderParticle )
			{
				GameObject.Destroy(leaderParticle, 2);
			}
		}
		
		// The forearm path is a fixed bone hierarchy; if it is not found, the attack ends at once
		// and deals no damage.
		Transform hand = m_instigator.transform.FindChild("Bip02/Bip02 Spine/Bip02 Spine1/Bip02 R UpperArm/Bip02 R Forearm");
		if ( hand == null )
		{
			Debug.LogError("Can't find hand of a leader");
			if( m_squadAI )
			{
				m_squadAI.StopSpecialAttack();
			}
			
			stop = true;
		}

		if ( !stop )
		{
			Object particleResource = Resources.Load("Particles/SmashParticleWeapon");
			if (particleResource)
			{
				GameObject particle = GameObject.Instantiate(particleResource, hand.transform.position, Quaternion.identity) as GameObject;
				particle.transform.parent = hand.transform;
				particle.transform.localPosition = Vector3.zero;
				if ( particle )
				{
					GameObject.Destroy( particle, 2 );
				}
				else
				{
					Debug.LogError("Unable to spawn weapon particles");
				}
			}
			
			AudioManager.sharedInstance.PlaySound( "SFX/dalton_smash", true );
			
			yield return new WaitForSeconds(1);
			
			// A target that holds both a soldier component and a building component takes
			// finalDamage from each of them.
			if ( victim ) 	
			{
				BaseSoldierAI soldier = victim.GetComponentInChildren<SquadMemberAI>();

				if ( soldier )
				{
					Debug.LogWarning( "Leader Talent damage to soldier: " + m_values.finalDamage );

					soldier.Takehit(m_values.finalDamage, eWeaponTypes.NONE, null, true, false);
				}
				
				Building building = victim.GetComponentInChildren<Building>();
				if ( building ) 	
				{
					Debug.LogWarning( "Leader Talent damage to building: " + m_values.finalDamage );
					building.Takehit(m_values.finalDamage, null, eWeaponTypes.NONE, false);
				}
			}
			
			if( m_squadAI )
			{
				m_squadAI.StopSpecialAttack();
			}
		}
	}
}
