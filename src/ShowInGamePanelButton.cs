using UnityEngine;

/// <summary>
/// A HUD button that opens one of the in-game panels (the top lists, the missions).
/// </summary>
public class ShowInGamePanelButton : MonoBehaviour
{
	public PanelContainer.ContainerID panel;

	void OnClick()
	{
		GUIManager.Instance.ShowInGamePanel(panel, true);
	}
}
