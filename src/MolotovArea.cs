/*
 * Deals damage over time in a circle around a position for a fixed duration. Callers set the
 * visuals and sound with InitEffects and the area with Init, then call Execute. Execute spawns the
 * particle, plays the sound, starts the damage coroutine and schedules this GameObject's
 * destruction after the duration. DamageTimer ticks every quarter second against soldiers and
 * buildings inside the radius.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Obsolete]
public class MolotovArea : MonoBehaviour
{
	private GameObject		m_instigator	= null;
	private Vector3			m_targetPos		= Vector3.zero;
	private List<BaseSoldierAI> units		= null;
	private List<Building>	buildings		= null;
	private string			audioEffect		= string.Empty;
	private GameObject		areaParticle	= null;

	private float radius			= 4.0f;
	private float duration			= 3.0f;
	private float damagePerSec		= 1.0f;
	private bool  targetAI			= true;
	private bool  targetBuildings	= true;

	//--------------------------------------------------------------------------
	//	Public

	public void InitEffects(GameObject area, string audio="SFX/sapper_molotov_smash_0")
	{
		areaParticle  = area;
		audioEffect	  = audio;
	}

	public void Init(GameObject instigator, Vector3 position, float _radius, float _duration, float _damagePerSecond, bool _targetAI = true, bool _targetBuildings = true)
	{
		m_instigator		= instigator;
		m_targetPos			= position;
		radius				= _radius;
		duration			= _duration;
		damagePerSec		= _damagePerSecond;
		targetAI			= _targetAI;
		targetBuildings		= _targetBuildings;
	}

	//--------------------------------------------------------------------------
	
	public void Execute()
	{
		if (targetAI)
			units = BaseSoldierAI.EnemyInstances;
		else
			units = BaseSoldierAI.PlayerInstances;

		buildings = Building.AllInstances;

		if (areaParticle)
		{
			GameObject molotovAreaParticle = Instantiate(areaParticle, m_targetPos, Quaternion.identity) as GameObject;
			if (molotovAreaParticle)
			{
				Destroy( molotovAreaParticle, duration );
			}
			else
			{
				Debug.LogError("Unable to spawn area particles" );
			}
		}

		AudioManager.sharedInstance.PlaySound(audioEffect, true);

		StartCoroutine(DamageTimer());

		// Destroying the GameObject also ends its coroutine, so damage stops at the duration.
		Destroy( gameObject, duration );
	}

	//--------------------------------------------------------------------------

	IEnumerator DamageTimer()
	{
		float timer = Time.time + duration;
		// The squared radius is compared with the squared 2D distance, which avoids a square root;
		// a radius of 4 gives 16.
		float SQRrange = radius * radius;
		float step = 0.25f;
		// Fractions of a point are carried to the next tick, so a rate below four per second
		// still hurts.
		float owed = 0f;

		while (Time.time < timer)
		{
			// With damagePerSec at 1, each tick owes 0.25, so the ticks deal 0, 0, 0, 1 and then
			// repeat. With 6 per second each tick owes 1.5, so the ticks deal 1, 2, 1, 2.
			owed += damagePerSec * step;
			int tickDamage = (int)owed;
			owed -= tickDamage;

			if (targetAI)
			{
				// Walking the list backwards keeps the loop valid if Takehit removes the unit from
				// the list.
				for(int i = units.Count - 1; i >= 0; i--)
				{
					if (units[i] == null)
						continue;

					if (ToolKit.SqrDistance2D(m_targetPos, units[i].cachedTransform.position) <= SQRrange)
						units[i].Takehit( tickDamage, eWeaponTypes.NONE, m_instigator, true );
				}
			}

			if (targetBuildings)
			{
				for(int i = buildings.Count - 1; i >= 0; i--)
				{
					if (buildings[i] == null)
						continue;

					if (ToolKit.SqrDistance2D(m_targetPos, buildings[i].cachedTransform.position) <= SQRrange)
						buildings[i].Takehit( 2 * tickDamage, m_instigator, eWeaponTypes.NONE );
				}
			}

			yield return new WaitForSeconds(step);
		}
	}
}
