/*
 * Tab button that asks its TopLists panel to load one list type, or shows a localized error when
 * top lists are disabled. Selected toggles a highlight object.
 */
using UnityEngine;
using System.Reflection;

public class TopListSelection : UIButton {

	public TopLists.TopListType type;
	public TopLists parentPanel;
	public GameObject selected;

	private bool _selected;

	[Obfuscation(Feature = "renaming")]
    protected override void OnClick()
    {
		if (!NetworkManager.ToplistsEnabled)
		{
			string error = Language.Get("ERROR_DISABLED", "Errors");
			GUIManager.Instance.ShowImportantMessage(error);
			
			return;
		}

		if(parentPanel)
		{
			parentPanel.LoadData(type);
		}
	}

	public bool Selected {
		get { return _selected; }
		set { 
			_selected = value; 
			
			Refresh();
		}
	}

	private void Start()
	{
		// Runs UIButton's init if it has not run yet, before the first Refresh.
		if (!mInitDone) OnInit();

		Refresh();
	}
	private void Refresh()
	{
		if(selected)
		{
			NGUITools.SetActive(selected, Selected);
		}
	}

	/// <summary>
	/// These empty overrides keep UIButton's own hover and press handling from running.
	/// </summary>
	[Obfuscation(Feature = "renaming")]
	protected override void OnHover (bool isOver)
	{
	}

	[Obfuscation(Feature = "renaming")]
	protected override void OnPress (bool isPressed)
	{
	}
}
