/*
 * Posts the caller's form to "/powerups/" plus the player id through NetworkManager's queue, with
 * no id added to the form, and relays the reply to the base handler and then the optional
 * callback.
 */
using System.Collections;

internal class ConsumableUnlockRequest : BaseRequest
{
	internal ConsumableUnlockRequest(string playerId, Hashtable form, System.Action<string> onReady = null, bool blocker = false)
	{
		this.url = "/powerups/" + playerId;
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
		base.OnResponse(data);
		if (this.OnReady != null)
		{
			this.OnReady(data);
		}
	}
}
