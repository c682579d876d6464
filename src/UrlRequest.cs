using System.Collections;

/// <summary>
/// A call to any server path: GET without a form, else a POST of the form. A "data" field is
/// checksummed.
/// </summary>
internal class UrlRequest : QueuedRequest
{
	internal UrlRequest(string url, Hashtable form = null, System.Action<string> onReady = null, bool blocker = false, int priority = 0)
		: base(url, form, onReady, blocker, "data")
	{
		this.priority = priority;
	}
}
