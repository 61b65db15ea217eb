/*
 * Base class shared by the platform purchase managers. Subclasses fill _purchaseItems and manage
 * _isTransactionPending, both exposed read-only through Items and IsTransactionPending. They route
 * server verification replies into OnReceiptVerified, which turns them into IAP_PURCHASE_SUCCESS
 * or IAP_PURCHASE_FAILED broadcasts plus analytics calls. getBundleCost reads prices back out of
 * the priced item list.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class IAPManager : GameManager
{
    #region ABSTRACT METHODSSSSS

    /// <summary>
    /// Prepare Identfiers for purchase inventory, then notify app.
    /// </summary>
    protected abstract void CheckPurchaseIdentifiers();

    /// <summary>
    /// Verify a purchase from a platform with various reciept values.
    /// </summary>
    /// <param name="platform"></param>
    /// <param name="receiptData"></param>
    protected abstract void VerifyPurchase(string platform, string receiptData);
    /// <summary>
    /// Overload for receipts that come with a signature. Each subclass implements one overload and
    /// logs an error from the other.
    /// </summary>
    protected abstract void VerifyPurchase(string platform, string receiptData, string signature);
    #endregion

    protected List<ServiceStoreItemData> _purchaseItems;
    protected bool _isTransactionPending;

    #region Public properties
    //-----------------
    // Public properties
    //-----------------

    /// <summary>
    /// Purchasable identifiers.
    /// </summary>
    public List<ServiceStoreItemData> Items
    {
        get { return _purchaseItems; }
    }

    public bool IsTransactionPending
    {
        get { return _isTransactionPending; }
    }
    #endregion

    #region Protected Functions
    //-------------------
    // Protected Functions
    //--------------

    protected virtual void OnReceiptVerified(VerifyPurchaseResponse response)
    {
        Debug.Log("OnReceiptVerified: product=" + response.product_id + " item_id=" + response.item_id + " result=" + response.Response.Result);

        // A positive item_id counts as success even when Result is false.
        if (response.Response.Result || response.item_id > 0)
        {
            Debug.Log("Broadcasting IAP_PURCHASE_SUCCESS");
            Messenger<VerifyPurchaseResponse>.Broadcast("IAP_PURCHASE_SUCCESS", response);
            Managers.Analytics.SendPaymentEvent(response.gross_amount, response.currency_code);

            // GetInt returns 0 for a missing key, so the stored flag makes the first-purchase
            // event fire only once per PlayerPrefs store.
            int firstPurchaseTracked = PlayerPrefs.GetInt("firstPurchaseTracked");
            if (firstPurchaseTracked == 0)
            {
                PlayerPrefs.SetInt("firstPurchaseTracked", 1);
                KongregateAPI.GetAPI().Analytics.AddEvent("adjust.agmjtt", new Dictionary<string, object>());
            }

            // Sale-completion analytics are skipped on Amazon builds.
            if (!AppInfo.IsAmazonBuild)
            {
                Managers.Analytics.FinishSaleSuccess(response.transaction_id, response.product_id, response.purchase_type, response.hc, response.sc, response.sc2);
            }
        }
        else
        {
            Messenger<string>.Broadcast("IAP_PURCHASE_FAILED", response.Response.ResultMessage);
            Managers.Analytics.FinishSaleFailed(response.Response.ResultMessage);
        }
    }

    public virtual void Reset()
    {
        this._isTransactionPending = false;
    }

    public virtual void CheckUnconsumedPurchases()
    {
    }
    #endregion

    public string getBundleCost(string bundle_id)
    {
        // Returns the price of the first item whose ProductID matches, or an empty string when
        // none matches or no items are loaded.
        if (this.Items != null)
        {
            foreach (ServiceStoreItemData item in this.Items)
            {
                if (item.ProductID == bundle_id)
                {
                    return item.PurchasePrice;
                }
            }
        }
        return string.Empty;
    }

    public virtual void CheckAndQueueDeferredPayment() { }
}
