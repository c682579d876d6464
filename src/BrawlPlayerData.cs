/// <summary>
/// Plain data holder with two string fields and one integer total.
/// </summary>
public class BrawlPlayerData
{
    public string playerID;
    public string playerName;
    public int brawlPoints;
}
