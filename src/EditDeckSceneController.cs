using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using LanviMex.Data;
using LanviMex.Utils;
using DorvaDex;

public class EditDeckSceneController : MonoBehaviour
{
    /// <summary>
    /// Screen parameter key and value that StartRoutine checks. When the screen opens with Popup
    /// set to LeaderSelectPopup, the leader picker is shown once the achievements have been shown.
    /// </summary>
    public const string PARAM_POPUP = "Popup";
    public const string PARAM_LEADER_SELECT_POPUP = "LeaderSelectPopup";
    #region Components

    /// <summary>
    /// Set to 0.8 scale in Start, tweened to full size on transition in, and tweened back to 0.8 on
    /// transition out.
    /// </summary>
    public Transform Background;
    public Animator IslandAnimator;

    /// <summary>
    /// Start pushes the two panels 4 units apart in opposite directions so that StartRoutine can
    /// slide them into place.
    /// </summary>
    public Transform DeckPanel;
    public Transform LibraryPanel;

    /// <summary>
    /// Index 0 shows the deck tab and any other index shows the recycle tab. OnLibraryDragEnd and
    /// OnMythicsDragEnd read it to pick the drop target.
    /// </summary>
    public tk2dUIToggleButtonGroup UpperTabs;
    /// <summary>
    /// Index 0 shows the inventory library; any other index shows the mythics list.
    /// </summary>
    public tk2dUIToggleButtonGroup LowerTabs;
    
    public GameObject DeckTabContents;
    public GameObject RecycleTabContents;

    public GameObject InventoryTabContents;
    public GameObject MythicsTabContents;

    public GameObject DeckComboCountTab;

    public LeaderCard Leader;
    
    /// <summary>
    /// Start wires each scroller to report count changes to OnDeckUpdate and drop results to its
    /// own drag-end handler.
    /// </summary>
    public CardScrollerViewNew DeckScroller;
    public CardScrollerViewNew LibraryScroller;
    public CardScrollerViewNew RecycleScroller;
    public CardScrollerViewNew MythicsScroller;

    public TMPro.TextMeshPro[] DeckNameTexts;
    public TMPro.TextMeshPro StorageCountText;
    public TMPro.TextMeshPro DeckCardCountText;
    public TMPro.TextMeshPro LibraryCardCountText;
    public TMPro.TextMeshPro RecycleCardCountText;
    public TMPro.TextMeshPro MythicCardCountText;
    public TMPro.TextMeshPro ResearchedComboText;
    public TMPro.TextMeshPro TotalComboText;

    public GameObject FilterButton;

    public SalvagePointsBar SalvagePointsCounter;
    public Counter RecyclePointsCounter;
    public GameObject EmptyRecycleBinMessage;
    public NewFragmentsNotification FragmentsNotification;
    
    public tk2dUIToggleButton AutoDeckButton;
    public tk2dUIItem SwapDeckButton;

    public tk2dUIItem ClearDeckButton;

    public CardViewFull DraggedCard;

    public CardFilterPopup FilterPopup;

    public GameObject CardArchivePopupPrefab;
    /// <summary>
    /// Start shows these buttons only from player level 3.
    /// </summary>
    public GameObject[] RecycleAllByRarityButtons;
    #endregion

    /// <summary>
    /// UnitIndex of every card currently in the recycle bin. These cards are kept out of the
    /// library view, summed by CalculateRecycleValue and passed to SalvageCards by ConsumeCards.
    /// </summary>
    private List<UnitIndex> _RecycleCardData = new List<UnitIndex>();

    /// <summary>
    /// Per-rarity counters for the recycle-all buttons. RefreshRecycleBinStatus writes the number
    /// of library cards of that rarity into every text in each array.
    /// </summary>
    public TMPro.TextMeshPro[] CommonSalvageTexts;
    public TMPro.TextMeshPro[] RareSalvageTexts;
    public TMPro.TextMeshPro[] EpicSalvageTexts;
    public TMPro.TextMeshPro[] LegendarySalvageTexts;

    /// <summary>
    /// Both popups are loaded once in Start with DontDestroyOnHide, so the same instances are
    /// reused each time they are shown.
    /// </summary>
    private LeaderSelectPopup _leaderSelectPopup;
    private DeckSelectPopup _deckSelectPopup;

    private bool _hasSeenMaxMsg, _hasSeenMinMsg;
    /// <summary>
    /// Running salvage total. It is seeded from the player in Start, raised after a recycle and
    /// lowered by upgrade deductions. checkRecycleEligibilityForData adds the bin value to it and
    /// compares the sum against the cap.
    /// </summary>
    int totalSalvagePoints;
    /// <summary>
    /// hasUnsavedDeckChanges gates every save. isNewDeck is set by ClearDeck so that SaveDeck
    /// declines to store a deck whose size is out of range.
    /// </summary>
    bool hasUnsavedDeckChanges, isNewDeck;
    /// <summary>
    /// Set when the recycle tab opens, so returning to the deck tab rebuilds the scrollers after
    /// the library was replaced by the recycle-eligible list.
    /// </summary>
    bool _afterRecycle;
    /// <summary>
    /// Derived in updateComboCount as total combos minus researched ones, and shown by
    /// ShowCombosResearchedMessage.
    /// </summary>
    int _numUnresearchedCombos;

    #region Tutorial

    const int UPGRADE_TUTORIAL_1_ID = 500;
    const int UPGRADE_TUTORIAL_2_ID = 501;
    const int RECYCLE_TUTORIAL_ID = 550;
    const int FUSION_TUTORIAL_ID = 600;
    const int MYTHICS_TAB_TUTORIAL_ID = 640;
    public const int MYTHICS_TUTORIAL_ID = 650;
    const int MULTIPLE_DECKS_TUTORIAL_ID = 660;
    /// <summary>
    /// Card ID used only to build the display card shown in the free-upgrade tutorial popup.
    /// </summary>
    const int FREE_UPGRADE_CARD_ID = 100000;
    const int SECOND_DECK_ID = 2;
    /// <summary>
    /// UnitIndex values of the upgrade cards granted by the tutorial, passed to every DustFirst
    /// sort of the library. It stays null until TutorialGiveFreeUpgradeCard's callback runs.
    /// </summary>
    List<UnitIndex> tutorialFreeUpgradeCardUnitIndices;
    CardReceivedPopup tutorialFreeUpgradeCardReceivedPopup;

    #endregion

    /// <summary>
    /// True only when all six listed tutorials are complete; the multiple-decks tutorial is not
    /// among them. While it is false, OnScreenLoaded stops achievements from showing automatically.
    /// </summary>
    private bool allTutorialsCompleted
    {
        get
        {
            bool ret = Managers.Tutorial.IsTutorialComplete(UPGRADE_TUTORIAL_1_ID);
            ret = ret && Managers.Tutorial.IsTutorialComplete(UPGRADE_TUTORIAL_2_ID);
            ret = ret && Managers.Tutorial.IsTutorialComplete(RECYCLE_TUTORIAL_ID);
            ret = ret && Managers.Tutorial.IsTutorialComplete(FUSION_TUTORIAL_ID);
            ret = ret && Managers.Tutorial.IsTutorialComplete(MYTHICS_TAB_TUTORIAL_ID);
            ret = ret && Managers.Tutorial.IsTutorialComplete(MYTHICS_TUTORIAL_ID);
            return ret;
        }
    }

    public bool touchEnabled
    {
        get { return Managers.Screen.TouchEnabled; }
        // Input can be turned on only after the second upgrade tutorial is complete. Before that,
        // every assignment, including true, leaves touch disabled.
        set { Managers.Screen.TouchEnabled = Managers.Tutorial.IsTutorialComplete(UPGRADE_TUTORIAL_2_ID) ? value : false; }
    }

    /// <summary>
    /// Combos among the current deck's cards. updateComboCount builds the list lazily, and
    /// addCombosForCard and removeCombosForCard keep it in step. It is set to null when the active
    /// deck changes, which forces a full recount.
    /// </summary>
    List<LanviMex.Data.Combo> _currentDeckCombos;

    #region Initializers, Handlers, Event Listeners

    /// <summary>
    /// Awake runs before Start, so the tutorial state is corrected before Start reads it to show
    /// the swap button and to choose the library sort order.
    /// </summary>
    private void Awake()
    {
        // Player completed first upgrade tutorial in legacy. Auto complete second upgrade tutorial to prevent tutorial-locking the player
        if (Managers.Tutorial.IsTutorialComplete(UPGRADE_TUTORIAL_1_ID) && !Managers.Tutorial.IsTutorialComplete(UPGRADE_TUTORIAL_2_ID))
        {
            Managers.Tutorial.AutoCompleteTutorial(UPGRADE_TUTORIAL_2_ID);
        }
    }

    /// <summary>
    /// Listeners are added first, then popups and scroller callbacks, then InitializeScrollers.
    /// That call also seeds the combo list that the later drop handlers append to.
    /// </summary>
    void Start()
    {
        Messenger.AddListener("SCREEN_TRANSITION_IN", ScreenTransitionIn);
        Messenger.AddListener("SCREEN_TRANSITION_OUT", ScreenTransitionOut);
        Messenger.AddListener("SCREEN_INITIALIZED", OnScreenInitialized);
        Messenger.AddListener("SCREEN_LOADED", OnScreenLoaded);

        Messenger.AddListener("BACK_BUTTON_PRESSED" ,GoBack);

        Messenger.AddListener("PLAYER_DATA_UPDATED", updateLeaderCard);
        Messenger.AddListener("ACTIVE_DECK_UPDATED", OnActiveDeckUpdate);
        
        Messenger<ServiceCardData>.AddListener("REMOVE_CARD_FROM_INVENTORY", removeCardFromInventory);
        Messenger<ServiceCardData>.AddListener("ADD_CARD_TO_INVENTORY", addCardToInventory);
        Messenger<ServiceCardData>.AddListener("REMOVE_CARD_FROM_MYTHICS_INVENTORY", removeCardFromMythicsInventory);
        Messenger<ServiceCardData>.AddListener("ADD_CARD_TO_MYTHICS_INVENTORY", addCardToMythicsInventory);
        Messenger<ServiceCardData>.AddListener("UPDATE_CARD_IN_INVENTORY", updateCardInInventory);
        Messenger<ServiceCardData>.AddListener("UPDATE_CARD_IN_MYTHICS_INVENTORY", updateCardInMythicsInventory);
        Messenger.AddListener("REFRESH_CARD_INVENTORY", refreshCardInventory);  // Removing one card can cause other cards in library to become ineligible. Refresh events fire once the card is removed

        Messenger<int>.AddListener("DEDUCT_SALVAGE_POINTS_FOR_CARD_UPGRADE", deductSalvagePoints);
        Messenger.AddListener("ITEM_INVENTORY_UPDATED", refreshFragmentsInventory);
        Messenger.AddListener("DECK_UPDATED", updateCurrentDeck);
        
        Messenger.AddListener("TUTORIAL_ACTIVATED", StartTutorial);
        Messenger.AddListener("TUTORIAL_DEACTIVATED", EndTutorial);
        Messenger<TutorialAction>.AddListener("TUTORIAL_ACTION", OnTutorialAction);

        // The leader card is redrawn every time the leader picker closes, so a newly chosen leader
        // appears immediately.
        _leaderSelectPopup = Managers.Popup.Load<LeaderSelectPopup>(null).Init();
		_leaderSelectPopup.DontDestroyOnHide = true;
        _leaderSelectPopup.setOnHide((Popup a) =>
        {
            updateLeaderCard();
        });

        _deckSelectPopup = Managers.Popup.Load<DeckSelectPopup>(null);
        _deckSelectPopup.DontDestroyOnHide = true;
        _deckSelectPopup.setOnHide((Popup a) =>
        {
            Managers.Tutorial.EventTriggered("deckSelectPopupClosed");
        });
        _deckSelectPopup.setOnAfterShow((Popup a) =>
        {
            Managers.Tutorial.EventTriggered("deckSelectPopupOpened");
        });
        Leader.SetOnClick(() =>
        {
            ShowLeaderSelectPopup();
        });

        FilterPopup.DontDestroyOnHide = true;
        // A chosen filter changes only what the library scroller shows; the deck and recycle
        // scrollers are unaffected.
        FilterPopup.SetOnAction((filter) =>
        {
            LibraryScroller.CardFilter = filter;
        });
		Managers.Popup.Add<CardFilterPopup>(FilterPopup.gameObject);

        DeckScroller.OnDataUpdate += OnDeckUpdate;
        DeckScroller.OnCardDragEnd = OnDeckDragEnd;
        LibraryScroller.OnDataUpdate += OnDeckUpdate;
        LibraryScroller.OnCardDragEnd = OnLibraryDragEnd;
        RecycleScroller.OnDataUpdate += OnDeckUpdate;
        RecycleScroller.OnCardDragEnd = OnRecycleDragEnd;
        MythicsScroller.OnDataUpdate += OnDeckUpdate;
        MythicsScroller.OnCardDragEnd = OnMythicsDragEnd;

        InitializeScrollers(true);

        // Opening a card's info popup first saves any pending deck edits and rebuilds the
        // scrollers. The popup ignores touches until that save's callback runs.
        LibraryScroller.InfoPopup.setOnAfterShow((Popup a) =>
        {
            LibraryScroller.InfoPopup.IsTouchEnabled = false;
            SaveDeck(true, false, () =>
            {
                LibraryScroller.InfoPopup.IsTouchEnabled = true;
            });
        });

        DeckScroller.InfoPopup.setOnAfterShow((Popup a) =>
        {
            DeckScroller.InfoPopup.IsTouchEnabled = false;
            SaveDeck(true, false, () =>
            {
                DeckScroller.InfoPopup.IsTouchEnabled = true;
            });
        });

        updateLeaderCard();
        updateCurrentDeck();
        // The swap button needs the first upgrade tutorial to be done and a config that allows
        // more than one deck.
        SwapDeckButton.gameObject.SetActive(Managers.Tutorial.IsTutorialComplete(UPGRADE_TUTORIAL_1_ID) && Managers.Player.ConfigData.MaximumNumDecks > 1);

        _hasSeenMaxMsg = false;
        _hasSeenMinMsg = false;
        totalSalvagePoints = Managers.Player.SalvagePoints;
        hasUnsavedDeckChanges = false;
        isNewDeck = false;

        // Starting offsets that StartRoutine undoes: the deck panel sits 4 units up, the library 4
        // units down, and the background at 0.8 scale until TransitionInAnimation brings it to 1.
        DeckPanel.localPosition += new Vector3(0, 4, 0);
        LibraryPanel.localPosition += new Vector3(0, -4, 0);
        Background.localScale = Vector3.one * 0.8f;

        RefreshRecycleBinStatus();

        // not available until lvl 3
        foreach (var button in RecycleAllByRarityButtons) {
            button.SetActive(Managers.Player.Level >= 3);
        }
        // The empty-bin message's left margin follows the same level-3 rule as the buttons: 3.2
        // when they are shown, otherwise 0.1.
        EmptyRecycleBinMessage.GetComponent<TMPro.TextMeshPro>().margin = new Vector4((Managers.Player.Level >= 3 ? 3.2f : 0.1f), 0, (0.1f), 0);
    }

    /// <summary>
    /// Removes every listener added in Start, so the static messenger no longer calls into a
    /// destroyed controller.
    /// </summary>
    void OnDestroy()
    {
        Messenger.RemoveListener("SCREEN_TRANSITION_IN", ScreenTransitionIn);
        Messenger.RemoveListener("SCREEN_TRANSITION_OUT", ScreenTransitionOut);
        Messenger.RemoveListener("SCREEN_INITIALIZED", OnScreenInitialized);
        Messenger.RemoveListener("SCREEN_LOADED", OnScreenLoaded);

        Messenger.RemoveListener("BACK_BUTTON_PRESSED" ,GoBack);
		
		Messenger.RemoveListener("PLAYER_DATA_UPDATED", updateLeaderCard);
        Messenger.RemoveListener("ACTIVE_DECK_UPDATED", OnActiveDeckUpdate);
        
        Messenger<ServiceCardData>.RemoveListener("REMOVE_CARD_FROM_INVENTORY", removeCardFromInventory);
        Messenger<ServiceCardData>.RemoveListener("ADD_CARD_TO_INVENTORY", addCardToInventory);
        Messenger<ServiceCardData>.RemoveListener("REMOVE_CARD_FROM_MYTHICS_INVENTORY", removeCardFromMythicsInventory);
        Messenger<ServiceCardData>.RemoveListener("ADD_CARD_TO_MYTHICS_INVENTORY", addCardToMythicsInventory);
        Messenger<ServiceCardData>.RemoveListener("UPDATE_CARD_IN_INVENTORY", updateCardInInventory);
        Messenger<ServiceCardData>.RemoveListener("UPDATE_CARD_IN_MYTHICS_INVENTORY", updateCardInMythicsInventory);
        Messenger.RemoveListener("REFRESH_CARD_INVENTORY", refreshCardInventory);  // Removing one card can cause other cards in library to become ineligible. Refresh events fire once the card is removed

        Messenger<int>.RemoveListener("DEDUCT_SALVAGE_POINTS_FOR_CARD_UPGRADE", deductSalvagePoints);
        Messenger.RemoveListener("ITEM_INVENTORY_UPDATED", refreshFragmentsInventory);

        Messenger.RemoveListener("TUTORIAL_ACTIVATED", StartTutorial);
        Messenger.RemoveListener("TUTORIAL_DEACTIVATED", EndTutorial);
        Messenger<TutorialAction>.RemoveListener("TUTORIAL_ACTION", OnTutorialAction);

        Messenger.RemoveListener("DECK_UPDATED", updateCurrentDeck);
    }

    /// <summary>
    /// While a tutorial runs, achievements are not shown automatically. Pending deck edits are
    /// saved, and the scrollers are rebuilt with their scroll positions reset.
    /// </summary>
    void StartTutorial()
    {
        Managers.Achievement.AutoShowCompleted = false;
        SaveDeck(true, true);
    }

    /// <summary>
    /// Restores the input and the info popup touch that tutorial steps turned off. If only the
    /// first upgrade tutorial is done, the second part is started.
    /// </summary>
    void EndTutorial()
    {
        touchEnabled = true;
        LibraryScroller.InfoPopup.IsTouchEnabled = true;

        if (Managers.Tutorial.IsTutorialComplete(UPGRADE_TUTORIAL_1_ID) && !Managers.Tutorial.IsTutorialComplete(UPGRADE_TUTORIAL_2_ID))
        {
            StartCoroutine(StartUpgradeTutorialPart2());
        }
        Managers.Achievement.AutoShowCompleted = true;
    }

    /// <summary>
    /// Waits one second, then fires the event that moves the upgrade tutorial to its second part.
    /// </summary>
    IEnumerator StartUpgradeTutorialPart2()
    {
        yield return new WaitForSeconds(1f);
        Managers.Tutorial.EventTriggered("cardUpgraded");
    }

    /// <summary>
    /// Each named tutorial action drives the same popups and scrollers a player would use, so the
    /// tutorial follows the real upgrade, reward and deck-select paths.
    /// </summary>
    void OnTutorialAction(TutorialAction action)
    {
        switch (action.Name)
        {
            case "selectCardToUpgrade":
                {
                    // The tutorial works on the first card object under the library scroller,
                    // found by its name.
                    CardViewFull card = LibraryScroller.transform.Find("LibraryScroller Card 0").GetComponent<CardViewFull>();
                    LibraryScroller.InfoPopup.IsTouchEnabled = false;

                    LibraryScroller.InfoPopup.Init(card.CardData, card, null, null);

                    LibraryScroller.InfoPopup.setOnAfterShow((Popup a) => {
                        if (Managers.Tutorial.IsActive) {
                            Managers.Tutorial.EventTriggered("cardToUpgradeSelected");
                        }
                    });

                    LibraryScroller.InfoPopup.UpgradeCardPopup.setOnAfterShow((Popup a) => {
                        // The upgrade popup accepts touches only after the second upgrade tutorial
                        // is complete. Until then, the upgradeCard action presses its upgrade
                        // button.
                        LibraryScroller.InfoPopup.UpgradeCardPopup.IsTouchEnabled = Managers.Tutorial.IsTutorialComplete(UPGRADE_TUTORIAL_2_ID);
                        if (Managers.Tutorial.IsActive) {
                            Managers.Tutorial.EventTriggered("upgradeCardPopupOpened");
                        }
                    });

                    LibraryScroller.InfoPopup.Show();
                    break;
                }
            case "showUpgradeCardPopup":
                {
                    LibraryScroller.InfoPopup.ShowUpgradePopup();
                    break;
                }
            case "upgradeCard":
                {
                    LibraryScroller.InfoPopup.UpgradeCardPopup.OnNormalUpgradeCard();
                    break;
                }
            case "showFreeUpgradeCard":
                {
                    TutorialShowFreeUpgradeCard();
                    break;
                }
            case "giveFreeUpgradeCard":
                {
                    TutorialGiveFreeUpgradeCard();
                    break;
                }
            case "putFreeUpgradeCardInInventory":
                {
                    // Hiding this popup runs the save handler registered in
                    // TutorialShowFreeUpgradeCard.
                    tutorialFreeUpgradeCardReceivedPopup.Hide();
                    break;
                }
            case "showDeckSelectPopup":
                {
                    _deckSelectPopup.Init(string.Empty).Show();
                    break;
                }
            case "selectSecondDeck":
                {
                    // SECOND_DECK_ID chooses which deck the tutorial selects.
                    _deckSelectPopup.SelectDeck(SECOND_DECK_ID, true);
                    break;
                }
            case "addDeck":
                {
                    _deckSelectPopup.OnAddDeck();
                    break;
                }
        }
    }

    /// <summary>
    /// Shows a reward popup for a display-only card anchored to the first library card. When the
    /// popup closes, pending edits are saved and the scrollers are reset. Cards in the recycle bin
    /// are then removed from the rebuilt library.
    /// </summary>
    void TutorialShowFreeUpgradeCard()
    {
        CardViewFull firstCard = LibraryScroller.transform.Find("LibraryScroller Card 0").GetComponent<CardViewFull>();
        ServiceCardData tutorialCard = new ServiceCardData(FREE_UPGRADE_CARD_ID, 1);
        tutorialFreeUpgradeCardReceivedPopup = Managers.Popup.Load<CardReceivedPopup>(null).Init(tutorialCard, firstCard);
        tutorialFreeUpgradeCardReceivedPopup.Background = Color.clear;
        tutorialFreeUpgradeCardReceivedPopup.setOnHide((Popup a) =>
        {
            SaveDeck(true, true, () =>
            {
                foreach (UnitIndex cardIndex in _RecycleCardData) {
                    LibraryScroller.Remove(cardIndex);
                }
            });
        });
        tutorialFreeUpgradeCardReceivedPopup.Show();
    }

    void TutorialGiveFreeUpgradeCard()
    {
        touchEnabled = false;
        // In the response callback, each returned card ID is matched to the UnitIndex of the first
        // upgrade boost in inventory with that UnitId. Those indices are then passed to the
        // DustFirst sorts.
        Managers.Deck.TutorialGiveUpgradeCard((TutorialGiveUpgradeCardResponse response) => {
            // Marked unsaved so that the next SaveDeck writes the deck and rebuilds the scrollers
            // with the new card.
            hasUnsavedDeckChanges = true;
            List<InventoryCard> upgradeBoostCards = Managers.Deck.GetUpgradeBoostsInInventory();
            tutorialFreeUpgradeCardUnitIndices = new List<UnitIndex>();
            if (response.cards != null) {
                foreach (int cardID in response.cards) { 
                    tutorialFreeUpgradeCardUnitIndices.Add(upgradeBoostCards.Find(x => x.UnitId == cardID).UnitIndex);
                }
            }
            // A fresh filter replaces any library filter, so the granted card is not hidden by a
            // previous filter.
            LibraryScroller.CardFilter = new CardFilter();

            Managers.Tutorial.EventTriggered("freeUpgradeCardReceived");
        });
    }

    /// <summary>
    /// SCREEN_INITIALIZED starts the intro sequence; SCREEN_LOADED only adjusts whether
    /// achievements show automatically.
    /// </summary>
    void OnScreenInitialized()
    {
        StartCoroutine(StartRoutine());
    }

    void OnScreenLoaded()
    {
        if (!allTutorialsCompleted) {
            Managers.Achievement.AutoShowCompleted = false;
        }
    }

    /// <summary>
    /// Intro sequence. Touch is turned off while completed achievements are shown and awaited. Then
    /// the leader picker opens if the screen parameter asks for it, and the panels slide in.
    /// Finally touch is restored, the tutorials are chosen and SCENE_READY is broadcast.
    /// </summary>
    IEnumerator StartRoutine()
    {
        touchEnabled = false;

        yield return StartCoroutine(Managers.Achievement.ShowCompletedAchievements());

        if (!_leaderSelectPopup.IsVisible && Managers.Screen.ScreenParams.ContainsKey(PARAM_POPUP) && Managers.Screen.ScreenParams[PARAM_POPUP] == PARAM_LEADER_SELECT_POPUP)
        {
            ShowLeaderSelectPopup();
        }

        yield return new WaitForSeconds(0.3f);

        // The panels overshoot and then settle. The deck panel starts at +4 from Start, moves −4.5
        // to −0.5 over 0.25 s, then +0.5 back to 0 over 0.1 s. The library panel mirrors this with
        // the opposite signs.
        Go.addTween(new GoTween(DeckPanel, 0.25f, new GoTweenConfig().localPosition(new Vector3(0, -4.5f, 0), true).setEaseType(GoEaseType.QuadIn)));
        Go.addTween(new GoTween(LibraryPanel, 0.25f, new GoTweenConfig().localPosition(new Vector3(0, 4.5f, 0), true).setEaseType(GoEaseType.QuadIn)));
        
        yield return new WaitForSeconds(0.25f);

        Go.addTween(new GoTween(DeckPanel, 0.1f, new GoTweenConfig().localPosition(new Vector3(0, 0.5f, 0), true).setEaseType(GoEaseType.QuadOut)));
        Go.addTween(new GoTween(LibraryPanel, 0.1f, new GoTweenConfig().localPosition(new Vector3(0, -0.5f, 0), true).setEaseType(GoEaseType.QuadOut)));
        
        yield return new WaitForSeconds(0.1f);

        touchEnabled = true;

        bool mythicsTutorialTriggered = false;

        // The mythics tutorial starts only after the first upgrade tutorial, and only if the
        // player holds at least one mythic fragment. In that case it also switches the lower tab
        // to mythics and marks the mythics-tab tutorial done.
        if (Managers.Tutorial.IsTutorialComplete(UPGRADE_TUTORIAL_1_ID) && !Managers.Tutorial.IsTutorialComplete(MYTHICS_TUTORIAL_ID))
        {
            foreach (ServiceItemData possibleItem in Managers.Items.UserItems)
            {
                if (possibleItem.IsMythicFragment && Managers.Items.GetNumItem(possibleItem.ItemID) > 0)
                {
                    Managers.Tutorial.EventTriggered("triggerMythicsTutorial");
                    Managers.Tutorial.AutoCompleteTutorial(MYTHICS_TAB_TUTORIAL_ID);
                    LowerTabs.SelectedIndex = 1;
                    ShowMythicsTab();
                    mythicsTutorialTriggered = true;
                    break;
                }
            }
        }
        // If the mythics tutorial did not start, a player who already has more than one deck skips
        // the multiple-decks tutorial; otherwise that tutorial is triggered.
        if (Managers.Tutorial.IsTutorialComplete(UPGRADE_TUTORIAL_1_ID) && !mythicsTutorialTriggered)
        {
            if (Managers.Deck.Decks.Count > 1)
            {
                Managers.Tutorial.AutoCompleteTutorial(MULTIPLE_DECKS_TUTORIAL_ID);
            }
            else
            {
                Managers.Tutorial.EventTriggered("triggerMultipleDecksTutorial");
            }
        }

        // Broadcast last, after touch is back on and the tutorials have been chosen.
        Messenger.Broadcast("SCENE_READY");
    }

    void ScreenTransitionIn()
    {
        touchEnabled = false;
        StartCoroutine(TransitionInAnimation());
    }

    void ScreenTransitionOut()
    {
        touchEnabled = false;
        StartCoroutine(TransitionOutAnimation());
    }

    /// <summary>
    /// Plays the island "In" animation and scales the background from 0.8 to 1 over 0.6 s, waiting
    /// the same 0.6 s.
    /// </summary>
    IEnumerator TransitionInAnimation()
    {
        IslandAnimator.Play("In");
        Go.addTween(new GoTween(Background, 0.6f, new GoTweenConfig().scale(Vector3.one, false).setEaseType(GoEaseType.QuadInOut)));
        yield return new WaitForSeconds(0.6f);
    }

    /// <summary>
    /// Reverses the intro. The background goes back to 0.8, and each panel moves 4.5 units away
    /// from the centre in 0.25 s, all within a 0.6 s wait.
    /// </summary>
    IEnumerator TransitionOutAnimation()
    {
        IslandAnimator.Play("Out");
        Go.addTween(new GoTween(Background, 0.6f, new GoTweenConfig().scale(Vector3.one * 0.8f, false).setEaseType(GoEaseType.QuadInOut)));
        Go.addTween(new GoTween(DeckPanel, 0.25f, new GoTweenConfig().localPosition(new Vector3(0, 4.5f, 0), true).setEaseType(GoEaseType.QuadIn)));
        Go.addTween(new GoTween(LibraryPanel, 0.25f, new GoTweenConfig().localPosition(new Vector3(0, -4.5f, 0), true).setEaseType(GoEaseType.QuadIn)));
        yield return new WaitForSeconds(0.6f);
    }

    #endregion

    #region On Touch Handlers


    public void OnUpperTabChange()
    {
        if (UpperTabs.SelectedIndex == 0)
        {
            ShowDeckTab();
        }
        else
        {
            ShowRecycleTab();
        }
    }
    
    /// <summary>
    /// Opening mythics before the mythics tutorial is complete starts that tutorial if a mythic
    /// fragment is held, and marks the tab tutorial done. Without a fragment, a tab-tapped event
    /// fires instead.
    /// </summary>
    public void OnLowerTabChange()
    {
        if (LowerTabs.SelectedIndex == 0)
        {
            ShowInventoryTab();
        }
        else
        {
            ShowMythicsTab();

            if (!Managers.Tutorial.IsTutorialComplete(MYTHICS_TUTORIAL_ID))
            {
                bool foundMythicFragment = false;

                foreach (ServiceItemData possibleItem in Managers.Items.UserItems)
                {
                    if (possibleItem.IsMythicFragment && Managers.Items.GetNumItem(possibleItem.ItemID) > 0)
                    {
                        Managers.Tutorial.EventTriggered("triggerMythicsTutorial");
                        Managers.Tutorial.AutoCompleteTutorial(MYTHICS_TAB_TUTORIAL_ID);
                        foundMythicFragment = true;
                        break;
                    }
                }
                if (!foundMythicFragment)
                {
                    Managers.Tutorial.EventTriggered("mythicsTabTapped");
                }
            }
        }
    }

    public void ShowLeaderSelectPopup()
    {
        _leaderSelectPopup.Show();
    }

    public void ShowCardFilterPopup()
    {
        FilterPopup.Init(LibraryScroller.CardFilter).Show();
    }

    public void ShowCardArchive()
    {
        Managers.Popup.Load<CardArchivePopup>(CardArchivePopupPrefab).Init(0).Show();
    }

    /// <summary>
    /// Asks for confirmation first. The emptying is registered on the popup's hide handler only
    /// when Yes is chosen, so the deck is cleared after the popup has closed.
    /// </summary>
    public void ClearDeck()
    {
        string title = LocalizationUtil.LocalizeUI("Clear Deck?");
        string message = LocalizationUtil.LocalizeMessage("Are you sure you want to remove ALL cards from this deck?", "Clear Deck Confirmation Message");
        CallToActionPopup popup = Managers.Popup.Load<CallToActionPopup>(null);
        popup.Init(title, message, LocalizationUtil.LocalizeUI("Yes"), null, null, false, true, LocalizationUtil.LocalizeUI("No"));
        popup.setOnAction((CallToActionPopup obj) =>
        {
            popup.setOnHide((Popup a) =>
            {
                // isNewDeck makes SaveDeck skip saving while the emptied deck is outside the size
                // limits, unless auto deck is on.
                isNewDeck = true;
                EmptyCurrentDeck();
            });
        });
        popup.Show();
    }

    /// <summary>
    /// Moves every deck card to the library, updating the deck manager and the combo list for each
    /// card.
    /// </summary>
    private void EmptyCurrentDeck()
    {
        List<ServiceCardData> deckCards = DeckScroller.GetAllCardsData();
        int numCards = deckCards.Count;
        foreach (ServiceCardData cardData in deckCards)
        {
            DeckScroller.Remove(cardData);
            Managers.Deck.RemoveCardFromDeck(Managers.Deck.CurrentDeckID, cardData.UnitIndex);
            removeCombosForCard(cardData.UnitIndex);
            LibraryScroller.Add(cardData, true);

            if (!Managers.Tutorial.IsTutorialComplete(UPGRADE_TUTORIAL_1_ID))
            {
                LibraryScroller.SortBy(CardScrollerViewNew.SortOrder.UpgradeTutorial);
            }
            else
            {
                LibraryScroller.SortBy(CardScrollerViewNew.SortOrder.DustFirst, tutorialFreeUpgradeCardUnitIndices);
            }
        }

        // The deck is marked unsaved only when at least one card was moved; emptying an already
        // empty deck leaves the flag as it was.
        hasUnsavedDeckChanges |= numCards > 0;
        DeckCardCountText.text = "0";
        LibraryCardCountText.text = LibraryScroller.UnfilteredCount.ToString();
    }

    /// <summary>
    /// Leaves for the home screen only when the deck size is within MinDeckCards..MaxDeckCards.
    /// Unsaved edits are saved first, and navigation waits for the save's callback.
    /// </summary>
    public void GoBack()
    {
        // Repeated UnitIndex values in the current deck are reported before anything is saved. For
        // example, cards with UnitIndex 7, 7 and 9 report "7".
        if (Managers.Deck.CurrentDeck.cards.GroupBy(x => x.UnitIndex).Where(g => g.Count() > 1).Any())
        {
            string[] dupeCards = Managers.Deck.CurrentDeck.cards.GroupBy(x => x.UnitIndex).Where(g => g.Count() > 1)
                .Select(group => group.Key.ToString()).ToArray();
            MilaNex.Fail("Client is about to send duplicate Unit IDs {0} to the server", string.Join(", ", dupeCards));
        }

        // UnfilteredCount counts every deck card regardless of the active filter.
        if (DeckScroller.UnfilteredCount < Managers.Deck.MinDeckCards)
        {
            string message = LocalizationUtil.LocalizeMessage("Your deck must contain at least {0} cards.", "Min Deck Size Message");
            Managers.Popup.Message(string.Format(message, Managers.Deck.MinDeckCards));
        }
        else if (DeckScroller.UnfilteredCount > Managers.Deck.MaxDeckCards)
        {
            string message = LocalizationUtil.LocalizeMessage("Your deck can only have up to {0} cards.", "Max Deck Size Message");
            Managers.Popup.Message(string.Format(message, Managers.Deck.MaxDeckCards));
        }
        else
        {
            // Touch stays off from here through navigation; no path in this method turns it back
            // on.
            touchEnabled = false;
            if (!hasUnsavedDeckChanges)
            {
                Managers.Screen.NavigateTo(TScreen.Home);
            }
            else
            {
                LoadingPopup loading = Managers.Popup.Loading(LocalizationUtil.LocalizeUI("Saving..."));
                Managers.Deck.SaveDeck(Managers.Deck.CurrentDeckID, (SetDeckResponse x) => {
                    loading.Hide();
                    Managers.Screen.NavigateTo(TScreen.Home);
                });
            }
        }
    }
    #endregion

    /// <summary>
    /// Rebuilds the leader card view from the current deck commander's card ID and level.
    /// </summary>
    private void updateLeaderCard()
    {
        ServiceDeckCommanderData leaderData = Managers.Deck.CurrentDeckCommander;
        Card leaderCard = Managers.Card.GetCardByID(leaderData.CardID);
        Leader.Init(leaderCard, leaderData.Level);
    }

    /// <summary>
    /// Shows the current deck's auto-deck state and name. Clear Deck is hidden while auto deck is
    /// on, matching the drop handlers, which refuse to change an auto deck.
    /// </summary>
    private void updateCurrentDeck()
    {
        AutoDeckButton.IsOn = Managers.Deck.CurrentDeck.AutoDeck;

        foreach (var text in DeckNameTexts)
        {
            text.text = Managers.Deck.CurrentDeck.Name;
        }

        ClearDeckButton.gameObject.SetActive(!Managers.Deck.CurrentDeck.AutoDeck);
    }

    /// <summary>
    /// Clearing the combo cache before InitializeScrollers makes updateComboCount recalculate it
    /// for the newly active deck.
    /// </summary>
    private void OnActiveDeckUpdate()
    {
        _currentDeckCombos = null;
        InitializeScrollers(true);
        updateLeaderCard();
        updateCurrentDeck();
    }

    /// <summary>
    /// Refreshes the four count labels. The library label uses UnfilteredCount, so filtering does
    /// not change its total.
    /// </summary>
    protected void OnDeckUpdate(CardScrollerViewNew scroller = null)
    {
        int deckCount = DeckScroller.Count;
        int recycleCount = RecycleScroller.Count;
        int mythicCount = MythicsScroller.Count;
        DeckCardCountText.text = deckCount.ToString();
        LibraryCardCountText.text = LibraryScroller.UnfilteredCount.ToString();
        RecycleCardCountText.text = recycleCount.ToString();
        MythicCardCountText.text = mythicCount.ToString();
    }

    /// <summary>
    /// Recomputes the combo list only when it is null and otherwise relies on the incremental
    /// edits. For example, 12 combos with 9 researched shows 12 and 9 and leaves 3 unresearched.
    /// </summary>
    private void updateComboCount()
    {
        if (_currentDeckCombos == null)
            _currentDeckCombos = Managers.Deck.CalculateTotalCombosInCurrentDeck();
        TotalComboText.text = _currentDeckCombos.Count.ToString();

        int researchedCount = _currentDeckCombos.FindAll(x => x.researched == true).Count;
        ResearchedComboText.text = researchedCount.ToString();
        _numUnresearchedCombos = _currentDeckCombos.Count-researchedCount;
    }

    /// <summary>
    /// Pairs the card with each card in CurrentDeckCards, skipping the card's own entry, so it runs
    /// after the card has been added to the deck manager. For example, adding D to a deck of A, B
    /// and C checks D+A, D+B and D+C and appends each non-null result.
    /// </summary>
    private void addCombosForCard(ServiceCardData cardData)
    {
        for (int i = 0; i < Managers.Deck.CurrentDeckCards.Count; ++i)
        {
            InventoryCard deckCard = Managers.Deck.CurrentDeckCards[i];
            if (deckCard.UnitIndex == cardData.UnitIndex) continue; // Ignore self
            Combo comboData = Managers.Combo.GetComboResult(cardData.CardID, deckCard.UnitId);
            if (comboData != null)
            {
                // The result is wrapped in a new Combo before its researched flag and its two
                // UnitIndex fields are set; removeCombosForCard matches on those two fields.
                comboData = new Combo(comboData);
                comboData.researched = Managers.Combo.IsComboInInventory(comboData);
                comboData.comboCard1UID = cardData.UnitIndex;
                comboData.comboCard2UID = deckCard.UnitIndex;
                _currentDeckCombos.Add(comboData);
            }
        }

        updateComboCount();
    }

    /// <summary>
    /// Removes every combo that involves the card on either side, then refreshes the counts.
    /// </summary>
    private void removeCombosForCard(UnitIndex unitIndex)
    {
        _currentDeckCombos.RemoveAll(x => x.comboCard1UID == unitIndex || x.comboCard2UID == unitIndex);
        updateComboCount();
    }

    /// <summary>
    /// Storage is the inventory count minus the non-boost cards waiting in the bin. For example, 40
    /// inventory cards and a bin of 5 holding 2 upgrade boosts shows 37/MaxCards.
    /// </summary>
    private void UpdateStorageCount()
    {
        int recycleNonUpgradeBoostCount = _RecycleCardData.Where(x => { var card = Managers.Deck.GetCard(x); return !Managers.Card.IsUpgradeBoost(card.UnitId); }).Count(); 
        int cardCount = Managers.Deck.GetCardsInInventory().Count - recycleNonUpgradeBoostCount;
        StorageCountText.text = cardCount + "/" + Managers.Player.MaxCards;
    }

    /// <summary>
    /// Moves a deck card to the library when it is dropped there. Returns true only when the card
    /// was removed from the deck and its flight started.
    /// </summary>
    private bool OnDeckDragEnd(CardScrollerViewNew scroller, int cardIndex, CardViewFull deckCard)
    {
        // Check to see if deckCard has been released in LibraryScroller
        var LibraryScrollerColliderBounds = LibraryScroller.GetComponent<BoxCollider>().bounds;
        // Adds 2 units of depth to the drop box, 1 on each side, so the drop test turns mainly on
        // x and y over the scroller.
        LibraryScrollerColliderBounds.Expand(new Vector3(0, 0, 2));
        if (!LibraryScrollerColliderBounds.Contains(deckCard.transform.position))
        {
            return false;
        }
        
        if (Managers.Deck.CurrentDeck.AutoDeck)
        {
            Managers.Popup.Message(LocalizationUtil.LocalizeMessage("Turn Auto Deck off to modify your deck.", "Auto Deck Warning Message"));
            return false;
        }


        // Uses <= because the card would leave the deck: with MinDeckCards at 20 and 20 cards in
        // the deck, the drop is refused.
        if (DeckScroller.UnfilteredCount <= Managers.Deck.MinDeckCards)
        {
            string message = LocalizationUtil.LocalizeMessage("Your deck must contain at least {0} cards.", "Min Deck Size Message");
            Managers.Popup.Message(string.Format(message, Managers.Deck.MinDeckCards));
            return false;
        }
        // A null result means the removal failed, and nothing in the scrollers or the combo list
        // has changed yet.
        if (Managers.Deck.RemoveCardFromDeck(Managers.Deck.CurrentDeckID, deckCard.CardData.UnitIndex) == null)
        {
            Managers.Popup.Message(LocalizationUtil.LocalizeMessage("Failed to remove card from deck.", "Failed Card Removal Message"));
            return false;
        }

        removeCombosForCard(deckCard.CardData.UnitIndex);

        hasUnsavedDeckChanges = true;

        DraggedCard.initialize(deckCard.CardData, CardView.CardStatus.offScreen);
        DraggedCard.transform.position = deckCard.transform.position;
        DraggedCard.transform.localScale *= deckCard.transform.lossyScale.x / DraggedCard.transform.lossyScale.x;
        DraggedCard.gameObject.SetActive(true);

        // Touch is off during the 0.125 s flight. It is turned back on in the tween's completion,
        // where the card is actually added to the library.
        touchEnabled = false;

        Go.addTween(new GoTween(DraggedCard.transform, 0.125f, new GoTweenConfig().position(LibraryScroller.transform.position + new Vector3(0, 0, -0.5f), false).setEaseType(GoEaseType.QuadIn), x => {
            LibraryScroller.Add(DraggedCard.GetComponent<CardViewFull>().CardData, true);
            
            // Until the first upgrade tutorial is complete, the library uses the tutorial order.
            // After that it uses DustFirst with the tutorial's free upgrade cards. The same choice
            // recurs wherever cards return to the library.
            if (!Managers.Tutorial.IsTutorialComplete(UPGRADE_TUTORIAL_1_ID))
            {
                LibraryScroller.SortBy(CardScrollerViewNew.SortOrder.UpgradeTutorial);
            }
            else
            {
                LibraryScroller.SortBy(CardScrollerViewNew.SortOrder.DustFirst, tutorialFreeUpgradeCardUnitIndices);
            }
            DraggedCard.gameObject.SetActive(false);

            touchEnabled = true;
        }));

        return true;
    }

    /// <summary>
    /// Takes a card out of the recycle bin when it is dropped on the library; no deck-size rule is
    /// checked on this path.
    /// </summary>
    private bool OnRecycleDragEnd(CardScrollerViewNew scroller, int cardIndex, CardViewFull recycleCard)
    {
        // Check to see if recycleCard has been released on LibraryScroller
        var LibraryScrollerColliderBounds = LibraryScroller.GetComponent<BoxCollider>().bounds;
        LibraryScrollerColliderBounds.Expand(new Vector3(0, 0, 2));
        if (!LibraryScrollerColliderBounds.Contains(recycleCard.transform.position))
        {
            return false;
        }
        // The bin list is updated before the flight, so the point counter and the empty message
        // change at once. RefreshRecycleBinStatus runs again after landing, when the library's
        // rarity counts include the card.
        _RecycleCardData.Remove(_RecycleCardData.Find(x => x == recycleCard.CardData.UnitIndex));
        RefreshRecycleBinStatus();

        DraggedCard.initialize(recycleCard.CardData, CardView.CardStatus.offScreen);
        DraggedCard.transform.position = recycleCard.transform.position;
        DraggedCard.transform.localScale *= recycleCard.transform.lossyScale.x / DraggedCard.transform.lossyScale.x;
        DraggedCard.gameObject.SetActive(true);

        touchEnabled = false;
        Go.addTween(new GoTween(DraggedCard.transform, 0.125f, new GoTweenConfig().position(LibraryScroller.transform.position + new Vector3(0, 0, -0.5f), false).setEaseType(GoEaseType.QuadIn), x => {
            LibraryScroller.Add(DraggedCard.GetComponent<CardViewFull>().CardData, true);
            
            if (!Managers.Tutorial.IsTutorialComplete(UPGRADE_TUTORIAL_1_ID))
            {
                LibraryScroller.SortBy(CardScrollerViewNew.SortOrder.UpgradeTutorial);
            }
            else
            {
                LibraryScroller.SortBy(CardScrollerViewNew.SortOrder.DustFirst, tutorialFreeUpgradeCardUnitIndices);
            }
            DraggedCard.gameObject.SetActive(false);
            touchEnabled = true;

            RefreshRecycleBinStatus();
        }));

        return true;
    }

    private bool OnLibraryDragEnd(CardScrollerViewNew scroller, int cardIndex, CardViewFull libraryCard)
    {
        // The target depends on the upper tab: the deck scroller on the deck tab, otherwise the
        // recycle scroller.
        CardScrollerViewNew destinationScroller = (UpperTabs.SelectedIndex == 0) ? DeckScroller : RecycleScroller;

        var destinationColliderBounds = destinationScroller.GetComponent<BoxCollider>().bounds;
        destinationColliderBounds.Expand(new Vector3(0, 0, 2));

        if (!destinationColliderBounds.Contains(libraryCard.transform.position))
        {
            return false;
        }
        
        UnitIndex unitIndex = libraryCard.CardData.UnitIndex;

        if (UpperTabs.SelectedIndex == 0)
        {
            // Upgrade boosts never go into the deck. Dropped on the deck tab, a boost is checked
            // for recycling, the tab index is switched to recycle, and the card flies to the bin
            // instead.
            if (libraryCard.CardData.IsUpgradeBoost)
            {
                if (!checkRecycleEligibility(libraryCard))
                {
                    return false;
                }
                UpperTabs.SelectedIndex = 1;
                destinationScroller = RecycleScroller;
                _RecycleCardData.Add(unitIndex);
                RefreshRecycleBinStatus();
            }
            else
            {
                if (Managers.Deck.CurrentDeck.AutoDeck)
                {
                    Managers.Popup.Message(LocalizationUtil.LocalizeMessage("Turn Auto Deck off to modify your deck.", "Auto Deck Warning Message"));
                    return false;
                }
                
                // Uses >= because the card would be added: with MaxDeckCards at 30 and 30 cards in
                // the deck, the drop is refused.
                if (DeckScroller.UnfilteredCount >= Managers.Deck.MaxDeckCards)
                {
                    string message = LocalizationUtil.LocalizeMessage("Your deck can only have up to {0} cards.", "Max Deck Size Message");
                    Managers.Popup.Message(string.Format(message, Managers.Deck.MaxDeckCards));
                    return false;
                }

                if (Managers.Deck.AddCardToDeck(Managers.Deck.CurrentDeckID, unitIndex) == null)
                {
                    Managers.Popup.Message(LocalizationUtil.LocalizeMessage("Failed to remove card from deck.", "Failed Card Removal Message"));
                    return false;
                }
            }
            addCombosForCard(libraryCard.CardData);
            hasUnsavedDeckChanges = true;
        }
        else
        {
            if (!checkRecycleEligibility(libraryCard))
            {
                return false;
            }
            _RecycleCardData.Add(unitIndex);
            RefreshRecycleBinStatus();
        }

        DraggedCard.initialize(unitIndex, CardView.CardStatus.offScreen);
        DraggedCard.transform.position = libraryCard.transform.position;
        DraggedCard.transform.localScale *= libraryCard.transform.lossyScale.x / DraggedCard.transform.lossyScale.x;
        DraggedCard.gameObject.SetActive(true);

        touchEnabled = false;

        Go.addTween(new GoTween(DraggedCard.transform, 0.125f, new GoTweenConfig().position(destinationScroller.transform.position + new Vector3(0, 0, -0.5f), false).setEaseType(GoEaseType.QuadIn), x => {
            destinationScroller.Add(DraggedCard.GetComponent<CardViewFull>().CardData, true);
            // The deck and the bin are both sorted alphabetically after each accepted drop.
            destinationScroller.SortBy(CardScrollerViewNew.SortOrder.Alpha);
            DraggedCard.gameObject.SetActive(false);
            touchEnabled = true;
        }));

        return true;
    }

    /// <summary>
    /// Entries in the mythics list cannot be dropped anywhere. Every path returns false; only the
    /// message differs by tab.
    /// </summary>
    private bool OnMythicsDragEnd(CardScrollerViewNew scroller, int cardIndex, CardViewFull mythicCard)
    {
        CardScrollerViewNew destinationScroller = (UpperTabs.SelectedIndex == 0) ? DeckScroller : RecycleScroller;

        var destinationColliderBounds = destinationScroller.GetComponent<BoxCollider>().bounds;
        destinationColliderBounds.Expand(new Vector3(0, 0, 2));

        if (!destinationColliderBounds.Contains(mythicCard.transform.position))
        {
            return false;
        }
        
        if (UpperTabs.SelectedIndex == 0)
        {
            string message = LocalizationUtil.LocalizeMessage("Can't add un-crafted card to your deck.", "Add Uncrafted Mythic to Deck Message");
            message += " " + LocalizationUtil.LocalizeMessage("Collect more fragments to craft this Mythic card.", "Collect More Fragments Message");
            Managers.Popup.Message(message);
        }
        else
        {
            string message = LocalizationUtil.LocalizeMessage("Can't recycle un-crafted card.", "Recycle Uncrafted Mythic Message");
            message += " " + LocalizationUtil.LocalizeMessage("Collect more fragments to craft this Mythic card.", "Collect More Fragments Message");
            Managers.Popup.Message(message);
        }

        return false;
    }

    #region Deck Scroller

    /// <summary>
    /// Shows a loading popup until SetAutoDeck's callback runs. When auto deck is switched on, the
    /// unsaved flag is cleared, and the scrollers and leader are rebuilt from the manager's current
    /// deck.
    /// </summary>
    public void OnAutoOptimizeToggle(tk2dUIToggleButton button)
    {
        LoadingPopup loading = Managers.Popup.Loading(LocalizationUtil.LocalizeUI("Processing..."));
        Managers.Deck.SetAutoDeck(Managers.Deck.CurrentDeckID, button.IsOn, (SetDeckResponse response) => {
            if (button.IsOn)
            {
                hasUnsavedDeckChanges = false;
                InitializeScrollers(true);  // reset scrolled position
                updateLeaderCard();
            }
            ClearDeckButton.gameObject.SetActive(!Managers.Deck.CurrentDeck.AutoDeck);
            loading.Hide();
        });
    }

    #endregion

    #region Recycle Scroller
    
    /// <summary>
    /// Leaving the recycle tab returns every binned card to the library through
    /// EmptyRecycleBin(false). The scrollers are rebuilt first if the recycle tab had replaced the
    /// library contents.
    /// </summary>
    private void ShowDeckTab()
    {
        if (_afterRecycle)
        {
            _afterRecycle = false;
            InitializeScrollers(true);  // reset scrolled position
        }
        DeckTabContents.SetActive(true);
        EmptyRecycleBin(false);
        RecycleTabContents.SetActive(false);
    }

    /// <summary>
    /// The library switches to recycle-eligible cards both before and after the save, because a
    /// save with initializeScrollers rebuilds the library from all non-deck cards.
    /// </summary>
    private void ShowRecycleTab()
    {
        _afterRecycle = true;
        UpdateLibraryScrollerForRecycle();
        RefreshRecycleBinStatus();
        DeckTabContents.SetActive(false);
        RecycleTabContents.SetActive(true);
        SaveDeck(true, false, () =>
        {
            UpdateLibraryScrollerForRecycle();

            // On the first visit, the recycle tutorial is started on the inventory tab.
            if (!Managers.Tutorial.IsTutorialComplete(RECYCLE_TUTORIAL_ID))
            {
                LowerTabs.SelectedIndex = 0;
                ShowInventoryTab();
                Managers.Tutorial.EventTriggered("triggerRecycleTutorial");
            }
        });
    }

    private void ShowInventoryTab()
    {
        // The fragments notification refreshes only while the inventory list is shown; the mythics
        // tab hides it and stops the refreshes.
        FragmentsNotification.RefreshEnabled = true;
        InventoryTabContents.SetActive(true);
        MythicsTabContents.SetActive(false);
    }

    private void ShowMythicsTab()
    {
        FragmentsNotification.HideNotification();
        FragmentsNotification.RefreshEnabled = false;
        InventoryTabContents.SetActive(false);
        MythicsTabContents.SetActive(true);
    }

    /// <summary>
    /// Looks up the inventory record by the card's UnitIndex and runs the full check, with messages
    /// and the salvage cap.
    /// </summary>
    private bool checkRecycleEligibility(CardViewFull draggedCard)
    {
        InventoryCard inventoryCard = Managers.Deck.GetCard(draggedCard.CardData.UnitIndex);
        return checkRecycleEligibilityForData(inventoryCard);
    }

    /// <summary>
    /// Checks run in order and stop at the first failure: inventory minimum, current-deck minimum,
    /// use in a deck, mythic rarity, starter level, then the salvage cap. Each failure shows its
    /// message only when showMessage is true. UpdateLibraryScrollerForRecycle passes false for both
    /// flags to list candidates silently.
    /// </summary>
    private bool checkRecycleEligibilityForData(InventoryCard cardData, bool showMessage = true, bool maxDustCheck = true)
    {
        // Counts this card as well as the bin: with 30 inventory cards, 5 binned and a minimum of
        // 20, 30−5−1 = 24 passes.
        if (Managers.Deck.GetCardsInInventory().Count - RecycleScroller.UnfilteredCount - 1 < Managers.Player.ConfigData.MinimumDeckSizeRequirement)
        {
            string message = LocalizationUtil.LocalizeMessage("Recycling this card will leave less than {0} cards in your inventory.", "Recycle Inventory Limit Message");
            if (showMessage)
            {
                Managers.Popup.Message(string.Format(message, Managers.Player.ConfigData.MinimumDeckSizeRequirement));
            }
            return false;
        }
        // The current-deck size check is skipped only when recycling auto-deck cards is enabled
        // and the current deck is an auto deck.
        if (!Managers.Player.ConfigData.RecycleAutoDeckCardsEnabled || !Managers.Deck.CurrentDeck.AutoDeck)
        {
            if (Managers.Deck.IsCardInDeck(cardData.UnitIndex))
            {
                // Starts at 1 for this card and adds each binned card that is still in the deck.
                // For example, a 20-card deck with this card plus 2 binned deck cards gives 3, and
                // 20−3 = 17 fails a minimum of 20.
                int numCardsInDeck = 1;
                foreach (UnitIndex index in _RecycleCardData)
                {
                    numCardsInDeck += Managers.Deck.IsCardInDeck(index) ? 1 : 0;
                }
                if (Managers.Deck.getNumDeckCards(Managers.Deck.CurrentDeckID) - numCardsInDeck < Managers.Player.ConfigData.MinimumDeckSizeRequirement)
                {
                    string message = LocalizationUtil.LocalizeMessage("Recycling this card will leave less than {0} cards in deck.", "Recycle Deck Limit Message");
                    if (showMessage)
                    {
                        Managers.Popup.Message(string.Format(message, Managers.Player.ConfigData.MinimumDeckSizeRequirement));
                    }
                    return false;
                }
            }
        }
        // With more than one deck, each deck in Managers.Deck.Decks without the auto-deck
        // exemption is searched, and the first deck holding the card blocks recycling, naming that
        // deck in the message.
        if (Managers.Deck.Decks.Count > 1)
        {
            foreach (var deck in Managers.Deck.Decks)
            {
                if (!Managers.Player.ConfigData.RecycleAutoDeckCardsEnabled || !deck.AutoDeck)
                {
                    if (Managers.Deck.IsCardInDeck(cardData.UnitIndex, deck.DeckID))
                    {
                        string message = LocalizationUtil.LocalizeMessage("Remove this card from {0} before recycling.", "Recycle Deck Limit Message 2");
                        if (showMessage)
                        {
                            Managers.Popup.Message(string.Format(message, deck.Name));
                        }
                        return false;
                    }
                }
            }
        }
        // Rarity 5 is the mythic rarity here, the same value initializeMythicsScroller filters on.
        if (Managers.Card.GetCardByID(cardData.UnitId).Rarity == 5)
        {
            string message = LocalizationUtil.LocalizeMessage("You can't recycle Mythic Cards. Are you insane?", "Mythic Recycle Message");
            if (showMessage)
            {
                Managers.Popup.Message(message);
            }
            return false;
        }

        // Reserved cards can be recycled only from the configured starter-salvage level.
        if (cardData.Reserved && Managers.Player.Level < Managers.Player.ConfigData.StartingCardSalvageLevel)
        {
            string message = LocalizationUtil.LocalizeMessage("Reach level {0} to recycle starter cards.", "Recycle Starter Message");
            if (showMessage)
            {
                Managers.Popup.Message(string.Format(message, Managers.Player.ConfigData.StartingCardSalvageLevel));
            }
            return false;
        }

        // The projected total is the running salvage plus the bin value plus this card. For
        // example, 900 + 80 + 30 = 1010 exceeds a cap of 1000, so the card is refused unless
        // maxDustCheck is false.
        int recyclePoints = totalSalvagePoints;
        recyclePoints += CalculateRecycleValue();
        recyclePoints += Managers.Card.GetCardRecycleValue(cardData);

        if (recyclePoints > Managers.Player.MaxSalvage && maxDustCheck)
        {
            string message = LocalizationUtil.LocalizeMessage("Recycling this card would put you over the {0} power limit.", "Recycle Salvage Limit Message");
            if (showMessage)
            {
                Managers.Popup.Message(string.Format(message, Managers.Player.MaxSalvage));
            }
            return false;
        }

        return true;
    }

    /// <summary>
    /// Recomputes the bin's point value and shows the empty message when the bin list is empty. It
    /// then writes the per-rarity library counts (1 common, 2 rare, 3 epic, 4 legendary, matching
    /// the RecycleAll methods) and refreshes storage.
    /// </summary>
    private void RefreshRecycleBinStatus()
    {
        int salvagePoints = CalculateRecycleValue();
        RecyclePointsCounter.AnimateCount(salvagePoints, 0.1f, 1.0f);
        EmptyRecycleBinMessage.SetActive(_RecycleCardData.Count == 0);

        int commonSalvageCount = LibraryScroller.GetAllCardsData().FindAll(x => x.Stats.Rarity == 1).Count();
        foreach (var text in CommonSalvageTexts)
        {
            text.text = commonSalvageCount.ToString();
        }
        int rareSalvageCount = LibraryScroller.GetAllCardsData().FindAll(x => x.Stats.Rarity == 2).Count();
        foreach (var text in RareSalvageTexts)
        {
            text.text = rareSalvageCount.ToString();
        }
        int epicSalvageCount = LibraryScroller.GetAllCardsData().FindAll(x => x.Stats.Rarity == 3).Count();
        foreach (var text in EpicSalvageTexts)
        {
            text.text = epicSalvageCount.ToString();
        }
        int legendarySalvageCount = LibraryScroller.GetAllCardsData().FindAll(x => x.Stats.Rarity == 4).Count();
        foreach (var text in LegendarySalvageTexts)
        {
            text.text = legendarySalvageCount.ToString();
        }

        UpdateStorageCount();
    }

    /// <summary>
    /// With consume false, binned cards go back to the library. With consume true, they are only
    /// removed from the bin view after a successful salvage. The list is cleared afterwards either
    /// way.
    /// </summary>
    private void EmptyRecycleBin(bool consume)
    {
        int numCards = _RecycleCardData.Count;

        foreach (UnitIndex cardIndex in _RecycleCardData)
        {
            RecycleScroller.Remove(cardIndex);
            if (!consume)
            {
                LibraryScroller.Add(cardIndex);
                if (!Managers.Tutorial.IsTutorialComplete(UPGRADE_TUTORIAL_1_ID))
                {
                    LibraryScroller.SortBy(CardScrollerViewNew.SortOrder.UpgradeTutorial);
                }
                else
                {
                    LibraryScroller.SortBy(CardScrollerViewNew.SortOrder.DustFirst, tutorialFreeUpgradeCardUnitIndices);
                }
            }
        }
        RecycleCardCountText.text = "0";
        _RecycleCardData.Clear();

        RefreshRecycleBinStatus();

        LibraryCardCountText.text = LibraryScroller.UnfilteredCount.ToString();
        if (consume)
        {
            UpdateStorageCount();
        }
    }

    /// <summary>
    /// Sends the whole bin in one SalvageCards call. Touch stays off until the response, and on
    /// success until ConsumeAnimation ends.
    /// </summary>
    private IEnumerator ConsumeCards()
    {
        if (_RecycleCardData.Count == 0) yield break;

        touchEnabled = false;
        LoadingPopup loading = Managers.Popup.Loading(LocalizationUtil.LocalizeUI("Processing..."));

        Managers.Deck.SalvageCards(_RecycleCardData.ToArray(), (SalvageCardResponse response) =>
        {
            loading.Hide();

            // On a failed response the bin is left as it was and only touch is restored.
            if (response.Response.Result == false)
            {
                touchEnabled = true;
            }
            else
            {
                StartCoroutine(ConsumeAnimation(response));
            }
        });
    }

    /// <summary>
    /// Counts the reward up, flashes and collapses each visible bin card, and pulses the salvage
    /// bar. It then moves the points into the running total and empties the bin.
    /// </summary>
    private IEnumerator ConsumeAnimation(SalvageCardResponse response)
    {
        // AnimateCount returns its duration, and the coroutine waits that long before starting the
        // card animations.
        yield return new WaitForSeconds(RecyclePointsCounter.AnimateCount(response.Rewards.SalvagePoints, 0.1f, 1.0f));
        Managers.Audio.PlaySound("UpgradeRecycle/cardbabies_recycle");

        // Flash the dust amount animation
        GoTweenFlow flashAnim = new GoTweenFlow();
        flashAnim.autoRemoveOnComplete = true;

        // Cards are staggered 0.1 s apart. Each flashes white and grows 10% for 0.1 s, then
        // shrinks to a quarter and moves to its local origin over 0.2 s. With 3 visible cards, the
        // flow lasts 0.1×2 + 0.3 = 0.5 s.
        float flashDelay = 0;

        for (int i = 0; i < RecycleScroller.Cards.Count; ++i)
        {
            CardViewFull card = RecycleScroller.Cards[i];

            if (!card.gameObject.activeSelf) continue;

            Vector3 card_scale_1 = card.transform.localScale * 1.10f;
            Vector3 card_scale_2 = card.transform.localScale * 0.25f;

            GoTween recycleFlash = new GoTween(card, 0.1f, new GoTweenConfig().colorProp("color", Color.white));
            GoTween recycleExpand = new GoTween(card.transform, 0.1f, new GoTweenConfig().scale(card_scale_1).setEaseType(GoEaseType.QuadOut));
            GoTween recycleCollapse = new GoTween(card.transform, 0.2f, new GoTweenConfig().scale(card_scale_2).localPosition(Vector3.zero).setEaseType(GoEaseType.QuadIn));

            flashAnim.insert(flashDelay, recycleFlash);
            flashAnim.insert(flashDelay, recycleExpand);
            flashAnim.insert(flashDelay + 0.1f, recycleCollapse);

            flashDelay += 0.1f;
        }

        // Cards are set to clear when the flow begins so the flash tween brings them to white. At
        // the end they are deactivated.
        flashAnim.setOnBeginHandler(a => {
            for (int i = 0; i < RecycleScroller.Cards.Count; ++i)
            {
                CardViewFull card = RecycleScroller.Cards[i];
                if (!card.gameObject.activeSelf) continue;
                card.color = Color.clear;
            }
        });
        flashAnim.setOnCompleteHandler(a => {
            for (int i = 0; i < RecycleScroller.Cards.Count; ++i)
            {
                CardViewFull card = RecycleScroller.Cards[i];
                if (!card.gameObject.activeSelf) continue;
                card.gameObject.SetActive(false);
                card.color = Color.clear;
            }
        });

        flashAnim.play();

        // Calculate number of pulses based on consumed dust count
        int dustAmount = Mathf.RoundToInt(RecyclePointsCounter.count);
        // Pulses by dust amount: up to 10 gives 1, 11–30 gives 2, 31–50 gives 3, and above 50
        // gives 4. For example, 25 dust gives 2 pulses.
        int numPulses = dustAmount > 10 ? (dustAmount > 30 ? (dustAmount > 50 ? 4 : 3) : 2) : 1;

        GoTweenChain pulseAnim = new GoTweenChain();
        pulseAnim.autoRemoveOnComplete = true;

        for (int i = 0; i < numPulses; ++i)
        {
            pulseAnim.append(SalvagePointsCounter.PulseTween());
        }

        pulseAnim.play();

        // The counter now holds the reward. It is added to the running total and broadcast before
        // the counter animates back to 0.
        totalSalvagePoints += Mathf.RoundToInt(RecyclePointsCounter.count);
        Messenger<int>.Broadcast("ADD_SALVAGE_POINTS_FOR_RECYCLE", Mathf.RoundToInt(RecyclePointsCounter.count));
        SalvagePointsCounter.AnimateCount(totalSalvagePoints, 0.1f, 1.0f);
        float countdownDuration = RecyclePointsCounter.AnimateCount(0.0f, 0.1f, 1.0f);

        // Waits for the longest of the flow, the pulse chain and the countdown, plus 0.25 s,
        // before emptying the bin.
        float waitDuration = Mathf.Max(flashAnim.duration, Mathf.Max(pulseAnim.duration, countdownDuration)) + 0.25f;

        yield return new WaitForSeconds(waitDuration);
        EmptyRecycleBin(true);

        // A reward popup appears only when the salvage returned new items.
        if (response.NewItems.Count > 0)
        {
            ServiceRewardData data = new ServiceRewardData();
            data.SalvagePoints = response.Rewards.SalvagePoints;
            data.Items = response.NewItems;
            RewardPopup popup = Managers.Popup.Load<RewardPopup>(null).Init(data, null, false, null, LocalizationUtil.LocalizeMessage("Recycle Result", "Recycle Rewards Popup Title"), true, false);
            popup.Show();
        }

        touchEnabled = true;
    }
    #endregion
    #region Event Handlers


    /// <summary>
    /// Removes the card from whichever scroller holds it, chosen by whether the deck contains it,
    /// then refreshes storage.
    /// </summary>
    void removeCardFromInventory(ServiceCardData cardData)
    {
        if (Managers.Deck.IsCardInDeck(cardData.UnitIndex))
        {
            DeckScroller.Remove(cardData);
        }
        else
        {
            LibraryScroller.Remove(cardData);
        }
        UpdateStorageCount();
    }
    void addCardToInventory(ServiceCardData cardData)
    {
        if (Managers.Deck.IsCardInDeck(cardData.UnitIndex))
        {
            // With auto deck on, the scrollers are rebuilt from the manager, keeping scroll
            // positions, rather than inserting the single card.
            if (AutoDeckButton.IsOn)
            {
                InitializeScrollers(false);
            }
            else
            {
                DeckScroller.Add(cardData, true);
                DeckScroller.SortBy(CardScrollerViewNew.SortOrder.Alpha);
            }
        }
        else
        {
            LibraryScroller.Add(cardData, true);

            if (!Managers.Tutorial.IsTutorialComplete(UPGRADE_TUTORIAL_1_ID))
            {
                LibraryScroller.SortBy(CardScrollerViewNew.SortOrder.UpgradeTutorial);
            }
            else
            {
                LibraryScroller.SortBy(CardScrollerViewNew.SortOrder.DustFirst, tutorialFreeUpgradeCardUnitIndices);
            }
        }
        UpdateStorageCount();
    }

    void removeCardFromMythicsInventory(ServiceCardData cardData)
    {
        MythicsScroller.Remove(cardData);
    }
    void addCardToMythicsInventory(ServiceCardData cardData)
    {
        MythicsScroller.Add(cardData, true);
        MythicsScroller.SortBy(CardScrollerViewNew.SortOrder.FragmentCount);
    }

    void updateCardInInventory(ServiceCardData cardData)
    {
        if (Managers.Deck.IsCardInDeck(cardData.UnitIndex))
        {
            DeckScroller.UpdateCardData(cardData);
        }
        else
        {
            LibraryScroller.UpdateCardData(cardData);
        }
    }

    void updateCardInMythicsInventory(ServiceCardData cardData)
    {
        MythicsScroller.UpdateCardData(cardData);
    }

    /// <summary>
    /// Marks the deck unsaved and saves it, so the save's callback rebuilds the scrollers from the
    /// manager.
    /// </summary>
    void refreshCardInventory()
    {
        hasUnsavedDeckChanges = true;
        SaveDeck(true, false);
    }

    void refreshFragmentsInventory()
    {
        // Skipped while any popup is open.
        if (Managers.Popup.popupIsOpen) return;
        initializeMythicsScroller(false);
    }

    #endregion

    /// <summary>
    /// Lists every attainable rarity-5 card, crafted or not, with its fragment count and whether it
    /// is ready to upgrade.
    /// </summary>
    private void initializeMythicsScroller(bool reset)
    {
        List<ServiceCardData> allMythics = new List<ServiceCardData>();
        var mythics = Managers.Card.GetAttainableCards().Where(card => card.Rarity == 5);
        foreach (Card card in mythics)
        {
            // Uncrafted mythics have no inventory entry. They are built from the card definition
            // at level 1 and use the card ID as their UID.
            bool isUncrafted = !Managers.Deck.IsCardInInventory(card.ID);
            ServiceCardData mythicCardData = isUncrafted ? new ServiceCardData(card, 1) : new ServiceCardData(Managers.Deck.GetMythicCardById(card.ID));
            if (isUncrafted)
            {
                mythicCardData.CardUID = mythicCardData.CardID;
            }

            mythicCardData.IsUncrafted = isUncrafted;

            mythicCardData.Fragments = Managers.Items.GetNumItem(mythicCardData.CardID);
            // The cost runs from the current level to the next: uncrafted from 0 to 1, level 3
            // from 3 to 4, and a maxed card from its level to itself. For example, 40 fragments
            // against a cost of 30 marks the card ready.
            int upgradeLevel = isUncrafted ? 1 : Mathf.Min(mythicCardData.Level + 1, mythicCardData.MaxLevel);
            long fragmentsCost = Managers.Card.GetCardUpgradeCost(5, isUncrafted ? 0 : mythicCardData.Level, upgradeLevel);
            mythicCardData.IsReadyToUpgrade = mythicCardData.Fragments >= fragmentsCost;
            mythicCardData.WhereToFind = Managers.Items.GetItem(mythicCardData.CardID).WhereToFind;

            allMythics.Add(mythicCardData);
        }

        MythicsScroller.Init(allMythics, reset);
        MythicsScroller.SortBy(CardScrollerViewNew.SortOrder.FragmentCount);
    }

    /// <summary>
    /// Rebuilds every scroller from the managers: the deck from the current deck's cards, and the
    /// library from non-deck cards plus upgrade boosts. Binned cards are then hidden from the
    /// library, and combos and storage are recounted.
    /// </summary>
    private void InitializeScrollers(bool reset)
    {
        initializeMythicsScroller(reset);
        DeckScroller.Init(Managers.Deck.CurrentDeckCards, reset);
        DeckScroller.SortBy(CardScrollerViewNew.SortOrder.Alpha);

        List<InventoryCard> cardsNotInDeck = Managers.Deck.GetCardsNotInDeck();
        cardsNotInDeck.AddRange(Managers.Deck.GetUpgradeBoostsInInventory());
        LibraryScroller.Init(cardsNotInDeck, reset);
        
        if (!Managers.Tutorial.IsTutorialComplete(UPGRADE_TUTORIAL_1_ID))
        {
            LibraryScroller.SortBy(CardScrollerViewNew.SortOrder.UpgradeTutorial);
        }
        else
        {
            LibraryScroller.SortBy(CardScrollerViewNew.SortOrder.DustFirst, tutorialFreeUpgradeCardUnitIndices);
        }

        // Cards still in the bin are kept out of the rebuilt library, so no card appears in both.
        foreach (UnitIndex index in _RecycleCardData)
        {
            LibraryScroller.Remove(index);
        }
        updateComboCount();
        UpdateStorageCount();
    }

    /// <summary>
    /// Applies an upgrade's cost to the running total and sets the bar without animation.
    /// </summary>
    void deductSalvagePoints(int salvagePoints)
    {
        totalSalvagePoints -= salvagePoints;
        SalvagePointsCounter.count = totalSalvagePoints;
    }
    
    /// <summary>
    /// Saves only when there are unsaved changes and the deck may be stored. On a save, the
    /// callback optionally rebuilds the scrollers and then runs the callback. Without a save, the
    /// callback runs at once, and the scrollers are only reset if resetScrollers is set.
    /// </summary>
    private void SaveDeck(bool initializeScrollers, bool resetScrollers, Action callback = null)
    {
		touchEnabled = false;
        bool minDeckSize = DeckScroller.UnfilteredCount < Managers.Deck.MinDeckCards;
        bool maxDeckSize = DeckScroller.UnfilteredCount > Managers.Deck.MaxDeckCards;
        // Blocks only decks flagged by ClearDeck. For example, a cleared deck with 0 cards below
        // the minimum is not saved unless auto deck is on, but the callback still runs.
        bool cantSaveDeck = (isNewDeck && (minDeckSize || maxDeckSize)) && !Managers.Deck.CurrentDeck.AutoDeck;
        if (hasUnsavedDeckChanges && !cantSaveDeck)
        {
            LoadingPopup loading = Managers.Popup.Loading(LocalizationUtil.LocalizeUI("Saving..."));
            Managers.Deck.SaveDeck(
                Managers.Deck.CurrentDeckID, 
                (SetDeckResponse response) => { 
                    loading.Hide();
                    if (initializeScrollers)
                    {
                        InitializeScrollers(resetScrollers);
                    }
                    if (callback != null) {
                        callback();
                    }
                    hasUnsavedDeckChanges = false;
                    isNewDeck = false;
                });
        }
        else
        {
            if (resetScrollers)
            {
                DeckScroller.ResetScroller();
                LibraryScroller.ResetScroller();
            }
            if (callback != null) {
                callback();
            }
        }
		// Runs as soon as the save is requested, before its callback arrives.
		touchEnabled = true;
    }

    public void SwapDeck()
    {
        // With a one-deck limit, the deck picker is never opened.
        if (Managers.Player.ConfigData.MaximumNumDecks == 1)
        {
            return;
        }
        // Pending edits are saved and the scrollers reset before the deck picker opens.
        SaveDeck(true, true, () => { 
            _deckSelectPopup.Init(string.Empty).Show();
        });
    }

    /// <summary>
    /// In recycle mode the library holds inventory cards that pass eligibility, checked without
    /// messages or the salvage cap, plus upgrade boosts. The label shows the size of that list.
    /// </summary>
    void UpdateLibraryScrollerForRecycle()
    {
        List<InventoryCard> cardsInInventory = Managers.Deck.GetCardsInInventory().FindAll(x => checkRecycleEligibilityForData(x, false, false));
        cardsInInventory.AddRange(Managers.Deck.GetUpgradeBoostsInInventory());
        LibraryScroller.Init(cardsInInventory, true);
        LibraryScroller.SortBy(CardScrollerViewNew.SortOrder.DustFirst);
        LibraryCardCountText.text = cardsInInventory.Count.ToString();
    }

    /// <summary>
    /// The recycle button: salvages every card in the bin. An empty bin does nothing.
    /// </summary>
    public void OnRecycleCards()
    {
        if (_RecycleCardData.Count == 0) return;
        StartCoroutine(ConsumeCards());
    }

    /// <summary>
    /// Commons and rares go straight into the bin; epics and legendaries ask for confirmation
    /// first.
    /// </summary>
    public void RecycleAllCommonCards()
    {
        RecycleAllCardsByRarity(1);
    }
    public void RecycleAllRareCards()
    {
        RecycleAllCardsByRarity(2);
    }
    public void RecycleAllEpicCards()
    {
        string title = LocalizationUtil.LocalizeUI("Recycle All Epics?");
        string message = LocalizationUtil.LocalizeMessage("Are you sure you want to recycle ALL your Epic cards?", "Recycle All Epics Confirmation Message");
        CallToActionPopup popup = Managers.Popup.Load<CallToActionPopup>(null);
        popup.Init(title, message, LocalizationUtil.LocalizeUI("Yes"), null, null, false, true, LocalizationUtil.LocalizeUI("No"));
        popup.setOnAction((CallToActionPopup obj) =>
        {
            popup.setOnHide((Popup a) =>
            {
                RecycleAllCardsByRarity(3);
            });
        });
        popup.Show();
    }
    public void RecycleAllLegendaryCards()
    {
        string title = LocalizationUtil.LocalizeUI("Recycle All Legendaries?");
        string message = LocalizationUtil.LocalizeMessage("Are you sure you want to recycle ALL your Legendary cards?", "Recycle All Legendaries Confirmation Message");
        CallToActionPopup popup = Managers.Popup.Load<CallToActionPopup>(null);
        popup.Init(title, message, LocalizationUtil.LocalizeUI("Yes"), null, null, false, true, LocalizationUtil.LocalizeUI("No"));
        popup.setOnAction((CallToActionPopup obj) =>
        {
            popup.setOnHide((Popup a) =>
            {
                RecycleAllCardsByRarity(4);
            });
        });
        popup.Show();
    }

    /// <summary>
    /// First checks that binning every library card of the rarity, excluding commanders and boosts,
    /// keeps the inventory minimum. For example, 40 inventory cards with 25 commons and a minimum
    /// of 20 gives 15 &lt; 20, and nothing is moved. Otherwise cards move one by one until one
    /// fails eligibility.
    /// </summary>
    void RecycleAllCardsByRarity(int rarity)
    {
        int cardsDeclaredForRecycle = LibraryScroller.GetAllCardsData().FindAll(x => x.Stats.Rarity == rarity && !x.IsCommander && !x.IsUpgradeBoost).Count();
        if (Managers.Deck.GetCardsInInventory().Count - cardsDeclaredForRecycle < Managers.Player.ConfigData.MinimumDeckSizeRequirement)
        {
            string message = LocalizationUtil.LocalizeMessage("Recycling this card will leave less than {0} cards in your inventory.", "Recycle Inventory Limit Message");
            Managers.Popup.Message(string.Format(message, Managers.Player.ConfigData.MinimumDeckSizeRequirement));
            return;
        }
        foreach (ServiceCardData data in LibraryScroller.GetAllCardsData().FindAll(x => x.Stats.Rarity == rarity))
        {
            InventoryCard inventoryCard = Managers.Deck.GetCard(data.UnitIndex);
            // The failure message shows only if the bin was empty at that point. Otherwise the
            // loop stops silently, leaving the cards already moved in the bin.
            if (!checkRecycleEligibilityForData(inventoryCard, _RecycleCardData.Count == 0))
            {
                break;
            }
            LibraryScroller.Remove(data);
            _RecycleCardData.Add(data.UnitIndex);
            RecycleScroller.Add(data, true);
        }
        RecycleScroller.SortBy(CardScrollerViewNew.SortOrder.Alpha);
        RefreshRecycleBinStatus();
    }

    /// <summary>
    /// Shows the unresearched count from the last updateComboCount and sends a navigation analytics
    /// event.
    /// </summary>
    public void ShowCombosResearchedMessage()
    {
        string message = LocalizationUtil.LocalizeMessage("This deck has {x} combos left to research. Research combos to juice up your deck!", "Combos Researched Message").Replace("{x}", _numUnresearchedCombos.ToString());
        Managers.Popup.Message(message);
        Managers.Analytics.SendBasicEvent("nav_actions", new Dictionary<string, object>() { { "nav_element_name", "combos_researched_fraction" }, { "sub_nav_element_name", string.Empty }, { "origin", "edit_deck" }, { "result", "navigate" } });
    }

    /// <summary>
    /// Sums the recycle values of the binned cards; an empty bin gives 0.
    /// </summary>
    int CalculateRecycleValue()
    {
        return _RecycleCardData.Sum(unitIndex => {
            var deckCard = Managers.Deck.GetCard(unitIndex);
            return Managers.Card.GetCardRecycleValue(deckCard);
        });
    }
}
