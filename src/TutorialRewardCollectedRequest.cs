using System.Collections;

/// <summary>
/// Records a collected tutorial progress reward; the form carries its step number in "step".
/// </summary>
internal class TutorialRewardCollectedRequest : QueuedRequest
{
	internal TutorialRewardCollectedRequest(string playerId, Hashtable form, System.Action<string> onReady = null, bool blocker = false)
		: base("/tutorialreward/" + playerId, form, onReady, blocker, "step")
	{
	}
}
