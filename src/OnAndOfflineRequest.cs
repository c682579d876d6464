using System.Collections;

/// <summary>
/// A request that also answers without a connection: while NetworkManager is offline the
/// callback gets "offline" at once and nothing is queued.
/// </summary>
internal class OnAndOfflineRequest : BaseRequest
{
	internal OnAndOfflineRequest(string url, Hashtable form = null, System.Action<string> onReady = null, bool blocker = false)
	{
		this.url = url;
		this.form = form;
		this.blocker = blocker;
		this.AddChecksum("data");
		this.OnReady = (System.Action<string>)System.Delegate.Combine(this.OnReady, onReady);
		this.DebugPrint();
	}

	internal override int Execute()
	{
		if (!NetworkManager.Instance.Online)
		{
			this.OnResponse("offline");
			return -1;
		}
		return NetworkManager.Instance.NetworkQueue(this.url, this.form, new System.Action<string>(this.OnResponse), this.blocker, false, 0);
	}

	protected override void OnResponse(string data)
	{
		base.OnResponse(data);
		if (this.OnReady != null)
		{
			this.OnReady(data);
		}
	}
}
