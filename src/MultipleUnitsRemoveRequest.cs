using System.Collections;

/// <summary>
/// Removes units from the player's army ({units: [{type, amount}]} in "data").
/// </summary>
internal class MultipleUnitsRemoveRequest : QueuedRequest
{
	internal MultipleUnitsRemoveRequest(string playerId, Hashtable form, System.Action<string> onReady = null, bool blocker = false)
		: base("/removeunits/" + playerId, form, onReady, blocker, "data")
	{
	}
}
