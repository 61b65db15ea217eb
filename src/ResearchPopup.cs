/*
 * Runs a two-slot research screen where the player drags cards from a scrollable library into two
 * slots, sees the combo's research time and gem cost, and starts the research as timed, paid
 * instantly with hard currency, or gated by a rewarded video when the popup is ad-locked. Awake
 * loads the slot card views once and wires press, release, drag and tutorial messages, and Init
 * resets the slots and reloads the library before each showing. Whether a slot is filled is not
 * stored anywhere else: a slot is filled exactly when its card view's GameObject is active. Card
 * moves run as coroutines (MoveCardToSlot, MoveCardToLibrary) that disable touch for the tween and
 * finish by calling UpdateDisplay, which re-sorts the library, tints the tubes and recomputes
 * time, cost and buttons. Starting research hands both card IDs and Index to the callbacks
 * registered through SetOnStartResearch and SetOnInstantResearch.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TMPro;

using LanviMex.Data;
using LanviMex.Utils;
using DorvaDex;

public class ResearchPopup : Popup {
    public tk2dCameraAnchor CloseButtonAnchor;
    public Transform TopPanel, BottomPanel;
    public tk2dUIToggleButtonGroup Tabs;
    /// <summary>
    /// Maps tutorial tab keys to Tabs indices; OnTabChange reads index 0 as the current deck, 1 as
    /// owned cards outside that deck, and anything else as the full inventory.
    /// </summary>
    public Dictionary<string, int> PopupTabs = new Dictionary<string, int>() { { "deck", 0 }, {"inventory", 1}, {"allcards", 2}};
    /// <summary>
    /// The two arrays are always toggled as opposites: ResearchButtons are shown only while both
    /// slots hold a card, DisabledResearchButtons otherwise.
    /// </summary>
    public GameObject[] ResearchButtons, DisabledResearchButtons;
    public CardScrollerViewNew LibraryNew;
    public GameObject CardSlot1;
    public Animator CardSlotAnimator1;
    public PrefabProxy Card1Proxy, ReplacedCard1Proxy;
    public CardViewFull Card1 { get; private set; }   // The card shown in the slot
    public CardViewFull ReplacedCard1 { get; private set; }    // A temporary card used when swapping cards (existing card goes back INTO the deck)
    /// <summary>
    /// Tinted by UpdateDisplay with a lightened rarity colour of Card1 whenever slot 1 is filled;
    /// TubeLiquid2 does the same for Card2.
    /// </summary>
    public tk2dSprite[] TubeLiquid1;
    public GameObject CardSlot2;
    public Animator CardSlotAnimator2;
    public PrefabProxy Card2Proxy, ReplacedCard2Proxy;
    public CardViewFull Card2 { get; private set; }   // The card shown in the slot
    public CardViewFull ReplacedCard2 { get; private set; }    // A temporary card used when swapping cards (eg existing card goes back INTO the deck)
    public tk2dSprite[] TubeLiquid2;
    /// <summary>
    /// Cleared whenever the pair is incomplete or being changed, and set to a countdown of the
    /// combo's research time once both slots are filled.
    /// </summary>
    public TextMeshPro[] ResearchTimeTexts;
    public GameObject[] TextGlows;
    public GameObject InstantResearchButton;
    public TextMeshPro[] InstantResearchCostTexts;
    public Transform[] InstantResearchCostIcons;
    /// <summary>
    /// OnShow activates exactly one of these two panels, chosen by the ad-lock flag passed to Init.
    /// </summary>
    public GameObject ButtonPanel, AdLockedButtonPanel;
    public GameObject CardFilterPopupPrefab;
    private CardFilterPopup _filterPopup;
    private List<UnitIndex> tutorialResearchCardUnitIndices;    // Used for tutorial, cards highlighted in the library that must be combined
    /// <summary>
    /// Returns null for an empty slot, so every occupancy check in this class goes through this
    /// property or cardInSlot2 rather than testing Card1 directly.
    /// </summary>
    private CardView cardInSlot1 {
        get { return Card1.gameObject.activeSelf ? Card1 : null; }
    }
    private CardView cardInSlot2 {
        get { return Card2.gameObject.activeSelf ? Card2 : null; }
    }
    /// <summary>
    /// Reset to 0 by Init and recomputed by UpdateDisplay only while both slots are filled;
    /// InstantResearch compares the player's hard currency against this value.
    /// </summary>
    private int instantResearchCost = 0;
    /// <summary>
    /// Passed unchanged as the third argument of both research callbacks.
    /// </summary>
    public int Index { get; set; }   // index of research slot
    /// <summary>
    /// Invoked with (slot 1 card ID, slot 2 card ID, Index).
    /// </summary>
    public Action<int, int, int> _OnStartResearch;
    public Action<int, int, int> _OnInstantResearch;
    /// <summary>
    /// Set only after the player confirms the gem spend and never set back to false here, so later
    /// instant research on the same instance skips the confirmation.
    /// </summary>
    private bool _gemsConfirmed = false;
    /// <summary>
    /// When true, both research paths require a rewarded video and UpdateDisplay keeps the instant
    /// research button hidden.
    /// </summary>
    private bool _isAdLocked = false;

    /// <summary>
    /// Each proxy prefab is loaded and hidden, so all slots start empty. Only Card1 and Card2
    /// receive press and release handlers; the two Replaced views are used only to animate a card
    /// leaving a slot during a swap.
    /// </summary>
    private void Awake() {
        Card1 = Card1Proxy.LoadPrefab().GetComponent<CardViewFull>();
        Card1.gameObject.SetActive(false);
        ReplacedCard1 = ReplacedCard1Proxy.LoadPrefab().GetComponent<CardViewFull>();
        ReplacedCard1.gameObject.SetActive(false);
        Card2 = Card2Proxy.LoadPrefab().GetComponent<CardViewFull>();
        Card2.gameObject.SetActive(false);
        ReplacedCard2 = ReplacedCard2Proxy.LoadPrefab().GetComponent<CardViewFull>();
        ReplacedCard2.gameObject.SetActive(false);
        Card1.GetComponent<tk2dUIItem>().OnDownUIItem += OnSlotCardDown;
        Card2.GetComponent<tk2dUIItem>().OnDownUIItem += OnSlotCardDown;
        Card1.GetComponent<tk2dUIItem>().OnReleaseUIItem += OnSlotCardRelease;
        Card2.GetComponent<tk2dUIItem>().OnReleaseUIItem += OnSlotCardRelease;

        // The filter popup is loaded once and kept alive across hides so ShowFilterPopup can reuse
        // it; its action writes the chosen filter straight into the library.
        _filterPopup = Managers.Popup.Load<CardFilterPopup>(CardFilterPopupPrefab);
        _filterPopup.DontDestroyOnHide = true;
        _filterPopup.SetOnAction( (filter) => { LibraryNew.CardFilter = filter; });

        LibraryNew.OnCardDragEnd = new CardScrollerViewNew.CardDragEndHandler(OnDeckDragEnd);
        // These listeners are removed in OnDestroy, so the messenger never calls back into a
        // destroyed popup.
        Messenger<TutorialAction>.AddListener("TUTORIAL_ACTION", OnTutorialAction);
        Messenger.AddListener("TUTORIAL_DEACTIVATED", EndTutorial);
    }

    private void OnDestroy() {
        Messenger<TutorialAction>.RemoveListener("TUTORIAL_ACTION", OnTutorialAction);
        Messenger.RemoveListener("TUTORIAL_DEACTIVATED", EndTutorial);
    }

    /// <summary>
    /// Returns this so a caller can chain Show. Hiding all four card views empties both slots, and
    /// the closing OnTabChange rebuilds the library and runs UpdateDisplay, which with empty slots
    /// clears the timer texts and shows only the disabled research buttons.
    /// </summary>
    public ResearchPopup Init(bool adLocked = false) {
        base.Init();
        _isAdLocked = adLocked;

        PopAnimation = TPopAnimation.Custom;
        ShowSound = "UI/cardbabies_swipe";
        HideSound = "UI/cardbabies_swipe";
        Card1.gameObject.SetActive(false);
        ReplacedCard1.gameObject.SetActive(false);
        Card2.gameObject.SetActive(false);
        ReplacedCard2.gameObject.SetActive(false);

        LibraryNew.InfoPopup.ShowLevel = false;
        LibraryNew.ShowComboBanner = true;
        LibraryNew.InfoPopup.DefaultSelectedTabIndex = 1;
        // Reassigned on every Init even though Awake sets it, so the drop handler points at this
        // popup whenever it is reinitialised.
        LibraryNew.OnCardDragEnd = new CardScrollerViewNew.CardDragEndHandler(OnDeckDragEnd);
        instantResearchCost = 0;
        OnTabChange();

        return this;
    }

    /// <summary>
    /// Dropping the tutorial indices makes UpdateDisplay stop passing a highlight list to the
    /// library sort.
    /// </summary>
    private void EndTutorial() {
        tutorialResearchCardUnitIndices = null;
        UpdateDisplay();
    }

    /// <summary>
    /// Tutorial steps arrive as named actions. "tagResearchCards" may switch tab, then reads a
    /// comma-separated card ID list under "ip" plus the starting commander's card type, e.g. type 3
    /// reads "ip3". Each ID becomes the UnitIndex of the first inventory card with that UnitId, and
    /// the list order matters: UpdateDisplay highlights entry 0 while both slots are empty and
    /// entry 1 afterwards.
    /// </summary>
    private void OnTutorialAction(TutorialAction action) {
        switch (action.Name) {
            case "tagResearchCards":
                string tabKey;
                if (action.TryGetValue("tab", out tabKey)) {
                    int tabIndex;
                    if (PopupTabs.TryGetValue(tabKey, out tabIndex)) {
                        // Setting SelectedIndex is followed by an explicit OnTabChange so the
                        // library is rebuilt for the new tab.
                        Tabs.SelectedIndex = tabIndex;
                        OnTabChange();
                    } else {
                        MilaNex.Fail("Research Tutorial Data specified a tab to select, but the supplied tab didn't match up with any of the keys in PopupTabs");
                    }
                }
                tutorialResearchCardUnitIndices = new List<UnitIndex>();
                int tutorialCommanderType = Managers.Card.GetCardByID(Managers.Deck.GetStartingCommanderID()).Type;
                string[] tutorialResearchIds = action["ip" + tutorialCommanderType].Split(new char[] { ',' });
                foreach (string tutorialResearchId in tutorialResearchIds) {
                    int cardID = int.Parse(tutorialResearchId);
                    tutorialResearchCardUnitIndices.Add(Managers.Deck.GetCardsInInventory().Find(x => x.UnitId == cardID).UnitIndex);
                }
                UpdateDisplay();
                // Makes the library entry named "LibraryScroller Card 0" the tutorial's
                // highlightable target after the sort above, then reports the step as done.
                Managers.Tutorial.SetHighlightable(LibraryNew.transform.Find("LibraryScroller Card 0").gameObject);
                Managers.Tutorial.EventTriggered("researchCardsTagged");
                break;
            case "selectResearchCard1":
                StartCoroutine(OnTutorialResearchSelectCard1());
                break;
            case "setResearchCard2Highlightable":
                Managers.Tutorial.SetHighlightable(LibraryNew.transform.Find("LibraryScroller Card 0").gameObject);
                Managers.Tutorial.EventTriggered("researchCard2Highlightable");
                break;
            case "selectResearchCard2":
                StartCoroutine(OnTutorialResearchSelectCard2());
                break;
        }
    }

    /// <summary>
    /// Activates Card1 first, then moves library entry 0 into slot 1 without replacing and removes
    /// it from the library. The move runs as its own coroutine; the 0.125 s wait matches the
    /// non-replace move duration, so the tutorial is notified once the card has landed.
    /// </summary>
    private IEnumerator OnTutorialResearchSelectCard1() {
        Card1.gameObject.SetActive(true);
        CardViewFull selectedCard = LibraryNew.transform.Find("LibraryScroller Card 0").GetComponent<CardViewFull>();
        StartCoroutine(MoveCardToSlot(selectedCard, 1, false));
        LibraryNew.Remove(0);
        yield return new WaitForSeconds(0.125f);
        Managers.Tutorial.EventTriggered("researchCard1Selected");
    }

    /// <summary>
    /// Same sequence as the slot 1 step, targeting Card2 and slot 2 and reporting
    /// "researchCard2Selected".
    /// </summary>
    private IEnumerator OnTutorialResearchSelectCard2() {
        Card2.gameObject.SetActive(true);
        CardViewFull selectedCard = LibraryNew.transform.Find("LibraryScroller Card 0").GetComponent<CardViewFull>();
        StartCoroutine(MoveCardToSlot(selectedCard, 2, false));
        LibraryNew.Remove(0);
        yield return new WaitForSeconds(0.125f);
        Managers.Tutorial.EventTriggered("researchCard2Selected");
    }

    /// <summary>
    /// The top panel starts at y 4.5 and the bottom at y -3.5. Each tweens for 0.2 s (QuadIn)
    /// slightly past its rest point, top to -0.25 and bottom to 0.25, then 0.1 s (QuadOut) back to
    /// 0, for a 0.3 s entrance with a small overshoot.
    /// </summary>
    public override AbstractGoTween PopInAnimation() {
        // The main card panels should both be offscreen, ready to tween down
        TopPanel.localPosition = new Vector3(0, 4.5f, 0);
        BottomPanel.localPosition = new Vector3(0, -3.5f, 0);

        // Start panels offscreen, tween down to slightly beyond goal, then tween back
        GoTweenFlow animFlow = new GoTweenFlow();
        animFlow.autoRemoveOnComplete = true;

        var panelDownTween = new GoTween(TopPanel, 0.2f, new GoTweenConfig()
            .localPosition(new Vector3(0, -0.25f, 0))
            .setEaseType(GoEaseType.QuadIn));
        var panelUpTween = new GoTween(TopPanel, 0.1f, new GoTweenConfig()
            .localPosition(new Vector3(0, 0f, 0))
            .setEaseType(GoEaseType.QuadOut));
        animFlow.insert(0f, panelDownTween)
            .insert(0.2f, panelUpTween);

        var bottomPanelUpTween = new GoTween(BottomPanel, 0.2f, new GoTweenConfig()
            .localPosition(new Vector3(0, 0.25f, 0))
            .setEaseType(GoEaseType.QuadIn));
        var bottomPanelDownTween = new GoTween(BottomPanel, 0.1f, new GoTweenConfig()
            .localPosition(new Vector3(0, 0f, 0))
            .setEaseType(GoEaseType.QuadOut));
        animFlow.insert(0f, bottomPanelUpTween)
            .insert(0.2f, bottomPanelDownTween);
        return animFlow;
    }

    /// <summary>
    /// Reverses the entrance: 0.1 s nudging each panel 0.25 toward the centre, then from 0.1 s a
    /// 0.2 s QuadIn tween back to the same off-screen positions the entrance starts from.
    /// </summary>
    public override AbstractGoTween PopOutAnimation() {
        GoTweenFlow animFlow = new GoTweenFlow();
        animFlow.autoRemoveOnComplete = true;

        var topPanelUp = new GoTween(TopPanel, 0.1f, new GoTweenConfig()
            .localPosition(new Vector3(0, -0.25f, 0))
            .setEaseType(GoEaseType.QuadOut));
        var topPanelDown = new GoTween(TopPanel, 0.2f, new GoTweenConfig()
            .localPosition(new Vector3(0, 4.5f, 0))
            .setEaseType(GoEaseType.QuadIn));
        animFlow.insert(0f, topPanelUp)
            .insert(0.1f, topPanelDown);

        var bottomPanelDown = new GoTween(BottomPanel, 0.1f, new GoTweenConfig()
            .localPosition(new Vector3(0, 0.25f, 0))
            .setEaseType(GoEaseType.QuadOut));
        var bottomPanelUp = new GoTween(BottomPanel, 0.2f, new GoTweenConfig()
            .localPosition(new Vector3(0, -3.5f, 0))
            .setEaseType(GoEaseType.QuadIn));
        animFlow.insert(0f, bottomPanelDown)
            .insert(0.1f, bottomPanelUp);
        return animFlow;
    }

    public override void OnShow() {
        base.OnShow();
        // Anchors the close button to whichever camera the popup manager currently uses.
        CloseButtonAnchor.AnchorCamera = Managers.Popup.CurrentCamera;

        ButtonPanel.SetActive(!_isAdLocked);
        AdLockedButtonPanel.SetActive(_isAdLocked);
    }
    /// <summary>
    /// The "exit" analytics event is sent only when both slots are filled at hide time.
    /// </summary>
    public override void OnHide() {
        base.OnHide();
        if (cardInSlot1 != null && cardInSlot2 != null) {
            trackNavAction(cardInSlot1.cardID, cardInSlot2.cardID, "exit");
        }
    }

    public void SetOnStartResearch(Action<int, int, int> callback) {
        _OnStartResearch = callback;
    }

    /// <summary>
    /// With a slot empty it only shows a message and leaves touch on. Otherwise touch is disabled;
    /// the normal path hides and fires the callback at once. The ad-locked path needs an available
    /// video, hides before playing it, then inside the video callback shows a loading popup,
    /// broadcasts PLAYER_DATA_UPDATED and consumes the ad-locked slot, and only in that second
    /// callback fires _OnStartResearch. The card IDs are read from the slots when the callback
    /// runs, not when the button is pressed.
    /// </summary>
    public void StartResearch() {
        if (cardInSlot1 == null || cardInSlot2 == null) {
            Managers.Popup.Message(LocalizationUtil.getLocalizedString("Messages/Select Cards to Combo Message", string.Empty));
        } else {
            IsTouchEnabled = false;

            if (_isAdLocked) {
                if (Managers.Supersonic.rewardedVideoAvailability) {
                    Managers.Audio.PauseMusic();
                    Hide();
                    Managers.Supersonic.StartRewardVideo("Research Popup", "researchAd", (response) => {
                        var loading = Managers.Popup.Loading(LocalizationUtil.LocalizeUI("Processing...", "Processing"));
                        Managers.Audio.ResumeMusic();
                        Messenger.Broadcast("PLAYER_DATA_UPDATED");

                        Managers.Combo.UseAdLockedResearchSlot((response2) => {
                            loading.Hide();
                            if (_OnStartResearch != null) {
                                _OnStartResearch(cardInSlot1.cardID, cardInSlot2.cardID, this.Index);
                                Managers.Audio.PlaySound("Research/cardbabies_start_research");
                            }
                        });
                    });
                } else {
                    // No hide happens on this branch, so touch is turned back on for the player to
                    // keep using the popup.
                    IsTouchEnabled = true;
                    Managers.Popup.Message(LocalizationUtil.getLocalizedString("Messages/No Video Ad Message", string.Empty));
                }
            } else {
                Hide();
                if (_OnStartResearch != null) {
                    _OnStartResearch(cardInSlot1.cardID, cardInSlot2.cardID, this.Index);
                    Managers.Audio.PlaySound("Research/cardbabies_start_research");
                }
            }
        }
    }

    public void SetOnInstantResearch(Action<int, int, int> callback) {
        _OnInstantResearch = callback;
    }

    /// <summary>
    /// Checks run in order: both slots filled, enough gems, then a one-time confirmation. For
    /// example, with a cost of 12 and 10 gems the not-enough-gems popup appears; with 15 gems and
    /// no prior confirmation the recharge confirmation appears instead.
    /// </summary>
    public void InstantResearch() {
        if (cardInSlot1 == null || cardInSlot2 == null) {
            Managers.Popup.Message(LocalizationUtil.getLocalizedString("Messages/Select Cards to Combo Message", string.Empty));
        } else if (Managers.Player.HardCurrency < instantResearchCost) {
            // Show preset Get Gems message
            var title = LocalizationUtil.getLocalizedString("Messages/Not Enough Gems", "Not Enough Gems");
            var message = LocalizationUtil.getLocalizedString("Messages/Not Enough Gems Research Message", "Get more gems to finish this research.");
            var actionLabel = LocalizationUtil.getLocalizedString("UI Text/Get Gems", string.Empty);
            CallToActionPopup popup = Managers.Popup.Load<CallToActionPopup>();
            popup.Init(title, message, actionLabel, null, "HardCurrencyIconLarge", false, false, string.Empty);
            // The shop opens only when the call-to-action popup hides after its action was chosen,
            // not when it is dismissed without the action.
            popup.setOnAction((x) => {
                popup.setOnHide((Popup a) => {
                    Managers.Popup.Shop(2, "shop", "home_screen").Show();
                });
            });
            popup.Show();
            Hide();
            ShowOrQueue();
        } else if (!_gemsConfirmed) {
            // Confirming records the choice in _gemsConfirmed before running the research, so the
            // prompt is not shown again.
            var rp = Managers.Popup.Load<RechargePopup>().Init(LocalizationUtil.LocalizeMessage("Are you sure you want to use gems?", "Instant Research Confirm Title"), LocalizationUtil.LocalizeUI("Research"), instantResearchCost, () => {
                _gemsConfirmed = true;
                DoInstantResearch();
            });
            rp.Show();
        } else {
            DoInstantResearch();
        }
    }

    /// <summary>
    /// Mirrors StartResearch, except that the ad-locked path hides after the video rather than
    /// before and does not call UseAdLockedResearchSlot.
    /// </summary>
    private void DoInstantResearch() {
        IsTouchEnabled = false;
        if (_isAdLocked) {
            if (Managers.Supersonic.rewardedVideoAvailability) {
                Managers.Audio.PauseMusic();
                Managers.Supersonic.StartRewardVideo("Research Popup", "researchAd", (response) => {
                    Managers.Audio.ResumeMusic();
                    Messenger.Broadcast("PLAYER_DATA_UPDATED");
                    Hide();
                    if (_OnInstantResearch != null) {
                        _OnInstantResearch(cardInSlot1.cardID, cardInSlot2.cardID, this.Index);
                        Managers.Audio.PlaySound("Research/cardbabies_start_research");
                    }
                });
            } else {
                IsTouchEnabled = true;
                Managers.Popup.Message(LocalizationUtil.getLocalizedString("Messages/No Video Ad Message", string.Empty));
            }
        } else {
            Hide();
            if (_OnInstantResearch != null) {
                _OnInstantResearch(cardInSlot1.cardID, cardInSlot2.cardID, this.Index);
                Managers.Audio.PlaySound("Research/cardbabies_start_research");
            }
        }
    }

    /// <summary>
    /// Reinitialised with the library's current filter on each opening, so the popup shows the
    /// active filter; the result is written back by the action set in Awake.
    /// </summary>
    private void ShowFilterPopup() {
        _filterPopup.Init(LibraryNew.CardFilter).Show();
    }

    /// <summary>
    /// Pressing a slot card plays "Empty" on that slot's animator, enables dragging, and over 0.05
    /// s shifts the card by -0.5 on z relative to where it is and scales it to 1.1.
    /// </summary>
    private void OnSlotCardDown(tk2dUIItem item) {
        if (item.GetComponent<CardViewFull>() == Card1) {
            CardSlotAnimator1.Play("Empty");
        }
        if (item.GetComponent<CardViewFull>() == Card2) {
            CardSlotAnimator2.Play("Empty");
        }
        item.GetComponent<tk2dUIDragItem>().enabled = true;
        Go.addTween(new GoTween(item.transform, 0.05f,
            new GoTweenConfig()
                .position(new Vector3(0, 0, -0.5f), true)
                .scale(1.1f)));
    }

    /// <summary>
    /// Any release of a slot card sends it back to the library, wherever it was dropped; dragging
    /// is turned off again first.
    /// </summary>
    private void OnSlotCardRelease(tk2dUIItem item) {
        item.GetComponent<tk2dUIDragItem>().enabled = false;
        StartCoroutine(MoveCardToLibrary(item.GetComponent<CardViewFull>()));
    }

    /// <summary>
    /// Breaking the pair clears the timer texts, glows and instant button and swaps in the disabled
    /// research buttons before the move. Touch is off during the 0.25 s tween from scale 1.2 down
    /// to 1.0 toward the library. Afterwards the card data is added back to the library and the
    /// view deactivated, which is what empties the slot.
    /// </summary>
    private IEnumerator MoveCardToLibrary(CardViewFull card) {
        if (card == Card1) {
            CardSlotAnimator1.Play("Empty");
        }
        if (card == Card2) {
            CardSlotAnimator2.Play("Empty");
        }
        foreach (TextMeshPro text in ResearchTimeTexts) {
            text.text = string.Empty;
        }
        foreach (GameObject textGlow in TextGlows) {
            textGlow.SetActive(false);
        }
        InstantResearchButton.SetActive(false);
        foreach (GameObject researchBtn in ResearchButtons) {
            researchBtn.SetActive(false);
        }
        foreach (GameObject researchDisabledBtn in DisabledResearchButtons) {
            researchDisabledBtn.SetActive(true);
        }
        IsTouchEnabled = false;
        card.transform.localScale = 1.2f * Vector3.one;
        card.transform.localPosition += new Vector3(0, 0, -0.5f);
        Go.addTween(new GoTween(card.transform, 0.25f,
            new GoTweenConfig().scale(1.0f)
                .position(LibraryNew.transform.position + new Vector3(0, 0, -0.5f))
                .setEaseType(GoEaseType.QuadIn)));
        yield return new WaitForSeconds(0.25f);

        LibraryNew.Add(card.CardData, false);
        card.gameObject.SetActive(false);
        UpdateDisplay();
        IsTouchEnabled = true;
    }

    /// <summary>
    /// Returns true when the drop is accepted and a slot move starts, false when the card stays in
    /// the library. With both slots filled the slot under the drop is replaced. With one filled, a
    /// drop on the filled slot goes to the empty one, e.g. only Card1 active and a drop on slot 1
    /// selects Card2. With none filled the slot under the drop is used.
    /// </summary>
    private bool OnDeckDragEnd(CardScrollerViewNew scroller, int cardIndex, CardViewFull draggedCard) {
        bool bothSlotsFilled = Card1.gameObject.activeSelf && Card2.gameObject.activeSelf;
        CardViewFull selectedSlotCard = null;
        CardViewFull otherSlotCard = null;
        if (ObjectIsOver(draggedCard.gameObject, CardSlot1)) {
            selectedSlotCard = bothSlotsFilled ? Card1 : (Card1.gameObject.activeSelf ? Card2 : Card1);
        } else if (ObjectIsOver(draggedCard.gameObject, CardSlot2)) {
            selectedSlotCard = bothSlotsFilled ? Card2 : (Card2.gameObject.activeSelf ? Card1 : Card2);
        } else {
            // Didn't place in either slot
            return false;
        }
        otherSlotCard = selectedSlotCard == Card1 ? Card2 : Card1;
        int selectedSlotNum = selectedSlotCard == Card1 ? 1 : 2;

        // Validation applies only when the card joins an existing single card. A replacing drop
        // skips it, because MoveCardToSlot sends both current slot cards back to the library.
        if (!bothSlotsFilled && otherSlotCard.gameObject.activeSelf) {
            // Check that this combo is possible before moving the card over
            Combo result = Managers.Combo.GetComboResult(draggedCard.CardData.CardID, otherSlotCard.CardData.CardID);
            if (result == null)  {
                Managers.Popup.Message(LocalizationUtil.getLocalizedString("Messages/No Combo Message", string.Empty));
                return false;
            } else {
                if (!Managers.Combo.IsResearchAvailable(result)) {
                    Managers.Popup.Message(LocalizationUtil.getLocalizedString("Messages/Combo Learned Message", string.Empty));
                    return false;
                }
            }
        }
        StartCoroutine(MoveCardToSlot(draggedCard, selectedSlotNum, bothSlotsFilled));
        return true;
    }

    /// <summary>
    /// In a replace, the slot's current card data is copied into its Replaced view, and that view
    /// and the other slot's card both tween to the library over 0.25 s, so afterwards only the new
    /// card sits in its slot. The new slot card starts at the source card's world position and
    /// tweens to the slot in 0.125 s. The wait is 0.25 s for a replace and 0.125 s otherwise.
    /// </summary>
    private IEnumerator MoveCardToSlot(CardViewFull source, int slotNum, bool replace) {
        IsTouchEnabled = false;
        float animDuration = replace ? 0.25f : 0.125f;
        CardViewFull card = slotNum == 1 ? Card1 : Card2;
        CardViewFull otherCard = slotNum == 1 ? Card2 : Card1;
        CardViewFull replacedCard = slotNum == 1 ? ReplacedCard1 : ReplacedCard2;
        if (replace) {
            if (otherCard == Card1) {
                CardSlotAnimator1.Play("Empty");
            }
            if (otherCard == Card2) {
                CardSlotAnimator2.Play("Empty");
            }
            foreach (TextMeshPro text in ResearchTimeTexts) {
                text.text = string.Empty;
            }
            foreach (GameObject textGlow in TextGlows) {
                textGlow.SetActive(false);
            }
            InstantResearchButton.SetActive(false);
            foreach (GameObject researchBtn in ResearchButtons) {
                researchBtn.SetActive(false);
            }
            foreach (GameObject researchDisabledBtn in DisabledResearchButtons) {
                researchDisabledBtn.SetActive(true);
            }
            replacedCard.initialize(card.CardData, CardView.CardStatus.offScreen);
            replacedCard.gameObject.SetActive(true);
            replacedCard.transform.localScale = Vector3.one * 1.1f;
            replacedCard.transform.localPosition = new Vector3(0f, 0f, -0.5f);
            Go.addTween(new GoTween(replacedCard.transform, 0.25f,
                new GoTweenConfig().position(LibraryNew.transform.position + new Vector3(0, 0, -0.6f))
                    .setEaseType(GoEaseType.QuadIn).onComplete((a) => {
                        replacedCard.transform.localScale = Vector3.one;
                    })));
            otherCard.transform.localScale = Vector3.one * 1.1f;
            otherCard.transform.localPosition = new Vector3(0f, 0f, -0.6f);
            Go.addTween(new GoTween(otherCard.transform, 0.25f,
                new GoTweenConfig().position(LibraryNew.transform.position + new Vector3(0, 0, -0.7f))
                    .setEaseType(GoEaseType.QuadIn).onComplete((a) => {
                        otherCard.transform.localScale = Vector3.one;
                    })));
        }
        card.initialize(source.CardData, CardView.CardStatus.offScreen);
        card.gameObject.SetActive(true);
        card.transform.position = source.transform.position;
        card.transform.localPosition = new Vector3(card.transform.localPosition.x, card.transform.localPosition.y, -0.5f);
        // Matches the on-screen size of the library card at the start of the tween: if the
        // source's lossy x scale is 0.8 and the slot card's is 1.0, the local scale is multiplied
        // by 0.8, and the tween then brings it back to 1.
        card.transform.localScale *= (source.transform.lossyScale.x / card.transform.lossyScale.x);

        Go.addTween(new GoTween(card.transform, 0.125f,
            new GoTweenConfig().localPosition(new Vector3(0, 0, -0.5f))
                    .scale(1f).setEaseType(GoEaseType.QuadOut)));
        yield return new WaitForSeconds(animDuration);

        // After the wait, the temporary views are reset to unit scale and zero position for their
        // next use, their data goes back to the library, and deactivating otherCard empties the
        // other slot.
        card.transform.localPosition = Vector3.zero;
        if (replace) {
            replacedCard.transform.localScale = Vector3.one;
            replacedCard.transform.localPosition = Vector3.zero;
            LibraryNew.Add(replacedCard.CardData, true);
            replacedCard.gameObject.SetActive(false);
            otherCard.transform.localScale = Vector3.one;
            otherCard.transform.localPosition = Vector3.zero;
            LibraryNew.Add(otherCard.CardData, true);
            otherCard.gameObject.SetActive(false);
        }
        UpdateDisplay();
        IsTouchEnabled = true;
    }

    /// <summary>
    /// Tests only the object's pivot position against the container's BoxCollider world bounds.
    /// Expand grows the size by 2 on z, so 1 on each side, which lets a card at a different depth
    /// still count as over the slot. With no collider the answer is false.
    /// </summary>
    private bool ObjectIsOver(GameObject obj, GameObject container) {
        var osbBoxCollider = container.GetComponent<BoxCollider>();
        if (osbBoxCollider == null) {
            return false;
        }
        Bounds b = osbBoxCollider.bounds;
        b.Expand(new Vector3(0f, 0f, 2f));
        return b.Contains(obj.transform.position);
    }

    /// <summary>
    /// Central refresh run after every slot change, tab change and tutorial change. It re-sorts the
    /// library against the current slot cards, passing the tutorial card to highlight when a
    /// tutorial is running.
    /// </summary>
    private void UpdateDisplay() {
        if (tutorialResearchCardUnitIndices != null) {
            List<UnitIndex> highlightedCards = new List<UnitIndex>();
            if (cardInSlot1 == null && cardInSlot2 == null) {
                highlightedCards.Add(tutorialResearchCardUnitIndices[0]);
            } else {
                highlightedCards.Add(tutorialResearchCardUnitIndices[1]); //only ever expecting two cards that need to be combined
            }
            LibraryNew.SortCardsByComboAvailability(cardInSlot1, cardInSlot2, highlightedCards);
        } else {
            LibraryNew.SortCardsByComboAvailability(cardInSlot1, cardInSlot2);
        }

        if (cardInSlot1 != null) {
            // Adds 0.2 to red, green and blue and leaves alpha alone, e.g. a rarity colour of
            // (0.5, 0.3, 0.1, 1) gives (0.7, 0.5, 0.3, 1).
            Color c = (Managers.Card.getRarityColor(this.Card1.cardRarity) + new Color(0.2f,0.2f, 0.2f,0f));
            foreach (tk2dSprite sprite in TubeLiquid1) {
                sprite.color = c;
            }
            CardSlotAnimator1.Play("Filled");
        } else {
            CardSlotAnimator1.Play("Empty");
        }
        if (cardInSlot2 != null) {
            Color c = (Managers.Card.getRarityColor(this.Card2.cardRarity) + new Color(0.2f, 0.2f, 0.2f, 0f));
            foreach (tk2dSprite sprite in TubeLiquid2) {
                sprite.color = c;
            }
            CardSlotAnimator2.Play("Filled");
        } else {
            CardSlotAnimator2.Play("Empty");
        }
        if (cardInSlot1 == null || cardInSlot2 == null) {
            foreach (TextMeshPro text in ResearchTimeTexts) {
                    text.text = string.Empty;
            }
            foreach (GameObject textGlow in TextGlows) {
                    textGlow.SetActive(false);
            }
            InstantResearchButton.SetActive(false);
            foreach (GameObject researchBtn in ResearchButtons) {
                researchBtn.SetActive(false);
            }
            foreach (GameObject researchDisabledBtn in DisabledResearchButtons) {
                researchDisabledBtn.SetActive(true);
            }
        } else {
            // The countdown shows the research time rounded to a whole number, while the gem cost
            // is computed from the unrounded time.
            Combo combo = Managers.Combo.GetComboResult(cardInSlot1.cardID, cardInSlot2.cardID);
            foreach (TextMeshPro text in ResearchTimeTexts) {
                    ScreenUtil.ShowCountdown(text, Mathf.RoundToInt(Managers.Combo.GetResearchTime(combo)), string.Empty, string.Empty);
            }
            foreach (GameObject textGlow in TextGlows) {
                    textGlow.SetActive(true);
            }

            instantResearchCost = Managers.Store.GetFinishNowCost(Managers.Combo.GetResearchTime(combo));
            foreach (TextMeshPro text in InstantResearchCostTexts) {
                    text.text = instantResearchCost.ToString();
            }

            foreach (Transform t in InstantResearchCostIcons) {
                // Moves the gem icon for the width of the number: a cost of 9 puts it at x 1.31,
                // and 10 or more at x 1.15.
                t.localPosition = new Vector3(instantResearchCost < 10 ? 1.31f : 1.15f, t.localPosition.y, t.localPosition.z);
            }
            InstantResearchButton.SetActive(!_isAdLocked);

            foreach (GameObject researchBtn in ResearchButtons) {
                researchBtn.SetActive(true);
            }
            foreach (GameObject researchDisabledBtn in DisabledResearchButtons) {
                researchDisabledBtn.SetActive(false);
            }
            // Fires on every UpdateDisplay call with both slots filled, not only when the pair
            // first forms.
            trackNavAction(cardInSlot1.cardID, cardInSlot2.cardID, "research");
        }
    }

    /// <summary>
    /// The origin is always "home_screen"; the result is "research" from UpdateDisplay or "exit"
    /// from OnHide.
    /// </summary>
    private void trackNavAction(int card1ID, int card2ID, string actionStr) {
        Managers.Analytics.SendBasicEvent("nav_actions", new Dictionary<string, object> {
            { "nav_element_name", "research" },
            { "sub_nav_element_name", new List<string> { card1ID.ToString(), card2ID.ToString() } },
            { "origin", "home_screen" },
            { "result", actionStr }
        });
    }

    /// <summary>
    /// Each tab sorts its cards by Level descending, groups them by UnitId and keeps each group's
    /// first card, so one entry per unit remains, the highest-level copy, e.g. copies at levels 3
    /// and 5 keep the level-5 one. GroupBy keeps the order of first appearance, so the list stays
    /// in descending level order until UpdateDisplay re-sorts it.
    /// </summary>
    private void OnTabChange() {
        if (Tabs.SelectedIndex == 0) {
            var library = Managers.Deck.GetCardsInDeck(Managers.Deck.CurrentDeckID).OrderByDescending(x => x.Level).GroupBy(x => x.UnitId).Select(x => x.First()).ToList();
            LibraryNew.Init(library, true);
        } else if (Tabs.SelectedIndex == 1) {
            var library = Managers.Deck.GetCardsNotInDeck(Managers.Deck.CurrentDeckID).ToList().OrderByDescending(x => x.Level).GroupBy(x => x.UnitId).Select(x => x.First()).ToList();
            LibraryNew.Init(library, true);
        } else {
            var library = Managers.Deck.GetCardsInInventory().OrderByDescending(x => x.Level).GroupBy(x => x.UnitId).Select(x => x.First()).ToList();
            LibraryNew.Init(library, true);
        }
        UpdateDisplay();
    }
}
