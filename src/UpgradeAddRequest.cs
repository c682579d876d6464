using System.Collections;

/// <summary>
/// Stores a finished unit upgrade level ({type, unit, level} in "data").
/// </summary>
internal class UpgradeAddRequest : QueuedRequest
{
	internal UpgradeAddRequest(string playerId, Hashtable form, System.Action<string> onReady = null, bool blocker = false)
		: base("/upgrades/" + playerId, form, onReady, blocker, "data")
	{
	}
}
