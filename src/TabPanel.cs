using UnityEngine;

public class TabPanel : MonoBehaviour 
{
	// Use this for initialization
	void Start () 
	{
		// Registers this panel as the open one so the first tab click hides it.
		TabChanger.activeTab = GetComponent<UIPanel>();
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
