/*
 * Serves a URL's reply from Cache when an entry exists, and otherwise fetches it. The first
 * fetched reply is stored under a key built from the URL for cacheTime, which defaults to 60, and
 * is then passed on.
 */
using System.Collections;

internal class CacheableUrlRequest : BaseRequest
{
	private string _cacheKey;
	private int _cacheTime;

	internal CacheableUrlRequest(string url, Hashtable form = null, System.Action<string> onReady = null, bool blocker = false, int cacheTime = 60)
	{
		// Slashes are dropped, so "/a/b" and "/ab" both give "cache_ab"; a null url throws here.
		this._cacheKey = "cache_" + url.Replace("/", string.Empty);
		this._cacheTime = cacheTime;
		this.url = url;
		this.form = form;
		this.blocker = blocker;
		this.AddChecksum("data");
		this.OnReady = (System.Action<string>)System.Delegate.Combine(this.OnReady, onReady);
		this.DebugPrint();
	}

	internal override int Execute()
	{
		if (Cache.Has(this._cacheKey))
		{
			this.OnResponse(Cache.Get(this._cacheKey));
			// -1 marks that nothing was queued, because the cached reply was already handed to
			// OnResponse before returning.
			return -1;
		}
		return NetworkManager.Instance.NetworkQueue(this.url, this.form, new System.Action<string>(this.OnOnlineReceived), this.blocker, false, 0);
	}

	private void OnOnlineReceived(string data)
	{
		if (!Cache.Has(this._cacheKey))
		{
			Cache.Add(this._cacheKey, data, this._cacheTime);
		}
		this.OnResponse(data);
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
