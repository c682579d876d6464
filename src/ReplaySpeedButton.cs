using UnityEngine;

/// <summary>
/// Speed button of replay playback: each tap doubles the game speed up to x4, then back to x1; the
/// label shows the speed.
/// </summary>
public class ReplaySpeedButton : MonoBehaviour
{
	public UILabel label;

	void Start()
	{
		UpdateLabel();
	}

	void OnClick()
	{
		if (GameManager.Instance == null)
		{
			return;
		}
		GameManager.Instance.NextSpeed();
		UpdateLabel();
	}

	public void UpdateLabel()
	{
		if (label && GameManager.Instance != null)
		{
			label.text = "x" + Mathf.Max(1, GameManager.Instance.SpeedFactor);
		}
	}
}
