/// <summary>
/// Returns a tribe's info from Cache under the bare tribe id when useCache is set, with Execute
/// returning -1, and otherwise queues "/tribes/" plus the id. Replies that are not "offline" are
/// cached with a time of 60 even when useCache is false, since OnOnlineReceived does not check it.
/// They then go to the base handler and the callback.
/// </summary>
internal class GetTribeInfoRequest : BaseRequest
{
	private string _tribeId;

	private bool _useCache;

	internal GetTribeInfoRequest(string tribeId, bool useCache, System.Action<string> onReady)
	{
		this._tribeId = tribeId;
		this._useCache = useCache;
		this.url = "/tribes/" + tribeId;
		this.form = null;
		this.blocker = false;
		this.OnReady = (System.Action<string>)System.Delegate.Combine(this.OnReady, onReady);
		this.DebugPrint();
	}

	internal override int Execute()
	{
		if (Cache.Has(this._tribeId) && this._useCache)
		{
			this.OnResponse(Cache.Get(this._tribeId));
			return -1;
		}
		return NetworkManager.Instance.NetworkQueue(this.url, this.form, new System.Action<string>(this.OnOnlineReceived), this.blocker, false, 0);
	}

	private void OnOnlineReceived(string data)
	{
		if (!Cache.Has(this._tribeId) && data != "offline")
		{
			Cache.Add(this._tribeId, data, 60);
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
