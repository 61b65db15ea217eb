/*
 * Shows the store's items as views in a horizontally scrolling container and filters them by the
 * selected tab. Init stores the analytics sources, picks full-screen or windowed presentation,
 * sets mastery visibility and calls ReloadItems. ReloadItems rebuilds every view from the store,
 * drops expired timed items, wires each view's buy callback by item kind and notes whether any
 * item is featured, which Init needs before it picks the opening tab. RefreshTab hides views
 * outside the current tab, toggles the empty message and resizes the scroller. Messages subscribed
 * in Awake reload items, refresh balances and drive tutorial steps, and trackNavAction sends
 * navigation and exit events to analytics.
 */
using LanviMex;
using LanviMex.Data;
using LanviMex.Utils;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ShopPopup : global::Popup
{
    #region Inspector
    public TMPro.TextMeshPro NoItemsMessage;
    public TMPro.TextMeshPro RegularBalance;
    public TMPro.TextMeshPro PremiumBalance;
    public TMPro.TextMeshPro MetaBalance;
    public TMPro.TextMeshPro MasteryBalance;
    public TMPro.TextMeshPro WattBalance;

    public tk2dUIScrollableArea ItemsScrollArea;
    public tk2dUILayoutContainer ItemsContainer;
    public tk2dUIToggleButtonGroup Tabs;

    public GameObject SoftCurrencyDisplay;
    public GameObject MetaCurrencyDisplay;
    public GameObject MasteryCurrencyDisplay;
    public GameObject WattCurrencyDisplay;
    public GameObject CardpoolPopupPrefab;
    public GameObject SaleItemPopupPrefab;
    public GameObject CloseButton;
    #endregion

    #region Members
    /// <summary>
    /// Set true in Init before Init calls OnTabChange, so the opening tab's "navigate" event is
    /// sent; OnTabChange sends no event or tutorial trigger while this is false.
    /// </summary>
    bool beginTracking = false;
    /// <summary>
    /// Only ReloadItems assigns this, and only to true, so once any featured item has been loaded
    /// it stays true for the life of this instance.
    /// </summary>
    bool hasFeaturedItems = false;
    string clickTracking;
    string originTracking;
    /// <summary>
    /// OnHide reads this to choose how the exit is tracked; Init and every tab change reset it to
    /// null.
    /// </summary>
    string selectedItem;

    /// <summary>
    /// Together these pick the animations: full-screen plus firstOpen gives the slide-in, and
    /// full-screen plus navigatingAway gives the slide-out; otherwise the scale pop is used.
    /// </summary>
    bool fullScreen = false;
    bool firstOpen = false;
    bool navigatingAway = false;

    public const int SHOP_TUTORIAL_1_ID = 400;
    public const int SHOP_TUTORIAL_2_ID = 401;
    #endregion

    private void Awake()
    {
        Messenger.AddListener("STORE_ITEMS_UPDATED", ReloadItems);
        Messenger.AddListener("PLAYER_CURRENCY_UPDATED", RefreshCurrency);
        Messenger.AddListener("TUTORIAL_ACTIVATED", StartTutorial);
        Messenger<TutorialAction>.AddListener("TUTORIAL_ACTION", OnTutorialAction);

        // When the first shop tutorial is complete but the second is not, the second is marked
        // complete as soon as the popup is created.
        if (Managers.Tutorial.IsTutorialComplete(SHOP_TUTORIAL_1_ID) && !Managers.Tutorial.IsTutorialComplete(SHOP_TUTORIAL_2_ID))
        {
            Managers.Tutorial.AutoCompleteTutorial(SHOP_TUTORIAL_2_ID);
        }
    }

    private void OnDestroy()
    {
        // Removes each listener added in Awake, so messages sent after destruction no longer reach
        // this popup.
        Messenger.RemoveListener("STORE_ITEMS_UPDATED", ReloadItems);
        Messenger.RemoveListener("PLAYER_CURRENCY_UPDATED", RefreshCurrency);
        Messenger.RemoveListener("TUTORIAL_ACTIVATED", StartTutorial);
        Messenger<TutorialAction>.RemoveListener("TUTORIAL_ACTION", OnTutorialAction);
    }

    void StartTutorial()
    {
        // Selects tab 1 (card packs, per getTabName) and refilters directly, so no tab-change
        // analytics event is sent.
        Tabs.SelectedIndex = 1;
        RefreshTab();
    }

    void OnTutorialAction(TutorialAction action)
    {
        switch (action.Name)
        {
            case "buyItem":
                // The action's "itemId" argument must be an integer string; int.Parse throws
                // otherwise. If no loaded view has that ID, nothing happens.
                ShopItemView shopItemView = GetShopItemByID(int.Parse(action["itemId"]));
                if (shopItemView != null)
                {
                    shopItemView.BuyClicked();
                }
                break;
        }
    }

    /// <summary>
    /// Returns this so the caller can chain Show after it.
    /// </summary>
    public ShopPopup Init(int tab = 0, string clickSource = "shop", string originSource = "home_screen", bool fullScreen = false)
    {
        base.Init();

        // Shop Tracking
        this.clickTracking = clickSource;
        this.originTracking = originSource;
        this.beginTracking = true;
        this.selectedItem = null;

        this.fullScreen = fullScreen;

        firstOpen = true;
        navigatingAway = false;

        if (fullScreen)
        {
            // Full-screen mode uses a transparent background, swipe sounds and no close button, so
            // it can only be left through Hide or NavigateAway.
            this.Background = Color.clear;
            this.PopAnimation = TPopAnimation.Custom;
            this.ShowSound = "UI/cardbabies_swipe";
            this.HideSound = "UI/cardbabies_swipe";
            this.CloseButton.SetActive(false);
        }
        else
        {
            this.CloseButton.SetActive(true);
        }

        // Only show mastery tab if the feature is unlocked.
        bool hideMastery = (Managers.Player.Level < Managers.Player.ConfigData.FeatureLockLevel("combomastery")) || !Managers.Player.ConfigData.ComboMasteryEnabled;
        Tabs.transform.Find("Mastery").gameObject.SetActive(!hideMastery);
        // Even when mastery is unlocked, the balance needs a positive currency ID to be shown.
        MasteryCurrencyDisplay.SetActive(!hideMastery && Managers.Player.ConfigData.MasteryCurrencyID > 0);

        RefreshCurrency();

        if (Managers.Tutorial.IsActive)
        {
            Managers.Tutorial.SetHighlightable(SoftCurrencyDisplay);
        }

        // Must run before the tab is chosen because it sets hasFeaturedItems; it also filters once
        // with whatever tab was selected before, and OnTabChange below filters again.
        ReloadItems();

        // Open the card packs tab by default if there are no featured items
        if (tab == 0 && !hasFeaturedItems)
        {
            Tabs.SelectedIndex = 1;
        }
        else
        {
            Tabs.SelectedIndex = tab;
        }

        this.OnTabChange();

        return this;
    }

    public override AbstractGoTween PopInAnimation()
    {
        GoTweenChain tweenChain = new GoTweenChain();
        tweenChain.autoRemoveOnComplete = true;

        // GoKit's relative flag adds the targets to the current position: y goes 8 → -1 in 0.2 s,
        // then -1 → 0 in 0.1 s, overshooting and settling.
        if (fullScreen && firstOpen)
        {
            this.transform.localPosition = new Vector3(0f, 8f, 0f);

            var openTween = new GoTween(this.transform, 0.2f, new GoTweenConfig()
            .localPosition(new Vector3(0f, -9f, 0f), true)
            .setEaseType(GoEaseType.QuadIn));

            var closeTween = new GoTween(this.transform, 0.1f, new GoTweenConfig()
            .localPosition(new Vector3(0f, 1f, 0f), true)
            .setEaseType(GoEaseType.QuadOut));

            tweenChain.append(openTween).append(closeTween);

            // Later pop-ins use the scale pop until Init sets firstOpen again.
            firstOpen = false;
        }
        else
        {
            // Scale goes 0.5 → 1.1 in 0.1 s, then settles at 1.0 in 0.075 s.
            this.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);

            var openTween = new GoTween(this.transform, 0.1f, new GoTweenConfig()
            .scale(new Vector3(1.1f, 1.1f, 1.1f), false)
            .setEaseType(GoEaseType.QuadIn));

            var closeTween = new GoTween(this.transform, 0.075f, new GoTweenConfig()
            .scale(new Vector3(1f, 1f, 1f), false)
            .setEaseType(GoEaseType.QuadOut));

            tweenChain.append(openTween).append(closeTween);
        }

        return tweenChain;
    }

    public override AbstractGoTween PopOutAnimation()
    {
        GoTweenChain tweenChain = new GoTweenChain();
        tweenChain.autoRemoveOnComplete = true;

        // The slide-out moves the popup down by 8 relative to where it is; the default reverses
        // the pop, 1.1 then 0.5.
        if (fullScreen && navigatingAway)
        {
            var closeTween = new GoTween(this.transform, 0.2f, new GoTweenConfig()
            .localPosition(new Vector3(0f, -8f, 0f), true)
            .setEaseType(GoEaseType.QuadIn));

            tweenChain.append(closeTween);
        }
        else
        {
            var openTween = new GoTween(this.transform, 0.075f, new GoTweenConfig()
            .scale(new Vector3(1.1f, 1.1f, 1.1f), false)
            .setEaseType(GoEaseType.QuadOut));

            var closeTween = new GoTween(this.transform, 0.1f, new GoTweenConfig()
            .scale(new Vector3(0.5f, 0.5f, 0.5f), false)
            .setEaseType(GoEaseType.QuadIn));

            tweenChain.append(openTween).append(closeTween);
        }

        return tweenChain;
    }

    public void NavigateAway()
    {
        // The flag must be set before Hide, because PopOutAnimation reads it; only Init clears it
        // again.
        navigatingAway = true;
        this.Hide();
    }

    public override void OnShow()
    {
        base.OnShow();

        // Rebalances and refilters each time the popup is shown, scrolling back to the first item.
        RefreshCurrency();
        RefreshTab();
    }

    void RefreshCurrency()
    {
        RegularBalance.text = Managers.Player.SoftCurrency.ToString();
        PremiumBalance.text = Managers.Player.HardCurrency.ToString();

        int metaItems = Managers.Items.GetNumItem(Managers.Player.ConfigData.MetaCurrencyID);
        // Once the player holds any meta currency or reaches level 3, a persistent PlayerPrefs
        // flag is stored; nothing here clears it, so the balance stays visible on later opens even
        // at zero, as long as the currency ID is positive.
        if (metaItems > 0 || Managers.Player.Level >= 3)
        {
            PlayerPrefs.SetInt("ShowMetaCurrency", 1);
        }
        MetaCurrencyDisplay.SetActive(Managers.Player.ConfigData.MetaCurrencyID > 0 && PlayerPrefs.GetInt("ShowMetaCurrency", 0) == 1);
        MetaBalance.text = metaItems.ToString();

        int masteryItems = Managers.Items.GetNumItem(Managers.Player.ConfigData.MasteryCurrencyID);
        MasteryBalance.text = masteryItems.ToString();

        WattBalance.text = Managers.Player.SalvagePoints.ToString();
    }
    #region Tabs

    public void OnTabChange()
    {
        if (beginTracking)
        {
            this.trackNavAction("navigate", this.getTabName(Tabs.SelectedIndex), this.originTracking);

            // Only tabs 0 and 1 fire the tutorial's "shopOpened" event.
            if (Tabs.SelectedIndex == 0 || Tabs.SelectedIndex == 1)
            {
                Managers.Tutorial.EventTriggered("shopOpened");
            }
        }

        this.selectedItem = null;

        RefreshTab();
    }

    #endregion

    #region Items
    /// <summary>
    /// Rebuilds the whole list from scratch, so views made before (including tutorial highlights)
    /// are replaced by new ones.
    /// </summary>
    private void ReloadItems()
    {
        List<ServiceStoreItemData> items = Managers.Store.GetAllItems();

        ItemsContainer.Clear();

        // order the store items by their priority setting...
        items = items.OrderBy(x => x.Priority).ToList();

        foreach (ServiceStoreItemData item in items)
        {
            // An EndTime of 0 means the item has no expiry. With EndTime 1000 and game time 1000,
            // timeLeft is 0 and the item is skipped.
            if (item.EndTime != 0)
            {
                long timeLeft = item.EndTime - DorvaDex.AbstractManagers.GameTime.seconds;
                if (timeLeft <= 0)
                {
                    continue;
                }
            }

            var view = ShopItemView.Instantiate(item);
            view.name = "ShopItem " + item.ItemID;

            if (Managers.Tutorial.IsActive)
                Managers.Tutorial.SetHighlightable(view.gameObject);

            // Conditions are checked in this order and the first match wins; for example, a
            // premium item whose StepBoxId is above 0 opens the step box, not the sale item popup.
            if (item.IsCardGacha)
            {
                view.OnBuyClick = this.ShowCardpool;
            }
            else if (item.IsOfferwall)
            {
                view.OnBuyClick = this.ShowOfferwall;
            }
            else if (item.DisplayRewardList)
            {
                view.OnBuyClick = this.ShowSaleBundle;
            }
            else if (item.HeroXPID > 0)
            {
                view.OnBuyClick = this.ShowHeroInfo;
            }
            else if (item.StepBoxId > 0)
            {
                view.OnBuyClick = this.ShowStepBox;
            }
            else if (item.IsPremium || item.IsIAP || item.IsItemCost)
            {
                view.OnBuyClick = this.ShowSaleItem;
            }
            else
            {
                view.OnBuyClick = this.OnBuyItemClick;
            }

            if (item.IsFeatured)
            {
                hasFeaturedItems = true;
            }

            // Passing false keeps the view's local transform values instead of its world position
            // when it is reparented.
            view.transform.SetParent(ItemsContainer.transform, false);
            ItemsContainer.AddLayout(view.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
        }

        // Passes false so a store update keeps the current scroll position.
        RefreshTab(false);
    }

    int currentCategoryId = -1;
    /// <summary>
    /// Every call overwrites currentCategoryId from the tab group before it is used, so its initial
    /// -1 has no effect.
    /// </summary>
    private void RefreshTab(bool scrollerToFront = true)
    {
        currentCategoryId = Tabs.SelectedIndex;

        int itemCount = 0;
        bool showMastery = false;

        foreach (Transform widget in ItemsContainer.transform)
        {
            if (Managers.Tutorial.IsActive)
                Managers.Tutorial.SetHighlightable(widget.gameObject);

            bool show;

            // Each child of ItemsContainer is expected to carry a ShopItemView.
            var item = widget.GetComponent<ShopItemView>().Model;

            switch (currentCategoryId)
            {
                // A selected index of -1 hides every item; any index above 4 shows every item.
                case -1:
                    show = false;
                    break;

                case 0:
                    show = item.InShopTab("featured");
                    break;

                case 1:
                    show = item.InShopTab("cards");
                    break;

                case 2:
                    show = item.InShopTab("gems");
                    break;

                case 3:
                    show = item.InShopTab("items");
                    break;

                case 4:
                    show = item.InShopTab("mastery");
                    // Only set inside the loop, so with an empty container the mastery tab still
                    // shows the watt balance.
                    showMastery = true;
                    break;

                default:
                    show = true;
                    break;
            }

            if (show) itemCount++;
            widget.gameObject.SetActive(show);
        }

        this.RefreshFourthCurrency(showMastery);

        this.NoItemsMessage.gameObject.SetActive(itemCount == 0);

        RefreshScrollers(scrollerToFront);
    }

    void RefreshScrollers(bool scrollerToFront)
    {
        // The layout is refreshed before its inner width is read, so the scroll length matches the
        // current views; only x is used because the list scrolls horizontally.
        ItemsContainer.ForceRefresh();
        ItemsScrollArea.ContentLength = ItemsContainer.GetInnerSize().x;

        if (scrollerToFront)
        {
            var targetPosition = ItemsScrollArea.contentContainer.transform.localPosition;
            // Resets the content offset to 0 so the list starts at its first item.
            targetPosition.x = 0f;
            ItemsScrollArea.contentContainer.transform.localPosition = targetPosition;
        }
    }

    void RefreshFourthCurrency(bool showMastery)
    {
        // Only show mastery if the feature is unlocked.
        // If we're not in the mastery tab, show watt currency.

        bool hideMastery = (Managers.Player.Level < Managers.Player.ConfigData.FeatureLockLevel("combomastery")) || !Managers.Player.ConfigData.ComboMasteryEnabled;
        Tabs.transform.Find("Mastery").gameObject.SetActive(!hideMastery);
        // The mastery and watt balances share one slot: mastery appears only on the mastery tab
        // when unlocked with a positive currency ID, and watt appears whenever mastery is not
        // active.
        MasteryCurrencyDisplay.SetActive(!hideMastery && Managers.Player.ConfigData.MasteryCurrencyID > 0 && showMastery);
        WattCurrencyDisplay.SetActive(!MasteryCurrencyDisplay.activeSelf);
    }

    /// <summary>
    /// Linear search that returns the first view with the given ID, hidden or not, or null if there
    /// is none.
    /// </summary>
    ShopItemView GetShopItemByID(int itemID)
    {
        ShopItemView item = null;

        foreach (Transform widget in ItemsContainer.transform)
        {
            var shopItemView = widget.GetComponent<ShopItemView>();
            if (shopItemView.Model.ItemID == itemID)
            {
                item = shopItemView;
                break;
            }
        }

        return item;
    }

    void ShowOfferwall(ServiceStoreItemData item)
    {
        // The offerwall opens only from the message's callback, after the delay notice is shown.
        Managers.Popup.Message
        (
            LocalizationUtil.LocalizeMessage ("Offerwall Gems may be delayed. Please be patient.", "Offerwall Delay Message"),
            null,
            (x) =>
            {
                Managers.Supersonic.OpenOfferwall();
            }
        ); 
    }

    void OnBuyItemClick(ServiceStoreItemData item)
    {
        // The current tab's name is passed as the purchase source, which is empty for tabs 3 and
        // up.
        Managers.Store.BuyItem(item, getTabName(Tabs.SelectedIndex));
    }

    void ShowHeroInfo(ServiceStoreItemData item)
    {
        LeaderSalePopup LeaderSalePopup = Managers.Popup.Load<LeaderSalePopup>(null).Init(new ServiceCardData(item.HeroXPID, 10), item);
        // Purchases from the leader sale popup go through the same path as plain items.
        LeaderSalePopup.OnBuyClick = this.OnBuyItemClick;
        LeaderSalePopup.Show();
    }

    void ShowStepBox(ServiceStoreItemData item)
    {
        // For item popups, the item's name is sent as the element and the current tab's name as
        // the origin.
        this.trackNavAction("navigate", item.Name, this.getTabName(Tabs.SelectedIndex));

        StepBoxPopup stepBoxPopup = Managers.Popup.Load<StepBoxPopup>(null).Init(item);
        stepBoxPopup.Show();
    }

    void ShowCardpool(ServiceStoreItemData item)
    {
        this.trackNavAction("navigate", item.Name, this.getTabName(Tabs.SelectedIndex));

        CardpoolPopup CardShop = Managers.Popup.Load<CardpoolPopup>(CardpoolPopupPrefab).Init(item, getTabName(Tabs.SelectedIndex));
        CardShop.Show();
    }

    void ShowSaleBundle(ServiceStoreItemData item)
    {
        this.trackNavAction("navigate", item.Name, this.getTabName(Tabs.SelectedIndex));

        SaleBundleListPopup saleItemPopupInstance = Managers.Popup.Load<SaleBundleListPopup>(null).Init(item, getTabName(Tabs.SelectedIndex));
        saleItemPopupInstance.Show();
    }

    void ShowSaleItem(ServiceStoreItemData item)
    {
        this.trackNavAction("navigate", item.Name, this.getTabName(Tabs.SelectedIndex));

        SaleItemPopup saleItemPopupInstance = Managers.Popup.Load<SaleItemPopup>(SaleItemPopupPrefab).Init(item, getTabName(Tabs.SelectedIndex));
        saleItemPopupInstance.Show();
    }

    #endregion

    public override void OnHide()
    {
        // Refreshes the layout without scrolling before sending the exit event; the base hide runs
        // last.
        RefreshScrollers(false);

        //if selectedItem != null, an offer was selected, so track by that item
        //otherwise track by the shop nav page that was selected.
        if (this.selectedItem != null)
        {
            this.trackNavAction("exit", this.selectedItem, this.getTabName(Tabs.SelectedIndex));
        }
        else
        {
            this.trackNavAction("exit", this.getTabName(Tabs.SelectedIndex), this.originTracking);
        }

        base.OnHide();
    }

    // Each tab in the shop is by default a specific category, in order from left to right.
    private string getTabName(int tabIndex)
    {
        switch (tabIndex)
        {
            // 0 - featured items
            case 0:
                return "featured_items";

            // 1 - card packs
            case 1:
                return "card_packs";

            // 2 - gems
            case 2:
                return "gems";
        }

        // Tabs 3, 4 and any other index have no name, so their events and purchase sources carry
        // an empty string.
        return string.Empty;
    }

    private void trackNavAction(string actionStr, string elementName, string origin)
    {
        // clickTracking from Init is always sent as the top-level element; elementName goes under
        // it and actionStr is the result.
        Managers
        .Analytics
        .SendBasicEvent
        (
            "nav_actions", 
            new Dictionary<string, object>
            {
                {"nav_element_name", clickTracking},
                {"sub_nav_element_name", elementName},
                {"origin", origin},
                {"result", actionStr} 
            }
        );
    }
}
