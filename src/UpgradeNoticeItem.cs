using UnityEngine;

/// <summary>
/// One thing an upgrade unlocks or raises, shown as an icon (sprite from an atlas) with a text.
/// </summary>
public class UpgradeNoticeItem
{
	public string imageSprite = string.Empty;
	public UIAtlas imageAtlas;
	public string text = string.Empty;
	public Color textColor = Color.white;
	public bool isLevelUp;
}
