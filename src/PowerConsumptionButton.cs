using UnityEngine;

/// <summary>
/// Power saving choice in the graphics settings (frame rate capped at 30); the settings panel
/// flips status and applies it.
/// </summary>
public class PowerConsumptionButton : MonoBehaviour
{
	public UILabel label;

	public bool status;

	void Awake()
	{
		status = Application.targetFrameRate == 30;
	}

	public void UpdateLabel()
	{
		if (label)
		{
			label.text = Language.Get(status ? "SETTINGS_ON" : "SETTINGS_OFF", "Text");
		}
	}
}
