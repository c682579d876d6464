using UnityEngine;

/// <summary>
/// Start button of a raid mission; while the mission runs (InProgress) it cancels it instead.
/// </summary>
public class StartRaidCampMission : MonoBehaviour
{
	public UILabel label;

	private bool _inProgress;

	public bool InProgress
	{
		get { return _inProgress; }
		set
		{
			_inProgress = value;
			if (label)
			{
				label.text = Language.Get(_inProgress ? "UI_BUTTON_CANCEL" : "UI_BUTTON_START", "Text");
			}
		}
	}

	void OnClick()
	{
		RaidCampMissionItem item = GetComponentInParent<RaidCampMissionItem>();
		if (item == null || item.parentPanel == null)
		{
			return;
		}
		if (_inProgress)
		{
			item.parentPanel.CancelRaid(item.missionId, item);
		}
		else if (item.itemEnabled)
		{
			item.parentPanel.StartRaid(item.missionId, item);
		}
	}
}
