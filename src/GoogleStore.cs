using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Prime31;
using Scaleform;
#if !UNITY_IPHONE
using ICSharpCode.SharpZipLib.Zip;
#endif

public class GoogleStore : BaseStore
{
    private GooglePurchase pendingTransaction;

    private bool requestingPurge;
    private int purgeRequestCount;

    protected bool transactionConsumed;
    protected bool receiptValidated;
    protected bool receiptValid;
    protected string transactionConsumeError = string.Empty;

    private bool ItemsReportedToFuse;

    private bool backendProductsCompared;
    private bool billingSupported;


    private bool callbacksAdded;
    #region Products
    private Dictionary<string, IAPProduct> storeProducts = new Dictionary<string, IAPProduct>();
    private Dictionary<string, int> skullAmount = new Dictionary<string, int>();

    /// <summary> Stores products in IOS format </summary>
    private List<string> iOS_SKUs = new List<string>() { "com.lk.jalrotia.20000", "com.lk.jalrotia.20010", "com.lk.jalrotia.20020", "com.lk.jalrotia.20030", "com.lk.jalrotia.20040", "com.lk.jalrotia.20050", "com.lk.jalrotia.30000", "com.lk.jalrotia.30010", "com.lk.jalrotia.30020", "com.lk.jalrotia.40000", "com.lk.jalrotia.40010", "com.lk.jalrotia.40020", "com.lk.jalrotia.50000", "com.lk.jalrotia.50010", "com.lk.jalrotia.50020", "com.lk.jalrotia.60000", "com.lk.jalrotia.60010", "com.lk.jalrotia.60020", "com.lk.jalrotia.70000", "com.lk.jalrotia.70010", "com.lk.jalrotia.70020", "com.lk.jalrotia.70030", "com.lk.jalrotia.70040", "com.lk.jalrotia.70050", "com.lk.jalrotia.70060", "com.lk.jalrotia.80000" };
    private List<string> google_SKUs = new List<string>();

    private List<string> RI_Release_SKUs = new List<string>() { "com.lk.jalrotia.20000", "com.lk.jalrotia.20010", "com.lk.jalrotia.20020", "com.lk.jalrotia.20030", "com.lk.jalrotia.20040", "com.lk.jalrotia.20050", "com.lk.jalrotia.30000", "com.lk.jalrotia.30010", "com.lk.jalrotia.30020", "com.lk.jalrotia.40000", "com.lk.jalrotia.40010", "com.lk.jalrotia.40020", "com.lk.jalrotia.50000", "com.lk.jalrotia.50010", "com.lk.jalrotia.50020", "com.lk.jalrotia.60000", "com.lk.jalrotia.60010", "com.lk.jalrotia.60020", "com.lk.jalrotia.70000", "com.lk.jalrotia.70010", "com.lk.jalrotia.70020", "com.lk.jalrotia.70030", "com.lk.jalrotia.70040", "com.lk.jalrotia.70050", "com.lk.jalrotia.70060", "com.lk.jalrotia.80000" };

    #endregion

    #region const
    private static string googlePublicKey = string.Empty;
    #endregion

    private void Awake()
    {
        _storeType = BillingStore.Google_Play_Store;
    }
    internal override void Init()
    {
        AddCallbacks();
        Prime31.GoogleIAB.enableLogging(false);
        string bundleID = Application.bundleIdentifier;

        if(bundleID == "com.lk.jalrotia")
        {
            googlePublicKey ="YOUR_GOOGLE_PLAY_LICENSE_KEY";
            google_SKUs = RI_Release_SKUs;
        }
        else
        {
            googlePublicKey = string.Empty;
            Debug.LogError("IAP: Google IAP disabled! WRONG BUNDLE ID!");
            return;
        }

        _initialized = false;
        productsLoaded = false;
        requestedProducts = false;
        reloadInProgress = false;
        billingSupported = false;

        requestingPurge = false;
        purgeRequestCount = 0;

        receiptValidated = false;
        receiptValid = false;

        transactionConsumed = false;
        transactionConsumeError = string.Empty;

        Prime31.IAP.init(googlePublicKey);
        GoogleIAB.setAutoVerifySignatures(true);
    }
    internal override void DoEnable()
    {
    }

    internal override void DoDisable()
    {
    }

    internal override void OnDestroy()
    {
        base.OnDestroy();

        RemoveCallbacks();

        _initialized = false;
    }

    internal override void CompareProductsFromBackend()
    {
        if (requestingPurge)
        {
            return;
        }

        if (pendingTransaction != null)
        {
            if (transactionConsumed || transactionConsumeError.Length > 0)
            {
                if (receiptValidated)
                {
                    GiveProduct();
                }
            }
        }

        if (billingSupported && productsLoaded && !backendProductsCompared)
        {
            if (GameManager.Instance.StoreDataReceived)
            {
                CompareProducts();
            }
        }
        else if (!_initialized && billingSupported && backendProductsCompared && productsLoaded)
        {
            _initialized = true;
        }
    }

    internal override void RequestProductsFromStore(ref List<string> productIdentifiers)
    {
        if (requestingPurge || requestedProducts)
        {
            return;
        }
        if (!billingSupported)
        {
            return;
        }
        
        if (billingSupported && !requestedProducts)
        {
            Prime31.IAP.requestProductData(null,google_SKUs.ToArray(),OnProductsReceivedFromStore);
            requestedProducts = true;
        }
        reloadInProgress = false;
    }


    internal override void PurchaseProduct(string productID)
    {
        if(requestingPurge)
        {
            return;
        }

        if (_initialized)
        {
            StopCoroutine(buy(productID));
            StartCoroutine(buy(productID));
        }

        else
        {
            string message = Language.Get("PURCHASE_FAILED_MESSAGE", "Store");
            CloseConnectingDialog();
            GUIManager.Instance.ShowOkDialog(Language.Get("PURCHASE_FAILED_TITLE", "Store"), message, Language.Get("PURCHASE_BUTTON", "Store"),PurchaseManager.ResumeRestart,PurchaseManager.ResumeRestart);

            return;
        }
    }


    IEnumerator buy(string product)
    {
        string iapItem = product;
        iapItem = GetGoogleSKU(iapItem);

        if (billingSupported)
        {
            if (Config.testBuild == true)
            {
                GoogleIAB.purchaseProduct(iapItem, "Test");
            }
            else
            {
                GoogleIAB.purchaseProduct(iapItem);
            }
        }
        yield return null;
    }


    #region ChecksFromBackend
    private void CompareProducts()
    {
        // Updating skull amounts for update correct
        skullAmount = new Dictionary<string, int>();

        List<StoreData> list = new List<StoreData>();
        if ((GameManager.Instance != null) && GameManager.Instance.StoreDatas.TryGetValue(StoreCategory.PREMIUM_CURRENCY, out list))
        {
            if (storeProducts.Count > 0)
            {
                foreach (StoreData data in list)
                {
                    data.showInStore = false;
                }
            }

            IAPProduct iapsku = null;
            skullAmount.Clear();
            for (int i = 0; i < iOS_SKUs.Count; i++)
            {
                if(storeProducts.TryGetValue(iOS_SKUs[i], out iapsku))
                {
                    foreach (StoreData data in list)
                    {
                        if (iOS_SKUs[i] == data.productId)
                        {
                            data.price = (float)iapsku.priceAmountMicros / 1000000;
                            data.formattedPrice = iapsku.price;
                            data.currencyCode = iapsku.currencyCode;
                            data.showInStore = !data.offer;
                            if (!string.IsNullOrEmpty(data.fuseboxxKey))
                            {
                                bool fuseBoxValue = false;
                                if(LocalGame.HasGameParameter(data.fuseboxxKey))
                                {
                                    fuseBoxValue = LocalGame.GetGameParameterValue(data.fuseboxxKey).b;
                                }
                                data.showInStore = fuseBoxValue;
                            }
                            skullAmount.Add(iOS_SKUs[i], data.yield);
                        }
                    }
                }
                
            }

            backendProductsCompared = true;
        }
    }

    private void Purchase(GooglePurchase purchase)
    {
        string receipt = string.Empty;
        if(string.IsNullOrEmpty(purchase.purchaseToken))
        {
            CloseConnectingDialog();
            GUIManager.Instance.ShowOkDialog(Language.Get("PURCHASE_FAILED_TITLE", "Store"), "#NG3002", Language.Get("PURCHASE_BUTTON", "Store"), PurchaseManager.ResumeRestart, PurchaseManager.ResumeRestart);
            return;
        }
        pendingTransaction = purchase;
        
        receipt = purchase.originalJson;
        if (!StringExtensions.IsBase64String(receipt))
        {
            byte[] tempData = System.Text.Encoding.UTF8.GetBytes(receipt);
            receipt = System.Convert.ToBase64String(tempData);
        }

        string iOS_SKU = GetIOSSKU(purchase.productId);

        if (NetworkManager.Instance != null)
        {
            NetworkManager.Instance.SecureRequest(new ValidateReceiptRequest(GameManager.Instance.PlayerId, new Hashtable {
				{ "receipt", purchase.purchaseToken },
				{ "productid",  purchase.productId},
                { "iapid",iOS_SKU},
				{ "purchaseid", purchase.purchaseToken },
				{ "store", (int)_storeType }
			}, OnReceiptValidated));
        }
    }
    

    private void OnReceiptValidated(string data)
    {
        if (this == null)
        {
            return;
        }

        receiptValid = false;
        if (string.IsNullOrEmpty(data))
        {
            receiptValidated = true;
            return;
        }

        JALROTIA_JSONObject response = new JALROTIA_JSONObject(data, -2, false, false);

        if (response == null)
        {
            receiptValidated = true;
            return;
        }

        bool valid = response.HasField("valid") && response["valid"].b;
        string orderId = !response.HasField("productid") ? string.Empty : response["productid"].str;
        string message = !response.HasField("message") ? string.Empty : response["message"].str;

        receiptValid = valid;
        if (!receiptValid)
        {
            transactionConsumeError = "#NG3001";
        }
        else
        {
            GoogleIAB.consumeProduct(pendingTransaction.productId);
        }

        receiptValidated = true;
    }

    private void GiveProduct()
    {
        CloseConnectingDialog();
        bool productGiven = false;
        if (receiptValid && transactionConsumeError.Length == 0)
        {
            productGiven = true;
            string iOS_Product = GetIOSSKU(pendingTransaction.productId);
            if (PurchaseManager.Instance != null)
            {
                PurchaseManager.Instance.ActivateProduct(iOS_Product, false);
            }
        }
        else
        {
            GUIManager.Instance.ShowOkDialog(Language.Get("PURCHASE_FAILED_TITLE", "Store"), transactionConsumeError, Language.Get("PURCHASE_BUTTON", "Store"), PurchaseManager.ResumeRestart, PurchaseManager.ResumeRestart);
        }
        receiptValidated = false;
        receiptValid = false;
        transactionConsumed = false;
        transactionConsumeError = string.Empty;

        ReportEvents(productGiven);
    }

    private void QueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skuInfos)
    {
        if (requestingPurge)
        {
            bool requestingSkus = false;
            purgeRequestCount = 0;

            foreach (GooglePurchase purchase in purchases)
            {
                requestingSkus = true;
                GoogleIAB.consumeProduct(purchase.productId);
                purgeRequestCount++;
            }
            if (!requestingSkus)
            {
                requestingPurge = false;
                purgeRequestCount = 0;
            }
        }

        if (PurchaseManager.Instance != null)
        {
            PurchaseManager.Instance.ClearProductInfo();
        }

        foreach (GoogleSkuInfo sku in skuInfos)
        {
            if (sku == null)
            {
                continue;
            }
            if (PurchaseManager.Instance != null)
            {
                PurchaseManager.Instance.SetProductInfo(GetIOSSKU(sku.productId), sku.title, sku.description);
            }
           
        }

    }

    private void QueryInventoryFailedEvent(string error)
    {
        CloseConnectingDialog();
        if (requestingPurge)
        {
            requestingPurge = false;
            return;
        }
    }

    private void ProductConsumeSuccess(GooglePurchase purchaseData)
    {
        if(requestingPurge)
        {
            purgeRequestCount--;
            if (purgeRequestCount <= 0)
            {
                requestingPurge = false;
                purgeRequestCount = 0;
            }
            return;
        }
        if (pendingTransaction == null)
        {
            CloseConnectingDialog();
            receiptValidated = false;
            receiptValid = false;
            transactionConsumed = false;
            transactionConsumeError = string.Empty;

            GUIManager.Instance.ShowOkDialog(Language.Get("PURCHASE_FAILED_TITLE", "Store"), "#NG3003", Language.Get("PURCHASE_BUTTON", "Store"),null,null);
            return;
        }
        transactionConsumed = true;
        transactionConsumeError = string.Empty;
    }

    private void ProductConsumeDenied(string error)
    {
        CloseConnectingDialog();

        if (requestingPurge)
        {
            purgeRequestCount--;
            if (purgeRequestCount <= 0)
            {
                requestingPurge = false;
                purgeRequestCount = 0;
            }
            return;
        }

        transactionConsumed = true;
        transactionConsumeError = error;
        if (transactionConsumeError.Length == 0)
        {
            transactionConsumeError = Language.Get("ERROR_FAIL", "Errors").Replace("{X}", string.Empty);
        }
    }


    private void ReportEvents(bool success)
    {
        if (pendingTransaction != null)
        {
            string iOS_Product = GetIOSSKU(pendingTransaction.productId);

            IAPProduct product;
            double price = 0;
            string currency = string.Empty;

            int skullCount = 0;

            if (storeProducts.TryGetValue(iOS_Product, out product))
            {
                price = ((double)product.priceAmountMicros) / 1e6;
                currency = product.currencyCode;
                skullAmount.TryGetValue(iOS_Product, out skullCount);
            }
            

            if (EventManager.Instance != null && product != null)
            {
                IAPTransaction transaction = new IAPTransaction(pendingTransaction, product, skullCount);
                EventManager.Instance.AddIAPEvent(PirateEventCreator.InAppPurchaseAndroid(transaction, success));

                if (success)
                {
                    PirateEventCreator.InAppTransactionGoogleDDNA(transaction);
                }
            }

            if (success && PurchaseManager.OnPurchaseSucceeded != null)
            {
                StoreData item = PurchaseManager.Instance.GetStoreDataForProduct(iOS_Product);
                PurchaseManager.OnPurchaseSucceeded(new PurchaseInformation(pendingTransaction.productId, price, currency, item == null ? 0 : item.dollarPrice));
            }

            pendingTransaction = null;
        }
    }

    #endregion
    #region Utilities
    private string GetGoogleSKU(string iOS_SKU)
    {
        for(int i = 0; i < iOS_SKUs.Count;i++)
        {
            if(iOS_SKUs[i] == iOS_SKU)
            {
                return google_SKUs[i];
            }
        }
        return string.Empty;
    }

    private string GetIOSSKU(string google_SKU)
    {
        for (int i = 0; i < google_SKUs.Count; i++)
        {
            if (google_SKUs[i] == google_SKU)
            {
                return iOS_SKUs[i];
            }
        }
        return string.Empty;
    }
    #endregion
    #region Callbacks
    void AddCallbacks()
    {
        if (!callbacksAdded)
        {
            // Listens to all the IabHelper events
            GoogleIABManager.billingSupportedEvent += BillingSupportedEvent;
            GoogleIABManager.billingNotSupportedEvent += BillingNotSupportedEvent;
            GoogleIABManager.queryInventorySucceededEvent += QueryInventorySucceeded;
            GoogleIABManager.queryInventoryFailedEvent += QueryInventoryFailedEvent;
            GoogleIABManager.purchaseSucceededEvent += OnPaymentSuccess;
            GoogleIABManager.purchaseFailedEvent += OnPaymentFailure;
            GoogleIABManager.consumePurchaseSucceededEvent += ProductConsumeSuccess;
            GoogleIABManager.consumePurchaseFailedEvent += ProductConsumeDenied;
            
            callbacksAdded = true;
        }
    }

    void RemoveCallbacks()
    {
        if (callbacksAdded)
        {
            GoogleIABManager.billingSupportedEvent -= BillingSupportedEvent;
            GoogleIABManager.billingNotSupportedEvent -= BillingNotSupportedEvent;
            GoogleIABManager.queryInventorySucceededEvent -= QueryInventorySucceeded;
            GoogleIABManager.queryInventoryFailedEvent -= QueryInventoryFailedEvent;
            GoogleIABManager.purchaseSucceededEvent -= OnPaymentSuccess;
            GoogleIABManager.purchaseFailedEvent -= OnPaymentFailure;
            GoogleIABManager.consumePurchaseSucceededEvent -= ProductConsumeSuccess;
            GoogleIABManager.consumePurchaseFailedEvent -= ProductConsumeDenied;
            
            callbacksAdded = false;
        }
    }

    private void OnProductsReceivedFromStore(List<IAPProduct> data)
    {
        if (this == null)
        {
            return;
        }

        if (!requestedProducts)
        {
            return;
        }

        // Don't repeat
        if (productsLoaded && storeProducts.Count > 0)
        {
            return;
        }

        IAPProduct temporaryProductPointer = null;

        if (storeProducts.Count > 0)
        {
            storeProducts.Clear();
        }
        string iOS_Product = string.Empty;
        
        int amount = data == null ? 0 : data.Count;
        
        for (int i = 0; i < amount; i++)
        {
            temporaryProductPointer = data[i];

            if (temporaryProductPointer == null)
            {
                continue;
            }

            iOS_Product = GetIOSSKU(temporaryProductPointer.productId);

            if (!string.IsNullOrEmpty(iOS_Product))
            {
                storeProducts.Add(iOS_Product, temporaryProductPointer);
            }
        }

        productsLoaded = true;
    }


    private void OnPaymentSuccess(GooglePurchase purchase)
    {
        if (this == null || purchase == null)
        {
            return;
        }
        Purchase(purchase);
    }


    private void OnPaymentFailure(string error, int errorID)
    {
        if (this == null || string.IsNullOrEmpty(error))
        {
            return;
        }
        CloseConnectingDialog();

        string message = Language.Get("ERROR_FAIL", "Errors").Replace("{X}", errorID + " " + error);
        GUIManager.Instance.ShowOkDialog(Language.Get("PURCHASE_FAILED_TITLE", "Store"), message, Language.Get("PURCHASE_BUTTON", "Store"), PurchaseManager.ResumeRestart, PurchaseManager.ResumeRestart);
    }

    private void BillingSupportedEvent()
    {
        if (this == null)
        {
            return;
        }
        requestingPurge = true;
        billingSupported = true;

        backendProductsCompared = false;
        requestedProducts = false;

        GoogleIAB.queryInventory(google_SKUs.ToArray());
    }


    private void BillingNotSupportedEvent(string error)
    {
        if (this == null || string.IsNullOrEmpty(error))
        {
            return;
        }
        billingSupported = false;
    } 
    #endregion
}
