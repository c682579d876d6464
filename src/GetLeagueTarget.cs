/*
 * Requests "/random_league_target/" followed by the current player id and league level from
 * GameManager, so player "p1" at level 2 gives "/random_league_target/p1/2". The reply is passed
 * to the callback before it is logged.
 */
using System.Collections;
using UnityEngine;

internal class GetLeagueTarget : BaseRequest
{
	internal GetLeagueTarget(System.Action<string> onReady = null, Hashtable form = null, bool blocker = false)
	{
		this.url = "/random_league_target/" + GameManager.Instance.PlayerId + "/" + GameManager.Instance.LeagueLevel;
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
