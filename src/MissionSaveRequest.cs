using System.Collections;

/// <summary>
/// Saves the player's missions sent as JSON in "data".
/// </summary>
internal class MissionSaveRequest : QueuedRequest
{
	internal MissionSaveRequest(string playerId, Hashtable form, System.Action<string> onReady = null, bool blocker = false)
		: base("/missions/" + playerId, form, onReady, blocker, "data")
	{
	}
}
