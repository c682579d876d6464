/*
 * Queues "/player_league_info/" plus the given player id with the optional form, then passes the
 * reply to the callback and logs it; a callback that throws stops the log line.
 */
using System.Collections;
using UnityEngine;

internal class GetLeaguePlayerDataRequest : BaseRequest
{
	internal GetLeaguePlayerDataRequest(string playerID, System.Action<string> onReady = null, Hashtable form = null, bool blocker = false)
	{
		this.url = "/player_league_info/" + playerID;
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
		if (this.OnReady != null)
		{
			this.OnReady(data);
		}
		Debug.Log(data);
	}
}
