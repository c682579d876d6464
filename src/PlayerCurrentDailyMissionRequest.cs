/// <summary>
/// Loads the player's current missions, the "missions" list that MissionManager matches against
/// the mission catalogue.
/// </summary>
internal class PlayerCurrentDailyMissionRequest : BaseRequest
{
	internal PlayerCurrentDailyMissionRequest(string playerId, System.Action<string> onReady = null, bool blocker = false)
	{
		this.url = "/userCurrentDailyMission/" + playerId;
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
