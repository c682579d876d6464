/*
 * Temporarily swaps the current squad leader for a construct unit, then swaps back after a
 * duration. ActualAction caches stats from the talent values and, if the squad check passes,
 * starts UpdateIronbeard. UpdateIronbeard calls ActivateIronbeard, waits for the duration and then
 * calls DeactivateIronbeard. The IronBeardActivated flag keeps activation and deactivation paired,
 * and the spawned construct is kept in ironBeard so that later activations revive it instead of
 * creating a new one.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class Ironbeard : TalentEffectBase
{
	[NonSerialized]
	private int damage;
	[NonSerialized]
	private float speed;
	[NonSerialized]
	private float range;
	[NonSerialized]
	private int hitpoints;

	/// <summary>
	/// Being static, the particle prefab is loaded once and shared by all Ironbeard instances.
	/// </summary>
	private static GameObject particleRes;
	[NonSerialized]
	private bool IronBeardActivated = false;
	[NonSerialized]
	private SquadMemberAI maxwell;
	[NonSerialized]
	private SquadMemberAI ironBeard;

	public override void ActualAction( GameObject instigator, Vector3 targetPos, LeaderTalentValues values  )
	{
		if ( particleRes == null )
		{
			particleRes = Resources.Load( "Particles/Maxwell/IronbeardParticleLeader" ) as GameObject;
		}

		m_instigator = instigator;
		damage		= (int)values.baseDamage;
		speed		= values.speedUp;
		range		= values.range;
		hitpoints	= values.hitpoints;

		if( !CheckSquad() )
		{
			if( m_squadAI )
			{
				m_squadAI.StopSpecialAttack();
			}
			
			return;
		}

		StartCoroutine( UpdateIronbeard( values.duration ) );
	}

	IEnumerator UpdateIronbeard( float duration )
	{
		ActivateIronbeard();
		yield return new WaitForSeconds( duration );
		DeactivateIronbeard();
	}

	void ActivateIronbeard( )
	{
		if ( IronBeardActivated )
		{
			return;
		}

		maxwell = SquadManager.Instance.GetLeader()  ;
		
		if (!maxwell)
		{
			return;	
		}
			
		Squad squad	= maxwell.GetSquad();
		
		if( !squad )
		{
			return;	
		}

		maxwell.UnStun();
		
		IronBeardActivated = true;
		
		Vector3 pos			= maxwell.cachedTransform.position;
		Quaternion angle	= maxwell.cachedTransform.rotation;

		// If Iron Beard is alaready in existence simply resurrect him in order to save on particle spawns.
		bool reusingIronbeard = false;
		if ( ironBeard != null )
		{
			reusingIronbeard = true;
		}
		else
		{
			int faction = LeaderManager.Instance.Leader_Points_Hitpoints;

			// The prefab is looked up by the leader's unit type with a _Construct suffix, and the
			// alien variant is chosen when the game faction is ALIENS.
			UnityEngine.Object res = UnitManager.Instance.GetPrefabForUnitType( maxwell.unitType, (DeltaDNA.Singleton<GameManager>.Instance.Faction == Faction.ALIENS), faction, "_Construct" );
			if ( res )
			{
				GameObject obj	= GameObject.Instantiate( res, pos, angle ) as GameObject;
				ironBeard		= obj.GetComponent<SquadMemberAI>();
				
				if ( ironBeard != null )
				{
					// Stats are loaded only when the construct is first created; a reused
					// construct keeps the stats from its first activation.
					ironBeard.LoadLeaderStats( damage, speed, hitpoints );
				}
			}
		}

		if ( ironBeard != null )
		{
			if ( particleRes )
			{
				ObjectPoolManager.CreatePooledParticle( particleRes, pos, angle, 1, 6 );
			}

			AudioManager.sharedInstance.playSfx( "SFX/maxwell_ironbeard", SoundInterruptType.DontInterrupt );
			
			ironBeard.AttackRange = range;
			
			// Control moves to the construct here; on the reuse path it is also unstunned and
			// revived right after.
			LeaderManager.Instance.SwitchLeader( ironBeard );
		}

		if ( reusingIronbeard )
		{
			ironBeard.UnStun();
			ironBeard.Revive();
		}
	}
	
	void DeactivateIronbeard()
	{
		if( !IronBeardActivated )
		{
			return;
		}

		IronBeardActivated = false;

		if( maxwell == null )
		{
			return;	//Get back Maxwell, who is missing!
		}

		if( ironBeard == null )
		{
			return;	// Get back Iron Beard, who is missing!
		}

		// If the construct has no squad, the flag is still cleared, but there is no particle, no
		// switch back to Maxwell and no revive.
		Squad squad = ironBeard.GetSquad();

		if ( squad )
		{
			ironBeard.UnStun();
			Vector3 pos				= ironBeard.cachedTransform.position;
			Quaternion angle		= ironBeard.cachedTransform.rotation;
			
			if ( particleRes )
			{
				ObjectPoolManager.CreatePooledParticle( particleRes, pos, angle, 1, 6 );
			}

			AudioManager.sharedInstance.playSfx( "SFX/maxwell_ironbeard", SoundInterruptType.DontInterrupt );

			// Maxwell's special attack is stopped before he is made leader again.
			maxwell.StopSpecialAttack();
			LeaderManager.Instance.SwitchLeader( maxwell );
			
			// Revive Maxwell at full health.
			maxwell.UnStun();
			maxwell.Revive();
		}

		IronBeardActivated = false;
	}
}
