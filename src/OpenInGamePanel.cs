using UnityEngine;

/// <summary>
/// A button that opens one of the in-game windows (the HUD's build button the construction menu,
/// the radial menu's special shop button the event's shop).
/// </summary>
public class OpenInGamePanel : MonoBehaviour
{
	public PanelContainer.ContainerID panel = PanelContainer.ContainerID.NONE;

	void OnClick()
	{
		GUIManager.Instance.ShowInGamePanel(panel);
	}
}
