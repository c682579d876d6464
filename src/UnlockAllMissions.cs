/*
 * Component with an empty click handler, so clicking its object does nothing.
 */
using UnityEngine;

public class UnlockAllMissions : MonoBehaviour {
	
	void OnClick()
	{
	
	}
}
