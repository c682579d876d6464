using UnityEngine;

/// <summary>
/// Campaign mission on the map: shown on the map of its own campaign, the one chosen on the battle
/// menu; a tap makes it the selected mission (one at a time) and the raid manager's current colony.
/// </summary>
public class CampaignMissionButton : MonoBehaviour
{
	private static CampaignMissionButton s_Selected;

	public string missionId = string.Empty;
	public GameObject selectedHighlight;

	public bool IsSelected()
	{
		return s_Selected == this;
	}

	void Awake()
	{
		CampaignMission mission = GameManager.Instance.CampaignMissions.FindMissionWithId(missionId);
		if (mission == null || mission.Campaign != OpenMap.selectedCampaign)
		{
			NGUITools.SetActive(gameObject, false);
		}
	}

	void OnClick()
	{
		CampaignMissionButton previous = s_Selected;
		s_Selected = this;
		if (previous != null && previous != this && previous.selectedHighlight)
		{
			NGUITools.SetActive(previous.selectedHighlight, false);
		}
		if (selectedHighlight)
		{
			NGUITools.SetActive(selectedHighlight, true);
		}
		if (RaidManager.Instance != null)
		{
			RaidManager.Instance.SetCurrentColony(missionId);
		}
	}

	void OnDestroy()
	{
		if (s_Selected == this)
		{
			s_Selected = null;
		}
	}
}
