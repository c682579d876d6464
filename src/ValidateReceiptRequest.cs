using System.Collections;

/// <summary>
/// Asks the server to validate a store purchase; the form carries the receipt, product and store.
/// </summary>
internal class ValidateReceiptRequest : BaseRequest
{
	internal ValidateReceiptRequest(string playerId, Hashtable form, System.Action<string> onReady = null, bool blocker = false)
	{
		this.url = "/receipts/" + playerId;
		this.form = form;
		this.blocker = blocker;
		this.AddChecksum("receipt");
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
