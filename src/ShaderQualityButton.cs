using UnityEngine;

/// <summary>
/// Shader detail choice in the graphics settings; the settings panel flips qualityLevel between
/// the lowest and highest shader LOD and applies it.
/// </summary>
public class ShaderQualityButton : MonoBehaviour
{
	public UILabel label;

	public int qualityLevel = QualitySetter.ShaderLODHighest;

	void Awake()
	{
		if (QualitySetter.Instance)
		{
			qualityLevel = QualitySetter.Instance.GetShaderQuality();
		}
	}

	public void UpdateLabel()
	{
		if (label)
		{
			label.text = Language.Get(qualityLevel >= QualitySetter.ShaderLODHighest ? "SETTINGS_SHADER_HIGH" : "SETTINGS_SHADER_LOW", "Text");
		}
	}
}
