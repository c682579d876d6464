using System.Collections;

/// <summary>
/// A request that also answers without a connection: while NetworkManager is offline the
/// callback gets "offline" at once and nothing is queued.
/// </summary>
internal class OnAndOfflineRequest : QueuedRequest
{
	internal OnAndOfflineRequest(string url, Hashtable form = null, System.Action<string> onReady = null, bool blocker = false)
		: base(url, form, onReady, blocker, "data")
	{
	}

	internal override int Execute()
	{
		if (!NetworkManager.Instance.Online)
		{
			this.OnResponse("offline");
			return -1;
		}
		return base.Execute();
	}
}
