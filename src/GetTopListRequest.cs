/*
 * Fetches a list from a path the caller names, serving it from Cache while a copy exists.
 * Otherwise it queues the request and caches the first non-"offline" reply for cacheSeconds. The
 * two constructors differ in path, form and key: one appends the player id and keys on uri plus
 * the form's "faction" value, while the other has no form and no id.
 */
using System.Collections;

internal class GetTopListRequest : BaseRequest
{
	private string _cacheKey;

	private int _cacheTime;

	internal GetTopListRequest(string uri, string playerId, int cacheSeconds, Hashtable form, System.Action<string> onReady)
	{
		// The player id is not part of the key. For example, uri "top" with faction 2 gives
		// "cache_top2", a missing faction adds nothing, and a null form throws.
		this._cacheKey = "cache_" + uri + form["faction"];
		this._cacheTime = cacheSeconds;
		this.url = "/" + uri + "/" + playerId;
		this.form = form;
		this.blocker = false;
		this.OnReady = (System.Action<string>)System.Delegate.Combine(this.OnReady, onReady);
		this.DebugPrint();
	}

	internal GetTopListRequest(string uri, int cacheSeconds, System.Action<string> onReady)
	{
		this._cacheKey = "cache_" + uri;
		this._cacheTime = cacheSeconds;
		this.url = "/" + uri;
		this.form = null;
		this.blocker = false;
		this.OnReady = (System.Action<string>)System.Delegate.Combine(this.OnReady, onReady);
		this.DebugPrint();
	}

	internal override int Execute()
	{
		if (Cache.Has(this._cacheKey))
		{
			this.OnResponse(Cache.Get(this._cacheKey));
			return -1;
		}
		return NetworkManager.Instance.NetworkQueue(this.url, this.form, new System.Action<string>(this.OnOnlineReceived), this.blocker, false, 0);
	}

	private void OnOnlineReceived(string data)
	{
		if (!Cache.Has(this._cacheKey) && data != "offline")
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
