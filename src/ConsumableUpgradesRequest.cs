/*
 * Posts the form to "/consumable_upgrades/" plus the player id, adding the id as "plrId", and
 * relays the reply to the base handler and then the callback.
 */
using System.Collections;

internal class ConsumableUpgradesRequest : BaseRequest
{
	internal ConsumableUpgradesRequest(string playerId, Hashtable form, System.Action<string> onReady = null, bool blocker = false)
	{
		this.url = "/consumable_upgrades/" + playerId;
		this.form = form;
		// Throws on a null form or an existing "plrId" key.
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
