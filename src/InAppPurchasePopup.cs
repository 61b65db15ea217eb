/*
 * Shows a sale bundle for an event's store item, with an optional background and drop-rate info,
 * and reports views, purchase clicks and closes to analytics. Init must run first, because every
 * other method reads the event data it stores.
 */
using System.Collections.Generic;
using UnityEngine;

public class InAppPurchasePopup : Popup
{
    [SerializeField]
    private PrefabProxy bundleListProxy;

    [SerializeField]
    private AssetPrefab background;

    [SerializeField]
    private GameObject InfoButton;

    private SaleBundleListView bundleListView;
    private ServiceEventData eventData;

    public InAppPurchasePopup Init(ServiceEventData data)
    {
        base.Init();
        eventData = data;
        ServiceStoreItemData storeData = Managers.Store.GetStoreItemByID(eventData.StoreItem);
        bundleListView = bundleListProxy.LoadPrefab<SaleBundleListView>();
        // The list view's buy action goes to OnBuyItem.
        bundleListView.Init(this, storeData, () => OnBuyItem(), string.Empty);
        // The info button appears only when the store item has non-empty drop-rate text.
        InfoButton.SetActive(storeData.DropRateData != null && storeData.DropRateData != string.Empty);
        if (eventData.PopupPrefab != null)
        {
            background.LoadAsset(eventData.PopupPrefab, "Prefabs/", "Prefabs/LoadWheel");
        }
        else
        {
            background.gameObject.SetActive(false);
        }
        return this;
    }

    public override void OnShow()
    {
        base.OnShow();
        TrackNavAction("navigate");
        TrackInteraction("shown");
    }

    public void OnBuyItem()
    {
        // Touch stays off while the purchase request is pending. The response turns it back on and
        // hides the popup whatever the result.
        IsTouchEnabled = false;
        TrackNavAction("activate");
        TrackInteraction("click_to_purchase");
        Managers.Store.BuyItem(Managers.Store.GetStoreItemByID(eventData.StoreItem), string.Empty, (response) =>
        {
            IsTouchEnabled = true;
            Hide();
        });
    }

    public override void OnHide()
    {
        // The close is logged before the base hide runs.
        TrackInteraction("close_out");
        base.OnHide();
    }

    private void TrackNavAction(string actionStr)
    {
        Managers.Analytics.SendBasicEvent("nav_actions", new Dictionary<string, object>()
        {
            {"nav_element_name", "news_popup"},
            {"sub_nav_element_name", eventData.EventID.ToString()},
            {"result", actionStr}
        });
    }

    private void TrackInteraction(string action)
    {
        Managers.Analytics.SendBasicEvent("targeted_bundles", new Dictionary<string, object>()
        {
            { "interaction_type", action},
            { "bundle_id", eventData.StoreItem }
        });
        
    }

    private void OnInfoButtonPressed()
    {
        // Looks the store item up again to show its drop-rate text in a message popup.
        string content = Managers.Store.GetStoreItemByID(eventData.StoreItem).DropRateData;
        MessagePopup popup = Managers.Popup.Message(content, null, null, 4f, 0f, 600f, 208f, true);
    }
}
