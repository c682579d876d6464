using System.Collections;

/// <summary>
/// Adds the brawl points of a won league attack ({league_id, brawl_nr, brawl_pts} in "data").
/// </summary>
internal class BrawlAddPoints : LeagueRequest
{
	internal BrawlAddPoints(Hashtable form, System.Action<string> onReady = null, bool blocker = false)
		: base("/brawl_points/" + GameManager.Instance.PlayerId, form, onReady, blocker, "data")
	{
	}
}
