using UnityEngine;

/// <summary>
/// Attack button of the campaign map: loads the camp of the mission selected on the map, unless its
/// campaign is still locked.
/// </summary>
public class AttackCampaignMission : MonoBehaviour
{
	void OnClick()
	{
		CampaignMission mission = RaidManager.Instance != null ? RaidManager.Instance.GetCurrentCampaignMission() : null;
		if (mission == null || !GameManager.Instance.CampaignMissions.IsCampaignUnlocked(mission.Campaign))
		{
			return;
		}
		GUIManager.Instance.HideCurrentInGamePanel();
		GameManager.Instance.LoadLevel(GameManager.GetEnemyStrongholdScene(), LevelType.EVIL_PIRATE_CAMP, string.Empty, mission.Id);
	}
}
