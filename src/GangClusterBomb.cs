/*
 * Drops a cluster bomb: a central blast followed by smaller pieces that scatter and explode where
 * they land. ActualAction reads damage and area values, spends one consumable, stores the hit
 * point and shows a warning particle. After a 2-second delay, DropExplosion deals the central
 * damage and DoSmallBombs spawns pooled pieces around the same point. CheckForClear then prunes
 * the piece list until it is empty. The bombPieces list is the state shared between DoSmallBombs
 * and CheckForClear.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DeltaDNA;

public class GangClusterBomb : PlaceableItem
{
	GameObject particleResource;
    GameObject ammoResource; 
	public int ArtillyShells = 5;
    int damage = 1;
    float damageRange = 2.5f;
	
	List<GangClusterBombPiece> bombPieces = new List<GangClusterBombPiece>();
	
	public override void ActualAction(Vector3 position){
		
		damage = UnitManager.Instance.GetConsumableEffect(PowerupType.GangClusterBomb);
		ammoResource = Resources.Load("Misc/ClusterBomb01_Prefab") as GameObject;
		// The area value is read for the piece type, and the central blast in DropExplosion uses
		// this same range.
		damageRange = UnitManager.Instance.GetConsumableAOE(PowerupType.GangClusterBombPiece);
		
		MissionManager.Instance.UseConsumable(PowerupType.GangClusterBomb,1);
		
		hitPos = position;
	
		GameObject particleResource = Resources.Load("Particles/GangItems/GangClusterDropParticle") as GameObject;	
	
		if (particleResource)
		{
			GameObject warnParticle = Instantiate(particleResource, position, Quaternion.identity) as GameObject;			
			if(warnParticle)
				Destroy(warnParticle, 10);
		}
		
		if (!string.IsNullOrEmpty(_placementSound))
			AudioManager.sharedInstance.PlaySound(_placementSound, true);
		
		
		// Both invokes use the same 2-second delay, so the central blast and the piece spawn
		// happen together.
		Invoke("DropExplosion", 2);
		Invoke("DoSmallBombs", 2);
		StartCoroutine(CheckForClear());
	}
	
	void DropExplosion()
	{
		new ExplosiveDamage(null, hitPos, damageRange, damage, particleResource, 1f, null, 1000f, true, true);
	}
	
	void DoSmallBombs(){
		// The number of pieces comes from the special effect value, truncated to an int.
		ArtillyShells = (int)UnitManager.Instance.GetConsumableSpecialEffect(PowerupType.GangClusterBomb);
		int pieceDamage = UnitManager.Instance.GetConsumableEffect(PowerupType.GangClusterBombPiece);
		if(bombPieces != null && ammoResource != null)
		{
			for(int i = 0; i < ArtillyShells; i++)
			{
				GameObject obj = null;
                obj = ObjectPoolManager.CreatePooled(ammoResource, hitPos, Quaternion.identity);
                if (obj != null)
                    obj.transform.rotation = Random.rotation;				

				GangClusterBombPiece bombPiece = obj.GetComponent<GangClusterBombPiece>();
				// Pooled objects may already carry the component from earlier use, so it is only
				// added when missing.
				if(bombPiece == null)
					bombPiece = obj.AddComponent<GangClusterBombPiece>();
				bombPieces.Add(bombPiece);
				// Each piece gets the same center, this item's range as its scatter radius, and
				// the piece damage, not the central blast damage.
				bombPiece.Init(hitPos, m_Range, damageRange, pieceDamage);
			}
		}
    }

	
	IEnumerator CheckForClear(){
		// The first wait of 3 seconds outlasts the 2-second delay before pieces exist, so the list
		// is not empty when checked the first time.
		yield return new WaitForSeconds(3);
		// Entries that compare equal to null, as destroyed Unity objects do, are removed every
		// half second. The loop walks backwards so RemoveAt does not skip the next element.
		while(bombPieces.Count > 0 || this == null){
			yield return new WaitForSeconds(0.5f);
			//check if pieces are none in list
			for(int i = bombPieces.Count-1; i >= 0; i--)
				if(bombPieces[i] == null)
					bombPieces.RemoveAt(i);
		}
			
		bombPieces.Clear();
	}

}
