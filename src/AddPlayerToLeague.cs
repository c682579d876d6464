using System.Collections;
using UnityEngine;

/// <summary>
/// Puts a player without a league into one; the reply holds the league level "brawl_lvl" and the
/// group number "brawl_nr".
/// </summary>
internal class AddPlayerToLeague : BaseRequest
{
	internal AddPlayerToLeague(string playerId, System.Action<string> onReady = null, Hashtable form = null, bool blocker = false)
	{
		this.url = "/add_to_league/" + playerId;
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
