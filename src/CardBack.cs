using UnityEngine;

/// <summary>
/// Back side of a face-down reward card; its icon hides when the card is turned.
/// </summary>
public class CardBack : MonoBehaviour
{
	public GameObject backIcon;

	public void ShowBackIcon(bool show)
	{
		if (backIcon)
		{
			NGUITools.SetActive(backIcon, show);
		}
	}
}
