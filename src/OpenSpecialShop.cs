using UnityEngine;

/// <summary>
/// Special shop button of the radial menu: opens the event's shop window.
/// </summary>
public class OpenSpecialShop : MonoBehaviour
{
	void OnClick()
	{
		GUIManager.Instance.ShowInGamePanel(PanelContainer.ContainerID.SPECIAL_SHOP);
	}
}
