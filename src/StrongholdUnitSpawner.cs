/*
 * Places one decorative unit at this spawner on request for the matching unit type and keeps it
 * animating. SpawnUnit rejects requests once occupied or for any other type. It then picks the
 * prefab from the player's hitpoint upgrade level and faction, parents the instance here and plays
 * a starting animation. When more than one animation is listed, a coroutine replays a random one
 * every 15 to 30 seconds in an endless loop.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using DeltaDNA;
using UnityEngine;

public class StrongholdUnitSpawner : MonoBehaviour
{
	public UnitTypes m_UnitType;

	public List<string> m_Animations = new List<string>();

	/// <summary>
	/// The flag is set once the type matches, before the prefab lookup, and nothing in this class
	/// clears it, so the spawner accepts no further request.
	/// </summary>
	private bool bOccupied = false;
	
	public bool SpawnUnit( UnitTypes unitType )
	{
		if ( bOccupied )
			return false;

		bool unitTypeAvailable = false;

		if ( m_UnitType == unitType )
			unitTypeAvailable = true;

		if ( !unitTypeAvailable )
		{
			return false;
		}

		bOccupied = true;

		int animIndex = UnityEngine.Random.Range( 0, m_Animations.Count - 1 );

		//-- find our upgrades
		var upgrades = UnitManager.Instance.PlayerUpgrades;
		int level = 0;
		// The level stays 0 unless the upgrade table holds a hitpoints entry for this unit type.
		if ( upgrades != null && upgrades.ContainsKey( unitType ) && upgrades[unitType].ContainsKey( UpgradeType.Hitpoints ) )
		{
			level = upgrades[unitType][UpgradeType.Hitpoints];
		}
		var unitPrefab = UnitManager.Instance.GetDecorativePrefabForUnitType( unitType, Singleton<GameManager>.Instance.Faction == Faction.ALIENS, level );
		if ( unitPrefab == null )
		{
			Debug.LogWarning( "Prefab for unit type not found " + unitType.ToString() );
			return false;
		}
		var spawnedUnit = Instantiate( unitPrefab, transform.position, transform.rotation ) as GameObject;

		spawnedUnit.transform.parent = this.transform;
		
		Animation animation = spawnedUnit.GetComponent<Animation>();
		// When the root has no Animation, the first one found among its children is used.
		if ( animation == null )
			animation = spawnedUnit.GetComponentInChildren<Animation>();

		// Empty names in the list are skipped rather than played.
		if ( animation != null && m_Animations.Count > 0 && !String.IsNullOrEmpty(m_Animations[ animIndex ]) )
			animation.Play( m_Animations[ animIndex ] );

		if ( animation != null && m_Animations.Count > 1 )
			StartCoroutine( RandomAnimation( animation ) );

		return true;
	}

	IEnumerator RandomAnimation( Animation anim )
	{
		yield return null;

		while ( true )
		{
			int animIndex = UnityEngine.Random.Range( 1, m_Animations.Count - 1 );
			if ( anim != null && !String.IsNullOrEmpty(m_Animations[ animIndex ]) )
			{
                anim.Play(m_Animations[animIndex]);
			}

			yield return new WaitForSeconds( UnityEngine.Random.Range( 15f, 30f ) );
		}
	}
}
