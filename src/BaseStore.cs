using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Platform billing store used by PurchaseManager: loads the products of the store, buys one and
/// hands bought products to PurchaseManager.ActivateProduct. It is usable once initialized.
/// </summary>
public abstract class BaseStore : MonoBehaviour
{
	protected BillingStore _storeType = BillingStore.NONE;
	protected bool _initialized;

	internal bool productsLoaded;
	internal bool requestedProducts;
	internal bool reloadInProgress;

	internal BillingStore StoreType
	{
		get { return _storeType; }
	}

	internal bool initialized
	{
		get { return _initialized; }
	}

	internal abstract void Init();
	internal abstract void DoEnable();
	internal abstract void DoDisable();
	internal abstract void CompareProductsFromBackend();
	internal abstract void RequestProductsFromStore(ref List<string> productIdentifiers);
	internal abstract void PurchaseProduct(string productID);

	/// <summary>
	/// After a restart the products are asked for again.
	/// </summary>
	internal virtual void OnRestart()
	{
		requestedProducts = false;
		reloadInProgress = false;
	}

	/// <summary>
	/// Takes away the "connecting to the store" dialog once the store has answered.
	/// </summary>
	protected void CloseConnectingDialog()
	{
		if (GUIManager.purchaseConnectingPanel != null)
		{
			Destroy(GUIManager.purchaseConnectingPanel.gameObject);
			GUIManager.purchaseConnectingPanel = null;
		}
	}

	internal virtual void OnDestroy()
	{
		requestedProducts = false;
		productsLoaded = false;
	}
}
