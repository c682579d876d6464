using System.Collections;

/// <summary>
/// A call to any server path: GET without a form, else a POST of the form. A "data" field is
/// checksummed.
/// </summary>
internal class UrlRequest : BaseRequest
{
	private int priority;

	internal UrlRequest(string url, Hashtable form = null, System.Action<string> onReady = null, bool blocker = false, int priority = 0)
	{
		this.url = url;
		this.form = form;
		this.blocker = blocker;
		this.priority = priority;
		this.AddChecksum("data");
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
