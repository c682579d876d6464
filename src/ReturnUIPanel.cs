using UnityEngine;

/// <summary>
/// Back button of profiles and similar windows: closes the window and reopens the one it was
/// opened from.
/// </summary>
public class ReturnUIPanel : MonoBehaviour
{
	public void OnClick()
	{
		if (GUIManager.Instance == null)
		{
			return;
		}
		GUIManager.Instance.HideCurrentInGamePanel();
		GUIManager.Instance.RestorePreviousWindow(true);
	}
}
