/*
 * Turns unit deaths into cooldown reduction on a leader skill button for as long as the leader is
 * alive. ActualAction checks the squad and the leader, subscribes to the static UnitDied event and
 * attaches a particle to the instigator. It then starts EffectTimer, which each frame turns the
 * deaths counted by UnitDied into one ReduceCooldown call.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;

public class FeastOfSouls : TalentEffectBase
{
	public LeaderSkillUseButton skillButton;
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

		// This is a static event subscription, and OnDestroy is where it is removed again.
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

		StartCoroutine(EffectTimer());
	}

	IEnumerator EffectTimer()
	{
		float coolAmount = m_values.cooldown;

		while( leader.isAlive )
		{
			if( deaths > 0 )
			{
				// For example, with a cooldown value of 2, three deaths counted since the last
				// frame reduce the cooldown by 6, and then the counter resets to zero.
				skillButton.ReduceCooldown( (coolAmount * deaths) );
				deaths = 0;
			}
			
			yield return null;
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
