using UnityEngine;

/// <summary>
/// Dynamic shadows choice in the graphics settings. A tap flips the wanted state; the settings
/// panel applies it. Shadows need quality HIGH or above, below that the button is off and grey.
/// </summary>
public class ShadowsButton : MonoBehaviour
{
	private const int MIN_QUALITY_FOR_SHADOWS = 3;

	public UILabel label;
	public UISprite background;

	public bool wantedDynamicShadowState;

	private bool _available = true;

	void Awake()
	{
		if (QualitySetter.Instance)
		{
			wantedDynamicShadowState = QualitySetter.Instance.DynamicShadows;
		}
	}

	public void CheckAvailability(int qualityLevel)
	{
		_available = qualityLevel >= MIN_QUALITY_FOR_SHADOWS;
		if (!_available)
		{
			wantedDynamicShadowState = false;
		}
		if (background)
		{
			background.color = _available ? Color.white : Color.gray;
		}
		Collider col = GetComponent<Collider>();
		if (col)
		{
			col.enabled = _available;
		}
		UpdateLabel();
	}

	void OnClick()
	{
		if (!_available)
		{
			return;
		}
		wantedDynamicShadowState = !wantedDynamicShadowState;
		UpdateLabel();
	}

	private void UpdateLabel()
	{
		if (label)
		{
			label.text = Language.Get(wantedDynamicShadowState ? "SETTINGS_ON" : "SETTINGS_OFF", "Text");
		}
	}
}
