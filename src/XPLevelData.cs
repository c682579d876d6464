/// <summary>
/// One player level of the "xplevels" dataset list: the xp it needs and what reaching it gives.
/// </summary>
public class XPLevelData
{
	public int xplevel;
	public int requiredxp;
	public int mansionlevel;
	public int rewardgold;
	public int rewardrum;
	public int rewardskulls;
}
