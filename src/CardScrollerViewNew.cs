/*
 * Shows a horizontal, scrollable row of cards by binding a small pool of reusable card views to a
 * sorted and filtered list of card data. Data enters through Init, Add and Remove, and those calls
 * only set the _needsReload and _needsSortFilter flags. Update applies inertial scrolling and
 * flags a reload whenever the scroll position changes. LateUpdate then runs Refresh once, which
 * re-sorts and re-filters if flagged, and then places and scales the visible views, squeezing
 * cards near the edges. Input from either tk2dUIItem or FingerGesturesHelper is routed into
 * OnDragBegin, OnDragMove and OnDragEnd. A mostly vertical drag on a card lifts it out of the row
 * and asks OnCardDragEnd whether to remove it.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DorvaDex;
using LanviMex.Utils;

[RequireComponent(typeof(RectTransform))]
public class CardScrollerViewNew : MonoBehaviour {
    
    /// <summary>
    /// SortBy picks one of these values, and ActuallyDoSort applies it on the next refresh.
    /// </summary>
    public enum SortOrder {
        Alpha = 0,
        Attack = 1,
        Defense = 2,
        InDeck = 3,
        NoDeck = 4,

        DustFirst = 5,
        DustInDeckRarity = 6,
        UpgradeTutorial = 7,

		FragmentCount = 8,
		ComboMasteryTokenCount = 9
    }

    public bool ShowComboBanner;
    public bool ScaleCardsToFit;
    public bool ShowUpgrade;
    public bool ShowFragments;
    public bool ShowMasteryTokens;
    
    public GameObject CardPrefab;
    public GameObject CardInfoPopupPrefab;
    private CardInfoPopup _InfoPopup;
    /// <summary>
    /// The popup is loaded on first access, and ShowUpgrade is copied only at that moment.
    /// DontDestroyOnHide lets the same instance be reused for every tap, and OnDestroy destroys it.
    /// </summary>
    public CardInfoPopup InfoPopup
    {
        get
        {
            if (_InfoPopup == null)
            {
                _InfoPopup = Managers.Popup.Load<CardInfoPopup>(CardInfoPopupPrefab);
                _InfoPopup.ShowUpgrade = ShowUpgrade;
                _InfoPopup.DontDestroyOnHide = true;
            }
            
            return _InfoPopup;
        }
        private set { _InfoPopup = value; }
    }
    /// <summary>
    /// A nonzero value switches the filter to combo-partner mode and changes how banners are
    /// chosen. ActuallySortByComboAvailability sets it, and SortBy clears it when leaving combo
    /// sorting.
    /// </summary>
    public int ComboableCardID { get; set; }
    
    /// <summary>
    /// Used in Update as the fraction of the current speed removed per second since the finger was
    /// released.
    /// </summary>
    [Range(0, 1)] public float Deceleration = 0.9f;
    public int Rows = 1;
    public bool EnableDragging = true;
    
    /// <summary>
    /// Unit indices pinned to the front after every sort. The list is replaced only when a caller
    /// passes a non-null list.
    /// </summary>
    private List<UnitIndex> _cardsInFront = new List<UnitIndex>();
    private int _defaultCardID = 10001;
    private CardFilter _cardFilter;
    
    private SortOrder _sortOrder;
    private bool _sortByComboAvailability;
    
    /// <summary>
    /// A pool of reusable views; CardAtIndex maps a data index onto it by modulo.
    /// </summary>
    private List<CardViewFull> _cards = new List<CardViewFull>();
    /// <summary>
    /// Assigning a filter resets the scroll and flags a full re-sort and re-filter.
    /// </summary>
    public CardFilter CardFilter { get { return _cardFilter; } set { _cardFilter = value; ResetScroller(); } }

    /// <summary>
    /// Reads and writes the Collider, which Awake guarantees exists by adding a BoxCollider when
    /// none is present.
    /// </summary>
    public bool touchEnabled {
        get { return GetComponent<Collider>().enabled; }
        set { GetComponent<Collider>().enabled = value; }
    }

    /// <summary>
    /// _cardData holds every card in sorted order; _filteredCardData is the displayed subset. With
    /// no filter and no combo card, both fields refer to the same list instance.
    /// </summary>
    private List<ServiceCardData> _cardData = new List<ServiceCardData>();
    private List<ServiceCardData> _filteredCardData = new List<ServiceCardData>();

    public int Count { get { return _filteredCardData.Count; } }
    public int UnfilteredCount { get { return _cardData.Count; } }

    /// <summary>
    /// Index of the card under the container's center, because x = 0 is the center in CardIndexAt.
    /// It falls back to the last index when no card is there, which gives -1 for an empty list.
    /// </summary>
    public int CurrentIndex { get { var index = CardIndexAt(0); return index >= 0 ? index : _filteredCardData.Count - 1; } }

    public List<CardViewFull> Cards { get { return _cards; } }
    
    private CardView _comboSortCard1, _comboSortCard2;
    /// <summary>
    /// The negative z moves a lifted card toward the camera, in front of the row.
    /// </summary>
    private static readonly Vector3 DRAGGED_CARD_OFFSET = new Vector3(0, 0, -0.5f);
    /// <summary>
    /// Expressed as a fraction of screen height: once the accumulated horizontal movement passes
    /// 0.2 × Screen.height, a drag can no longer become a drag-out. OnDragEnd also reuses this
    /// value as the return tween's duration in seconds.
    /// </summary>
    private const float DISABLE_DRAG_OUT_HORIZONTAL_DISTANCE_THRESHOLD = 0.2f;
    /// <summary>
    /// For example, on a 1080-pixel-tall screen a vertical move of more than 21.6 pixels counts as
    /// significant.
    /// </summary>
    private const float DRAGGED_OUT_VERTICAL_DISTANCE_THRESHOLD = 0.02f;

    private float _containerWidth;
    private float _containerHeight;
    private float _cardScale;
    private float _cardWidth;
    private float _lastScrollX;
    /// <summary>
    /// The content offset in local units, kept within [0, _maxScrollX]; 0 shows the first card at
    /// the left edge.
    /// </summary>
    private float _scrollX;
    private float _maxScrollX;
    private float _scrollSpeed;
    private float _maxSpeed;
    private Vector2 _dragStartScreenPos;
    private Vector2 _dragStartPos;
    /// <summary>
    /// This is -1 when no card was under the start point, or after a drag-out has been resolved.
    /// </summary>
    private int _dragStartIndex;
    private float _dragStartTime;
    private float _dragStartScrollX;
    /// <summary>
    /// While true, Refresh leaves the lifted card where it is, and Update stops flagging reloads on
    /// scroll changes.
    /// </summary>
    private bool _draggedOut;
    private bool _isDragging;
    private float _lastDragTime;
    private float _totalHorizontalDragDistance;
    private bool _hasTouched;
    
    /// <summary>
    /// _needsReload makes LateUpdate call Refresh. _needsSortFilter also makes Refresh rebuild the
    /// order and the filter first. Setting only _needsReload repositions the views without
    /// re-sorting.
    /// </summary>
    private bool _needsReload;
    private bool _needsSortFilter;

    public event DataUpdateHandler OnDataUpdate;
    public event CardTapHandler OnCardTap;
    /// <summary>
    /// A plain delegate field rather than an event. Being non-null is also one of the conditions
    /// that allow drag-outs in OnDragMove.
    /// </summary>
    public CardDragEndHandler OnCardDragEnd;
    public event CardSwipeOutHandler OnCardSwipeOut;

    private void Awake() {
        Messenger.AddListener("TUTORIAL_ACTIVATED", StartTutorial);

        ComboableCardID = 0;

        _containerWidth = GetComponent<RectTransform>().rect.width;
        _containerHeight  = GetComponent<RectTransform>().rect.height;
        // An added collider is sized to the container with zero depth. An existing collider keeps
        // its own size.
        var boxCollider2D = GetComponent<BoxCollider>();
        if (boxCollider2D == null) {
            boxCollider2D = gameObject.AddComponent<BoxCollider>();
            boxCollider2D.size = new Vector3(_containerWidth, _containerHeight, 0f);
        }
        
        var cardAnchor = new Vector2(0.5f, 0.5f);
        var cards = transform.GetComponentsInChildren<CardViewFull>(true);
        // The loop bound starts at 10 at least, but it is recomputed once the first card has been
        // measured.
        var max = Mathf.Max(10, cards.Length);
        for (var i = 0; i < max; i++) {
            GameObject card;

            if (i < cards.Length) {
                card = cards[i].gameObject;

            } else if (CardPrefab == null) {
                card = CardViewFull.instantiateCard();
                
            } else {
                card = Instantiate(CardPrefab) as GameObject;
            }

            card.GetComponent<CardViewFull>().fragmentsVisible = ShowFragments;
            card.GetComponent<CardViewFull>().masteryTokensVisible = ShowMasteryTokens;
            card.SetLayer(gameObject.layer, withChildren: true);
            card.transform.SetParent(transform, false);
            card.SetActive(false);
            card.transform.localScale = Vector3.one;
            _cards.Add(card.GetComponent<CardViewFull>());

            if (i == 0) {
                // With ScaleCardsToFit, the card collider's height is scaled to the container
                // height; otherwise the scale is fixed at 0.5. The width adds a 3% gap. Example: a
                // 600-tall container and a 300-tall collider give a scale of 2, and a 200-wide
                // collider then gives _cardWidth = 412.
                _cardScale = ScaleCardsToFit ? (_containerHeight / card.GetComponent<BoxCollider>().size.y) : 0.5f;
                _cardWidth = (card.GetComponent<BoxCollider>().size.x * _cardScale) * 1.03f;
                // The pool is shrunk to one screen's worth plus one. For example, 1000 / 412
                // rounds up to 3, plus 1 gives 4 views. Any existing child cards are all kept.
                max = Mathf.Max(Mathf.CeilToInt(_containerWidth / _cardWidth) + 1, cards.Length);
            }
        }

        // The tk2d path feeds press, move and release into the same drag handlers. This path has
        // no swipe handling.
        if (GetComponent<tk2dUIItem>() != null) {
            GetComponent<tk2dUIItem>().OnClick += OnClick;
            GetComponent<tk2dUIItem>().OnDown += OnPress;
            GetComponent<tk2dUIItem>().OnRelease += OnRelease;
        } else {
            FingerGesturesHelper.OnObjectTap(gameObject, OnTap);
            FingerGesturesHelper.OnObjectDrag(gameObject, OnDragBegin, OnDragMove, OnDragEnd);
            FingerGesturesHelper.OnObjectSwipe(gameObject, OnSwipe);
        }

        Messenger.AddListener("REFRESH_CARD_SCROLLER_DISPLAY", ForceRefresh);
    }
    
    /// <summary>
    /// Unhooking OnInputUpdate here covers a press that never received its release.
    /// </summary>
    void OnDestroy() {
        Messenger.RemoveListener("TUTORIAL_ACTIVATED", StartTutorial);
        FingerGesturesHelper.OnObjectTap(gameObject, null);
        FingerGesturesHelper.OnObjectDrag(gameObject, null, null, null);
        FingerGesturesHelper.OnObjectSwipe(gameObject, null);
        if (_InfoPopup != null) {
            Destroy(_InfoPopup.gameObject);
        }

        Messenger.RemoveListener("REFRESH_CARD_SCROLLER_DISPLAY", ForceRefresh);
        tk2dUIManager.Instance.OnInputUpdate -= OnInputUpdate;
    }

    private void StartTutorial() {
        foreach (var card in _cards) {
            Managers.Tutorial.SetHighlightable(card.gameObject);
        }
    }
    
    public void Init(List<InventoryCard> cards, bool reset = true) {
        // Wraps each inventory card in a ServiceCardData.
        Init(cards.Select(card => new ServiceCardData(card)).ToList(), reset);
    }

    public void Init(List<ServiceCardData> cards, bool reset = true) {
        // Keeps the caller's list reference until the next sort replaces it with a new list. The
        // flags are set even when reset is false, so the data refreshes while the scroll position
        // is kept.
        _cardData = cards;

        if (reset) {
            ResetScroller();
        }

        _needsReload = true;
        _needsSortFilter = true;
    }

    public void ResetScroller() {
        // Caps the momentum speed at 20 card widths per second. The call also returns to the start
        // and stops any drag or momentum, but it leaves _draggedOut untouched.
        _maxSpeed = _cardWidth * 20;
        _scrollX = 0;

        _needsReload = true;
        _needsSortFilter = true;

        _lastScrollX = 0;
        _scrollSpeed = 0;
        _isDragging = false;
    }

    public void SortBy(SortOrder order, List<UnitIndex> cardsInFront = null) {
        // The scroll position resets only when the order actually changes.
        if (order != _sortOrder) {
            ResetScroller();
        }

        if (_sortByComboAvailability) {
            _sortByComboAvailability = false;
            ComboableCardID = 0;
        }

        _sortOrder = order;
        
        if (cardsInFront != null) {
            _cardsInFront = cardsInFront;
        }
        
        _needsReload = true;
        _needsSortFilter = true;
    }
    
    private void ActuallyDoSort()
    {
        // LINQ ordering is stable, so each full re-sort becomes the primary key, with the previous
        // order as the tie-breaker. The baseline is name first, then level, then rarity
        // descending.
        _cardData = _cardData.OrderByDescending(x => x.BaseCard.Rarity).ToList();
        _cardData = _cardData.OrderBy(x => x.Level).ToList();
        _cardData = _cardData.OrderBy(x => x.BaseCard.Name).ToList();
        
        switch (_sortOrder) {
            case SortOrder.Alpha:
                // this is done above
                break;

            case SortOrder.Attack:
                _cardData = _cardData.OrderByDescending(x => x.Stats.Attack).ToList();
                break;

            case SortOrder.Defense:
                _cardData = _cardData.OrderByDescending(x => x.Stats.Health).ToList();
                break;
            
            case SortOrder.InDeck:
                // Orders by the deck id returned for each unit, largest first; NoDeck below
                // reverses this.
                _cardData = _cardData.OrderByDescending(x => Managers.Deck.GetDeckIdForUnit(x.UnitIndex)).ToList();
                break;

            case SortOrder.NoDeck:
                _cardData = _cardData.OrderBy(x => Managers.Deck.GetDeckIdForUnit(x.UnitIndex)).ToList();
                break;
            
            case SortOrder.DustFirst:
                _cardData = _cardData.OrderByDescending(x => x.IsUpgradeBoost).ToList();
                break;
            
            case SortOrder.DustInDeckRarity:
                // Each chained OrderByDescending re-sorts the whole sequence, so the last call
                // dominates. Upgrade boosts come first, then deck id descending, then Stats.Rarity
                // descending.
                _cardData = _cardData.OrderByDescending(x => x.Stats.Rarity)
                    .OrderByDescending(x => Managers.Deck.GetDeckIdForUnit(x.UnitIndex))
                    .OrderByDescending(x => x.IsUpgradeBoost).ToList();
                break;

            case SortOrder.UpgradeTutorial:
                // False sorts before true, so non-boost cards come first, then deck id descending,
                // then rarity ascending.
                _cardData = _cardData.OrderBy(x => x.Stats.Rarity)
                    .OrderByDescending(x => Managers.Deck.GetDeckIdForUnit(x.UnitIndex))
                    .OrderBy(x => x.IsUpgradeBoost).ToList();
                break;

		    case SortOrder.FragmentCount:
			    // Cards ready to upgrade come first, and within each group cards are ordered by
			    // fragment count, highest first.
			    _cardData = _cardData.OrderByDescending(x => x.Fragments)
				    .OrderByDescending(x => x.IsReadyToUpgrade).ToList();
			    break;
			
		    case SortOrder.ComboMasteryTokenCount:
			    // Cards whose mastery is ready come first, then cards by progress toward the next
			    // mastery cost. For example, 30 tokens toward a cost of 40 gives 0.75. A cost of 0
			    // or less yields 0, which avoids dividing by zero.
			    _cardData = _cardData.OrderByDescending(x => 
				    Managers.Combo.GetMasteryCost(x.MasteryLevel + 1) > 0 ?
					x.ComboMasteryTokens * 1f / Managers.Combo.GetMasteryCost(x.MasteryLevel + 1) : 0f)
				    .OrderByDescending(x => x.ComboMasteryReady).ToList();
			    break;
        }

        // Applied last, so pinned cards lead regardless of the chosen order.
        _cardData = _cardData.OrderByDescending(x => _cardsInFront.Contains(x.UnitIndex)).ToList();
    }

    public void SortCardsByComboAvailability(CardView card1, CardView card2, List<UnitIndex> cardsInFront = null) {
        // Always resets the scroll. The sort itself runs in Refresh.
        ResetScroller();
        
        _sortByComboAvailability = true;
        _comboSortCard1 = card1;
        _comboSortCard2 = card2;

        if (cardsInFront != null) {
            _cardsInFront = cardsInFront;
        }

        _needsReload = true;
        _needsSortFilter = true;
    }

    private void ActuallySortByComboAvailability() {
        // Rarity descending is the primary key, then name, then level.
        var result = _cardData.OrderBy(x => x.Level).OrderBy(x => x.BaseCard.Name).OrderByDescending(x => x.Stats.Rarity);
        // When exactly one card is given, its partners with an available combo come first, and
        // within each group cards whose combo is not yet learned come before learned ones. When
        // both or neither are given, combo mode is left and cards with research available come
        // first.
        if ((_comboSortCard1 != null) ^ (_comboSortCard2 != null)) {
            var card = _comboSortCard1 ?? _comboSortCard2;
            ComboableCardID = card.cardID;
            result = result.OrderBy(x => Managers.Combo.IsComboLearned(ComboableCardID, x.CardID))
                .OrderByDescending(x => Managers.Combo.IsComboAvailable(ComboableCardID, x.CardID));
            
        } else {
            ComboableCardID = 0;
            result = result.OrderByDescending(x => Managers.Combo.IsResearchAvailable(x.CardID));
        }

        if (_cardsInFront != null) {
            // Pins the front cards last so they win over the combo ordering.
            result = result.OrderByDescending(x => _cardsInFront.Contains(x.UnitIndex));
        }

        _cardData = result.ToList();
    }

    private void ActuallyApplyFilterForReal() {
        // In normal mode the filter's match test is applied, and the filter's own sort order is
        // then applied on top. In combo mode the filter is ignored, and only cards with a combo
        // result against ComboableCardID remain.
        if (ComboableCardID == 0) {
            if (_cardFilter == null) {
                _filteredCardData = _cardData;

            } else {
                _filteredCardData = _cardData.Where(_cardFilter.IsMatch).ToList();
                // Other TSortOrder values keep the scroller's own order among the matches.
                switch (_cardFilter.SortOrder) {
                    case CardFilter.TSortOrder.Alpha:
                        _filteredCardData = _filteredCardData.OrderBy(x => x.BaseCard.Name).ToList();
                        break;
                    case CardFilter.TSortOrder.Attack:
                        _filteredCardData = _filteredCardData.OrderByDescending(x => x.Stats.Attack).ToList();
                        break;
                    case CardFilter.TSortOrder.Defense:
                        _filteredCardData = _filteredCardData.OrderByDescending(x => x.Stats.Health).ToList();
                        break;
                }
            }
        
        } else {
            _filteredCardData = _cardData.Where(x => Managers.Combo.GetComboResult(x.CardID, ComboableCardID) != null).ToList();
        }

        // Raised after every re-filter so listeners can read Count and the other counts.
        if (OnDataUpdate != null) {
            OnDataUpdate(this);
        }
    }

    /// <summary>
    /// Maps the search bar's sort choice onto SortBy; other values leave the order as it is.
    /// </summary>
    private void OnSearchChange(CardScrollerSearchBarView searchBar, CardScrollerSearchBarView.TSortOrder sortOrder, 
        string searchText) {

        switch (sortOrder) {
            case CardScrollerSearchBarView.TSortOrder.Alpha:
                SortBy(SortOrder.Alpha);
                break;
                
            case CardScrollerSearchBarView.TSortOrder.Attack:
                SortBy(SortOrder.Attack);
                break;
                
            case CardScrollerSearchBarView.TSortOrder.Defense:
                SortBy(SortOrder.Defense);
                break;
        }
    }

    /// <summary>
    /// Handler for the refresh message; it flags a full re-sort and reload.
    /// </summary>
    private void ForceRefresh() {
        _needsReload = true;
        _needsSortFilter = true;
    }

    private void Refresh() {
        // LateUpdate has already cleared _needsReload, but _needsSortFilter stays set, so the sort
        // still happens on the next refresh.
        if (!gameObject.activeInHierarchy) {
            SLog.Warn("Trying to refresh an inactive card scroller");
            return;
        }

        if (_needsSortFilter) {
            _needsSortFilter = false;
            if (_sortByComboAvailability) {
                ActuallySortByComboAvailability();
            } else {
                ActuallyDoSort();
            }

            ActuallyApplyFilterForReal();
        }

        // Keeps the view pinned to the end when the list changes size. For example, if the view
        // sits at the end with a maximum of 800, adding a card raises the maximum to 1212, and the
        // scroll follows it.
        var wasAtEnd = _maxScrollX > 0 && _scrollX >= _maxScrollX;
        // This is the content width minus the container width, never negative. For example, 5
        // cards × 412 − 1000 = 1060.
        _maxScrollX = Mathf.Max(0f, _cardWidth * _filteredCardData.Count - _containerWidth);
        
        if (_scrollX > _maxScrollX || wasAtEnd) {
            _scrollX = _maxScrollX;
        }

        // Every pool view is switched off, and only the visible range is switched back on below.
        _cards.ForEach(c => {
                                       c.gameObject.SetActive(false);
                                       c.status = CardView.CardStatus.inHand;
                                   });

        float minX = -_containerWidth / 2;
        // Example: with _scrollX = 500, a width of 412 and a 1000-wide container, from = 1 and to
        // = ceil(1500 / 412) = 4, so indices 1 to 3 are shown.
        var from = Mathf.FloorToInt(_scrollX / _cardWidth);
        var to = Mathf.Min(_filteredCardData.Count, Mathf.CeilToInt((_scrollX + _containerWidth) / _cardWidth));

        for (int i = from; i < to; i++) {
            var card = CardAtIndex(i);
            card.gameObject.SetActive(true);

            // The lifted card stays active but keeps the position the drag gave it.
            if (i == _dragStartIndex && _draggedOut) {
                continue;
            }
            
            // cardX is the card's center measured from the container's left edge.
            float cardX = _cardWidth / 2 + i * _cardWidth - _scrollX;
            // Despite its name, this is the distance from the card's center to the nearer
            // container edge.
            float distanceFromCenter = Mathf.Min(cardX, _containerWidth - cardX);
        
            float cardLeftOffset = i * _cardWidth - _scrollX;
            float cardRightOffset = cardLeftOffset + _cardWidth;

            if (_filteredCardData [i] != null) {
                // Views are recycled by modulo, so scrolling rebinds a view whenever the data at
                // its slot changes. Unchanged views are left alone.
                if (card.CardData != _filteredCardData [i]) {
                    card.initialize (_filteredCardData [i], CardView.CardStatus.offScreen, 0);
                    card.status = CardView.CardStatus.inHand;

                    card.fragmentsVisible = ShowFragments;
                    card.masteryTokensVisible = ShowMasteryTokens;

                    // OnTap finds the tapped view by this exact name.
                    card.name = name + " Card " + i;
                    if (_hasTouched && _scrollSpeed != 0f) {
                        Managers.Audio.PlaySound ("UI/cardbabies_deck_scroll");
                    }
                }
                
                // In combo mode the banner reflects the combo with ComboableCardID; otherwise it
                // reflects whether the card itself has research available.
                if (ShowComboBanner) {
                    if (ComboableCardID > 0) {
                        var combo = Managers.Combo.GetComboResult (card.cardID, ComboableCardID);
                        if (combo == null) {
                            card.banner = CardView.Banner.noCombo;
                        } else {
                            card.banner = Managers.Combo.IsResearchAvailable (combo) ? CardView.Banner.needsResearch : CardView.Banner.learnedCombo;
                        }
                    } else {
                        card.banner = Managers.Combo.IsResearchAvailable (card.cardID) ? CardView.Banner.needsResearch : CardView.Banner.learnedCombo;
                    }
                } else {
                    card.banner = CardView.Banner.none;
                }
            }

            float distance;
            // A card whose center is within half a card of an edge is pushed 90% of its overflow
            // inward and shrunk. Example: with a width of 400 and cardX = 100 on the left, the
            // card moves to 190, and its scale factor becomes 190 / 400 × 2 = 0.95.
            if (distanceFromCenter < _cardWidth / 2) {

                if (cardX < -minX) {
                    cardX += (_cardWidth / 2 - distanceFromCenter) * 0.9f;
                    distance = (cardX / _cardWidth) * 2;

                } else {
                    cardX -= (_cardWidth / 2 - distanceFromCenter) * 0.9f;
                    distance = ((_containerWidth - cardX) / _cardWidth) * 2;
                }

            } else {
                distance = 1;
            }

            // Depth rank from the nearer end of the range, capped at 4. Middle cards get a more
            // negative z, so they draw in front of edge cards.
            card.index = Mathf.Clamp(Mathf.Min(i - from, to - i), 0, 4);
            card.transform.localPosition = new Vector3(minX + cardX, 0, card.index * -.05f);
            card.transform.localScale = Vector3.one * (distance * _cardScale);
        }
        
        var cardsVisible = to - from;
        
        // When no extra child cards existed, this equals the pool size chosen in Awake.
        var cardsOnScreen = Mathf.Ceil(_containerWidth / _cardWidth) + 1;
        if (cardsVisible < cardsOnScreen) {
            var card = CardAtIndex(to);
            card.gameObject.SetActive(false);
        }
    }

    private CardViewFull CardAtIndex(int index) {
        // Index modulo pool size; the pool covers one screen plus one card, so the visible range
        // never maps two cards onto the same view.
        return _cards[index % _cards.Count];
    }

    /// <summary>
    /// x is local to the container's center. Example: with _scrollX = 500, x = 0, a 1000-wide
    /// container and cards 412 wide, (500 + 500) / 412 rounds down to index 2. The result is -1
    /// outside the data.
    /// </summary>
    protected int CardIndexAt(float x) {
        int i = Mathf.FloorToInt((_scrollX + x + _containerWidth / 2) / _cardWidth);
        return (i < _filteredCardData.Count && i >= 0) ? i : -1;
    }

    protected void OnTap(Vector2 fingerPos) {
        // A tap during momentum only stops the scrolling; it does not open the popup.
        if (_scrollSpeed != 0) {
            _scrollSpeed = 0;
            return;
        }

        var pos = ScreenUtil.ScreenToLocalPos(transform, fingerPos, tk2dUIManager.Instance.GetUICameraForControl(gameObject));
        var tapIndex = CardIndexAt(pos.x);
        if (tapIndex >= 0) {
            var card = transform.Find(name + " Card " + tapIndex).GetComponent<CardViewFull>();

            if (touchEnabled) {
                InfoPopup.Init(_filteredCardData[tapIndex], card).Show();
            }
        }
    }

    protected void OnClick() {
        var fingerPos = GetComponent<tk2dUIItem>().Touch.position;
        OnTap(fingerPos);
    }

    protected void OnPress() {
        // Starts a drag, then polls the touch every input update until OnRelease unsubscribes.
        var position = GetComponent<tk2dUIItem>().Touch.position;
        OnDragBegin(position, position);
        tk2dUIManager.Instance.OnInputUpdate += OnInputUpdate;
    }

    protected void OnInputUpdate() {
        var touch = GetComponent<tk2dUIItem>().Touch;
        OnDragMove(touch.position, touch.deltaPosition);
    }

    protected void OnRelease() {
        var position = GetComponent<tk2dUIItem>().Touch.position;
        tk2dUIManager.Instance.OnInputUpdate -= OnInputUpdate;
        OnDragEnd(position);
    }

    protected void OnDragBegin(Vector2 startPos, Vector2 fingerPos) {
        // Marks that the user has touched, which enables the scroll sound in Refresh, and cancels
        // any momentum.
        _hasTouched = true;
        
        _dragStartScreenPos = startPos;
        _dragStartPos = ScreenUtil.ScreenToLocalPos(transform, startPos, tk2dUIManager.Instance.GetUICameraForControl(gameObject));
        _dragStartScrollX = _scrollX;
        _dragStartIndex = CardIndexAt(_dragStartPos.x);
        _dragStartTime = Time.time;
        _lastDragTime = Time.time;
        _totalHorizontalDragDistance = 0;
        _scrollSpeed = 0;
        _draggedOut = false;
        _isDragging = true;

        // only show the traits ui and stuff if the card scroller is interactable
        if (_dragStartIndex >= 0 && touchEnabled) {
            var card = CardAtIndex(_dragStartIndex);
            card.ShowTraits();
        }
    }

    protected void OnDragMove(Vector2 fingerPos, Vector2 delta) {
        if (!_isDragging) {
            return;
        }
        
        var pos = ScreenUtil.ScreenToLocalPos(transform, fingerPos, tk2dUIManager.Instance.GetUICameraForControl(gameObject));
        var lastScrollX = _scrollX;

        // The scroll follows the finger: moving it left by d raises the scroll by d from where the
        // drag started.
        _scrollX = Mathf.Clamp(_dragStartScrollX - pos.x + _dragStartPos.x, 0f, _maxScrollX);
        _scrollSpeed = 0;

        // Speed is the scroll change per second since the last move. If no time has passed, a zero
        // change gives NaN, which is reset to 0, and a nonzero change gives infinity, which is
        // clamped to _maxSpeed.
        _scrollSpeed = Mathf.Clamp((_scrollX - lastScrollX) / (Time.time - _lastDragTime), -_maxSpeed, _maxSpeed);
        if (float.IsNaN(_scrollSpeed)) {
            _scrollSpeed = 0;
        }
        
        var lastDist = _scrollX - lastScrollX;
        var lastTime = Time.time - _lastDragTime;
        _lastDragTime = Time.time;

        _totalHorizontalDragDistance += Mathf.Abs(delta.x);
        
        bool draggingHorizontally = _totalHorizontalDragDistance > DISABLE_DRAG_OUT_HORIZONTAL_DISTANCE_THRESHOLD * Screen.height;
        bool draggingPrimarilyVertically = Mathf.Abs((fingerPos - _dragStartScreenPos).y) > Mathf.Abs((fingerPos - _dragStartScreenPos).x);
        bool draggedSignificantlyVertically = Mathf.Abs((fingerPos - _dragStartScreenPos).y) > DRAGGED_OUT_VERTICAL_DISTANCE_THRESHOLD * Screen.height;
        
        // A drag-out needs dragging enabled, a handler, little horizontal travel, and a movement
        // that is mostly and significantly vertical.
        _draggedOut = EnableDragging && OnCardDragEnd != null && !draggingHorizontally && draggingPrimarilyVertically && draggedSignificantlyVertically;
        if (_draggedOut && _dragStartIndex >= 0) {
            // Scrolling stops, and the card is enlarged by 10% and lifted forward. Its
            // tk2dUIDragItem is enabled so the card can follow the finger.
            _isDragging = false;
            _draggedOut = true;
            _scrollSpeed = 0;

            if (_dragStartIndex >= 0) {
                var card = CardAtIndex(_dragStartIndex);

                card.GetComponent<tk2dUIDragItem>().enabled = true;
                card.fragmentsVisible = false;
                card.masteryTokensVisible = false;
                card.transform.localScale = _cardScale * 1.10f * Vector3.one;
                card.transform.localPosition += DRAGGED_CARD_OFFSET;
            }
        }
    }

    protected void OnDragEnd(Vector2 fingerPos) {
        // The handler decides: true removes the card. False tweens it back over 0.2 seconds to its
        // slot, offset toward the camera, then snaps it into the slot and restores its overlays.
        if (_draggedOut && _dragStartIndex >= 0) {
            var card = CardAtIndex(_dragStartIndex);
            card.GetComponent<tk2dUIDragItem>().enabled = false;

            if (OnCardDragEnd != null && OnCardDragEnd (this, _dragStartIndex, card)) {
                Remove (_dragStartIndex);
                
            } else {
                // The slot position is clamped inside the container, so a card scrolled partly out
                // returns to a fully visible spot.
                var endPos = GetCardPositionAt(_dragStartIndex);
                var config = new GoTweenConfig().position(endPos + DRAGGED_CARD_OFFSET).setEaseType(GoEaseType.QuadOut);
                Go.addTween(new GoTween(card.transform, DISABLE_DRAG_OUT_HORIZONTAL_DISTANCE_THRESHOLD, config,
                    tween => {
                        if (touchEnabled) {
                            card.HideTraits();
                            card.fragmentsVisible = ShowFragments;
                            card.masteryTokensVisible = ShowMasteryTokens;
                        }
                        card.transform.position = endPos;
                        _draggedOut = false;
                        _needsReload = true;
                    }));
            }

            // Clearing the index makes the block below skip the already-handled card.
            _dragStartIndex = -1;
        }

        if (_dragStartIndex >= 0 && touchEnabled) {
            var card = CardAtIndex(_dragStartIndex);
            card.HideTraits();
            card.fragmentsVisible = ShowFragments;
            card.masteryTokensVisible = ShowMasteryTokens;
        }
        
        // A drag turned into a drag-out has no final scroll. Otherwise the speed from the last
        // move is kept, and Update turns it into momentum.
        if (!_isDragging) {
            return;
        }
        
        var pos = ScreenUtil.ScreenToLocalPos(transform, fingerPos, tk2dUIManager.Instance.GetUICameraForControl(gameObject));
        _scrollX = Mathf.Clamp(_dragStartScrollX - pos.x + _dragStartPos.x, 0f, _maxScrollX);
        _isDragging = false;
    }

    protected void OnSwipe(Vector2 startPos, FingerGestures.SwipeDirection direction, float velocity) {
        // Don't allow vertical dragging
        if ((direction & (FingerGestures.SwipeDirection.Up | FingerGestures.SwipeDirection.Down)) > 0) {
            _isDragging = false;
            _draggedOut = true;

            if (OnCardSwipeOut != null) {
                var pos = ScreenUtil.ScreenToLocalPos(transform, startPos, tk2dUIManager.Instance.GetUICameraForControl(gameObject));
                var tapIndex = CardIndexAt(pos.x);
                if (tapIndex >= 0) {
                    OnCardSwipeOut(this, tapIndex, direction);
                }
            }
        }
    }

    private void Update() {
        if (!_isDragging) {
            if (_scrollSpeed != 0) {
                // Speeds under 1/30 of a card width per second stop at once.
                if (Mathf.Abs(_scrollSpeed) < _cardWidth / 30) {
                    _scrollSpeed = 0;
                }
                
                // The decay grows with the time since the last drag event, and the clamp prevents
                // a sign flip. Example: at a speed of 1000 with Deceleration 0.9, the speed 0.5 s
                // after release is 1000 − 900 × 0.5 = 550. After about 1.11 s it reaches 0 and
                // _scrollSpeed is cleared.
                var deceleration = -_scrollSpeed * Deceleration;
                var lastTime = Time.time - _lastDragTime;
                
                var speed = _scrollSpeed < 0
                    ? Mathf.Clamp(_scrollSpeed + deceleration * lastTime, _scrollSpeed, 0)
                    : Mathf.Clamp(_scrollSpeed + deceleration * lastTime, 0, _scrollSpeed);

                if (speed == 0) {
                    _scrollSpeed = 0;
                }

                _scrollX = Mathf.Clamp(_scrollX + speed * Time.deltaTime, 0f, _maxScrollX);
            }
        }

        // Any scroll movement, unless a card is lifted out, flags one Refresh in LateUpdate.
        if ((!_draggedOut && _lastScrollX != _scrollX) || _needsReload) {
            _needsReload = true;
            _lastScrollX = _scrollX;
        }
    }

    /// <summary>
    /// Runs after all input and Update work, so a frame does at most one Refresh.
    /// </summary>
    private void LateUpdate() {
        if (_needsReload) {
            _needsReload = false;
            Refresh();
        }
    }

    public ServiceCardData GetCardData(int index) {
        // Returns null for an index past the end of the filtered list.
        return index < _filteredCardData.Count ? _filteredCardData [index] : null;
    }

    public Vector3 GetCardPositionAt(int index) {
        // Returns the slot center in world space, clamped so the whole card stays inside the
        // container.
        float cardX = _cardWidth / 2 + Mathf.Clamp(index * _cardWidth - _scrollX, 0, _containerWidth - _cardWidth) - _containerWidth / 2;
        return transform.TransformPoint (new Vector3 (cardX, 0, 0));
    }

    public void Add(UnitIndex unitIndex) {
        var data = Managers.Deck.GetCard(unitIndex);
        Add(data);
    }
    
    public void Add(InventoryCard card, bool refresh = true) {
        var data = new ServiceCardData(card);
        Add(data, refresh);
    }
    
    public void Add(ServiceCardData data, bool refresh = true) {
        // A card matching both CardID and UnitIndex is ignored. With refresh false, the card
        // appears on the next flagged refresh, which lets callers batch additions.
        if (_cardData.Exists(card => card.CardID == data.CardID && card.UnitIndex == data.UnitIndex)) {
            return;
        }

        _cardData.Add(data);
        if (refresh) {
            _needsReload = true;
            _needsSortFilter = true;
        }
    }
    
    public void Remove(int index) {
        if (index >= _filteredCardData.Count) {
            return;
        }
        
        // The index refers to the filtered list; the item is removed from the full list by
        // reference.
        _cardData.Remove(_filteredCardData[index]);
        
        _needsReload = true;
        _needsSortFilter = true;
    }

    public void Remove(ServiceCardData cardData) {
        // Matches on both CardID and UnitIndex, as Add does.
        var idx = _cardData.FindIndex(x => x.CardID == cardData.CardID && x.UnitIndex == cardData.UnitIndex);
        if (idx < 0) {
            return;
        }
        
        _cardData.Remove(_cardData[idx]);

        _needsReload = true;
        _needsSortFilter = true;
    }
    
    public void Remove(UnitIndex unitIndex) {
        // Every match on UnitIndex is removed, and the assert reports more than one.
        var removed = _cardData.RemoveAll(card => card.UnitIndex == unitIndex);
        MilaNex.Assert(removed < 2, this, "Removed {0} cards with unit index {1} from the card scroller, there should" +
        " never be more than one card with the same unit index", removed, unitIndex);
        if (removed > 0) {
            _needsReload = true;
            _needsSortFilter = true;
        }
    }

    public void UpdateCardData(ServiceCardData data) {
        // Replaces the item in both lists but does not re-sort, so a changed stat does not move
        // the card until the next full sort.
        var idx = _cardData.FindIndex(x => x.CardID == data.CardID && x.UnitIndex == data.UnitIndex);
        if (idx < 0) {
            return;
        }
        var oldData = _cardData[idx];
        _cardData[idx] = data;
        var filteredIdx = _filteredCardData.IndexOf(oldData);
        if (filteredIdx >= 0) {
            _filteredCardData[filteredIdx] = data;
        }

        _needsReload = true;
    }

    public List<ServiceCardData> GetAllCardsData() {
        // Returns a copy, so callers cannot change the scroller's list.
        return new List<ServiceCardData>(_cardData);
    }

    /// <summary>
    /// Hides the card for the given number of seconds and then shows it again; it must run as a
    /// coroutine.
    /// </summary>
    private IEnumerator HideCardWhileReloading(GameObject card, float duration) {
        card.SetActive(false);
        yield return new WaitForSeconds(duration);
        card.SetActive(true);
    }

    public delegate void CardTapHandler (CardScrollerViewNew scroller, int cardIndex);
    /// <summary>
    /// Returning true makes OnDragEnd remove the dragged card; false sends it back to its slot.
    /// </summary>
    public delegate bool CardDragEndHandler (CardScrollerViewNew scroller, int cardIndex, CardViewFull draggedCard);
    public delegate void CardSwipeOutHandler (CardScrollerViewNew scroller, int cardIndex, FingerGestures.SwipeDirection direction);
    public delegate void DataUpdateHandler (CardScrollerViewNew scroller);
}
