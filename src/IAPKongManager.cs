/*
 * Kongregate purchase manager driven by events from the KongJS bridge object. Startup subscribes
 * to purchase and item events and requests both the product list and the user's owned items. The
 * product list arrives in OnItemList, which parses it and refreshes store item prices. Owned items
 * and completed purchases arrive as receipt data, which is sent to the game service with the user
 * token for verification. Purchase applies a five-second gap between attempts before asking the
 * bridge to buy.
 */
using System;
using System.Collections.Generic;
using LanviMex.Utils;
using static DorvaDex.AbstractManagers;
using DorvaDex.Data;
using UnityEngine;

/// <summary>
/// Kongregate platform implementation of IAPManager. 
/// </summary>
public class IAPKongManager : IAPManager, IPurchaseManager
{
    private const Int32 _purchaseBufferDuration = 5;
    private Int64 _lastPurchaseAttemptTime;

    private List<ServiceKongProductData> _products;
    /// <summary>
    /// Always reads the bridge singleton, so a replaced instance is picked up on the next access.
    /// </summary>
    private KongJSGameObject KongJS { get { return KongJSGameObject.Instance; } }

    #region IPurchaseManager Functions
    //-------------------
    // IPurchaseManager Functions
    //--------------

    public bool CanMakePayments { get { return true; } }
    #endregion

    #region GameManager Overrides

    public override void Startup()
    {
        this._lastPurchaseAttemptTime = 0;
        this._isTransactionPending = false;

        // Events are attached only when the bridge exists; Shutdown detaches the same four
        // handlers.
        if (KongJS != null)
        {
            KongJS.purchaseSuccessEvent += OnPurchaseSuccess;
            KongJS.purchaseFailedEvent += OnPurchaseFail;
            KongJS.itemsUpdatedEvent += OnItemList;

            KongJS.userItemsUpdatedEvent += OnUserItems;
        }

        this._status = TManagerStatus.Started;

        // Request Items
        KongJS.GetItemList();
        KongJS.GetUserItems();
    }

    public override void Shutdown()
    {
        if (KongJS != null)
        {
            KongJS.purchaseSuccessEvent -= OnPurchaseSuccess;
            KongJS.purchaseFailedEvent -= OnPurchaseFail;
            KongJS.itemsUpdatedEvent -= OnItemList;

            KongJS.userItemsUpdatedEvent -= OnUserItems;
        }

        _status = TManagerStatus.Shutdown;
    }
    #endregion

    #region Public Methods
    //-------------------
    // Public Methods
    //--------------

    public void RefreshItems()
    {
        // There is no attempt counter here; a refresh is a single pass over the cached products.
        this.CheckPurchaseIdentifiers();
    }

    #endregion

    #region Private Methods
    //-------------------
    // Private Methods
    //--------------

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
                // Prices are set only after OnItemList has cached the product list; earlier calls
                // leave items unpriced.
                if (this._products != null)
                {
                    ServiceKongProductData match = this._products.Find(x => x.identifier == item.ProductID);
                    if (match != null)
                    {
                        Debug.Log("mapping identifier: " + item.ProductID);
                        // The integer price is shown with a localized currency word, so a price of
                        // 50 becomes "50 " followed by the localized "Kreds".
                        item.PurchasePrice = match.price + " " + LocalizationUtil.LocalizeUI("Kreds");
                    }
                }
            }
        }

        if (must_query == true)
        {
            KongJS.GetItemList();
        }
    }

    #endregion

    #region IPurchaseManager Functions
    //-------------------
    // IPurchaseManager Functions
    //--------------

    /// <summary>
    /// Purchase an item of the specified identifier.
    /// </summary>
    /// <param name="identifier">Identifier.</param>
    public void Purchase(string identifier)
    {
        // Attempts less than five game-time seconds after the last accepted one are rejected with
        // a broadcast and do not reset the timer.
        if ((GameTime.seconds - this._lastPurchaseAttemptTime) < _purchaseBufferDuration)
        {
            Messenger<string>.Broadcast("IAP_PURCHASE_FAILED", "Too Soon.");
            return;
        }

        this._lastPurchaseAttemptTime = GameTime.seconds;

        Managers.Analytics.StartSale(identifier, 1);

        Debug.Log("Purchase: " + identifier);

        KongJS.PurchaseItem(identifier);
    }
    #endregion

    protected override void VerifyPurchase(string platform, string receiptData)
    {
        // Kong verification sends the bridge's user token along with the receipt.
        StartCoroutine(GameManager.Service.VerifyPurchaseKong(platform, receiptData, KongJS.userToken, OnReceiptVerified));
    }
    protected override void VerifyPurchase(string platform, string receiptData, string signature)
    {
        Debug.LogError("Wrong verification for this platform");
    }

    private void OnPurchaseSuccess(string receiptData)
    {
        VerifyPurchase("Web", receiptData);
    }


    private void OnPurchaseFail(string error)
    {
        Messenger<string>.Broadcast("IAP_PURCHASE_FAILED", error);
        Managers.Analytics.FinishSaleFailed(error);
    }

    private void OnItemList(string jsonString)
    {
        if (String.IsNullOrEmpty(jsonString))
            return;

        DorvaDex.Data.JSONObject json = new DorvaDex.Data.JSONObject(jsonString, true);

        // The whole JSON is read as a list of product records, replacing any earlier list before
        // prices are remapped.
        this._products = json.ToJSONList<ServiceKongProductData>();

        this.RefreshItems();
    }

    private void OnUserItems(string receiptData)
    {
        // An empty receipt leaves nothing to verify.
        if (String.IsNullOrEmpty(receiptData))
            return;

        VerifyPurchase("Web", receiptData);
    }
}
