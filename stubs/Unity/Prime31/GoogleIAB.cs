// Stand-in for prime31's Google In-App Billing plugin (global GoogleIAB, GoogleIABManager, GooglePurchase,
// GoogleSkuInfo). Billing answers unpaid: init reports billing supported, an inventory query lists the owned
// purchases not yet consumed (none unless a test made one) and one SKU at "$0.99" for each id asked, and every
// purchase fails as cancelled by the user. Only a test may make one purchase succeed, by setting
// GoogleIAB.TestPayNextPurchase, or leave a paid one unconsumed (TestOwnUnconsumedPurchase). Events are raised on a
// later frame, as the plugin's are.
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public static class GoogleIAB
{
    /// <summary>Stand-in only, for tests: when set, the next purchaseProduct succeeds (raising
    /// purchaseCompleteAwaitingVerificationEvent, then purchaseSucceededEvent) and clears it.</summary>
    public static bool TestPayNextPurchase;

    /// <summary>Stand-in only, for tests: the platform holds a paid purchase of the sku that the game never
    /// consumed (as when it closed before verifying it); inventory queries list it until it is consumed.</summary>
    public static void TestOwnUnconsumedPurchase(string sku)
    {
        _owned[sku] = new GooglePurchase(sku);
    }

    internal const string UserCancelled = "User canceled. (response: 1:User Canceled)";

    private static bool _logging;
    private static readonly Dictionary<string, GooglePurchase> _owned = new Dictionary<string, GooglePurchase>();

    public static void enableLogging(bool shouldEnable)
    {
        _logging = shouldEnable;
    }

    public static void init(string publicKey)
    {
        log("init");
        StandInLoop.Later(GoogleIABManager.raiseBillingSupported);
    }

    public static void unbindService()
    {
        log("unbindService");
    }

    public static void queryInventory(string[] skus)
    {
        log("queryInventory " + string.Join(",", skus));
        var skuInfos = new List<GoogleSkuInfo>();
        foreach (string sku in skus)
            skuInfos.Add(new GoogleSkuInfo(sku, "$0.99"));
        StandInLoop.Later(() => GoogleIABManager.raiseQueryInventorySucceeded(new List<GooglePurchase>(_owned.Values), skuInfos));
    }

    public static void purchaseProduct(string sku)
    {
        log("purchaseProduct " + sku);
        if (!TestPayNextPurchase)
        {
            StandInLoop.Later(() => GoogleIABManager.raisePurchaseFailed(UserCancelled));
            return;
        }
        TestPayNextPurchase = false;
        var purchase = new GooglePurchase(sku);
        _owned[sku] = purchase;
        StandInLoop.Later(() => GoogleIABManager.raisePurchaseSucceeded(purchase));
    }

    public static void consumeProduct(string sku)
    {
        log("consumeProduct " + sku);
        if (_owned.TryGetValue(sku, out var purchase))
        {
            _owned.Remove(sku);
            StandInLoop.Later(() => GoogleIABManager.raiseConsumeSucceeded(purchase));
        }
        else
        {
            StandInLoop.Later(() => GoogleIABManager.raiseConsumeFailed("Item not owned: " + sku));
        }
    }

    public static void consumeProducts(string[] skus)
    {
        foreach (string sku in skus)
            consumeProduct(sku);
    }

    private static void log(string message)
    {
        if (_logging)
            Debug.Log("GoogleIAB: " + message);
    }
}

public static class GoogleIABManager
{
    public static event System.Action billingSupportedEvent;
    public static event System.Action<string> billingNotSupportedEvent;
    public static event System.Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
    public static event System.Action<string> queryInventoryFailedEvent;
    public static event System.Action<string, string> purchaseCompleteAwaitingVerificationEvent;
    public static event System.Action<GooglePurchase> purchaseSucceededEvent;
    public static event System.Action<string> purchaseFailedEvent;
    public static event System.Action<GooglePurchase> consumePurchaseSucceededEvent;
    public static event System.Action<string> consumePurchaseFailedEvent;

    internal static void raiseBillingSupported()
    {
        billingSupportedEvent?.Invoke();
    }

    internal static void raiseQueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
    {
        queryInventorySucceededEvent?.Invoke(purchases, skus);
    }

    internal static void raisePurchaseSucceeded(GooglePurchase purchase)
    {
        purchaseCompleteAwaitingVerificationEvent?.Invoke(purchase.originalJson, purchase.signature);
        purchaseSucceededEvent?.Invoke(purchase);
    }

    internal static void raisePurchaseFailed(string error)
    {
        purchaseFailedEvent?.Invoke(error);
    }

    internal static void raiseConsumeSucceeded(GooglePurchase purchase)
    {
        consumePurchaseSucceededEvent?.Invoke(purchase);
    }

    internal static void raiseConsumeFailed(string error)
    {
        consumePurchaseFailedEvent?.Invoke(error);
    }
}

public class GooglePurchase
{
    public string productId { get; }
    /// <summary>The purchase data as Google Play gives it, a JSON object.</summary>
    public string originalJson { get; }
    public string signature { get; }

    internal GooglePurchase(string sku)
    {
        string token = System.Guid.NewGuid().ToString("N");
        productId = sku;
        originalJson = JsonConvert.SerializeObject(new Dictionary<string, object>
        {
            { "orderId", "GPA.standin-" + token.Substring(0, 12) },
            { "packageName", Application.identifier },
            { "productId", sku },
            { "purchaseTime", System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() },
            { "purchaseState", 0 },
            { "purchaseToken", token }
        });
        signature = "stand-in-signature";
    }

    public override string ToString()
    {
        return "<GooglePurchase> productId: " + productId;
    }
}

public class GoogleSkuInfo
{
    public string productId { get; }
    public string price { get; }

    internal GoogleSkuInfo(string sku, string price)
    {
        productId = sku;
        this.price = price;
    }
}
