/*
 * A clickable setting that flips the global multi-tap flag in TouchManager and keeps its label in
 * step with it.
 */
using UnityEngine;

public class MultiTapSetting : MonoBehaviour
{
	public UILabel _label;

	void Start()
	{
		SetLabelText();
	}

	/// <summary>
	/// Toggles a static flag, so the change applies to the whole game.
	/// </summary>
	void OnClick()
	{
		TouchManager._allowMultiTap = !TouchManager._allowMultiTap;
		SetLabelText();
	}

	private void SetLabelText()
	{
		string text = string.Empty;
		if (TouchManager._allowMultiTap)
		{
			text = "Multi tap enabled";
		}
		else
		{
			text = "Multi tap disabled";
		}
		// A missing label is skipped, so the toggle still works without one.
		if (_label)
		{
			_label.text = text;
		}
	}
}
