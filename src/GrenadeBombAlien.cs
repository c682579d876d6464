/*
 * Works the same way as the standard grenade but uses an alien cannon particle and waits 3 seconds
 * before the blast. It still charges the GrenadeBomb consumable and reads that type's damage
 * value. DoDamage applies explosive damage inside m_Range around hitPos.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DeltaDNA;

public class GrenadeBombAlien : PlaceableItem
{	
	Object particleResource;
	
	public override void ActualAction(Vector3 position){
        if (ReplayManager.Instance == null || UnitManager.Instance == null)
            return;

		// Consumables are only spent outside replay playback.
		if(MissionManager.Instance != null && !ReplayManager.Instance.IsReplaying())
			MissionManager.Instance.UseConsumable(PowerupType.GrenadeBomb,1);				
		
		
		particleResource = Resources.Load("Particles/SpaceWeapons/Moon_Cannon_Alien");
		
		if(particleResource)
		{
			Quaternion particleAngle = Quaternion.identity;
			particleAngle.x = 0;
			particleAngle.y = 0;
			particleAngle.z = 0;
			GameObject particleInstance = ObjectPoolManager.CreatePooledParticle(particleResource as GameObject, position, particleAngle, 1, 6);
		}
		
		if(AudioManager.sharedInstance != null && !string.IsNullOrEmpty(_placementSound))
			AudioManager.sharedInstance.PlaySound(_placementSound, true);
		
		StartCoroutine(DoDamage());
	}
	
	IEnumerator DoDamage()
	{
		// The wait here is 3 seconds, longer than the standard grenade's 1.2, before damage is
		// dealt.
		yield return new WaitForSeconds(3f);
		
		Vector3 center = hitPos;
        // The damage value is read for the GrenadeBomb type, not a separate alien type.
        int damageToDo = UnitManager.Instance.GetConsumableEffect(PowerupType.GrenadeBomb);
				
		ExplosiveDamage expDmg = new ExplosiveDamage(
			null, 
			center, 
			m_Range, 
			damageToDo,
			null,
			3f, 
			null,
			350f,
			true,
			true,
			-1,
			true,
			true);
						
		yield return null;
	}
}
