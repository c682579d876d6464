/*
 * Fills the header and info labels with localized linking text when the panel starts and each time
 * it is reopened.
 */
using UnityEngine;

public class LinkingPanel : SettingsPopupPanel 
{
	public UILabel headerLabel;
	public UILabel linkingLabel;

	protected override void Start ()
	{
		base.Start();

		SetLabels();
	}

	public override void OpenPanel ()
	{
		base.OpenPanel ();

		SetLabels();
	}

	private void SetLabels()
	{
		if ( headerLabel != null )
		{
			headerLabel.text = Language.Get("LINKING_TITLE", "Text");
		}
		
		if ( linkingLabel != null )
		{
			linkingLabel.text = Language.Get("LINKING_INFO", "Text");
		}
	}
}
