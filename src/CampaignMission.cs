/// <summary>
/// One mission of a campaign: an evil pirate camp and the loot it holds in all.
/// </summary>
public class CampaignMission
{
	public string Id = string.Empty;
	public string Campaign = string.Empty;
	/// <summary>
	/// All the loot of the camp; what earlier raids took is kept in the player's mission data.
	/// </summary>
	public PriceData LootAmounts = new PriceData();
}
