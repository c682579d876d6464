/// <summary>
/// A power-up card item: the power-up, its level and how many the card gives
/// ({"type","level","amount"}).
/// </summary>
public class PowerupCardItem
{
	public PowerupType Type;
	public int Level;
	public int Amount;

	public PowerupCardItem(JALROTIA_JSONObject j)
	{
		Type = j.GetEnum("type", PowerupType.NONE);
		Level = j.GetInt("level", 0);
		Amount = j.GetInt("amount", 0);
	}
}
