using UnityEngine;

/// <summary>
/// Campaign button of the battle menu ("CAMPAIGN 1", ...): shows its name, lock and stars won; an
/// unlocked one opens the map of its missions. The unlock animation plays once.
/// </summary>
public class OpenMap : MonoBehaviour
{
	internal static string selectedCampaign = string.Empty;

	public UILabel nameLabel;
	public UILabel starsLabel;
	public GameObject lockObject;
	public UISprite background;

	public string CampaignName { get; private set; }

	private bool _unlocked;

	public void Init(int index)
	{
		CampaignName = "CAMPAIGN " + (index + 1);
		if (nameLabel)
		{
			nameLabel.text = Language.Get(CampaignName.Replace(' ', '_'), "Text");
		}
	}

	public void SetState(bool unlocked)
	{
		_unlocked = unlocked;
		if (background)
		{
			background.color = unlocked ? Color.white : Color.gray;
		}
	}

	public void SetUnlock(bool unlocked)
	{
		SetState(unlocked);
		if (lockObject)
		{
			NGUITools.SetActive(lockObject, !unlocked);
		}
	}

	/// <summary>
	/// The lock shows, then falls away after a moment.
	/// </summary>
	public void PlayUnlockAnimation()
	{
		if (lockObject)
		{
			NGUITools.SetActive(lockObject, true);
			TweenAlpha.Begin(lockObject, 0.5f, 0f);
			Invoke("HideLock", 0.5f);
		}
		SetState(true);
	}

	private void HideLock()
	{
		if (lockObject)
		{
			NGUITools.SetActive(lockObject, false);
		}
	}

	public void SetStars(Tuple<int, int> starsGainedAndMax)
	{
		if (starsLabel && starsGainedAndMax != null)
		{
			starsLabel.text = starsGainedAndMax.First + "/" + starsGainedAndMax.Second;
		}
	}

	void OnClick()
	{
		if (!_unlocked)
		{
			return;
		}
		selectedCampaign = CampaignName;
		GUIManager.Instance.ShowInGamePanel(PanelContainer.ContainerID.MAP);
	}
}
