/*
 * Fetches "/dailyMissions_v2/" plus the player id with no form, and relays the reply to the base
 * handler and then the callback.
 */
using UnityEngine;

internal class DailyMissionsRequest : BaseRequest
{
	internal DailyMissionsRequest(string playerId, System.Action<string> onReady = null, bool blocker = false)
	{
		// A null or empty id is only logged; the request is still built, with nothing after the
		// slash.
		if (string.IsNullOrEmpty(playerId))
		{
			Debug.LogError("Player id missing");
		}
		this.url = "/dailyMissions_v2/" + playerId;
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
