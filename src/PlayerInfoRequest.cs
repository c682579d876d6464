/// <summary>
/// Loads the whole player record of the given id (the one PlayerSaveRequest stores).
/// </summary>
internal class PlayerInfoRequest : BaseRequest
{
	internal PlayerInfoRequest(string playerId, System.Action<string> onReady = null, bool blocker = false)
	{
		this.url = "/players/" + playerId;
		this.form = null;
		this.blocker = blocker;
		this.OnReady = (System.Action<string>)System.Delegate.Combine(this.OnReady, onReady);
		this.DebugPrint();
	}

	internal override int Execute()
	{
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
