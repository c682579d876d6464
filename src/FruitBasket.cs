/*
 * Launches a spread of fruit projectiles from the instigator as a leader special attack.
 * ActualAction loads the FruitPiece prefab and, once the squad check passes, starts Shoot. Shoot
 * spawns m_values.amount pooled pieces with random rotations and initializes each one with range,
 * area and finalDamage. It then plays a sound and ends the special attack one second later.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using System;

public class FruitBasket : TalentEffectBase
{
	GameObject ammoResource;
	List<FruitBasketPieces> bombPieces = new List<FruitBasketPieces>();

	LeaderTalentValues m_values = new LeaderTalentValues();

	public override void ActualAction( GameObject instigator, Vector3 targetPos, LeaderTalentValues values  )
	{
		ammoResource = Resources.Load("Projectiles/FruitPiece") as GameObject;

		m_instigator = instigator;
		m_values = values;

		// Skip everything if no squad. Stop Special Attack anyway if specified.
		if( !CheckSquad() )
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
		if( bombPieces != null )
		{
			for ( int i = 0; i < m_values.amount; i++ )
			{
				GameObject clusterAmmo = ObjectPoolManager.CreatePooled( ammoResource,  m_instigator.transform.position, Quaternion.identity );
				
				if ( clusterAmmo != null )
				{
					clusterAmmo.transform.rotation = UnityEngine.Random.rotation;
				}

				// A pooled object may not have the component yet, so it is added when missing,
				// before Init is called.
				FruitBasketPieces bomb = clusterAmmo.GetComponent<FruitBasketPieces>( );
				if( bomb == null )
				{
					bomb = clusterAmmo.AddComponent<FruitBasketPieces>( );	
				}

				bombPieces.Add( bomb );
				bomb.Init( m_instigator, m_instigator.transform.position, m_values.range, m_values.area , m_values.finalDamage);
			}
		}

		AudioManager.sharedInstance.PlaySound( "SFX/dalton_smash", true );

		// The special attack stays active for this one second; the pieces fly independently of it.
		yield return new WaitForSeconds(1);

		if( m_squadAI )
		{
			m_squadAI.StopSpecialAttack();
		}
	}
}
