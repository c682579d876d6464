/// <summary>
/// Loads what the server keeps for a player (buildings, grids, units, upgrades, leaders,
/// tutorial progress...) with a GET of the given path.
/// </summary>
internal class LoadSavedDataRequest : QueuedRequest
{
	internal LoadSavedDataRequest(string url, System.Action<string> onReady = null, bool blocker = false, int priority = 0)
		: base(url, null, onReady, blocker)
	{
		this.priority = priority;
	}
}
