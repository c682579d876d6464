/*
 * Start picks the initial trigger state from the level type and subscribes to the visit-to-attack
 * switch. Both paths go through SetCollidersEnabled, which needs a parent object and reads the
 * DefensiveBuilding on it.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Sizes the trigger sphere to the parent defence's trigger range. Triggers stay off in
/// enemy and friend strongholds until an attack starts.
/// </summary>
public class DefensiveBuildingCollider : MonoBehaviour
{
	private void Start()
	{
	    bool bEnabled = DeltaDNA.Singleton<GameManager>.Instance.CurrentLevel.LevelType != LevelType.ENEMY_STRONGHOLD
		    && DeltaDNA.Singleton<GameManager>.Instance.CurrentLevel.LevelType != LevelType.FRIEND_STRONGHOLD;
		SetCollidersEnabled(bEnabled);

		GameManager.onChangedFromVisitToAttack += AttackStarted;
	}

	void OnDestroy()
	{
		GameManager.onChangedFromVisitToAttack -= AttackStarted;
	}

	private void AttackStarted()
	{
		SetCollidersEnabled(true);
	}

	private void SetCollidersEnabled(bool b)
	{
		// Without a DefensiveBuilding on the parent, the trigger colliders are still toggled but
		// keep their authored radius.
		DefensiveBuilding defBuilding = transform.parent.GetComponent<DefensiveBuilding>();
		foreach(Collider collider in GetComponents<Collider>())
		{
			if(collider == null)
				continue;

			SphereCollider sColl = collider as SphereCollider;
			// Each call starts a new sizing coroutine, so the attack switch starts a second one
			// for each sphere.
			if(sColl && defBuilding && sColl.isTrigger)
				StartCoroutine(SetDefensiveRange(sColl, defBuilding));

			if (collider.isTrigger)
			{
				collider.enabled = b;	
			}
		}
	}
	
	private IEnumerator SetDefensiveRange(SphereCollider sColl, DefensiveBuilding dBuilding)
	{
		bool bFound = false;
		WaitForSeconds wfs = Yielders.Get(0.1f);
		float range = 0.0f;
		// Polls every 0.1 seconds because the trigger range reads 0 while BuildingManager or the
		// level data is missing; it stops once a non-zero range is applied.
		while (!bFound)
		{
			range = dBuilding.GetTriggerRange();
			if (!Mathf.Approximately(range, 0.0f))
			{
				sColl.radius = range;
				bFound = true;
			}
			yield return wfs;
		}
	}
}
