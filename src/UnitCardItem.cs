/// <summary>
/// A unit card item: a unit type, its level and how many of them the squad has
/// ({"type","level","amount"}).
/// </summary>
public class UnitCardItem
{
	public UnitTypes Type;
	public int Level;
	public int Amount;

	public UnitCardItem(JALROTIA_JSONObject j)
	{
		Type = j.GetEnum("type", UnitTypes.NONE);
		Level = j.GetInt("level", 0);
		Amount = j.GetInt("amount", 0);
	}
}
