using UnityEngine;

/// <summary>
/// Settings popup with the credits; the list starts from the top each time it opens.
/// </summary>
public class CreditsPanel : SettingsPopupPanel
{
	public UILabel headerLabel;
	public UIScrollView scrollView;

	public override void OpenPanel()
	{
		base.OpenPanel();
		if (headerLabel)
		{
			headerLabel.text = Language.Get("BUTTON_CREDITS", "Text");
		}
		if (scrollView)
		{
			scrollView.ResetPosition();
		}
	}
}
