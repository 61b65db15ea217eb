/*
 * Shows a step box store item with its cost, a tier progress bar, a chase card, a card and an item
 * cycled from the box's pools, a content scroller and an optional end countdown. Init stores the
 * item and draws everything from it. OnShow re-reads the item from the store and redraws only if
 * its tier changed, then starts a one-second timer and two four-second cycling coroutines.
 * OnAfterShow moves the tier bar from the tier this instance last showed to the current one. The
 * click handlers buy the item or open card lists, the tiers popup or card details.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DorvaDex;
using LanviMex.Data;
using LanviMex.Utils;
using static DorvaDex.AbstractManagers;
using System.Linq;

public class StepBoxPopup : Popup {
    #region Members
    [Header("Prefabs")]
    [SerializeField] private GameObject CardInfoPopupPrefab;

    [Header("References")]
    [SerializeField] private TMPro.TextMeshPro PopupTitleLabel;
    [SerializeField] private TMPro.TextMeshPro TimeRemainingLabel;
    [SerializeField] private TMPro.TextMeshPro ChaseLabel;
    [SerializeField] private ShopCostDisplay[] CostDisplays;
    [SerializeField] private tk2dUIProgressBar TierBarProgress;
    [SerializeField] private TMPro.TextMeshPro TierBarLabel;
    [SerializeField] private CardViewFull ChaseCard;
    [SerializeField] private CardViewFull CyclingCard;
    [SerializeField] private StepBoxItemView CyclingItem;
    [SerializeField] private BundleContentScroller ContentScroller;

    /// <summary>
    /// Tier recorded by the last OnAfterShow; it stays 0 before the first show, so the bar is first
    /// set without animation.
    /// </summary>
    private int latestTier = 0;

    private CardInfoPopup _InfoPopup;
    /// <summary>
    /// Loaded from the prefab on first access with upgrades hidden, then reused for every card
    /// click.
    /// </summary>
    public CardInfoPopup InfoPopup {
        get {
            if(_InfoPopup == null) {
                _InfoPopup = Managers.Popup.Load<CardInfoPopup>(CardInfoPopupPrefab);
                _InfoPopup.ShowUpgrade = false;
            }

            return _InfoPopup;
        }
        private set {
            _InfoPopup = value;
        }
    }

    private void RefreshData() {
        ServiceStoreItemData updatedData = Managers.Store.GetStoreItemByID(model.ItemID);
        // Only a tier change replaces the model and redraws; with the same tier the stored model
        // is kept.
        if(model.CurrentStepBoxTier != updatedData.CurrentStepBoxTier) {
            model = updatedData;
            RefreshDynamicDisplayElements();
        }
    }

    private ServiceStoreItemData model;
    private string originTracking;

    public override void OnShow() {
        base.OnShow();
        this.RefreshData();
        this.StartCoroutine(Coroutine_Timer());
        this.StartCoroutine(Coroutine_CycleCard());
        this.StartCoroutine(Coroutine_CycleItem());
    }

    public override void OnAfterShow() {
        // With latestTier 2 and current tier 4, the bar is set to 2 and then animated to 4; an
        // unchanged or lower tier is set directly.
        if(latestTier > 0 && latestTier < model.CurrentStepBoxTier) {
            TierBarProgress.Value = latestTier;
            StartCoroutine(TierBarProgress.ValueTo(
                model.CurrentStepBoxTier,
                0.5f,
                0.75f,
                null
            ));
        } else {
            TierBarProgress.Value = model.CurrentStepBoxTier;
        }

        // Recorded so the next show animates from this tier.
        latestTier = model.CurrentStepBoxTier;

        // Touch is enabled (with the popup marked visible) only after the bar value has been set.
        base.OnAfterShow();
    }

    public override void OnHide() {
        StopCoroutine(Coroutine_Timer());
        base.OnHide();
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// Initializes the pop-up with the given store item.
    /// </summary>
    /// <returns>The initialized pop-up instance.</returns>
    /// <param name="storeItem">Store item.</param>
    /// <param name="shopTabName">Shop tab the purchase originates from.</param>
    public StepBoxPopup Init(ServiceStoreItemData storeItem, string shopTabName = "") {
        base.Init();

        this.model = storeItem;
        // RefreshDynamicDisplayElements reads StepBoxTiers at index tier minus 1, so tier 0 would
        // index -1.
        MilaNex.Assert(this.model.CurrentStepBoxTier > 0, "The current step box tier should never be less than 1. Something could be wrong with the server data.");
        this.originTracking = shopTabName;
        this.ContentScroller.Init(storeItem);

        if(!string.IsNullOrEmpty(this.model.Name)) {
            this.PopupTitleLabel.text = this.model.Name;
        }

        this.RefreshDynamicDisplayElements();

        return this;
    }

    private void RefreshDynamicDisplayElements() {
        foreach(ShopCostDisplay display in CostDisplays) {
            display.ShowCost(this.model);
        }

        // The bar's maximum and its Tier {0}/{1} format are set only when both tiers are positive.
        if(this.model.CurrentStepBoxTier > 0 && this.model.MaxStepBoxTier > 0) {
            TierBarProgress.MaxValue = this.model.MaxStepBoxTier;
            TierBarProgress.progressTextFormat = LocalizationUtil.LocalizeUI("Tier") + " {0}/{1}";
        }

        // Tiers are numbered from 1, so tier 1 reads index 0.
        ChaseLabel.text = this.model.StepBoxTiers[this.model.CurrentStepBoxTier - 1].BannerText;

        ChaseCard.initialize(Managers.Card.GetCardByID(this.model.StepBoxChaseCard.ID), this.model.StepBoxChaseCard.Level, false, false);
        // Removing before adding keeps a single handler when this method runs again.
        ChaseCard.GetComponent<tk2dUIItem>().OnClickUIItem -= OnCardClick;
        ChaseCard.GetComponent<tk2dUIItem>().OnClickUIItem += OnCardClick;
        // Both pools need at least one entry; index 0 shows until the cycling coroutines move on.
        CyclingCard.initialize(Managers.Card.GetCardByID(this.model.StepBoxCardPool[0].ID), this.model.StepBoxCardPool[0].Level, false, false);
        CyclingItem.initialize(Managers.Items.GetItem(this.model.StepBoxItemPool[0]));

        ContentScroller.RefreshStepBoxContent(model.CurrentStepBoxTier);
    }

    private IEnumerator Coroutine_Timer() {
        while(true) {
            // An EndTime of 0 means no end time, and the label is cleared and hidden.
            if(this.model.EndTime != 0) {
                this.TimeRemainingLabel.gameObject.SetActive(true);
                long secondsLeft = this.model.EndTime - GameTime.seconds;
                ScreenUtil.ShowCountdown(this.TimeRemainingLabel, secondsLeft, LocalizationUtil.LocalizeUI("Ended"), string.Empty, false, true);

                // Once time runs out, listeners are told the store items changed and the popup
                // closes.
                if(secondsLeft <= 0) {
                    Messenger.Broadcast("STORE_ITEMS_UPDATED");
                    this.Hide();
                }
            } else {
                this.TimeRemainingLabel.text = string.Empty;
                this.TimeRemainingLabel.gameObject.SetActive(false);
            }

            yield return new WaitForSeconds(1f);
        }
    }

    private IEnumerator Coroutine_CycleCard() {
        int currentIndex = 0;
        while(true) {
            yield return new WaitForSeconds(4);
            // The index wraps round the pool: with 3 cards it shows 1, 2, 0, 1, and so on, since
            // index 0 was drawn first.
            currentIndex = (currentIndex + 1) % this.model.StepBoxCardPool.Count;
            int cardID = this.model.StepBoxCardPool[currentIndex].ID;
            Card card = Managers.Card.GetCardByID(cardID);
            // Cycled cards are drawn at level 1, while the first card uses the pool entry's level.
            this.CyclingCard.initialize(card, 1, false, false);
        }
    }

    private IEnumerator Coroutine_CycleItem() {
        int currentIndex = 0;
        while(true) {
            yield return new WaitForSeconds(4);
            currentIndex = (currentIndex + 1) % this.model.StepBoxItemPool.Count;
            int itemID = this.model.StepBoxItemPool[currentIndex];
            ServiceItemData item = Managers.Items.GetItem(itemID);
            this.CyclingItem.initialize(item);
        }
    }
    #endregion

    #region Callbacks
    private void OnClickBuyButton() {
        Managers.Store.BuyItem(this.model, originTracking);
    }

    private void OnClickCyclingCard() {
        // Same card and item lists as OnClickCyclingItem, differing only in the last argument.
        Managers.Popup.Load<CardListPopup>().Init(this.model.StepBoxCardPool.ConvertAll<int>(x => x.ID), this.model.StepBoxItemPool, true).Show();
    }

    private void OnClickCyclingItem() {
        Managers.Popup.Load<CardListPopup>().Init(model.StepBoxCardPool.ConvertAll<int>(x => x.ID), model.StepBoxItemPool, false).Show();
    }

    private void OnClickInfoButton() {
        Managers.Popup.Load<StepBoxTiersPopup>().Init(this.model).Show();
    }

    private void OnCardClick(tk2dUIItem item) {
        CardViewFull card = item.GetComponent<CardViewFull>();
        // The info popup gets card data at level 1 for the clicked view's card ID.
        ServiceCardData cardData = new ServiceCardData(card.cardID, 1);
        this.InfoPopup.Init(cardData, card).Show();
    }
    #endregion
}
