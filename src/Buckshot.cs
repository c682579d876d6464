/*
 * Runs a delayed area attack for a leader talent. ActualAction checks the squad, turns toward the
 * target and starts the Shoot coroutine. Shoot spawns one effect at the leader and one at the
 * target, plays the sound, waits one second and then applies explosive damage.
 */
using UnityEngine;
using System.Collections;

public class Buckshot : TalentEffectBase 
{
	/// <summary>
	/// Holds the blast centre for Shoot. ActualAction only overwrites it for a non-zero target, so
	/// a zero target keeps whatever value was here before.
	/// </summary>
	Vector3 m_targetPos = Vector3.zero;
	LeaderTalentValues m_values = new LeaderTalentValues();

    public override void ActualAction(GameObject instigator, Vector3 targetPos, LeaderTalentValues values)
	{
        Debug.LogWarning("Buckshot starting");

        m_instigator = instigator;
        m_values = values;
	
        // If CheckSquad fails, the special attack ends and the method returns before the coroutine
        // starts, so no effect or damage is spawned.
        if(!CheckSquad())
        {
            if(m_squadAI)
            {
                m_squadAI.StopSpecialAttack();
            }
			
	        return;
        }
	
        if (targetPos != Vector3.zero)
        {
	        cachedTransform.LookAt(targetPos);
	        m_targetPos = targetPos;
        }
	
        if(m_squadAI)
        {
            m_squadAI.StopSpecialAttack();
        }

        StartCoroutine(Shoot());	
	}
	
	IEnumerator Shoot()
	{
        Object particleResource = ResourceManager.Load("Particles/BuckshotParticleLeader");
	    if ( particleResource ) 
        {
		    GameObject particleObj = Instantiate(particleResource, m_instigator.transform.position, m_instigator.transform.rotation) as GameObject;
		    if ( particleObj ) 
            {
			    Destroy( particleObj, 2f );
		    }
	    }

        particleResource = ResourceManager.Load("Particles/BuckshotParticleArea");
        if (particleResource) 
        {
		    GameObject particleObj = Instantiate(particleResource, m_targetPos, m_instigator.transform.rotation) as GameObject;
		    if ( particleObj ) 
            {
			    Destroy( particleObj, 2f );
		    }
	    }

		AudioManager.sharedInstance.PlaySound("SFX/walker_buckshot");
	
		// Damage lands one second after the effects. It uses area as the radius and finalDamage as
		// the amount, both from the values stored in ActualAction.
		yield return new WaitForSeconds(1f);
	
        new ExplosiveDamage(m_squadAI.cachedGameObject, m_targetPos, m_values.area, m_values.finalDamage, null, 1.0f, "walker_buckshot");
	
		if(m_squadAI)
        {
            m_squadAI.StopSpecialAttack();
        }
	}
}
