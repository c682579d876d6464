using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Remembers the tab last shown in a tabbed window (by the window's name), so the window opens on
/// it again when GUIManager restores it.
/// </summary>
public class RestoreLastClosedTab : MonoBehaviour
{
	private static Dictionary<string, int> s_LastTabs = new Dictionary<string, int>();

	public UITabGroup tabGroup;

	void OnEnable()
	{
		if (tabGroup == null)
		{
			tabGroup = GetComponentInChildren<UITabGroup>();
		}
		if (tabGroup != null)
		{
			tabGroup.OnChange += OnTabChanged;
		}
	}

	void OnDisable()
	{
		if (tabGroup != null)
		{
			tabGroup.OnChange -= OnTabChanged;
		}
	}

	private void OnTabChanged(int index)
	{
		s_LastTabs[name] = index;
	}

	public void RestorePreviousTab()
	{
		int index;
		if (tabGroup != null && s_LastTabs.TryGetValue(name, out index))
		{
			tabGroup.Select(index);
		}
	}
}
