using System.Collections;
using UnityEngine;

/// <summary>
/// Adds the brawl points of a won league attack ({league_id, brawl_nr, brawl_pts} in "data").
/// </summary>
internal class BrawlAddPoints : BaseRequest
{
	internal BrawlAddPoints(Hashtable form, System.Action<string> onReady = null, bool blocker = false)
	{
		this.url = "/brawl_points/" + GameManager.Instance.PlayerId;
		this.form = form;
		this.blocker = blocker;
		this.AddChecksum("data");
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
