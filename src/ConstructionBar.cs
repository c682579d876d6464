using UnityEngine;

/// <summary>
/// Progress bar over a building (construction, training, healing, raid mission): fills to the
/// given share and shows the time-left text when one is given.
/// </summary>
public class ConstructionBar : MonoBehaviour
{
	public UISprite barSprite;
	public UIProgressBar progressBar;
	public UILabel timeLabel;

	public void Reset()
	{
		SetFill(0f);
		if (timeLabel)
		{
			timeLabel.text = string.Empty;
		}
	}

	public void UpdateBar(float percent, ref string text)
	{
		SetFill(percent);
		if (timeLabel)
		{
			timeLabel.text = text;
		}
	}

	public void UpdateBar(float percent)
	{
		SetFill(percent);
	}

	private void SetFill(float percent)
	{
		percent = Mathf.Clamp01(percent);
		if (barSprite)
		{
			barSprite.fillAmount = percent;
		}
		if (progressBar)
		{
			progressBar.value = percent;
		}
	}
}
