/*
 * Stuns defensive towers near the instigator as a leader special attack. ActualAction stores the
 * values and the duration, checks the squad, faces the target position when one is given and
 * starts Shoot. Shoot rebuilds the list of affected tower types, then stuns each building of those
 * types within range and gives it a timed particle. It adds particles to the leader's forearm and
 * to the leader, plays a sound, and ends the special attack one second later.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Stun : TalentEffectBase
{
	LeaderTalentValues m_values;
	/// <summary>
	/// This is copied from values.duration and is used both for the building stun and for the
	/// lifetime of every particle.
	/// </summary>
	float stunTime;
	
	// Affected buildings
	public List<eBuildingType> AffectsBuildings = new List<eBuildingType>();

	public override void ActualAction( GameObject instigator, Vector3 targetPos, LeaderTalentValues values  )
	{
		m_instigator    = instigator;
		m_values        = values;
		stunTime        = values.duration;

		// Skip everything if no squad. Stop Special Attack anyway if specified.
		if( !CheckSquad( ) )
		{
			if( m_squadAI )
			{
				m_squadAI.StopSpecialAttack();
			}
			
			return;
		}

		// A zero vector means no target, so the leader keeps its current facing.
		if ( targetPos != Vector3.zero )
		{
			cachedTransform.LookAt(targetPos);
		}
		
		StartCoroutine( Shoot() );
	}

	IEnumerator Shoot()
	{
		// The public list is cleared and refilled on every use, so this fixed set of tower types
		// replaces any entries set elsewhere.
		AffectsBuildings.Clear();
		
		AffectsBuildings.Add(eBuildingType.RIFLE_TOWER);
		AffectsBuildings.Add(eBuildingType.RIFLE_TOWER_ALIEN  );
		AffectsBuildings.Add(eBuildingType.ANTI_AIR_TOWER     );
		AffectsBuildings.Add(eBuildingType.ANTI_AIR_TOWER_ALIEN  );
		AffectsBuildings.Add( eBuildingType.CANNON_TOWER );
		AffectsBuildings.Add(eBuildingType.CANNON_TOWER_ALIEN  );
		AffectsBuildings.Add(eBuildingType.RIFLE_TOWER2 );
		AffectsBuildings.Add(eBuildingType.VOODOO_TOWER  );
		AffectsBuildings.Add(eBuildingType.VOODOO_TOWER_ALIEN );
		
		Object buildingParticleResource = Resources.Load("Particles/StunParticleUnit");
		foreach( Building building in Building.AllInstances )
		{
			// Identify which towers are affected by this commtech
			if ( AffectsBuildings.Contains( building.buildingType ) &&
			     Vector3.Distance( building.transform.position, m_instigator.transform.position ) <= m_values.range )
			{
				building.Stun( stunTime );
				// Particle
				if ( buildingParticleResource )
				{
					GameObject particle = GameObject.Instantiate(buildingParticleResource) as GameObject;
					particle.transform.parent = building.transform;
					particle.transform.localPosition = Vector3.zero;

					if ( particle )
					{
						GameObject.Destroy(particle, stunTime);
					}
					else
					{
						Debug.LogError("Unable to spawn building particles");
					}
				}
			}
		}

		// Towers are stunned before the hand lookup, so a missing forearm bone leaves the stun in
		// place but skips the rest of the visuals, the sound and the delay.
		Transform hand = m_instigator.transform.FindChild("Bip02/Bip02 Spine/Bip02 Spine1/Bip02 R UpperArm/Bip02 R Forearm");
		
		if ( hand == null )
		{
			Debug.LogError("Can't find hand of a leader");
			
			if( m_squadAI )
			{
				m_squadAI.StopSpecialAttack();
			}

			yield break;
		}

		// Particle on leader total arms
		Object weaponParticleResource = Resources.Load("Particles/StunParticleWeapon");
		if (weaponParticleResource)
		{
			GameObject particle = GameObject.Instantiate(weaponParticleResource) as GameObject;
			
			if ( particle )
			{
				particle.transform.parent = hand;
				particle.transform.localPosition = Vector3.zero;
				
				// The leader's visuals last for stunTime, the same as the tower stun.
				GameObject.Destroy(particle, stunTime);
			}
			else
			{
				Debug.LogError("Unable to spawn player particles");
			}
		}

		// Particle of a leader on the ground
		Object particleAreaResource = Resources.Load("Particles/StunParticleLeader");
		if (particleAreaResource)
		{
			GameObject particle = GameObject.Instantiate(particleAreaResource, m_instigator.transform.position, Quaternion.identity) as GameObject;
			
			if( particle )
			{
				particle.transform.parent = m_instigator.transform;
				particle.transform.localPosition = Vector3.zero;

				GameObject.Destroy(particle, stunTime);
			}
			else
			{
				Debug.LogError("Unable to spawn player particles");
			}
		}
		
		AudioManager.sharedInstance.PlaySound( "SFX/dalton_stun", true );

		yield return new WaitForSeconds(1);

		if( m_squadAI )
		{
			m_squadAI.StopSpecialAttack();
		}
	}
}
