using UnityEngine;

/// <summary>
/// Short hint shown by GUIManager.ShowReminderMessage. The panel is reused: ReInit shows it again
/// and restarts the timer; after Duration seconds it hides (0 keeps it until Hide).
/// </summary>
public class ReminderMessage : MonoBehaviour
{
	public UILabel messageLabel;
	public float Duration = 0f;

	private UIPanel _panel;
	private float _shownTime;

	public void ReInit(UIPanel panel)
	{
		_panel = panel;
		Duration = 0f;
		_shownTime = Time.realtimeSinceStartup;
		if (_panel)
		{
			_panel.alpha = 1f;
		}
		NGUITools.SetActive(gameObject, true);
	}

	public void SetMessageText(string message)
	{
		if (messageLabel == null)
		{
			messageLabel = GetComponentInChildren<UILabel>();
		}
		if (messageLabel)
		{
			messageLabel.text = message;
		}
	}

	public void Hide()
	{
		NGUITools.SetActive(gameObject, false);
	}

	void Update()
	{
		if (Duration > 0f && Time.realtimeSinceStartup - _shownTime >= Duration)
		{
			Duration = 0f;
			Hide();
		}
	}
}
