/// <summary>
/// Queues a formless request to "/dailyMissionsSwap_v2/" plus the player id and, when the reply
/// arrives, runs the base handler before the optional callback; the id is not checked.
/// </summary>
internal class DailyMissionsSwapRequest : BaseRequest
{
	internal DailyMissionsSwapRequest(string playerId, System.Action<string> onReady = null, bool blocker = false)
	{
		this.url = "/dailyMissionsSwap_v2/" + playerId;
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
