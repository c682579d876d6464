using UnityEngine;

/// <summary>
/// Window made of tabs; Init opens it on a given tab (the default tab for -1).
/// </summary>
public class MenuWindow : MonoBehaviour
{
	public enum WindowTypes
	{
		COMMUNITY_OVERVIEW = 0
	}

	public UITabGroup _tabGroup;

	internal virtual void Init(int displayTab = -1)
	{
		SetTabActive(displayTab < 0 ? 0 : displayTab);
	}

	internal void Init(WindowTypes type)
	{
		Init((int)type);
	}

	public void SetTabActive(int index, UITabGroup group = null)
	{
		UITabGroup tabGroup = group != null ? group : _tabGroup;
		if (tabGroup != null)
		{
			tabGroup.Select(index);
		}
	}
}
