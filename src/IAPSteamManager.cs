/*
 * Handles Steam purchases for the store. It starts a purchase through the game service with the
 * Steam user's ID and language, and writes Steam product prices onto store items. Startup must run
 * first, because CheckPurchaseIdentifiers does nothing unless the status is Started. OnItemList
 * parses a JSON product list into _products and then refreshes, which copies each matching
 * product's price, followed by the localized currency word, into that item's PurchasePrice.
 * Receipts from OnPurchaseSuccess or OnUserItems are sent for verification with platform "Web",
 * and failures are broadcast as IAP_PURCHASE_FAILED.
 */
using System.Collections.Generic;
using LanviMex.Utils;
using DorvaDex;
using static DorvaDex.AbstractManagers;
using DorvaDex.Data;

public class IAPSteamManager : IAPManager, IPurchaseManager
{
    public bool CanMakePayments { get { return true; } }

    /// <summary>
    /// Minimum gap in seconds between purchase attempts, compared against GameTime.seconds. For
    /// example, a second attempt 3 seconds after an accepted one is rejected with "Too Soon.".
    /// </summary>
    const int _purchaseBufferDuration = 5;
    /// <summary>
    /// GameTime.seconds of the last accepted attempt. Startup sets it to 0, so the first purchase
    /// passes once GameTime.seconds reaches the buffer.
    /// </summary>
    long _lastPurchaseAttemptTime;


    /// <summary>
    /// Null until OnItemList runs. While it is null, CheckPurchaseIdentifiers leaves every
    /// PurchasePrice untouched.
    /// </summary>
    List<ServiceSteamProductData> _products;

    public override void Startup()
    {
        _lastPurchaseAttemptTime = 0;
        _isTransactionPending = false;
        _status = TManagerStatus.Started;
    }

    public override void Shutdown()
    { 
        _status = TManagerStatus.Shutdown;
    }

    void OnEnable()
    {
    }

    public void RefreshItems()
    {
        CheckPurchaseIdentifiers();
    }

    protected override void CheckPurchaseIdentifiers()
    {
        if (_status != TManagerStatus.Started)
        {
            UnityEngine.Debug.LogWarning("iap manager not started");
            return;
        }

        _purchaseItems = new List<ServiceStoreItemData>();
        List<ServiceStoreItemData> storeItems = Managers.Store.GetAllItems();
        

            foreach (ServiceStoreItemData item in storeItems)
            {
                if (!string.IsNullOrEmpty(item.ProductID))
                {
                    if (_products != null)
                    {
                        // Store items with no matching identifier in _products keep their existing
                        // PurchasePrice.
                        ServiceSteamProductData p = _products.Find(x => x.identifier == item.ProductID);

                        if (p != null)
                        {
                            UnityEngine.Debug.Log("mapping identifier: " + item.ProductID);

                            // For example, a price of 40 becomes "40 " followed by the localized
                            // "Kreds" text.
                            item.PurchasePrice = p.price.ToString() + " " + LocalizationUtil.LocalizeUI("Kreds");
                        }
                    }
                }
            }
        

    }

    public void Purchase(string identifier)
    {
        // The timestamp is updated only when an attempt passes, so rejected taps do not extend the
        // wait.
        if (GameTime.seconds - _lastPurchaseAttemptTime < _purchaseBufferDuration)
        {
            Messenger<string>.Broadcast(MessengerEvents.IAP_PURCHASE_FAILED, "Too Soon.");
            return;
        }
        _lastPurchaseAttemptTime = GameTime.seconds;
        // The analytics sale is started with quantity 1 before the service request is sent.
        Managers.Analytics.StartSale(identifier, 1);
        UnityEngine.Debug.Log("Purchase: " + identifier);
        // The currency is always "USD". On a successful result the callback only logs; on failure
        // it broadcasts the server's ResultMessage.
        StartCoroutine(GameManager.Service.InitSteamPurchase(identifier, Managers.Steam.SteamUserID, Managers.Steam.SteamLanguage, "USD", response =>
        {
            if (!response.Response.Result)
            {
                Messenger<string>.Broadcast(MessengerEvents.IAP_PURCHASE_FAILED, response.Response.ResultMessage);
            }
            UnityEngine.Debug.Log("Response");
        }));
    }

    protected override void VerifyPurchase(string platform, string receiptData)
    {
        StartCoroutine(GameManager.Service.VerifyPurchase(platform, receiptData, OnReceiptVerified));
    }

    protected override void VerifyPurchase(string platform, string receiptData, string signature)
    {
        // Signature-based verification only logs an error here. Receipts go through the
        // two-argument overload instead.
        UnityEngine.Debug.LogError("Wrong verification for this platform");
    }

    void OnPurchaseSuccess(string receiptData)
    {
        VerifyPurchase("Web", receiptData);
    }

    void OnPurchaseFail(string error)
    {
        Messenger<string>.Broadcast(MessengerEvents.IAP_PURCHASE_FAILED, error);
        Managers.Analytics.FinishSaleFailed(error);
    }

    void OnItemList(string jsonString)
    {
        if (string.IsNullOrEmpty(jsonString))
        {
            return;
        }

        JSONObject json = new JSONObject(jsonString);
        // Replaces the whole product list, then re-runs the price mapping.
        _products = json.ToJSONList<ServiceSteamProductData>();

        RefreshItems();
    }

    void OnUserItems(string receiptData)
    {
        if (string.IsNullOrEmpty(receiptData))
        {
            return;
        }

        VerifyPurchase("Web", receiptData);
    }
}
