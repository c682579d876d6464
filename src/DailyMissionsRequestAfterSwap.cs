/// <summary>
/// Queues a formless request to "/dailyMissionsAfterSwap_v2/" plus the player id through
/// NetworkManager and returns its queue result. On reply it runs the base handler and then the
/// optional callback, which stays null when none was given.
/// </summary>
internal class DailyMissionsRequestAfterSwap : BaseRequest
{
	internal DailyMissionsRequestAfterSwap(string playerId, System.Action<string> onReady = null, bool blocker = false)
	{
		this.url = "/dailyMissionsAfterSwap_v2/" + playerId;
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
