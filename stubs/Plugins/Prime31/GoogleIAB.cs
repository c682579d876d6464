// Stand-in for Prime31's Google Play in-app billing plugin (GoogleIAB, GoogleIABManager, IAP): answers unpaid; only a test's own call through GoogleIAB.testPurchaseAnswer makes a purchase succeed.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
	public enum GooglePurchaseState { Purchased, Canceled, Refunded }

	public class GooglePurchase
	{
		public string orderId;
		public string productId;
		public string developerPayload;
		public long purchaseTime;
		public GooglePurchaseState purchaseState;
		public string purchaseToken;
		public string signature;
		public string originalJson;
	}

	public class GoogleSkuInfo
	{
		public string title;
		public string description;
		public string productId;
	}

	public class IAPProduct
	{
		public string productId;
		public string title;
		public string price;
		public string description;
		public string currencyCode;
		public long priceAmountMicros;
	}

	public class GoogleIABManager : AbstractManager
	{
		public static event Action billingSupportedEvent;
		public static event Action<string> billingNotSupportedEvent;
		public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
		public static event Action<string> queryInventoryFailedEvent;
		public static event Action<GooglePurchase> purchaseSucceededEvent;
		public static event Action<string, int> purchaseFailedEvent;
		public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
		public static event Action<string> consumePurchaseFailedEvent;

		internal static void BillingSupported() { Later(() => { if (billingSupportedEvent != null) billingSupportedEvent(); }); }
		internal static void InventoryQueried(List<GooglePurchase> owned) { Later(() => { if (queryInventorySucceededEvent != null) queryInventorySucceededEvent(owned, new List<GoogleSkuInfo>()); }); }
		internal static void PurchaseSucceeded(GooglePurchase p) { Later(() => { if (purchaseSucceededEvent != null) purchaseSucceededEvent(p); }); }
		internal static void PurchaseFailed(string error, int response) { Later(() => { if (purchaseFailedEvent != null) purchaseFailedEvent(error, response); }); }
		internal static void ConsumeSucceeded(GooglePurchase p) { Later(() => { if (consumePurchaseSucceededEvent != null) consumePurchaseSucceededEvent(p); }); }
		internal static void ConsumeFailed(string error) { Later(() => { if (consumePurchaseFailedEvent != null) consumePurchaseFailedEvent(error); }); }
	}

	public static class GoogleIAB
	{
		/// <summary>Test hook: when set, answers a purchase (sku, payload) with a purchase; null (the default) cancels every purchase.</summary>
		internal static Func<string, string, GooglePurchase> testPurchaseAnswer;

		/// <summary>
		/// Ownership lives only in this static list for the life of the process; the Play store
		/// keeps purchases on the account, so here a restart forgets them all.
		/// </summary>
		static readonly List<GooglePurchase> owned = new List<GooglePurchase>();

		public static void enableLogging(bool shouldEnable) { }
		public static void setAutoVerifySignatures(bool shouldVerify) { }

		/// <summary>
		/// The public key is ignored and billing is always reported as supported; Prime31's
		/// GoogleIAB first binds to the Play billing service and can raise billingNotSupportedEvent
		/// instead.
		/// </summary>
		public static void init(string publicKey) { GoogleIABManager.BillingSupported(); }

		/// <summary>Owned, unconsumed purchases; the stand-in store knows no product details.</summary>
		public static void queryInventory(string[] skus) { GoogleIABManager.InventoryQueried(new List<GooglePurchase>(owned)); }

		public static void purchaseProduct(string sku) { purchaseProduct(sku, string.Empty); }

		public static void purchaseProduct(string sku, string developerPayload)
		{
			GooglePurchase p = testPurchaseAnswer == null ? null : testPurchaseAnswer(sku, developerPayload);
			if (p == null) { GoogleIABManager.PurchaseFailed("User canceled.", -1005); return; }
			owned.Add(p);
			GoogleIABManager.PurchaseSucceeded(p);
		}

		public static void consumeProduct(string sku)
		{
			GooglePurchase p = owned.Find(x => x.productId == sku);
			if (p == null) { GoogleIABManager.ConsumeFailed("Item not owned: " + sku); return; }
			owned.Remove(p);
			GoogleIABManager.ConsumeSucceeded(p);
		}
	}

	/// <summary>Prime31's cross-store IAP front; on this platform it goes to GoogleIAB.</summary>
	public static class IAP
	{
		public static void init(string androidPublicKey) { GoogleIAB.init(androidPublicKey); }

		/// <summary>The stand-in store lists no products, so the answer is an empty list.</summary>
		public static void requestProductData(string[] iosProductIdentifiers, string[] androidSkus, Action<List<IAPProduct>> completionHandler)
		{
			AbstractManager.Later(() => { if (completionHandler != null) completionHandler(new List<IAPProduct>()); });
		}
	}
}
