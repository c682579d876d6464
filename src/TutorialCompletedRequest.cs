using System.Collections;

/// <summary>
/// Marks a tutorial or hint done; the form carries its name in "tutorial".
/// </summary>
internal class TutorialCompletedRequest : QueuedRequest
{
	internal TutorialCompletedRequest(string playerId, Hashtable form, System.Action<string> onReady = null, bool blocker = false)
		: base("/tutorialprogress/" + playerId, form, onReady, blocker, "tutorial")
	{
	}
}
