using UnityEngine;

/// <summary>
/// Leader experience bar: the share of the way to the next level, the level, and "xp / next"
/// (the max-level text once there is no next level).
/// </summary>
public class XPBar : MonoBehaviour
{
	public UIProgressBar progressBar;
	public UISprite barSprite;
	public UILabel xpLabel;
	public UILabel levelLabel;

	public void Refresh(UnitTypes leader)
	{
		LeaderManager manager = LeaderManager.Instance;
		if (manager == null || leader == UnitTypes.NONE)
		{
			SetProgress(0f);
			if (xpLabel)
			{
				xpLabel.text = string.Empty;
			}
			if (levelLabel)
			{
				levelLabel.text = string.Empty;
			}
			return;
		}

		SetProgress(manager.GetCurrentXPProgress(leader));
		if (levelLabel)
		{
			levelLabel.text = manager.GetLevel(leader).ToString();
		}
		if (xpLabel)
		{
			if (manager.GetLeaderIsMaxLevel(leader))
			{
				xpLabel.text = Language.Get("LEADER_MAX_LEVEL", "Units");
			}
			else
			{
				xpLabel.text = manager.GetXP(leader) + " / " + manager.GetXPNext(leader);
			}
		}
	}

	private void SetProgress(float value)
	{
		value = Mathf.Clamp01(value);
		if (progressBar)
		{
			progressBar.value = value;
		}
		if (barSprite)
		{
			barSprite.fillAmount = value;
		}
	}
}
