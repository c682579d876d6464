/*
 * Sends one quest, serialized as JSON under "mission", to "/updateDailyMission/" plus the current
 * player id. The reply is reported with the id NetworkQueue returned, through a two-argument
 * callback.
 */
using System.Collections;

internal class DailyMissionsUpdateRequest : BaseRequest
{
	private System.Action<string, int> callback;

	/// <summary>
	/// Set by Execute; it reads -1 if the reply arrives before NetworkQueue returns.
	/// </summary>
	private int requestId = -1;

	internal DailyMissionsUpdateRequest(BaseQuest quest, System.Action<string, int> onReady = null)
	{
		this.url = "/updateDailyMission/" + GameManager.Instance.PlayerId;
		// A null quest sends an empty string rather than JSON.
		this.form = new Hashtable
		{
			{
				"mission",
				(!(quest != null)) ? string.Empty : quest.ToJson().Print(false)
			}
		};
		this.blocker = false;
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
