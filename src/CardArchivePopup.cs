/*
 * Shows two scrollable tabs, one of attainable cards and one of combo cards, laid out in columns
 * of two with each card flagged as found or not. Init stores the starting tab and the count texts.
 * OnAfterShow resets the loaded flags and selects that tab, and OnTabChange fills a tab's
 * container when its flag allows. Card views come from a shared Pool whose factory routes each new
 * card's click to OnCardClick, which opens a lazily created info popup. Each frame, Update shows
 * only the columns that overlap the visible area.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using System.Collections.Generic;
using LanviMex;
using LanviMex.Data;
using LanviMex.Utils;

public class CardArchivePopup : Popup {
    public tk2dUIToggleButtonGroup Tabs;

    public GameObject CardsPanel;
    public GameObject CombosPanel;

    public GameObject Loading;

    public TextMeshPro CardsCountText;
    public tk2dUIScrollableArea CardsScroller;
    public tk2dUILayoutContainerSizer CardsContainer;

    public TextMeshPro CombosCountText;
    public tk2dUIScrollableArea CombosScroller;
    public tk2dUILayoutContainerSizer CombosContainer;

    public BoxCollider ScrollerVisibleArea;
    private Bounds scrollerVisibleBounds;

    public GameObject CardPrefab;
    public GameObject CardsColumnPrefab;

    public GameObject CardInfoPopupPrefab;
    private CardInfoPopup _InfoPopup;

    public GameObjectPool Pool {
        get;
        private set;
    }

    /// <summary>
    /// Created on first read and kept through its own hides via DontDestroyOnHide, so OnHide
    /// destroys it explicitly.
    /// </summary>
    public CardInfoPopup InfoPopup {
        get {
            if (_InfoPopup == null) {
                _InfoPopup = Managers.Popup.Load<CardInfoPopup>(CardInfoPopupPrefab);
                _InfoPopup.ShowUpgrade = false;
                _InfoPopup.DontDestroyOnHide = true;
            }
            return _InfoPopup;
        }
        private set { _InfoPopup = value; }
    }


    public void Awake() {
        // The factory subscribes the click handler once, when a card is instantiated, so a reused
        // card is not subscribed again.
        Pool = ScriptableObject.CreateInstance<GameObjectPool>();
        Pool.Initialize(0, delegate {
            var card = Instantiate(CardPrefab);
            card.GetComponent<tk2dUIItem>().OnClickUIItem += OnCardClick;
            return card;
        });
    }

    void Update() {
        // Tab index 0 checks the cards container; any other index checks the combos container.
        UpdateScrollerDisplay(Tabs.SelectedIndex == 0 ? CardsContainer : CombosContainer);
    }

    public override void OnAfterShow() {
        base.OnAfterShow();

        scrollerVisibleBounds = ScrollerVisibleArea.bounds;
        // Thickens the bounds along z so columns at another depth still pass the overlap test on x
        // and y.
        scrollerVisibleBounds.Expand(new Vector3(0, 0, 2));

        // Clearing both flags on each show lets LoadCards and LoadCombos pass their guard the next
        // time their tab is chosen.
        cardsLoaded = false;
        combosLoaded = false;

        Tabs.SelectedIndex = initialTab;
    }

    public override void OnHide() {
        Pool.Clear();
        if (_InfoPopup != null) {
            Destroy(_InfoPopup.gameObject);
        }
        base.OnHide();
    }


    private bool cardsLoaded;
    private bool combosLoaded;
    private int initialTab;

    public CardArchivePopup Init(int tab = 0) {
        base.Init();
        initialTab = tab;

        CardsCountText.text = LocalizationUtil.LocalizeUI("Cards Collected") + " :" + Managers.Player.UserData.DiscoveredCards + "/" + Managers.Card.RegularCardCount;
        CombosCountText.text = LocalizationUtil.LocalizeUI("Combos Researched") + " :" + Managers.Player.UserData.DiscoveredCombos + "/" + Managers.Card.ComboCardCount;

        return this;
    }

    public void OnTabChange() {
        switch (Tabs.SelectedIndex) {
            case 0:
                CardsPanel.SetActive(true);
                CombosPanel.SetActive(false);
                LoadCards();
                break;
            case 1:
                CombosPanel.SetActive(true);
                CardsPanel.SetActive(false);
                LoadCombos();
                break;
        }
    }

    private void LoadCards() {
        if (cardsLoaded)
            return;
        cardsLoaded = true;

        Loading.SetActive(true);

        Managers.Deck.GetDiscoveredCards(response => {
            // Unity's overloaded equality makes a destroyed popup compare equal to null, so a
            // response that arrives after the popup is gone is dropped.
            if (this == null)
                return;

            Loading.SetActive(false);

            // A failed request gives an empty list, so every card is shown as not discovered.
            var DiscoveredCards = response.Response.Result ? response.DiscoveredCards : new List<int>();

            var allCards = Managers.Card.GetAttainableCards();
            // LINQ ordering is stable, so the list ends up sorted by rarity descending, with names
            // ascending within each rarity.
            allCards = allCards.OrderBy(x => x.Name).OrderByDescending(x => x.Rarity).ToList();

            // Each pass takes two cards for one column. An odd count leaves the last column with a
            // null second card flagged false, e.g. five cards give (1,2), (3,4), (5,null).
            for (int i = 0; i < allCards.Count; ) {
                var pair = new List<Card>();
                var flags = new List<bool>();
                pair.Add(allCards[i]);
                flags.Add(DiscoveredCards.FindIndex(x => x == allCards[i].ID) > -1);
                i++;

                pair.Add(i < allCards.Count ? allCards[i] : null);
                flags.Add(i < allCards.Count ? DiscoveredCards.FindIndex(x => x == allCards[i].ID) > -1 : false);
                i++;

                var column = Instantiate(CardsColumnPrefab).GetComponent<CardsColumn>();
                column.Init(pair, flags, Pool);
                column.transform.SetParent(CardsContainer.transform, false);
                CardsContainer.AddLayout(column.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
            }

            // The scroll length matches the filled container width, and x is reset to 0 so the
            // list starts at its beginning.
            CardsScroller.ContentLength = CardsContainer.GetInnerSize().x;
            CardsScroller.contentContainer.transform.localPosition = new Vector3(0, CardsScroller.contentContainer.transform.localPosition.y, CardsScroller.contentContainer.transform.localPosition.z);
        });
    }

    private void LoadCombos() {
        if (combosLoaded)
            return;
        combosLoaded = true;

        // Unlike cards, combos are built synchronously with no loading indicator. A card counts as
        // found when any combo for it is in the inventory.
        var comboCards = Managers.Card.GetComboCards();
        comboCards = comboCards.OrderBy(x => x.Name).OrderByDescending(x => x.Rarity).ToList();

        for (int i = 0; i < comboCards.Count; ) {
            var pair = new List<Card>();
            var flags = new List<bool>();
            pair.Add(comboCards[i]);
            flags.Add(Managers.Combo.IsAnyComboForCardInInventory(comboCards[i].ID));
            i++;

            pair.Add(i < comboCards.Count ? comboCards[i] : null);
            flags.Add(i < comboCards.Count ? Managers.Combo.IsAnyComboForCardInInventory(comboCards[i].ID) : false);
            i++;

            var column = Instantiate(CardsColumnPrefab).GetComponent<CardsColumn>();
            column.Init(pair, flags, Pool);
            column.transform.SetParent(CombosContainer.transform, false);
            CombosContainer.AddLayout(column.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
        }

        CombosScroller.ContentLength = CombosContainer.GetInnerSize().x;
        CombosScroller.contentContainer.transform.localPosition = new Vector3(0, CombosScroller.contentContainer.transform.localPosition.y, CombosScroller.contentContainer.transform.localPosition.z);
    }

    private void UpdateScrollerDisplay(tk2dUILayoutContainerSizer container) {
        for (int i = 0; i < container.transform.childCount; i++) {
            var column = container.transform.GetChild(i).GetComponent<CardsColumn>();

            // A column is shown when the first collider found on it or its children overlaps the
            // visible bounds, and hidden otherwise.
            if (column.GetComponentInChildren<BoxCollider>().bounds.Intersects(scrollerVisibleBounds)) {
                column.Show();
            }
            else {
                column.Hide();
            }
        }
    }

    private void OnCardClick(tk2dUIItem item) {
        // Clicks on a card whose local rotation is not zero are ignored.
        if (item.transform.localEulerAngles != Vector3.zero)
            return;

        var cardView = item.GetComponent<CardViewFull>();
        // Builds card data from the view's cardID with a second argument of 1 and opens the shared
        // info popup on it.
        var cardData = new ServiceCardData(cardView.cardID, 1);
        InfoPopup.Init(cardData, cardView, null, null).Show();
    }
}
