using System.Collections;

/// <summary>
/// Changes a gang: the "action" in "data" says what (join, leave, promote, demote, modify...).
/// </summary>
internal class ModifyTribeRequest : QueuedRequest
{
	internal ModifyTribeRequest(string tribeId, Hashtable form, System.Action<string> onReady = null, bool blocker = false)
		: base("/tribes/" + tribeId, form, onReady, blocker, "data")
	{
	}
}
