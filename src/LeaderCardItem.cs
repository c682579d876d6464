/// <summary>
/// A leader card item: the leader's unit type and level ({"type","level"}).
/// </summary>
public class LeaderCardItem
{
	public UnitTypes Type;
	public int Level;

	public LeaderCardItem(JALROTIA_JSONObject j)
	{
		Type = j.GetEnum("type", UnitTypes.NONE);
		Level = j.GetInt("level", 0);
	}
}
