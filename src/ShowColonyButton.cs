/*
 * Each click shows the assigned window if it is hidden and hides it if it is shown; clicks are
 * ignored while no window is assigned.
 */
using UnityEngine;

public class ShowColonyButton : MonoBehaviour {
	
	// Inspector Setup
	public GameObject window;
	
	
	void OnClick () 
	{
		if(window == null) return;
		if(window.activeSelf)
		{
			NGUITools.SetActive(window, false);
			return;
		}
	    else if(window.activeSelf == false)
		{
			NGUITools.SetActive(window, true);
			return;
		}
	}
}
