using System.Collections;
using UnityEngine;

/// <summary>
/// A league request: like the game's league requests, only the callback runs on the reply (not the
/// base summary), then the reply itself is logged.
/// </summary>
internal abstract class LeagueRequest : QueuedRequest
{
	protected LeagueRequest(string url, Hashtable form, System.Action<string> onReady, bool blocker, string checksumField = null)
		: base(url, form, onReady, blocker, checksumField)
	{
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
