using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Stuns units in range and any buildings whose type is listed in AffectsBuildings, after a delay.
/// </summary>
public class VoodooDoll : PlaceableItem
{
    public float stunEffectApplyDelay;
    public List<eBuildingType> AffectsBuildings = new List<eBuildingType>();

	protected Vector3 stunPos;
	protected float stunTime;

	//Stun building units and units at the position of dropped position
	
	public override void ActualAction(Vector3 position)
	{
		//Exit if UnitManager is missing.
		if(ReplayManager.Instance == null || UnitManager.Instance == null)
		{
			return;
		}
		//Get the position for later use
		stunPos = position;
		// Replays use the stored duration so the stun lasts as long as it did in the recorded
		// raid.
		stunTime = ReplayManager.Instance.IsReplaying() == false ? UnitManager.Instance.GetConsumableDuration(this.powerupType) : this.durationForReplay;

		//Stun time stacks a bit with the delay
		//Allevaited part of the possible creation of a synergie between effect delay and the durantion.
		stunEffectApplyDelay = Mathf.Min (stunEffectApplyDelay, 5.0f);

		if(!ReplayManager.Instance.IsReplaying() && MissionManager.Instance != null)
		{
			// Inventory is charged as FoofPowder, not as this item's own powerupType.
			MissionManager.Instance.UseConsumable(PowerupType.FoofPowder, 1);
		}
		//Show EMP effect
		Object EMPPrefab = Resources.Load("Particles/EMP/EMP");
		if (EMPPrefab)
		{
			GameObject particle = GameObject.Instantiate (EMPPrefab,position,Quaternion.identity) as GameObject;
			if (particle) 
			{
				// The effect lasts for the delay plus the stun, so it covers the whole time the
				// stun is pending and active.
				Destroy (particle, stunTime + stunEffectApplyDelay);
			}
		}
		
		if (!string.IsNullOrEmpty(_placementSound) && AudioManager.sharedInstance != null)
		{
			AudioManager.sharedInstance.PlaySound(_placementSound, true);
		}
		
		StartCoroutine(BuildingStun());
		
	}

	
	//Stun time begins only after delay.
	private IEnumerator BuildingStun()
    {
        yield return new WaitForSeconds(stunEffectApplyDelay);
        if (UnitManager.Instance != null)
        {
            UnitManager.Instance.Stun(this.stunTime, this.stunPos, this.m_Range, true);
        }

		// Load the particle resource for stun
		Object particleResource = Resources.Load("Particles/EMP/EMPUnit");


        // This starting value is never read; it is overwritten for each building.
        float distance = 100000000000f;
		for (int c = 0; Building.AllInstances != null &&  c < Building.AllInstances.Count; c++)
		{
			if (Building.AllInstances[c] == null || Building.AllInstances[c].Destroyed)
			{
				continue;
			}

			Building potentialTarget = Building.AllInstances[c];

			//Skip invalid or unaffected targets
			if (potentialTarget == null || potentialTarget.transform == null || !this.AffectsBuildings.Contains(potentialTarget.buildingType) || potentialTarget.cachedCollider == null)
			{
                continue;
            }
            
			//Distance from stun position to target
			distance = Vector3.Distance(potentialTarget.cachedCollider.ClosestPointOnBounds(this.stunPos), this.stunPos);
			if (distance <= this.m_Range)
			{
				
				//Stun affected buildings
				potentialTarget.Stun(this.stunTime);
                if (particleResource)
                {
                    GameObject particle = GameObject.Instantiate(particleResource, potentialTarget.transform.position, Quaternion.identity) as GameObject;
                    if (particle)
                    {
                        Destroy(particle, stunTime);
                    }
                }

			}



		}
		yield return null;
	}
}
