using System.Collections;

/// <summary>
/// Puts a player without a league into one; the reply holds the league level "brawl_lvl" and the
/// group number "brawl_nr".
/// </summary>
internal class AddPlayerToLeague : LeagueRequest
{
	internal AddPlayerToLeague(string playerId, System.Action<string> onReady = null, Hashtable form = null, bool blocker = false)
		: base("/add_to_league/" + playerId, form, onReady, blocker)
	{
	}
}
