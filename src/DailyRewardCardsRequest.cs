/// <summary>
/// Queues a formless request to "/cards/" plus the player id and relays the reply to the base
/// handler and then the callback; blocker is never set here, so it keeps BaseRequest's value.
/// </summary>
internal class DailyRewardCardsRequest : BaseRequest
{
	internal DailyRewardCardsRequest(string playerId, System.Action<string> onReady = null)
	{
		this.url = "/cards/" + playerId;
		this.form = null;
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
