/*
 * Android purchase manager built on the GoogleIAB plugin. Startup initialises billing with the
 * app's public key, and the plugin answers with events this class subscribes to in OnEnable;
 * billingSupportedEvent triggers the first catalogue refresh. CheckPurchaseIdentifiers matches
 * store items to queried SKUs and copies their prices. When prices are still missing it asks the
 * plugin for inventory, and each successful query re-enters CheckPurchaseIdentifiers until all
 * prices are known or the attempt budget runs out. Completed purchases are sent to the game
 * service for verification with their signature and then consumed. Owned purchases found by a
 * query wait for CheckUnconsumedPurchases.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using UnityEngine;

[AddComponentMenu("Tyrant/Managers/IAP Droid Manager")]
public class IAPDroidManager : IAPManager, IPurchaseManager
{
    public bool CanMakePayments { get { return true; } }

    /// <summary>
    /// Inventory queries still allowed in the current refresh; RefreshItems resets it to 2.
    /// </summary>
    private int queryAttempts;

    /// <summary>
    /// SKU details from the last successful inventory query. Null before any query and after
    /// billing is reported unsupported.
    /// </summary>
    private List<GoogleSkuInfo> _products;

    /// <summary>
    /// Owned purchases from the last inventory query, held until CheckUnconsumedPurchases verifies
    /// and consumes them.
    /// </summary>
    private List<GooglePurchase> purchases;

    // The only known cause of this error type is configuration issues or android bugs. As such we can
    // safely assume that we will already have the data we need and can grant the purchase (since its
    // just telling us that its already owned)
    private const string TASK_AFFINITY_ERROR = "Null data in IAB result (response: -1002:Bad response received)";

    #region GameManager Overrides
    public override void Startup()
    {
        Debug.Log("Google IAB starting...");
        // Plugin logging follows the app's dev-mode flag.
        GoogleIAB.enableLogging(AppInfo.DevMode);
        GoogleIAB.init(AppInfo.IAPAndroidPublicKey);

        Debug.Log("Google IAB started");

        _isTransactionPending = false;
        _status = TManagerStatus.Started;
    }

    public override void Shutdown()
    {
        Debug.Log("Google IAB shutting down...");
        // Releases the billing service connection that init established.
        GoogleIAB.unbindService();

        Debug.Log("Google IAB shutdown...");
        _status = TManagerStatus.Shutdown;
    }
    #endregion

    #region Public Methods
    //-------------------
    // Public Methods
    //--------------

    public void RefreshItems()
    {
        this.queryAttempts = 2;
        this.CheckPurchaseIdentifiers();
    }
    #endregion

    protected override void CheckPurchaseIdentifiers()
    {
        if (_status != TManagerStatus.Started)
        {
            Debug.LogWarning("iap manager not started");
            return;
        }

        this._purchaseItems = new List<ServiceStoreItemData>();

        bool must_query = false;

        //gather identifiers
        List<ServiceStoreItemData> all = Managers.Store.GetAllItems();
        foreach (ServiceStoreItemData item in all)
        {
            if (!String.IsNullOrEmpty(item.ProductID))
            {
                this._purchaseItems.Add(item);

                // Prices can be mapped only after a query has filled _products. Any item without a
                // matching SKU forces another query.
                GoogleSkuInfo match = null;
                if (this._products != null)
                {
                    match = this._products.Find(s => s.productId == item.ProductID);
                }

                if (match != null)
                {
                    Debug.Log("mapping identifier: " + item.ProductID);
                    item.PurchasePrice = match.price;
                }
                else
                {
                    must_query = true;
                }
            }
        }

        Debug.Log("total purchase identifiers received: " + this._purchaseItems.Count);

        // Trace: RefreshItems sets 2, and this first call leaves 1 and queries if prices are
        // missing. The query result calls back here, leaving 0, and may query again. The third
        // call leaves -1 and broadcasts regardless, so at most two queries run per refresh.
        this.queryAttempts--;

        if (must_query == false || this.queryAttempts < 0)
        {
            if (this._purchaseItems.Count > 0)
            {
                Messenger.Broadcast("IAP_ITEMS_UPDATED");
            }
            return;
        }

        // The query lists every purchasable product ID, not just the unmatched ones.
        string[] identifiers = new string[this._purchaseItems.Count];
        int i = 0;
        foreach (ServiceStoreItemData item in this._purchaseItems)
        {
            identifiers[i] = item.ProductID;
            i++;
        }

        Debug.Log("querying google play inventory for identifiers");
        GoogleIAB.queryInventory(identifiers);
    }

    /// <summary>
    /// Purchase an item of the specified identifier.
    /// </summary>
    /// <param name="identifier">Identifier.</param>
    public void Purchase(string identifier)
    {
        // Purchasing is refused until an inventory query has returned at least one SKU.
        if (this._products != null && this._products.Count > 0)
        {
            Debug.Log("preparing to purchase product: " + identifier);

            // The pending flag stays set until the plugin reports success or failure.
            this._isTransactionPending = true;
            GoogleIAB.purchaseProduct(identifier);

            Managers.Analytics.StartSale(identifier, 1);
        }
        else
        {
            Messenger<string>.Broadcast("IAP_PURCHASE_FAILED", "No products found.");
        }
    }

    protected override void VerifyPurchase(string platform, string receiptData)
    {
        Debug.LogError("Wrong verification for this platform");
    }
    protected override void VerifyPurchase(string platform, string receiptData, string signature)
    {
        StartCoroutine(GameManager.Service.VerifyPurchase(platform, receiptData, signature, OnReceiptVerified));
    }

    private void OnEnable()
    {
        // Subscriptions follow the component's enabled state, so plugin events are handled only
        // while this manager is enabled; OnDisable removes the same nine handlers.
        GoogleIABManager.billingSupportedEvent += billingSupportedEvent;
        GoogleIABManager.billingNotSupportedEvent += billingNotSupportedEvent;
        GoogleIABManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
        GoogleIABManager.queryInventoryFailedEvent += queryInventoryFailedEvent;
        GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += purchaseCompleteAwaitingVerificationEvent;
        GoogleIABManager.purchaseSucceededEvent += purchaseSucceededEvent;
        GoogleIABManager.purchaseFailedEvent += purchaseFailedEvent;
        GoogleIABManager.consumePurchaseSucceededEvent += consumePurchaseSucceededEvent;
        GoogleIABManager.consumePurchaseFailedEvent += consumePurchaseFailedEvent;
    }


    private void OnDisable()
    {
        // Remove all event handlers
        GoogleIABManager.billingSupportedEvent -= billingSupportedEvent;
        GoogleIABManager.billingNotSupportedEvent -= billingNotSupportedEvent;
        GoogleIABManager.queryInventorySucceededEvent -= queryInventorySucceededEvent;
        GoogleIABManager.queryInventoryFailedEvent -= queryInventoryFailedEvent;
        GoogleIABManager.purchaseCompleteAwaitingVerificationEvent -= purchaseCompleteAwaitingVerificationEvent;
        GoogleIABManager.purchaseSucceededEvent -= purchaseSucceededEvent;
        GoogleIABManager.purchaseFailedEvent -= purchaseFailedEvent;
        GoogleIABManager.consumePurchaseSucceededEvent -= consumePurchaseSucceededEvent;
        GoogleIABManager.consumePurchaseFailedEvent -= consumePurchaseFailedEvent;
    }

    void billingSupportedEvent()
    {
        Debug.Log("billingSupportedEvent");

        // Once billing is confirmed, the catalogue refresh starts and listeners are told IAP is
        // ready.
        this.RefreshItems();

        Messenger.Broadcast("IAP_INITIALIZED");
    }

    void billingNotSupportedEvent(string error)
    {
        Debug.Log("billingNotSupportedEvent: " + error);
        this._products = null;
    }

    public override void CheckUnconsumedPurchases()
    {
        Debug.Log("Android queryInventorySucceededEvent StoreManager.Status=" + Managers.Store.Status);
        if (this.purchases != null && this.purchases.Count > 0)
        {
            Debug.Log("sku's to consume found");
            // Each owned purchase is sent for verification and its product ID collected, then all
            // are consumed in one call. The list is cleared afterwards so the same purchases are
            // not processed twice.
            string[] identifiers = new string[this.purchases.Count];
            int i = 0;
            foreach (GooglePurchase purchase in this.purchases)
            {
                Debug.Log("consuming sku: " + purchase.productId);
                identifiers[i] = purchase.productId;

                VerifyPurchase("Droid", purchase.originalJson, purchase.signature);

                i++;
            }
            GoogleIAB.consumeProducts(identifiers);
        }
        this.purchases = null;
    }

    void queryInventorySucceededEvent(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
    {
        Debug.Log(string.Format("queryInventorySucceededEvent. total purchases: {0}, total skus: {1}", purchases.Count, skus.Count));
        Prime31.Utils.logObject(purchases);
        Prime31.Utils.logObject(skus);

        // Storing the SKUs before re-running CheckPurchaseIdentifiers lets their prices be mapped
        // on this pass.
        this._products = skus;
        this.purchases = purchases;

        this.CheckPurchaseIdentifiers();
    }

    void queryInventoryFailedEvent(string error)
    {
        Debug.Log("queryInventoryFailedEvent: " + error);
        // A failed query still broadcasts the update, so listeners are not left waiting even
        // though some items may be unpriced.
        Messenger.Broadcast("IAP_ITEMS_UPDATED");
    }

    void purchaseCompleteAwaitingVerificationEvent(string purchaseData, string signature)
    {
        Debug.Log("purchaseCompleteAwaitingVerificationEvent. purchaseData: " + purchaseData + ", signature: " + signature);

        // Uses the three-argument overload, the one this platform implements, with the raw
        // purchase data and its signature.
        VerifyPurchase("Droid", purchaseData, signature);
    }


    void purchaseSucceededEvent(GooglePurchase purchase)
    {
        Debug.Log("purchaseSucceededEvent: " + purchase);

        this._isTransactionPending = false;

        // Consuming the purchase right after success lets the same SKU be bought again.
        GoogleIAB.consumeProduct(purchase.productId);
    }


    void purchaseFailedEvent(string error)
    {
        Debug.Log("purchaseFailedEvent: " + error);

        this._isTransactionPending = false;

        if (error == TASK_AFFINITY_ERROR)
        {
            // For this error the billing connection is reset and success is broadcast with a null
            // response, so IAP_PURCHASE_SUCCESS listeners must accept null.
            this.Reset();

            Messenger<VerifyPurchaseResponse>.Broadcast("IAP_PURCHASE_SUCCESS", null);
        }
        else
        {
            Messenger<string>.Broadcast("IAP_PURCHASE_FAILED", error);
            Managers.Analytics.FinishSaleFailed(error);
        }
    }


    void consumePurchaseSucceededEvent(GooglePurchase purchase)
    {
        Debug.Log("consumePurchaseSucceededEvent: " + purchase);
    }


    void consumePurchaseFailedEvent(string error)
    {
        Debug.Log("consumePurchaseFailedEvent: " + error);
    }

    public override void Reset()
    {
        base.Reset();

        // Rebinds the billing service from scratch, after the base class has cleared the pending
        // flag.
        GoogleIAB.unbindService();
        GoogleIAB.init(AppInfo.IAPAndroidPublicKey);

        this._isTransactionPending = false;
    }
}
