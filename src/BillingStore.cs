/// <summary>
/// The billing store the app buys through; sent to the server with receipts and analytics.
/// </summary>
public enum BillingStore
{
	NONE = 0,
	Google_Play_Store = 1
}
