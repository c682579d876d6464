/*
 * Posts the caller's form to "/powerups/purchased/" plus the player id, passing 5000 as the last
 * queue argument where the unlock and used requests pass 0. The reply goes to the base handler and
 * then the optional callback.
 */
using System.Collections;

internal class ConsumablePurchaseRequest : BaseRequest
{
	internal ConsumablePurchaseRequest(string playerId, Hashtable form, System.Action<string> onReady = null, bool blocker = false)
	{
		this.url = "/powerups/purchased/" + playerId;
		this.form = form;
		this.blocker = blocker;
		this.AddChecksum("data");
		this.OnReady = (System.Action<string>)System.Delegate.Combine(this.OnReady, onReady);
		this.DebugPrint();
	}

	internal override int Execute()
	{
		return NetworkManager.Instance.NetworkQueue(this.url, this.form, new System.Action<string>(this.OnResponse), this.blocker, false, 5000);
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
