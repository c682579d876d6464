/*
 * Requests "/my_league/" plus league level and number, so level 2 and number 7 give
 * "/my_league/2/7". The reply goes to the callback and is then logged, without calling
 * base.OnResponse.
 */
using System.Collections;
using UnityEngine;

internal class GetMyLeaguePlayers : BaseRequest
{
	internal GetMyLeaguePlayers(int league_level, int league_number, System.Action<string> onReady = null, Hashtable form = null, bool blocker = false)
	{
		this.url = "/my_league/" + league_level + "/" + league_number;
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
