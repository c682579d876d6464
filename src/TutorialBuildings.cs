using UnityEngine;
using DeltaDNA;
using System.Collections.Generic;

/// <summary>
/// Singleton: the first instance wins, and any later copy destroys its own GameObject in Awake.
/// </summary>
public class TutorialBuildings : MonoBehaviour 
{
	public static TutorialBuildings instance;
	public  List<Building> buildings;
	
	// Use this for initialization 
	void Awake () 
	{
		if(instance != null)
		{
			Debug.LogError("TutorialBuildings script already there");
			Destroy(gameObject);
			return;
		}
		instance = this;
	}
		
	public void Init()
	{
		// If we are not on the tutorial map, 
		if( GameManager.Instance.CurrentLevel == null || GameManager.Instance.CurrentLevel.LevelType != LevelType.EVIL_PIRATE_CAMP ) 
		{
			Destroy(gameObject);
			return;
		}
		
		// Get the tutorial structures, if they are missing...
		if(buildings == null || buildings.Count == 0){ 			
			// Search for them in this child object
			buildings = new List<Building>( transform.GetComponentsInChildren<Building>() );
		}
				
		// Setup the buildings
		foreach( Building building in buildings )
		{
			if( building != null )
			{
				// Every listed building is made hostile and then activated; null entries in the
				// list are skipped.
				building.SetEvil();
				building.gameObject.SetActive(true);
			}
		}
	}
	
	void OnDestroy()
	{
		if(instance == this) {
			// Clear the static only while it points here, so a destroyed duplicate cannot clear
			// the live instance.
			instance = null;
		}
	}
}
