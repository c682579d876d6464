using UnityEngine;

/// <summary>
/// One tab of a UITabGroup. Init puts an instance of the tab's content prefab under the tab; the
/// content and the "Button_selected" image show only while the tab is selected. A tap selects it.
/// </summary>
public class UITab : MonoBehaviour
{
	public UITabGroup TabGroup;
	public GameObject Content;

	private bool _selected;

	public bool IsInitialized { get; private set; }

	public void Init(UITabGroup group, GameObject contentPrefab)
	{
		TabGroup = group;
		if (Content != null)
		{
			Destroy(Content);
			Content = null;
		}
		if (contentPrefab != null)
		{
			Content = NGUITools.AddChild(gameObject, contentPrefab);
			NGUITools.SetActive(Content, _selected);
		}
		IsInitialized = Content != null;
		if (TabGroup)
		{
			TabGroup.Register(this);
		}
	}

	void OnClick()
	{
		if (TabGroup)
		{
			TabGroup.Select(this);
		}
	}

	internal void SetSelected(bool selected)
	{
		_selected = selected;
		if (Content)
		{
			NGUITools.SetActive(Content, selected);
		}
		Transform button = transform.FindChild("Button");
		if (button)
		{
			NGUITools.SetActive(button.gameObject, !selected);
		}
		Transform buttonSelected = transform.FindChild("Button_selected");
		if (buttonSelected)
		{
			NGUITools.SetActive(buttonSelected.gameObject, selected);
		}
		UIButton_Tab buttonTab = GetComponent<UIButton_Tab>();
		if (buttonTab)
		{
			buttonTab.SetSelected(selected);
		}
	}
}
