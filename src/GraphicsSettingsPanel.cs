/*
 * Lets the player edit graphics settings (quality level, UI size, shader quality, dynamic shadows
 * and power consumption) as pending values, kept apart from the live settings held by
 * QualitySettings, QualitySetter and Application. The increase, decrease and toggle handlers
 * change only the pending values and refresh the matching labels and buttons. Every LateUpdate,
 * Changed compares each pending value with its live one and enables the apply button if any
 * differ. ApplyClicked then pushes only the settings that differ to QualitySetter and restarts the
 * game through GameManager.
 */
using UnityEngine;

public class GraphicsSettingsPanel : SettingsPopupPanel {

	public GraphicsApplyButton applyButton;
	public UILabel qualityLabel;
	public UISprite increaseQualityButton;
	public UISprite decreaseQualityButton;
	public UILabel uiSizeLabel;
	public UISprite increaseUiSizeButton;
	public UISprite decreaseUiSizeButton;

	public ShadowsButton dynamicShadowsButton;
	public PowerConsumptionButton powerConsumptionButton;
	public ShaderQualityButton shaderQualityButton;

	/// <summary>
	/// Pending index into QualitySetter.SettingsName; IncreaseQuality and DecreaseQuality keep it
	/// within 0 to SettingsName.Length - 1.
	/// </summary>
	private int wantedQualityLevel;
	private QualitySetter.DeviceScreenSize wantedUiSize = QualitySetter.DeviceScreenSize.BIG;
	/// <summary>
	/// Result of Changed from the most recent LateUpdate; ApplyClicked judges a click by this
	/// cached value rather than recomputing it.
	/// </summary>
	private bool applyEnabled;

	protected override void Start() {
		base.Start();

		if(applyButton) {
			UIEventListener.Get(applyButton.gameObject).onClick += ApplyClicked;
		}

		// Pending values start equal to the live ones, so Changed is false and Apply is disabled
		// when the panel opens.
		wantedQualityLevel = QualitySettings.GetQualityLevel();
		wantedUiSize = QualitySetter.Instance.GetDeviceScreenSize();

		if(increaseQualityButton) {
			UIEventListener.Get(increaseQualityButton.gameObject).onClick += IncreaseQuality;
		}

		if(decreaseQualityButton) {
			UIEventListener.Get(decreaseQualityButton.gameObject).onClick += DecreaseQuality;
		}

		if(increaseUiSizeButton) {
			UIEventListener.Get(increaseUiSizeButton.gameObject).onClick += IncreaseUiSize;
		}

		if(decreaseUiSizeButton) {
			UIEventListener.Get(decreaseUiSizeButton.gameObject).onClick += DecreaseUiSize;
		}

		if(shaderQualityButton) {
			UIEventListener.Get(shaderQualityButton.gameObject).onClick += ToggleShaderQuality;
		}

		if(powerConsumptionButton) {
			UIEventListener.Get(powerConsumptionButton.gameObject).onClick += TogglePowerConsumption;
		}

		// Runs after the pending values are seeded so labels and button tints show the current
		// settings.
		UpdateAll();
	}

	private void LateUpdate() {
		if(applyButton) {
			// Recomputed every frame, not only on edits, so the button also follows live settings
			// that change while the panel is open.
			applyEnabled = Changed();
			applyButton.SetEnabled(applyEnabled);
		}
	}

	private void UpdateAll() {
		UpdateQualityLabel();
		UpdateUiSizeLabel();

		UpdateShaderQualityButton();
		UpdateDynamicShadowButton();
		UpdatePowerConsumptionButton();
	}

	private void ApplyClicked(GameObject go) {
		if(!applyEnabled) {
			return;
		}

		if(QualityLevelChanged()) {
			QualitySetter.Instance.SetQuality(wantedQualityLevel);
		}

		if(UiSizeChanged()) {
			QualitySetter.Instance.SetUISize(wantedUiSize);
		}

		// Shader quality, dynamic shadows and power consumption are applied as toggles: a
		// difference between pending and live flips the live setting once.
		if(ShaderQualityChanged()) {
			QualitySetter.Instance.ToggleShaderQuality();
		}

		if(DynamicShadowsChanged()) {
			QualitySetter.Instance.ToggleDynamicShadows();
		}

		if(PowerConsumptionChanged()) {
			QualitySetter.Instance.TogglePowerConsumption();
		}

		// Restart after settings change
		GameManager.Instance.Restart();
	}

	private void UpdateDynamicShadowButton() {
		if(dynamicShadowsButton) {
			// Passes the pending quality level, not the live one, so the shadows button reflects a
			// level that has not been applied yet.
			dynamicShadowsButton.CheckAvailability(wantedQualityLevel);
		}
	}

	private void UpdatePowerConsumptionButton() {
		if(powerConsumptionButton) {
			powerConsumptionButton.UpdateLabel();
		}
	}

	private void UpdateShaderQualityButton() {
		if(shaderQualityButton) {
			shaderQualityButton.UpdateLabel();
		}
	}

	public bool QualityLevelChanged() {
		return wantedQualityLevel != QualitySettings.GetQualityLevel();
	}

	public bool UiSizeChanged() {
		return wantedUiSize != QualitySetter.Instance.GetDeviceScreenSize();
	}

	public bool DynamicShadowsChanged() {
		if(dynamicShadowsButton == null) {
			return false;
		}
		return dynamicShadowsButton.wantedDynamicShadowState != QualitySetter.Instance.DynamicShadows;
	}

	public bool PowerConsumptionChanged() {
		if(powerConsumptionButton == null) {
			return false;
		}
		// The live power setting is read as whether the target frame rate is exactly 30.
		bool status = (Application.targetFrameRate == 30);
		return powerConsumptionButton.status != status;
	}

	public bool ShaderQualityChanged() {
		if(shaderQualityButton == null) {
			return false;
		}
		return shaderQualityButton.qualityLevel != QualitySetter.Instance.GetShaderQuality();
	}

	/// <summary>
	/// Checks run in a fixed order and stop at the first difference; each Changed check for an
	/// unassigned button returns false.
	/// </summary>
	public bool Changed() {
		if(QualityLevelChanged()) {
			return true;
		}

		if(UiSizeChanged()) {
			return true;
		}

		if(ShaderQualityChanged()) {
			return true;
		}

		if(DynamicShadowsChanged()) {
			return true;
		}

		if(PowerConsumptionChanged()) {
			return true;
		}

		return false;
	}

	private void UpdateQualityLabel() {
		if(qualityLabel) {
			// The label key is built from the SettingsName entry at the pending index, e.g. level
			// 1 looks up "SETTINGS_QUALITY_" followed by SettingsName[1].
			qualityLabel.text = Language.Get("SETTINGS_QUALITY_" + QualitySetter.Instance.SettingsName[wantedQualityLevel]);
		}

		if(increaseQualityButton) {
			// The buttons are only tinted gray at the ends and stay clickable; the clamps in
			// IncreaseQuality and DecreaseQuality keep the value in range.
			increaseQualityButton.color = (wantedQualityLevel >= QualitySetter.Instance.SettingsName.Length - 1) ? Color.gray : Color.white;
		}

		if(decreaseQualityButton) {
			decreaseQualityButton.color = (wantedQualityLevel <= 0) ? Color.gray : Color.white;
		}
	}

	private void UpdateUiSizeLabel() {
		if(uiSizeLabel) {
			// Any size other than BIG or SMALL keeps the "MEDIUM" key.
			string label = "MEDIUM";
			switch(wantedUiSize) {
				case QualitySetter.DeviceScreenSize.BIG:
					label = "SMALL";
					break;
				case QualitySetter.DeviceScreenSize.SMALL:
					label = "BIG";
					break;
			}

			uiSizeLabel.text = Language.Get("SETTINGS_SCREENSIZE_" + label);
		}

		if(increaseUiSizeButton) {
			increaseUiSizeButton.color = (wantedUiSize == QualitySetter.DeviceScreenSize.BIG) ? Color.gray : Color.white;
		}

		if(decreaseUiSizeButton) {
			decreaseUiSizeButton.color = (wantedUiSize == QualitySetter.DeviceScreenSize.SMALL) ? Color.gray : Color.white;
		}
	}

	private void IncreaseQuality(GameObject go) {
		wantedQualityLevel++;
		int maxLevel = QualitySetter.Instance.SettingsName.Length - 1;
		// With four names, maxLevel is 3: a click at level 3 raises it to 4 and this clamps it
		// back to 3.
		if(wantedQualityLevel >= maxLevel) {
			wantedQualityLevel = maxLevel;
		}

		UpdateQualityLabel();
		UpdateDynamicShadowButton();
	}

	private void DecreaseQuality(GameObject go) {
		wantedQualityLevel--;
		if(wantedQualityLevel <= 0) {
			wantedQualityLevel = 0;
		}

		UpdateQualityLabel();
		UpdateDynamicShadowButton();
	}

	private void IncreaseUiSize(GameObject go) {
		// The pending size is capped at 2 after the step up.
		int maxSize = 2;
		int size = ((int)wantedUiSize) + 1;
		if(size >= maxSize) {
			size = maxSize;
		}

		wantedUiSize = (QualitySetter.DeviceScreenSize)size;
		UpdateUiSizeLabel();
	}

	private void DecreaseUiSize(GameObject go) {
		// The lower bound is the integer value of SMALL.
		int minSize = (int)QualitySetter.DeviceScreenSize.SMALL;
		int size = ((int)wantedUiSize) - 1;
		if(size <= minSize) {
			size = minSize;
		}

		wantedUiSize = (QualitySetter.DeviceScreenSize)size;
		UpdateUiSizeLabel();
	}

	private void ToggleShaderQuality(GameObject go) {
		if(shaderQualityButton) {
			// Any level other than the lowest switches to the lowest; only the lowest switches to
			// the highest.
			if(shaderQualityButton.qualityLevel == QualitySetter.ShaderLODLowest) {
				shaderQualityButton.qualityLevel = QualitySetter.ShaderLODHighest;
			} else {
				shaderQualityButton.qualityLevel = QualitySetter.ShaderLODLowest;
			}

			shaderQualityButton.UpdateLabel();
		}
	}

	private void TogglePowerConsumption(GameObject go) {
		if(powerConsumptionButton) {
			// Flips only the pending flag on the button; the frame rate stays unchanged until
			// Apply.
			powerConsumptionButton.status = !powerConsumptionButton.status;
			powerConsumptionButton.UpdateLabel();
		}
	}
}
