/*
 * Queues "/players/" plus the current player id, taken from GameManager when the request is
 * constructed rather than when it is executed, and passes the reply to the callback and then to
 * Debug.Log.
 */
using System.Collections;
using UnityEngine;

internal class GetLeagueUpdatedPlayer : BaseRequest
{
	internal GetLeagueUpdatedPlayer(System.Action<string> onReady = null, Hashtable form = null, bool blocker = false)
	{
		this.url = "/players/" + GameManager.Instance.PlayerId;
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
