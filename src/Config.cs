/// <summary>
/// Build settings of this client.
/// </summary>
public static class Config
{
	/// <summary>
	/// A release build: purchases go to the store as real ones.
	/// </summary>
	public static bool testBuild = false;

	/// <summary>
	/// The push sender id of the app's messaging project; empty while none is configured.
	/// </summary>
	public static string GcmSenderId = string.Empty;

	/// <summary>
	/// The store the purchase manager sells through (NONE until it has one).
	/// </summary>
	public static BillingStore currentStore
	{
		get { return PurchaseManager.currentStore; }
	}
}
