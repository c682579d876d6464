using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps one of its tabs selected: selecting a tab deselects the others and raises OnChange with
/// the tab's index. The tabs are the UITabs under the group, in hierarchy order.
/// </summary>
public class UITabGroup : MonoBehaviour
{
	public event Action<int> OnChange;

	private List<UITab> _tabs;
	private UITab _selected;
	private Transform mTrans;

	public Transform cachedTransform
	{
		get
		{
			if (mTrans == null)
			{
				mTrans = transform;
			}
			return mTrans;
		}
	}

	public List<UITab> Tabs
	{
		get
		{
			if (_tabs == null)
			{
				_tabs = new List<UITab>(GetComponentsInChildren<UITab>(true));
				for (int i = 0; i < _tabs.Count; i++)
				{
					_tabs[i].TabGroup = this;
				}
			}
			return _tabs;
		}
	}

	public UITab Selected
	{
		get { return _selected; }
	}

	internal void Register(UITab tab)
	{
		if (tab != null && !Tabs.Contains(tab))
		{
			Tabs.Add(tab);
		}
	}

	public void Select(UITab tab)
	{
		if (tab == null)
		{
			return;
		}
		Register(tab);
		_selected = tab;
		for (int i = 0; i < Tabs.Count; i++)
		{
			if (Tabs[i] != null)
			{
				Tabs[i].SetSelected(Tabs[i] == tab);
			}
		}
		if (OnChange != null)
		{
			OnChange(Tabs.IndexOf(tab));
		}
	}

	public void Select(int index)
	{
		if (index >= 0 && index < Tabs.Count)
		{
			Select(Tabs[index]);
		}
	}

	/// <summary>
	/// Takes the tab's button away; when it was selected, the first tab still shown is selected.
	/// </summary>
	public void Hide(UITab tab)
	{
		if (tab == null)
		{
			return;
		}
		tab.SetSelected(false);
		NGUITools.SetActive(tab.gameObject, false);
		if (_selected == tab)
		{
			_selected = null;
			for (int i = 0; i < Tabs.Count; i++)
			{
				if (Tabs[i] != null && Tabs[i].gameObject.activeSelf)
				{
					Select(Tabs[i]);
					break;
				}
			}
		}
	}

	public void CloseTabGroup()
	{
		for (int i = 0; i < Tabs.Count; i++)
		{
			if (Tabs[i] != null)
			{
				Tabs[i].SetSelected(false);
			}
		}
		_selected = null;
		gameObject.SetActive(false);
	}
}
