/*
 * On click, opens the social hub panel and switches its menu window to the community overview, if
 * both exist.
 */
using UnityEngine;

public class OpenBattleLog : MonoBehaviour
{
	private void OnClick()
	{
		UIPanel uIPanel = GUIManager.Instance.ShowInGamePanel(PanelContainer.ContainerID.SOCIAL_HUB, true);
		if (uIPanel == null)
		{
			return;
		}
		MenuWindow component = uIPanel.GetComponent<MenuWindow>();
		if (component)
		{
			component.Init(MenuWindow.WindowTypes.COMMUNITY_OVERVIEW);
		}
	}
}
