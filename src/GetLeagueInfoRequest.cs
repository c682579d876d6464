/*
 * Requests "/league/" plus the league level, so level 3 gives "/league/3", and gives the raw reply
 * to the callback and then to Debug.Log; base.OnResponse is not called.
 */
using System.Collections;
using UnityEngine;

internal class GetLeagueInfoRequest : BaseRequest
{
	internal GetLeagueInfoRequest(int league_level, System.Action<string> onReady = null, Hashtable form = null, bool blocker = false)
	{
		this.url = "/league/" + league_level;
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
