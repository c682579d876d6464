/*
 * Queues a request to "/my_league/" plus the current player id, read from GameManager at
 * construction, with -50 as the last queue argument. The reply goes to the callback before it is
 * logged, and base.OnResponse is not called.
 */
using System.Collections;
using UnityEngine;

internal class GetLeagueEndTime : BaseRequest
{
	internal GetLeagueEndTime(System.Action<string> onReady = null, Hashtable form = null, bool blocker = false)
	{
		this.url = "/my_league/" + GameManager.Instance.PlayerId;
		this.form = form;
		this.blocker = blocker;
		this.OnReady = (System.Action<string>)System.Delegate.Combine(this.OnReady, onReady);
		this.DebugPrint();
	}

	internal override int Execute()
	{
		return NetworkManager.Instance.NetworkQueue(this.url, this.form, new System.Action<string>(this.OnResponse), this.blocker, false, -50);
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
