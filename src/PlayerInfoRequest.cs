/// <summary>
/// Loads the whole player record of the given id (the one PlayerSaveRequest stores).
/// </summary>
internal class PlayerInfoRequest : QueuedRequest
{
	internal PlayerInfoRequest(string playerId, System.Action<string> onReady = null, bool blocker = false)
		: base("/players/" + playerId, null, onReady, blocker)
	{
	}
}
