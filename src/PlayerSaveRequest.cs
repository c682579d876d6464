using System.Collections;

/// <summary>
/// Saves the player record (resources, levels, buffs, name...) sent as JSON in "data".
/// </summary>
internal class PlayerSaveRequest : QueuedRequest
{
	internal PlayerSaveRequest(string playerId, Hashtable form, System.Action<string> onReady = null, bool blocker = false)
		: base("/players/" + playerId, form, onReady, blocker, "data")
	{
	}
}
