using System.Collections;

/// <summary>
/// Adds hired units to the player's army ({type, count} in "data"); the reply confirms the
/// type and count added, or holds "error".
/// </summary>
internal class UnitAddRequest : QueuedRequest
{
	internal UnitAddRequest(Hashtable form, System.Action<string> onReady = null, bool blocker = false)
		: base("/units/" + GameManager.Instance.PlayerId, form, onReady, blocker, "data")
	{
	}
}
