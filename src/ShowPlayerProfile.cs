using UnityEngine;

/// <summary>
/// Button that opens a player's profile (e.g. the attacker's in the battle log).
/// </summary>
public class ShowPlayerProfile : MonoBehaviour
{
	public string playerId = string.Empty;

	void OnClick()
	{
		if (string.IsNullOrEmpty(playerId) || GUIManager.Instance == null)
		{
			return;
		}
		GUIManager.Instance.ShowProfile(playerId, PanelContainer.ContainerID.PLAYERPROFILE);
	}
}
