using UnityEngine;

/// <summary>
/// Apply button of the graphics settings: grey and untappable while nothing has changed.
/// </summary>
public class GraphicsApplyButton : MonoBehaviour
{
	public UISprite background;
	public UILabel label;

	public void SetEnabled(bool enabledState)
	{
		Color color = enabledState ? Color.white : Color.gray;
		if (background)
		{
			background.color = color;
		}
		if (label)
		{
			label.color = color;
		}
		Collider col = GetComponent<Collider>();
		if (col)
		{
			col.enabled = enabledState;
		}
	}
}
