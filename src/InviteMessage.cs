using UnityEngine;

/// <summary>
/// Gang invite button of a player's profile: the profile fills in the message about the invite
/// (sent, or not enough notoriety); a tap shows it in an OK dialog.
/// </summary>
public class InviteMessage : MonoBehaviour
{
	public string title = string.Empty;
	public string text = string.Empty;
	public string btnText = string.Empty;
	public string PlayerId = string.Empty;
	public PlayerProfile ParentPanel;

	void OnClick()
	{
		if (string.IsNullOrEmpty(text) || GUIManager.Instance == null)
		{
			return;
		}
		GUIManager.Instance.ShowOkDialog(title, text, btnText);
	}
}
