/// <summary>
/// Returns a player's info from Cache, keyed by the bare player id, when useCache is set and an
/// entry exists; Execute then returns -1. Otherwise an empty id returns -1 with no request and no
/// callback. A fetched reply is cached with a time of 60 only when useCache is set, no entry exists
/// and the reply is not "offline". The reply then goes to the base handler and the callback.
/// </summary>
internal class GetPlayerInfoRequest : BaseRequest
{
	private string _playerId;

	private bool _useCache = true;

	internal GetPlayerInfoRequest(string playerId, bool useCache, System.Action<string> onReady = null)
	{
		this._useCache = useCache;
		this._playerId = playerId;
		this.url = "/playerinfo/" + playerId;
		this.form = null;
		this.blocker = false;
		if (onReady != null)
		{
			this.OnReady = (System.Action<string>)System.Delegate.Combine(this.OnReady, onReady);
		}
		this.DebugPrint();
	}

	internal override int Execute()
	{
		if (Cache.Has(this._playerId) && this._useCache)
		{
			this.OnResponse(Cache.Get(this._playerId));
			return -1;
		}
		if (this._playerId == string.Empty)
		{
			return -1;
		}
		return NetworkManager.Instance.NetworkQueue(this.url, this.form, new System.Action<string>(this.OnOnlineReceived), this.blocker, false, 0);
	}

	private void OnOnlineReceived(string data)
	{
		if (!Cache.Has(this._playerId) && data != "offline" && this._useCache)
		{
			Cache.Add(this._playerId, data, 60);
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
