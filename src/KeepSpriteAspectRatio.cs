using UnityEngine;

/// <summary>
/// Marks an icon whose width follows its height at the sprite's own proportions; shops resize such
/// icons to a fixed height.
/// </summary>
public class KeepSpriteAspectRatio : MonoBehaviour
{
	void Start()
	{
		UISprite sprite = GetComponent<UISprite>();
		if (sprite)
		{
			sprite.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;
		}
	}
}
