using System.Collections;

/// <summary>
/// Asks the server to validate a store purchase; the form carries the receipt, product and store.
/// </summary>
internal class ValidateReceiptRequest : QueuedRequest
{
	internal ValidateReceiptRequest(string playerId, Hashtable form, System.Action<string> onReady = null, bool blocker = false)
		: base("/receipts/" + playerId, form, onReady, blocker, "receipt")
	{
	}
}
