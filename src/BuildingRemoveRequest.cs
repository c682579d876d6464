/*
 * Sends the caller's form, with the player id added, to "/removebuilding/" plus that id through
 * NetworkManager's queue, then runs the base handler and the optional callback on the reply.
 */
using System.Collections;

internal class BuildingRemoveRequest : BaseRequest
{
	internal BuildingRemoveRequest(string playerId, Hashtable form, System.Action<string> onReady = null, bool blocker = false)
	{
		this.url = "/removebuilding/" + playerId;
		this.form = form;
		// Hashtable.Add throws if form is null or already holds "plrId"; the caller's table is
		// changed in place.
		this.form.Add("plrId", playerId);
		this.blocker = blocker;
		this.AddChecksum("id");
		this.OnReady = (System.Action<string>)System.Delegate.Combine(this.OnReady, onReady);
		this.DebugPrint();
	}

	internal override int Execute()
	{
		return NetworkManager.Instance.NetworkQueue(this.url, this.form, new System.Action<string>(this.OnResponse), this.blocker, false, 1000);
	}

	protected override void OnResponse(string data)
	{
		base.OnResponse(data);
		if (this.OnReady != null)
		{
			this.OnReady(data);
		}
	}
}
