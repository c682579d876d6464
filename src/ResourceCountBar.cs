using UnityEngine;

/// <summary>
/// A bar showing the player's gold, rum and skulls, refreshed every frame; a missing label is
/// skipped.
/// </summary>
public abstract class ResourceCountBar : MonoBehaviour
{
	public UILabel goldLabel;
	public UILabel rumLabel;
	public UILabel skullsLabel;

	protected void Update()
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
