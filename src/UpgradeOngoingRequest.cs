using System.Collections;

/// <summary>
/// Saves the list of unit upgrades under way, which replaces the stored one.
/// </summary>
internal class UpgradeOngoingRequest : QueuedRequest
{
	internal UpgradeOngoingRequest(string playerId, Hashtable form, System.Action<string> onReady = null, bool blocker = false)
		: base("/ongoing_upgrades/" + playerId, form, onReady, blocker, "data")
	{
	}
}
