/*
 * Queues "/player_league/" plus the given player id with the optional form, and sends the raw
 * reply to the callback and then to Debug.Log; base.OnResponse is skipped.
 */
using System.Collections;
using UnityEngine;

internal class GetPlayerBrawl : BaseRequest
{
	internal GetPlayerBrawl(string player_id, System.Action<string> onReady = null, Hashtable form = null, bool blocker = false)
	{
		this.url = "/player_league/" + player_id;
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
