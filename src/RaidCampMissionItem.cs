using UnityEngine;

/// <summary>
/// One raid mission in the raid camp's list: name, duration, cost and loot, and the start button.
/// A disabled item (level too low, or another raid running) greys out and refuses the start.
/// </summary>
public class RaidCampMissionItem : MonoBehaviour
{
	public string missionId = string.Empty;
	public RaidCamp parentPanel;
	public StartRaidCampMission buttonScript;

	public UILabel nameLabel;
	public UILabel durationLabel;
	public GameObject queueBar;
	public UISprite awardSprite;
	public UILabel rumLabel;
	public UILabel goldLabel;
	public UILabel skullLabel;
	public UISprite skullIcon;
	public UISprite background;

	internal bool itemEnabled = true;

	public void SetEnabled(bool enable)
	{
		itemEnabled = enable;
		if (background)
		{
			background.color = enable ? Color.white : Color.gray;
		}
		if (buttonScript)
		{
			UIButton button = buttonScript.GetComponent<UIButton>();
			if (button)
			{
				button.isEnabled = enable || buttonScript.InProgress;
			}
		}
	}
}
