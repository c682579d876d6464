using System.Collections;

/// <summary>
/// A request in the usual shape: built from its path, form and callback (the checksum covering one
/// form field when named), queued on NetworkManager, and the callback gets the raw reply.
/// </summary>
internal abstract class QueuedRequest : BaseRequest
{
	// Queue priority of the request; 0 unless a subclass sets it.
	protected int priority;

	protected QueuedRequest(string url, Hashtable form, System.Action<string> onReady, bool blocker, string checksumField = null)
	{
		this.url = url;
		this.form = form;
		this.blocker = blocker;
		if (checksumField != null)
		{
			this.AddChecksum(checksumField);
		}
		this.OnReady = (System.Action<string>)System.Delegate.Combine(this.OnReady, onReady);
		this.DebugPrint();
	}

	internal override int Execute()
	{
		return NetworkManager.Instance.NetworkQueue(this.url, this.form, new System.Action<string>(this.OnResponse), this.blocker, false, this.priority);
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
