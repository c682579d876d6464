/*
 * Queues the caller's form for "/userNextDailyMission/" plus the player id, with no checksum step,
 * and passes the reply to the base handler and then the optional callback.
 */
using System.Collections;

internal class DailyMissionsNextMissionRequest : BaseRequest
{
	internal DailyMissionsNextMissionRequest(string playerid, Hashtable form, System.Action<string> onReady = null, bool blocker = false)
	{
		this.url = "/userNextDailyMission/" + playerid;
		this.form = form;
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
