/*
 * Sets up a four-tab panel. Init finds the tab group, title label and tabs by child name when they
 * are not assigned, loads each tab's prefab from Resources and hands it to the tab, then selects
 * the second tab. Start hides the first tab button when the age check fails and moves each later
 * button into the slot before it. Enabling the panel hides the HUD and disabling it shows the HUD
 * again.
 */
using UnityEngine;
using System.Collections.Generic;

public class TabbedPanel : MonoBehaviour
{
	public string tab1prefab;
	public string tab2prefab;
	public string tab3prefab;
	public string tab4prefab;
	
	public UITabGroup TabGroup;
	UILabel Title;
	
	public UITab Tab1;		    
	public UITab Tab2;      
	public UITab Tab3;      
	public UITab Tab4;      

    public List<GameObject> tabBtns = new List<GameObject>();
    /// <summary>
    /// Initial positions are captured only once. Button i then moves to button i-1's original
    /// position: with three buttons, the second takes the first's slot and the third takes the
    /// second's.
    /// </summary>
    private List<Vector3> tabBtnInitPos = new List<Vector3>();
	
	void OnEnable()
	{		
		GUIManager.Instance.HideHUD();
	}

    void OnDisable()
    {
        GUIManager.Instance.ShowHUD();
    }

    void Start()
    {
        if(!GameDataManager.Instance.IsValidAge() && tabBtns.Count > 1)
        {
            if(tabBtnInitPos.Count == 0)
            {
                for(int i = 0; i < tabBtns.Count; ++i)
                {
                    tabBtnInitPos.Add(tabBtns[i].transform.localPosition);
                }
            }

            for(int i = 1; i < tabBtns.Count; ++i)
            {
                tabBtns[i].transform.localPosition = tabBtnInitPos[(i-1)];
            }

            tabBtns[0].gameObject.SetActive(false);
        }
    }
	
	public void Init()
	{
		if(!TabGroup) TabGroup = GetComponentInChildren<UITabGroup>();
		
		Transform t = transform.FindChild("Title Label");
		
		if(t != null && t.gameObject != null) Title = t.gameObject.GetComponent<UILabel>();
		
		if(!Tab1)
		{
			t = TabGroup.transform.FindChild("Tab1");
			
			// An existing UITab on the child is reused; otherwise one is added.
			if(t != null && t.gameObject != null) Tab1 = t.gameObject.GetComponent<UITab>() ?? t.gameObject.AddComponent<UITab>();
		}
		if(!Tab2)
		{
			t = TabGroup.transform.FindChild("Tab2");
			
			if(t != null && t.gameObject != null) Tab2 = t.gameObject.GetComponent<UITab>() ?? t.gameObject.AddComponent<UITab>();
		}
		if(!Tab3)
		{
			t = TabGroup.transform.FindChild("Tab3");
			
			if(t != null && t.gameObject != null) Tab3 = t.gameObject.GetComponent<UITab>() ?? t.gameObject.AddComponent<UITab>();		
		}
		if(!Tab4)
		{
			t = TabGroup.transform.FindChild("Tab4");
			
			if(t != null && t.gameObject != null) Tab4 = t.gameObject.GetComponent<UITab>() ?? t.gameObject.AddComponent<UITab>();
		}
		
		if(Tab1)
		{	
			// Resources.Load gives null for a path with no asset. Tab1 is shown only when its
			// prefab loaded, while Tabs 2 to 4 are always shown.
			GameObject tab = Resources.Load(tab1prefab) as GameObject;
			
			Tab1.Init(TabGroup, tab);
			
			NGUITools.SetActive(Tab1.gameObject, tab != null);
		} 
		
		if(Tab2)
		{	
			GameObject tab = Resources.Load(tab2prefab) as GameObject;
			
			Tab2.Init(TabGroup, tab);
			
			NGUITools.SetActive(Tab2.gameObject, true);
		} 
		
		if(Tab3)
		{	
			GameObject tab = Resources.Load(tab3prefab) as GameObject;
			
			Tab3.Init(TabGroup, tab);
			
			NGUITools.SetActive(Tab3.gameObject, true);
		} 
		
		if(Tab4)
		{	
			GameObject tab = Resources.Load(tab4prefab) as GameObject;
			
			Tab4.Init(TabGroup, tab);
			
			NGUITools.SetActive(Tab4.gameObject, true);
		} 
		
		TabGroup.Select(Tab2);
		
		if(Tab2.gameObject.activeSelf) TabGroup.Select(Tab2);
	}
	
	public void SetTitle(string title)
	{
		if(Title == null) return;
		
		// Does nothing unless Init found the title label. The text is shown upper-cased.
		Title.text = title.ToUpper();
	}

	/// <summary>
	/// Numbers 1 to 4 select the matching tab; any other value is ignored.
	/// </summary>
	public void SelectTab(int tab)
	{
		switch (tab) 
		{
		case 1:
			TabGroup.Select(Tab1);
			break;
		case 2:
			TabGroup.Select(Tab2);
			break;
		case 3:
			TabGroup.Select(Tab3);
			break;
		case 4:
			TabGroup.Select(Tab4);
			break;
		}
	}		
}
