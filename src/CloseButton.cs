using UnityEngine;

/// <summary>
/// Closes the window that is open in game when tapped. Turning closeWhatever off (or disabling
/// the component) keeps the window open, e.g. during a tutorial.
/// </summary>
public class CloseButton : MonoBehaviour
{
	public bool closeWhatever = true;

	void OnClick()
	{
		// Disabled components still receive the tap message, so the flag is checked here.
		if (!enabled || !closeWhatever)
		{
			return;
		}
		if (GUIManager.Instance)
		{
			GUIManager.Instance.HideCurrentInGamePanel();
		}
	}
}
