using UnityEngine;

public class ShowForFaction : MonoBehaviour {

	// Inspector Setup
	public Faction Faction;
	
	// Use this for initialization
	void Start () {
		
		// Hidden when there is no GameManager or the player's faction differs; checked only once
		// at Start.
		bool Active = false;
		if (GameManager.Instance != null && GameManager.Instance.Faction == Faction) Active = true;
		gameObject.SetActive(Active);
	}
}
