using UnityEngine;

public class SpecialShopInfo : MonoBehaviour {
	
	public GameObject watchAdContainer;
	
	// Use this for initialization
	void Start () {
		bool enabled = false;
		
		// Disable the watch ad container, even when we have Ad in the game
		if ( watchAdContainer != null ) {
			NGUITools.SetActive( watchAdContainer, enabled );
		}
	}
}
