/*
 * Heals the player's soldiers standing near a chosen point for a limited time. ActualAction spends
 * one consumable and reads the heal value and duration. It puts a timed particle on each player
 * soldier inside the range, spawns an area particle, plays the placement sound and starts
 * HealTimer. HealTimer then adds hitpoints every half second to the units in range until the
 * duration ends. The two methods share the unit list and the source point through fields.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DeltaDNA;

public class GangBottleOfGrog : PlaceableItem {
	int healing;
	float duration;
	List<BaseSoldierAI> units;
	Vector3 source;
	
	public override void ActualAction(Vector3 position){

		MissionManager.Instance.UseConsumable(PowerupType.GangBottleOfGrog,1);
		
		healing = UnitManager.Instance.GetConsumableEffect(PowerupType.GangBottleOfGrog);
		duration = UnitManager.Instance.GetConsumableDuration(PowerupType.GangBottleOfGrog);
		// Squared range is compared with squared distances, so no square root is needed; a range
		// of 3 gives an AOE of 9.
		float AOE = m_Range * m_Range; 
		
		source = position;
		
		Object resource = Resources.Load("Particles/GrogParticleUnit");
		
		units = BaseSoldierAI.PlayerInstances;
		if(units.Count > 0)
		{
			foreach(BaseSoldierAI currSoldier in units)
			{
				// Only soldiers inside the area at the moment of use get the visual particle;
				// healing is checked again on every tick.
				if(ToolKit.SqrDistance2D(source, currSoldier.transform.position) <= AOE && resource){
					GameObject myParticle  = Instantiate(resource,currSoldier.transform.position, Quaternion.identity) as GameObject;
					if(myParticle){
						myParticle.transform.parent = currSoldier.transform;
		            	myParticle.transform.localPosition = Vector3.zero;
		            	myParticle.transform.localScale = Vector3.one;
		            	myParticle.transform.localRotation = Quaternion.identity;
						// The particle lives exactly as long as the heal, so the visual ends with
						// the effect.
						Destroy(myParticle,duration);
					}
					else {
						Debug.LogError("Unable to spawn unit particles");
					}
				}
			}
		}
		
		Object particleResource = Resources.Load("Particles/GangItems/GangHealParticleArea");
        if (particleResource)
        {			
            GameObject particle = Instantiate(particleResource, position, Quaternion.identity) as GameObject;
			if(particle)
				Destroy(particle, duration);
        }	
		
		if (!string.IsNullOrEmpty(_placementSound))
			AudioManager.sharedInstance.PlaySound(_placementSound, true);
		
		StartCoroutine(HealTimer());
	}
	
	IEnumerator HealTimer(){
		float timer = Time.time + duration;
		float step = 0.5f;		
		// The per-tick amount is the heal value times the 0.5 s step, then truncated to int when
		// applied: healing 10 gives 5 per tick, healing 3 gives 1.5, which becomes 1.
		float healAmount = healing * step;
		float AOE = m_Range * m_Range; 
		
		if(units.Count > 0){
			// The check runs before each wait, so a duration of 4 gives about 8 ticks, at 0, 0.5,
			// ... 3.5 seconds.
			while(Time.time < timer)
			{
				// Distance is re-tested each tick, so soldiers who walk out of the area stop being
				// healed and those who walk in start.
				for(int i = 0; i < units.Count; i++)
					if(ToolKit.SqrDistance2D(source, units[i].transform.position) <= AOE)
						units[i].AddHitpoints((int)healAmount);
						
				yield return new WaitForSeconds(step);
			}
		}
	}
}
