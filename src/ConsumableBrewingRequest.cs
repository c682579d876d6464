/*
 * Posts a brewing form to "/brewing_consumables/" plus the player id, adding that id to the form
 * as "plrId", and relays the reply to the base handler and then the callback.
 */
using System.Collections;

internal class ConsumableBrewingRequest : BaseRequest
{
	internal ConsumableBrewingRequest(string playerId, Hashtable form, System.Action<string> onReady = null, bool blocker = false)
	{
		this.url = "/brewing_consumables/" + playerId;
		this.form = form;
		// Mutates the caller's table, so a second request built from the same Hashtable would
		// throw on this duplicate key.
		this.form.Add("plrId", playerId);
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
		base.OnResponse(data);
		if (this.OnReady != null)
		{
			this.OnReady(data);
		}
	}
}
