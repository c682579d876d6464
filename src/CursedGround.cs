/*
 * Applies a damage-over-time zone for a leader talent. ActualAction checks the squad and starts
 * DamageTimer. DamageTimer first attaches a particle to each enemy soldier and building inside the
 * area, spawns an area effect and plays a sound. After 1.1 seconds it ends the squad's special
 * attack and then deals damage in 0.2-second ticks until the talent's duration runs out. Range is
 * re-tested on every tick, so targets that move into or out of the circle start or stop taking
 * damage.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CursedGround : TalentEffectBase 
{
    Vector3 m_targetPos = Vector3.zero;
    LeaderTalentValues m_values = new LeaderTalentValues();

    /// <summary>
    /// Hold the lists returned by these static members when the component is created. Both the
    /// marking pass and every damage tick read them.
    /// </summary>
    List<BaseSoldierAI> units = BaseSoldierAI.EnemyInstances;
    List<Building> buildings = Building.AllInstances;
	
    public override void ActualAction(GameObject instigator, Vector3 targetPos, LeaderTalentValues values)
	{		
	    m_instigator = instigator;
	    m_targetPos = targetPos;
	    if(!CheckSquad())
	    {
            if(m_squadAI)
            {
                m_squadAI.StopSpecialAttack();
            }

		    return;
	    }

        m_values = values;
        m_targetPos = targetPos;

	    StartCoroutine(DamageTimer());
	}
	
	IEnumerator DamageTimer()
	{
        // Squared distances are compared against area squared, which avoids a square root. For
        // example, area 5 gives 25: a unit 4 away (16) is hit and one 6 away (36) is not.
        float SQRrange = m_values.area * m_values.area;

        if (units.Count > 0)
        {
            Object particleResource = Resources.Load("Particles/Misc/CursedLandParticleUnit");

            // This first pass only attaches visuals at cast time. Targets that enter the circle
            // later still take damage but get no particle.
            for (int i = 0; i < units.Count; ++i)
            {
                BaseSoldierAI soldier = units[i];

                if (ToolKit.SqrDistance2D(m_targetPos, soldier.transform.position) <= SQRrange && particleResource)
                {
                    GameObject grogParticle = Instantiate(particleResource, soldier.transform.position, Quaternion.identity) as GameObject;

                    grogParticle.transform.parent = soldier.transform;
                    grogParticle.transform.position = Vector3.zero;

                    if (grogParticle)
                    {
                        grogParticle.transform.parent = soldier.transform;
                        // Once parented, the local transform is reset so the effect sits on the
                        // target's origin and follows it until it is destroyed after duration.
                        grogParticle.transform.localPosition = Vector3.zero;
                        grogParticle.transform.localScale = Vector3.one;
                        grogParticle.transform.localRotation = Quaternion.identity;

                        Destroy(grogParticle, m_values.duration);
                    }
                    else
                    {
                        Debug.LogError("Unable to spawn unit particles");
                    }
                }
            }            
        }

        if (buildings.Count > 0)
        {
            Object particleResource = Resources.Load("Particles/Misc/CursedLandParticleUnit");

            for (int i = 0; i < buildings.Count; ++i)
            {
                Building building = buildings[i];

                if (ToolKit.SqrDistance2D(m_targetPos, building.transform.position) <= SQRrange && particleResource)
                {
                    GameObject grogParticle = Instantiate(particleResource, building.transform.position, Quaternion.identity) as GameObject;

                    grogParticle.transform.parent = building.transform;
                    grogParticle.transform.position = Vector3.zero;

                    if (grogParticle)
                    {
                        grogParticle.transform.parent = building.transform;
                        grogParticle.transform.localPosition = Vector3.zero;
                        grogParticle.transform.localScale = Vector3.one;
                        grogParticle.transform.localRotation = Quaternion.identity;

                        Destroy(grogParticle, m_values.duration);
                    }
                    else
                    {
                        Debug.LogError("Unable to spawn building particles");
                    }
                }
            }            
        }
		
        Object particleAreaResource = Resources.Load("Particles/CursedLandParticleArea");
        if (particleAreaResource)
        {
            GameObject particle = Instantiate(particleAreaResource, m_targetPos, Quaternion.identity) as GameObject;

            if (particle)
            {
                Destroy(particle, m_values.duration);
            }
            else
            {
                Debug.LogError("Unable to spawn Leader particles");
            }
        }

		AudioManager.sharedInstance.PlaySound("SFX/witch_doctor_cursedland");
		
		// The 1.1-second wait separates the cast effects from the first tick. The squad's special
		// attack then ends while this coroutine keeps dealing damage.
		yield return new WaitForSeconds(1.1f);
		
		if(m_squadAI)
        {
            m_squadAI.StopSpecialAttack();
        }
		
		// This is an absolute end time. With duration 3, ticks run until Time.time passes it,
		// which is about 15 ticks of 0.2 s.
		float timer = Time.time + m_values.duration;
		// Each tick deals damage * step, so damage acts as a per-second rate. Damage 50 gives
		// (int)10.0 = 10 per tick. The int cast truncates, so damage below 5 gives 0 per tick.
		float step = 0.2f;
		
		while(Time.time < timer)
		{
            // The loops run backwards and skip null entries. If Takehit removes the current entry,
            // the lower indexes still to be visited are not shifted.
            for (int i = units.Count - 1; i >= 0; --i)
            {
                if (units[i] != null)
                {
                    if(ToolKit.SqrDistance2D(m_targetPos, units[i].cachedTransform.position) <= SQRrange)
                    {
                        Debug.Log("Cursed Ground: " + m_values.damage);
                        units[i].Takehit((int)(m_values.damage * step), eWeaponTypes.NONE, m_instigator, true, false);
                    }
                }
            }

            for (int i = buildings.Count - 1; i >= 0; --i)
            {
                if (buildings[i] != null)
                {
                    if(ToolKit.SqrDistance2D(m_targetPos, buildings[i].cachedTransform.position) <= SQRrange)
                    {
                        Debug.Log("Cursed Ground: " + m_values.damage);
                        buildings[i].Takehit((int)(m_values.damage * step), m_instigator, eWeaponTypes.NONE);
                    }
                }
            }

			// This wait matches step. Changing one without the other changes the effective damage
			// per second.
			yield return new WaitForSeconds(0.2f);
		}
	}
}
