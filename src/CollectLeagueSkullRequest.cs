/*
 * Queues a request to "/collect_league_skulls/" plus the current player id, which is read from
 * GameManager at construction, and hands the reply to the callback before logging it.
 */
using System.Collections;
using UnityEngine;

internal class CollectLeagueSkullRequest : BaseRequest
{
	internal CollectLeagueSkullRequest(System.Action<string> onReady = null, Hashtable form = null, bool blocker = false)
	{
		this.url = "/collect_league_skulls/" + GameManager.Instance.PlayerId;
		this.form = form;
		this.blocker = blocker;
		this.OnReady = (System.Action<string>)System.Delegate.Combine(this.OnReady, onReady);
		this.DebugPrint();
	}

	internal override int Execute()
	{
		return NetworkManager.Instance.NetworkQueue(this.url, this.form, new System.Action<string>(this.OnResponse), this.blocker, false, 0);
	}

	/// <summary>
	/// base.OnResponse is never called for this request, and a callback that throws skips the log
	/// line.
	/// </summary>
	protected override void OnResponse(string data)
	{
		if (this.OnReady != null)
		{
			this.OnReady(data);
		}
		Debug.Log(data);
	}
}
