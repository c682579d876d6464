using UnityEngine;

/// <summary>
/// Gang name or back button on a profile: a tap opens that gang's profile.
/// </summary>
public class OpenTribeInfo : MonoBehaviour
{
	public string TribeId = string.Empty;
	public BaseTribePanel ParentPanel;

	void OnClick()
	{
		if (string.IsNullOrEmpty(TribeId) || GUIManager.Instance == null)
		{
			return;
		}
		GUIManager.Instance.ShowProfile(TribeId, PanelContainer.ContainerID.GANGPROFILE);
	}
}
