/*
 * Posts the form to "/deleteDailyMission/" plus the player id. The reply is reported together with
 * the id NetworkQueue returned, through a two-argument callback instead of OnReady.
 */
using System.Collections;

internal class DailyMissionsDeleteRequest : BaseRequest
{
	private System.Action<string, int> callback;

	/// <summary>
	/// Stays -1 until Execute's queue call returns, so a reply delivered during that call would
	/// carry -1.
	/// </summary>
	private int requestId = -1;

	internal DailyMissionsDeleteRequest(string playerid, Hashtable form, System.Action<string, int> onReady = null, bool blocker = false)
	{
		this.url = "/deleteDailyMission/" + playerid;
		this.form = form;
		this.blocker = blocker;
		if (onReady != null)
		{
			this.callback = (System.Action<string, int>)System.Delegate.Combine(this.callback, onReady);
		}
		this.DebugPrint();
	}

	internal override int Execute()
	{
		this.requestId = NetworkManager.Instance.NetworkQueue(this.url, this.form, new System.Action<string>(this.OnResponse), this.blocker, false, 0);
		return this.requestId;
	}

	protected override void OnResponse(string data)
	{
		base.OnResponse(data);
		if (this.callback != null)
		{
			this.callback(data, this.requestId);
		}
	}
}
