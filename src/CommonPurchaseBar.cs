using UnityEngine;

/// <summary>
/// Resource bar shown over building windows: the player's gold and rum (which can be hidden) and
/// skulls.
/// </summary>
public class CommonPurchaseBar : MonoBehaviour
{
	public GameObject resourceGroup;
	public UILabel goldLabel;
	public UILabel rumLabel;
	public UILabel skullsLabel;

	public void VisibleResource(bool visible)
	{
		if (resourceGroup)
		{
			NGUITools.SetActive(resourceGroup, visible);
		}
	}

	void Update()
	{
		GameManager game = GameManager.Instance;
		if (game == null)
		{
			return;
		}
		if (goldLabel)
		{
			goldLabel.text = NumberFormat.ToThousandFormat(game.GetGoldAmount());
		}
		if (rumLabel)
		{
			rumLabel.text = NumberFormat.ToThousandFormat(game.GetRumAmount());
		}
		if (skullsLabel)
		{
			skullsLabel.text = NumberFormat.ToThousandFormat(game.Skulls);
		}
	}
}
