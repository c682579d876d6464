using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Common platform independent purchase interface.
/// </summary>
public class PurchaseManager : MonoBehaviour 
{
    #region Event Delegates
    internal static System.Action<PurchaseInformation> OnPurchaseSucceeded;
    #endregion

    public static PurchaseManager Instance { get { return s_Instance; } }
    private bool CreateSingleton()
    {
        if (s_Instance != null)
        {
            Destroy(gameObject);
            return false;
        }
        ToolKit.DontDestroyOnLoad(gameObject);
        s_Instance = this;
        return true;
    }
    static PurchaseManager s_Instance = null;

	internal static BillingStore currentStore { get { return store==null ? BillingStore.NONE : store.StoreType; } }
	internal static bool initialized {get{return store!=null && store.initialized;}}

    #region Protecteds and privates
    protected static Dictionary<string, string> ChestColdFusionBundles = new Dictionary<string, string>();
    protected static Dictionary<string, string> CardColdFusionBundles = new Dictionary<string, string>();
    protected static Dictionary<string, StoreInfo> productInfo = new Dictionary<string, StoreInfo>();

    internal static bool purchaseInProgress = false;

    public static float validateReceiptWait = 0f;
    public static bool validateReceiptInProgress = false;

    protected static BaseStore store = null;
    #endregion

    public struct StoreInfo
    {
        internal string title;
        internal string description;
    }

    #region MonoBehaviour methods
    void Awake()
    {
        if(!CreateSingleton()) return;
        Init();
    }

    //Re-initialized stuff in case we went through a restart
    internal void Init()
    {
        purchaseInProgress = false;

        validateReceiptInProgress = false;

        StopCoroutine(UpdateLoop());
        StartCoroutine(UpdateLoop());

        if (GUIManager.purchaseConnectingPanel != null)
        {
            Destroy(GUIManager.purchaseConnectingPanel.gameObject);
        }
    }

	void CreateStore()
	{
		if(store!=null) return;
		g_PurchaseDebugLog("Creating store");

        Debug.Log("Purchase: trying to create the store");
        store = gameObject.AddComponent<GoogleStore>();
        if(store != null)
        {
            store.Init();
        }
        else
        {
            g_PurchaseDebugLogError("ERROR NO IAP STORE");
        }

        g_PurchaseDebugLog("Current store type: " + currentStore);
    }

    void OnEnable()
    {
        if(store!=null)store.DoEnable();
    }
    void OnDisable()
    {
        if(store!=null)store.DoDisable();
    }

    internal void OnRestart()
    {
        if(store!=null)store.OnRestart();
    }
    void OnDestroy()
    {
        if (s_Instance == this)
        {
            StopCoroutine(UpdateLoop());
            if (store != null)
			{
				Destroy(store);
            }
            validateReceiptInProgress = false;
        }
    }
    #endregion

    internal void SetProductInfo(string productID, string productTitle, string productDecription)
    {
        StoreInfo info;
        info.title = productTitle;
        info.description = productDecription;

        if (productInfo.ContainsKey(productID))
        {
            productInfo[productID] = info;
        }
        else
        {
            productInfo.Add(productID, info);
        }
    }

    internal void ClearProductInfo()
    {
        if (productInfo != null)
        {
            productInfo.Clear();
        }
    }

    internal StoreInfo GetProductInfo(string productID)
    {
        if (productInfo.ContainsKey(productID))
        {
            return productInfo[productID];
        }

        return new StoreInfo();
    }

    #region Updaters
    IEnumerator UpdateLoop()
    {
        while(true)
        {
            yield return Yielders.Get(1.0f);
            if (GameManager.Instance != null && GameManager.Instance.StoreDataReceived)
            {
                if (store == null)
                {
					CreateStore();
                }
                if(store!=null)
                {
                    if (!store.requestedProducts)
                    {
                        RequestProducts();
                    }
                    if (!store.productsLoaded && !store.reloadInProgress && NetworkManager.Instance != null && NetworkManager.Instance.HasInternetConnection())
                    {
                        ReloadStoreKit();
                    }
                    store.CompareProductsFromBackend();
                }
            }
        }
    }

    internal void ReloadStoreKit()
    {
        if (store != null)
        {
            store.reloadInProgress = true;
            RequestProducts();
        }
    }

    #endregion

    #region RequestProducts
    void RequestProducts()
    {
        if(store==null)
        {
            return;
        }
        if(GameManager.Instance==null)
        {
            return;
        }
        if(!GameManager.Instance.StoreDataReceived)
        {
             return;
        }

        if (store.requestedProducts)
        {
            return;
        }

        g_PurchaseDebugLog("RequestProducts()");
        List<StoreData> storeDatas;
        if(GameManager.Instance.StoreDatas.TryGetValue(StoreCategory.PREMIUM_CURRENCY, out storeDatas))
        {
            g_PurchaseDebugLog("RequestProducts count: " + storeDatas.Count);
            ChestColdFusionBundles.Clear();
            CardColdFusionBundles.Clear();
            List<string> productIDs = new List<string>();
            for (int ii = 0; ii < storeDatas.Count; ++ii)
            {
                productIDs.Add(storeDatas[ii].productId);

                if (!string.IsNullOrEmpty(storeDatas[ii].chest))
                {
                    ChestColdFusionBundles.Add(storeDatas[ii].productId, storeDatas[ii].chest);
                }

                if (!string.IsNullOrEmpty(storeDatas[ii].card))
                {
                    CardColdFusionBundles.Add(storeDatas[ii].productId, storeDatas[ii].card);
                }
            }
            store.RequestProductsFromStore(ref productIDs);

            if(Config.currentStore != BillingStore.Google_Play_Store){
                store.requestedProducts = true;
            }
        }
    }
    #endregion

    #region PurhcaseProcessing
    internal void PurchaseProduct(string productId)
    {
        if (purchaseInProgress)
        {
            g_PurchaseDebugLog("Can't purchase " + productId + " at this time, purchase already in progress.");
            GUIManager.Instance.ShowOkDialog(Language.Get("PURCHASE_FAILED_TITLE", "Store"), "#NG3101" , Language.Get("PURCHASE_BUTTON", "Store"), null, null, 4);
            return;
        }

        if (!initialized)
		{
			g_PurchaseDebugLogError("purchasemanager not initialized");
			GUIManager.Instance.ShowOkDialog (Language.Get ("PURCHASE_FAILED_TITLE", "Store"), "#NG3102", Language.Get ("PURCHASE_BUTTON", "Store"), null, null, 4);
			return;
		}

		purchaseInProgress = true;
        g_PurchaseDebugLog("purchasing " + productId);

        if (GUIManager.Instance != null)
        {
            if (GUIManager.purchaseConnectingPanel == null) GUIManager.Instance.ShowPurchaseConnectingDialog();

            if (store != null)
            {
                store.PurchaseProduct(productId);
            }
            else
            {
                GUIManager.Instance.ShowOkDialog(Language.Get("PURCHASE_FAILED_TITLE", "Store"), "#NG3103", Language.Get("PURCHASE_BUTTON", "Store"), null, null, 4);
            }
        }
    }

	/// <summary>
	/// Resumes the restart.
	/// </summary>
	internal static void ResumeRestart()
	{
		purchaseInProgress = false;
		g_PurchaseDebugLog("ResumeRestart callback");
	}

	internal static void ResumeRestart(PurchaseResultsDialog result)
	{
		g_PurchaseDebugLog("ResumeRestart callback BEGIN");
		purchaseInProgress = false;

		g_PurchaseDebugLog("ResumeRestart callback END");

	}

	internal static void ResumeRestart(OkDialog result)
	{
		purchaseInProgress = false;
		g_PurchaseDebugLog("ResumeRestart callback");
	}

    internal void ActivateProduct(string productId, bool SF = false)
    {
        g_PurchaseDebugLog(".ActivateProduct() " + productId);
        bool purchaseSuccessful = false;
        bool chestDialogWillShow = false;

        //iterate the list of bundles
        List<StoreData> storeDatas = new List<StoreData>();
        if (GameManager.Instance != null && GameManager.Instance.StoreDatas.TryGetValue(StoreCategory.PREMIUM_CURRENCY, out storeDatas))
        {
            foreach (StoreData storeData in storeDatas)
            {
                if (productId == storeData.productId)
                {
                    if (storeData.offer == true)
                    {
                        g_PurchaseDebugLog("Offer product");
                        OffersManager.onOfferPurchased.Invoke(storeData);

                        purchaseSuccessful = true;
                    } else if (storeData.yieldType == InGameCurrency.SKULLS)
                    {
                        g_PurchaseDebugLog("purchased " + productId + " : " + storeData.yield + " skulls");

                        var yieldedCurrency = new StoreData();
                        yieldedCurrency.productId = storeData.productId;
                        yieldedCurrency.currency = storeData.currency;

                        yieldedCurrency.price = storeData.price;
                        yieldedCurrency.formattedPrice = storeData.formattedPrice;
                        yieldedCurrency.dollarPrice = storeData.dollarPrice;

                        yieldedCurrency.yieldType = storeData.yieldType;
                        yieldedCurrency.yield = storeData.yield;

                        yieldedCurrency.localizationKey = storeData.localizationKey;
                        yieldedCurrency.priority = storeData.priority;

                        yieldedCurrency.currencyCode = storeData.currencyCode;
                        yieldedCurrency.showInStore = storeData.showInStore;
                        yieldedCurrency.fuseboxxKey = storeData.fuseboxxKey;

                        yieldedCurrency.duration = storeData.duration;
                        yieldedCurrency.offer = storeData.offer;

                        if (SF == true)
                        {
                            if (GameManager.Instance != null)
                            {
                                GameManager.Instance.SamsungFreeUsed = true;
                            }

                            if (BuildingMenu.OnPurchaseMenuRefresh != null)
                            {
                                BuildingMenu.OnPurchaseMenuRefresh();
                            }
                        }


                        string chestID = string.Empty;
                        string cardID = string.Empty;
                        //If we do find a chestID we give a chest and skull, else just a skull (Default behavior)
                        if (ChestColdFusionBundles.TryGetValue(productId, out chestID))
                        {
                            GiveChest(chestID, storeData.yield);
                            chestDialogWillShow = true;
                            purchaseInProgress = false; //Set the flag here itself, since we would have completed the purchase inclusive of adding the skulls and more importantly skip the Result dialog.
                        }
                        else if (CardColdFusionBundles.TryGetValue(productId, out cardID))
                        {
                            GiveCard(cardID, storeData.yield);
                            chestDialogWillShow = true;
                            purchaseInProgress = false;
                        }

                        AddSkulls(storeData.yield);

                        purchaseSuccessful = true;
                    } else
                    {
                        g_PurchaseDebugLog("yieldType is not skulls, ignoring. id: " + productId + " yield: " + storeData.yield);
                    }
                }
            }
        }

        //destroy the connecting dialog.
        if (GUIManager.purchaseConnectingPanel != null)
        {
            Destroy(GUIManager.purchaseConnectingPanel.gameObject);
        }

        if (GUIManager.Instance != null && !chestDialogWillShow)
        {
            //show good or bad purchase.
            GUIManager.Instance.ShowPurchaseResults(purchaseSuccessful, new System.Action<PurchaseResultsDialog>(ResumeRestart));
        }
    }

    void AddSkulls(int amount)
    {
        if (GameManager.Instance != null)
        {
            GameManager.Instance.Skulls += amount;
        }
    }

    protected void GiveChest(string chestID, int ColdFusionAmount)
    {
        if (!string.IsNullOrEmpty(chestID))
        {
            MissionManager.Instance.ChestPurchased(chestID);
            ChestManager.FindChest(chestID, ColdFusionAmount);
        }
        else
        {
            Debug.LogError("ChestID was null");
        }
    }

    protected void GiveCard(string cardID, int ColdFusionAmount)
    {
        if (!string.IsNullOrEmpty(cardID))
        {
            ChestManager.GiveCard(cardID, 1, ColdFusionAmount);
        }
        else
        {
            Debug.LogError("CardID was null");
        }
    }

    internal StoreData GetStoreDataForProduct(string productId)
    {
        List<StoreData> storeData = new List<StoreData>();

        if (GameManager.Instance != null && GameManager.Instance.StoreDatas.TryGetValue(StoreCategory.PREMIUM_CURRENCY, out storeData))
        {
            foreach (StoreData store in storeData)
            {
                if (productId == store.productId)
                {
                    return store;
                }
            }
        }

        return null;
    }
    #endregion

    #region Logging
    static void g_PurchaseDebugLog(string msg)
    {
        #if cm_DebugBuild
        Debug.Log("PrursasePrototype: " + Time.realtimeSinceStartup + " :: " + msg);
        #endif
    }
    static void g_PurchaseDebugLogError(string msg)
    {
        #if cm_DebugBuild
        Debug.LogError("PurhcasePrototype: " + Time.realtimeSinceStartup + " :: " + msg);
        #endif
    }
    #endregion
}
