/*
 * On click, deactivates the panel stored in the shared activeTab, activates this changer's openTab
 * and records it as the new active tab.
 */
using UnityEngine;

public class TabChanger : MonoBehaviour 
{
	public UIPanel openTab;
	public static UIPanel activeTab;
	
	void OnClick() 
	{
		if(activeTab)
		{
			NGUITools.SetActive(activeTab.gameObject, false);
		}
		
		if(openTab)
		{
			NGUITools.SetActive(openTab.gameObject, true);
			activeTab = openTab;
		}
	}
}
