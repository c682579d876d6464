/*
 * Hides the HUD while enabled and restores it when disabled, if GUIManager exists.
 */
using UnityEngine;

public class HideHUD : MonoBehaviour 
{
	void OnEnable()
	{
		if (GUIManager.Instance)
			GUIManager.Instance.HideHUD();
	}

	void OnDisable()
	{
		if (GUIManager.Instance)
			GUIManager.Instance.ShowHUD();
	}
}
