/*
 * Apple-side purchase manager. On Startup it resets the purchase timer and pending flag, then
 * collects every store item that has a product ID and broadcasts IAP_ITEMS_UPDATED when any were
 * found. Purchase enforces a five-second gap between attempts and answers early calls with an
 * IAP_PURCHASE_FAILED broadcast. Receipts go through the two-argument VerifyPurchase, which sends
 * them to the game service and passes the reply to the shared OnReceiptVerified; the signature
 * overload only logs an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorvaDex;
using static DorvaDex.AbstractManagers;
using UnityEngine;

[AddComponentMenu("Tyrant/Managers/IAP Apple Manager")]

/// <summary>
/// Apple platform implementation of IAPManager. 
/// </summary>
public class IAPAppleManager : IAPManager, IPurchaseManager
{
    /// <summary>
    /// Prevents other purchases until this time passes.
    /// </summary>
    private const Int32 purchaseBufferDuration = 5;//In seconds.

    /// <summary>
    /// Game-time seconds of the last accepted purchase attempt. Starting at 0, the first attempt
    /// passes only once GameTime.seconds is at least five.
    /// </summary>
    private Int64 lastPurchaseAttemptTime = 0;

    // small hack. there's a lag everytime a new product ID is added. If after 2 attempts to query, there still aren't any options,
    // stop trying and show an error message to the user
    private int queryAttempts;

    public bool CanMakePayments { get { return true; } }

    #region GameManager Functions

    //----------------------
    // Game Manager Functions
    //----------------------
    public override void Startup()
    {
        this.lastPurchaseAttemptTime = 0;
        this._isTransactionPending = false;
        _status = TManagerStatus.Started;

        this.RefreshItems();
    }
    public override void Shutdown()
    {
        _status = TManagerStatus.Shutdown;
    }
    #endregion

    public void RefreshItems()
    {
        // Each refresh starts with two query attempts, and CheckPurchaseIdentifiers spends one per
        // call.
        this.queryAttempts = 2;
        this.CheckPurchaseIdentifiers();
    }

    /// <summary>
    /// Apple requires an array of Product IDs used in purchases.
    /// This method collects all IDs of the store items
    /// and notifies game when complete.
    /// </summary>
    protected override void CheckPurchaseIdentifiers()
    {
        if (_status != TManagerStatus.Started)
        {
            _Log<SLog.Purchasing>.Warn("iap manager not started");
            return;
        }

        // Rebuilt from scratch on every call, so Items reflects only the store's current
        // catalogue.
        this._purchaseItems = new List<ServiceStoreItemData>();

        bool must_query = false;

        //gather identifiers
        List<ServiceStoreItemData> all = Managers.Store.GetAllItems();
        foreach (ServiceStoreItemData item in all)
        {
            if (!string.IsNullOrEmpty(item.ProductID))
            {
                this._purchaseItems.Add(item);
            }
        }

        String[] identifiers = _purchaseItems.Select(item => item.ToString()).ToArray();

        this.queryAttempts--;
        // must_query stays false here, so this branch always returns, broadcasting
        // IAP_ITEMS_UPDATED only when at least one item has a product ID.
        if (must_query == false || this.queryAttempts < 0)
        {
            if (this._purchaseItems.Count > 0)
            {
                Messenger.Broadcast("IAP_ITEMS_UPDATED");
            }
            return;
        }
    }

    #region IPurchaseManager Functions

    /// <summary>
    /// Purchase an item of the specified identifier.
    /// </summary>
    /// <param name="identifier">Identifier.</param>
    public void Purchase(string identifier)
    {
        // Example: an attempt at second 100 stores 100. One at 103 gives a difference of 3, below
        // 5, and is rejected without moving the timestamp, so the next accepted attempt is at 105
        // or later.
        if ((GameTime.seconds - this.lastPurchaseAttemptTime) < purchaseBufferDuration)
        {
            Messenger<string>.Broadcast("IAP_PURCHASE_FAILED", "Too Soon.");
            return;
        }

        this.lastPurchaseAttemptTime = GameTime.seconds;
    }
    #endregion

    protected override void VerifyPurchase(string platform, string receiptData)
    {
        // The verification coroutine runs on this manager and reports to OnReceiptVerified in the
        // base class.
        StartCoroutine(GameManager.Service.VerifyPurchase(platform, receiptData, OnReceiptVerified));
    }
    protected override void VerifyPurchase(string platform, string receiptData, string signature)
    {
        _Log<SLog.Purchasing>.Error("Wrong verification for this platform");
    }
}
