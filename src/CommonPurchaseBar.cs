using UnityEngine;

/// <summary>
/// Resource bar shown over building windows: the player's gold and rum (which can be hidden) and
/// skulls.
/// </summary>
public class CommonPurchaseBar : ResourceCountBar
{
	public GameObject resourceGroup;

	public void VisibleResource(bool visible)
	{
		if (resourceGroup)
		{
			NGUITools.SetActive(resourceGroup, visible);
		}
	}
}
