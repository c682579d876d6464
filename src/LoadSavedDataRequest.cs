/// <summary>
/// Loads what the server keeps for a player (buildings, grids, units, upgrades, leaders,
/// tutorial progress...) with a GET of the given path.
/// </summary>
internal class LoadSavedDataRequest : BaseRequest
{
	private int priority;

	internal LoadSavedDataRequest(string url, System.Action<string> onReady = null, bool blocker = false, int priority = 0)
	{
		this.url = url;
		this.form = null;
		this.blocker = blocker;
		this.priority = priority;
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
