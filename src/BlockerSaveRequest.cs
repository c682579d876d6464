using System.Collections;

/// <summary>
/// Saves one grid area of the player's island as unlocked, or locked again ({version, grid} in
/// "data").
/// </summary>
internal class BlockerSaveRequest : QueuedRequest
{
	// Unlocking adds the grid to the list /grids/ loads; locking takes it out.
	internal BlockerSaveRequest(bool unlock, string playerId, Hashtable form, System.Action<string> onReady = null, bool blocker = false)
		: base((unlock ? "/grids/" : "/removegrid/") + playerId, form, onReady, blocker, "data")
	{
	}
}
