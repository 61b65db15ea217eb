/*
 * Runs a card screen where the player drags cards from a scrolling library into one of two
 * folders: a recycle folder that turns queued cards into shards (salvage points), and an upgrade
 * folder that levels a card up for shards or fuses it with a matching copy. The screenMode field
 * records which folder is open and decides how each library drop is handled. Coroutines play the
 * folder animations and tweens with screen touch switched off, then switch it back on. The local
 * inventory, recycle and upgrade lists and the counters totalSalvagePoints and inventoryCount
 * change at once, and Managers.Deck requests go out afterwards, with their responses mostly used
 * for achievements. Tutorial events arriving through Messenger drive scripted steps, such as
 * selecting the first library card and granting a free upgrade card.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using LanviMex.Data;

public class UpgradeSceneController : MonoBehaviour {
    /// <summary>
    /// Forwards to Managers.Screen.TouchEnabled, so setting it false blocks input on the whole
    /// screen, not just this controller. Each coroutine here clears it at the start and sets it
    /// again at its end, so a nested coroutine that finishes early turns input back on before its
    /// caller is done.
    /// </summary>
    public bool touchEnabled { get { return Managers.Screen.TouchEnabled; } set { Managers.Screen.TouchEnabled = value; } }

    /// <summary>
    /// Tutorial IDs used only in calls to Managers.Tutorial. Upgrade part 2 runs only after part 1
    /// ends while this screen is open (see Awake and EndTutorial).
    /// </summary>
    private const int UPGRADE_TUTORIAL_1_ID = 500;
    private const int UPGRADE_TUTORIAL_2_ID = 501;
    private const int RECYCLE_TUTORIAL_ID   = 550;
    private const int FUSION_TUTORIAL_ID    = 600;
    /// <summary>
    /// Card ID used to build the level-1 preview card shown by the tutorial's free-card popup.
    /// </summary>
    private const int FREE_UPGRADE_CARD_ID = 100000;

    /// <summary>
    /// One Animator drives both folders. Its integer parameter "NumCardsToRecycle" is kept in step
    /// with _RecycleCardData.Count and picks which recycle close clip plays.
    /// </summary>
    public Animator FoldersAnimator;

    /// <summary>
    /// Shown in place of UpgradeSlotCard while an upgrade plays. Its card is set to the pre-upgrade
    /// data, so the stats that change can be pulsed on it.
    /// </summary>
    public SkeletonAnimation CardUpgradeAnimation;
    public CardViewFull CardUpgradeAnimationCard;
    /// <summary>
    /// Fusion animation. The bottom card shows _UpgradeCardData[0], the top card shows the partner
    /// at index 1, and the result card shows the next level.
    /// </summary>
    public SkeletonAnimation CardFusionAnimation;
    public CardViewFull CardFusionAnimationTopCard;
    public CardViewFull CardFusionAnimationBottomCard;
    public CardViewFull CardFusionAnimationResultCard;

    /// <summary>
    /// The BoxCollider bounds of this object are the drop area for upgrade and fusion drags, both
    /// from the library and when slot cards are released.
    /// </summary>
    public GameObject UpgradeSlot;
    /// <summary>
    /// Holds _UpgradeCardData[0]. UpgradeSlotCard2 holds the fusion partner and is hidden by
    /// RefreshUpgradeDisplay whenever there is none.
    /// </summary>
    public CardViewFull UpgradeSlotCard;
    public CardViewFull UpgradeSlotCard2;
    /// <summary>
    /// Shows the card one level above the slot card, or the same card at max level. Clicking it
    /// opens the info popup. It is never dragged.
    /// </summary>
    public CardViewFull UpgradeResultCard;
    /// <summary>
    /// Set to the outgoing slot card(s) in ReplaceUpgradeSlotCard so those can fly back to the
    /// library while the new card flies into the slot.
    /// </summary>
    public CardViewFull UpgradeSlotReplacementCard;
    public CardViewFull UpgradeSlotReplacementCard2;

    public TMPro.TextMeshPro UpgradeSlotLeftText;
    public TMPro.TextMeshPro UpgradeSlotRightText;
    /// <summary>
    /// Every entry shows the same upgrade cost and is hidden in fusion mode, where no shards are
    /// spent.
    /// </summary>
    public TMPro.TextMeshPro[] UpgradeCostTexts;
    public TMPro.TextMeshPro[] UpgradeButtonTexts;
    public GameObject[] UpgradeButtonIcons;

    /// <summary>
    /// The BoxCollider bounds of this object are the drop area for recycle drags.
    /// </summary>
    public GameObject RecycleSlot;
    /// <summary>
    /// Shows the most recent queued cards, as many as the array length. The overflow card is laid
    /// on top once more cards than that are queued.
    /// </summary>
    public CardViewFull[] RecycleSlotCards;
    public CardViewFull RecycleSlotOverflowCard;
    /// <summary>
    /// Shows the summed SalvageValue of the queued cards. ConsumeCards reads its rounded count back
    /// as the shard amount to add.
    /// </summary>
    public Counter RecyclePointsCounter;
    /// <summary>
    /// Shows the player's running shard total (totalSalvagePoints). Its icon is where dust
    /// particles land.
    /// </summary>
    public SalvagePointsBar SalvagePointsCounter;

    /// <summary>
    /// Start point of the dust particles, and the icon pulsed while they fly.
    /// </summary>
    public tk2dSprite RecyclePointsIcon;

    public CardScrollerViewNew Library;
    public tk2dSlicedSprite LibraryPanel;
    public tk2dSlicedSprite LibraryCountPanel;
    /// <summary>
    /// Shows inventoryCount, not the number of cards the library currently displays.
    /// </summary>
    public TMPro.TextMeshPro LibraryCount;

    /// <summary>
    /// Dust particles are instantiated under this container and destroyed when their flow
    /// completes.
    /// </summary>
    public Transform DustContainer;
    public GameObject[] DustPrefabs;

    public CardFilterPopup FilterPopup;

    /// <summary>
    /// initial means no folder is open. upgrade and fusion share the upgrade folder and differ only
    /// in the labels and the action taken. recycle means the recycle folder is open.
    /// </summary>
    public enum ScreenMode { initial, upgrade, fusion, recycle }

    /// <summary>
    /// Local copy of the inventory: the cards first, then the upgrade boosts. Upgrades, fusions and
    /// recycling edit it before any response arrives, so the library can be rebuilt from it
    /// immediately.
    /// </summary>
    private List<ServiceDeckCardData> _InventoryCardData;
    /// <summary>
    /// Cards queued for recycling, in drop order. The last entry is the one shown on top and the
    /// one a drag-out returns.
    /// </summary>
    private List<ServiceDeckCardData> _RecycleCardData = new List<ServiceDeckCardData>();
    /// <summary>
    /// Index 0 is the card in the upgrade slot, and index 1 is its fusion partner when present.
    /// While FuseCards animates, index 1 briefly holds a copy of the pre-fusion card.
    /// </summary>
    private List<ServiceDeckCardData> _UpgradeCardData = new List<ServiceDeckCardData>();

    /// <summary>
    /// Local shard total, read once in Start. After that it is changed only here (minus on upgrade,
    /// plus on recycle), and checkRecycleEligibility and OnUpgradeCard use it.
    /// </summary>
    private int totalSalvagePoints;
    /// <summary>
    /// Read once in Start and then decremented locally. It drives the LibraryCount text through
    /// OnLibraryUpdate.
    /// </summary>
    private int inventoryCount;

    /// <summary>
    /// Starts as initial, the enum's first value. OnLibraryDragEnd, RefreshCardScroller and
    /// RefreshUpgradeDisplay all branch on it.
    /// </summary>
    private ScreenMode screenMode;

    // NOTE: Currently only deals with one card getting upgraded
    private List<int> tutorialFreeUpgradeCardUnitIndices;
    /// <summary>
    /// Kept so the "putFreeUpgradeCardInInventory" tutorial action can hide the popup; hiding it
    /// runs its onHide callback.
    /// </summary>
    private CardReceivedPopup tutorialFreeUpgradeCardReceivedPopup;

    /// <summary>
    /// True only if all four tutorials are complete. While any is open, OnScreenLoaded turns off
    /// automatic achievement popups.
    /// </summary>
    private bool allTutorialsCompleted { get { return
        Managers.Tutorial.IsTutorialComplete(UPGRADE_TUTORIAL_1_ID) &&
        Managers.Tutorial.IsTutorialComplete(UPGRADE_TUTORIAL_2_ID) &&
        Managers.Tutorial.IsTutorialComplete(FUSION_TUTORIAL_ID) &&
        Managers.Tutorial.IsTutorialComplete(RECYCLE_TUTORIAL_ID);
    } }

    /// <summary>
    /// Listeners are registered in Awake, before any Start, so SCREEN_LOADED and tutorial messages
    /// are not missed. OnDestroy removes them.
    /// </summary>
    void Awake() {
        Messenger.AddListener("SCREEN_LOADED", OnScreenLoaded);

        Messenger.AddListener("TUTORIAL_ACTIVATED", StartTutorial);
        Messenger.AddListener("TUTORIAL_DEACTIVATED", EndTutorial);
        Messenger<TutorialAction>.AddListener("TUTORIAL_ACTION", OnTutorialAction);

        // If part 1 is already done when the screen opens, part 2 is auto-completed. EndTutorial
        // then only starts part 2 when part 1 finishes during this visit.
        if (Managers.Tutorial.IsTutorialComplete(UPGRADE_TUTORIAL_1_ID) && !Managers.Tutorial.IsTutorialComplete(UPGRADE_TUTORIAL_2_ID)) Managers.Tutorial.AutoCompleteTutorial(UPGRADE_TUTORIAL_2_ID);
    }

    /// <summary>
    /// Start needs the inventory loaded (RefreshInventory) before the library is built from it
    /// (RefreshCardScroller with init), and both before the drag handlers can fire.
    /// </summary>
    void Start() {
        totalSalvagePoints = Managers.Player.SalvagePoints;
        inventoryCount = Managers.Deck.GetCardsInInventory().Count + Managers.Deck.GetUpgradeBoostsInInventory().Count;

        // The popup is registered once and kept alive across hides, so ShowCardFilterPopup reuses
        // one instance. Its action sets the library filter.
        Managers.Popup.Add<CardFilterPopup>(FilterPopup.gameObject);
        FilterPopup.DontDestroyOnHide = true;
        FilterPopup.SetOnAction(delegate(CardFilter filter) { Library.CardFilter = filter; });

        RefreshInventory();
        // The scroller calls this when a card is dropped. A false return snaps the card back into
        // the library.
        Library.OnCardDragEnd = OnLibraryDragEnd;
        Library.OnDataUpdate += OnLibraryUpdate;
        Library.InfoPopup.ShowComboCount = false;
        Library.ShowInDeckBanner = true;
        RefreshCardScroller(init: true);

        // Every slot card and the overflow card get the same handlers. The handlers only act on
        // the card returned by getTopRecycleCard.
        foreach (CardViewFull cardView in RecycleSlotCards) {
            cardView.GetComponent<tk2dUIItem>().OnDownUIItem += OnRecycleSlotCardDown;
            cardView.GetComponent<tk2dUIItem>().OnReleaseUIItem += OnRecycleSlotCardRelease;
        }
        RecycleSlotOverflowCard.GetComponent<tk2dUIItem>().OnDownUIItem += OnRecycleSlotCardDown;
        RecycleSlotOverflowCard.GetComponent<tk2dUIItem>().OnReleaseUIItem += OnRecycleSlotCardRelease;

        // Both upgrade slot cards can be picked up. Releasing either outside the slot closes the
        // whole folder.
        UpgradeSlotCard.GetComponent<tk2dUIItem>().OnDownUIItem += OnUpgradeSlotCardDown;
        UpgradeSlotCard.GetComponent<tk2dUIItem>().OnReleaseUIItem += OnUpgradeSlotCardRelease;
        UpgradeSlotCard2.GetComponent<tk2dUIItem>().OnDownUIItem += OnUpgradeSlotCardDown;
        UpgradeSlotCard2.GetComponent<tk2dUIItem>().OnReleaseUIItem += OnUpgradeSlotCardRelease;

        UpgradeResultCard.GetComponent<tk2dUIItem>().OnClickUIItem += OnUpgradeSlotCardClick;

        // Unlike the other listeners, the back button is hooked only in Start. OnDestroy removes
        // all five.
        Messenger.AddListener("BACK_BUTTON_PRESSED", GoBack);
    }

    void OnDestroy() {
        Messenger.RemoveListener("BACK_BUTTON_PRESSED", GoBack);
        Messenger.RemoveListener("TUTORIAL_ACTIVATED", StartTutorial);
        Messenger.RemoveListener("TUTORIAL_DEACTIVATED", EndTutorial);
        Messenger<TutorialAction>.RemoveListener("TUTORIAL_ACTION", OnTutorialAction);
        Messenger.RemoveListener("SCREEN_LOADED", OnScreenLoaded);
    }

    void OnScreenLoaded() {
        // Achievements are held back while any of the four tutorials is open. EndTutorial turns
        // them back on.
        if (!allTutorialsCompleted) Managers.Achievement.AutoShowCompleted = false;

        StartCoroutine(StartRoutine());
    }

    /// <summary>
    /// Keeps input off until the optional recycle tutorial has been triggered, then broadcasts
    /// SCENE_READY. The tutorial starts only when it is incomplete and the player has exactly zero
    /// shards.
    /// </summary>
    private IEnumerator StartRoutine() {
        touchEnabled = false;

        if (!Managers.Tutorial.IsTutorialComplete(RECYCLE_TUTORIAL_ID) && totalSalvagePoints == 0) yield return StartCoroutine(StartRecycleTutorial(0.5f));

        touchEnabled = true;
        Messenger.Broadcast("SCENE_READY");
    }

    /// <summary>
    /// The tutorial actions that follow look up the library child named "Card 0", so the library is
    /// reset when a tutorial begins.
    /// </summary>
    private void StartTutorial() {
        Managers.Achievement.AutoShowCompleted = false;
        Library.Reset();
    }

    /// <summary>
    /// Three cases: if part 1 is done and part 2 is not, part 2 starts after a second; if both are
    /// done, input is re-enabled; otherwise touch is left as it is. Achievement popups are turned
    /// back on in every case.
    /// </summary>
    private void EndTutorial() {
        if (Managers.Tutorial.IsTutorialComplete(UPGRADE_TUTORIAL_1_ID) && !Managers.Tutorial.IsTutorialComplete(UPGRADE_TUTORIAL_2_ID)) StartCoroutine(StartUpgradeTutorialPart2());
        else if (Managers.Tutorial.IsTutorialComplete(UPGRADE_TUTORIAL_1_ID) && Managers.Tutorial.IsTutorialComplete(UPGRADE_TUTORIAL_2_ID)) touchEnabled = true;

        Managers.Achievement.AutoShowCompleted = true;
    }

    /// <summary>
    /// Waits one second with touch unchanged, then enables it and raises the "cardUpgraded"
    /// tutorial event.
    /// </summary>
    private IEnumerator StartUpgradeTutorialPart2() {
        yield return new WaitForSeconds(1f);
        touchEnabled = true;
        Managers.Tutorial.EventTriggered("cardUpgraded");
    }

    /// <summary>
    /// Callers pass 0.5 s at screen start, and 0.25 s after the recycle folder opens or after the
    /// not-enough-shards message.
    /// </summary>
    private IEnumerator StartRecycleTutorial(float delay) {
        touchEnabled = false;
        yield return new WaitForSeconds(delay);
        touchEnabled = true;
        Managers.Tutorial.EventTriggered("triggerRecycleTutorial");
    }

    /// <summary>
    /// Dispatches named tutorial actions. Any name not listed is ignored.
    /// </summary>
    void OnTutorialAction(TutorialAction action) {
        switch (action.Name) {
            // Simulates a drop of the library child "Card 0". It goes through the same hitbox test
            // as a real drop, so the card's current world position decides which folder, if any,
            // opens.
            case "selectCardToUpgrade": OnLibraryDragEnd(Library, 0, Library.transform.FindChild("Card 0").GetComponent<CardViewFull>()); break;
            // Runs the same path as the Upgrade button, including the shard check.
            case "upgradeCard": OnUpgradeCard(); break;
            case "showFreeUpgradeCard": TutorialShowFreeUpgradeCard(); break;
            case "giveFreeUpgradeCard": TutorialGiveFreeUpgradeCard(); break;
            case "putFreeUpgradeCardInInventory": tutorialFreeUpgradeCardReceivedPopup.Hide(); break;
        }
    }

    /// <summary>
    /// Builds a preview card from FREE_UPGRADE_CARD_ID at level 1 and shows the received-card popup
    /// from the position of library child "Card 0".
    /// </summary>
    private void TutorialShowFreeUpgradeCard() {
        CardViewFull sourceCardView = Library.transform.FindChild("Card 0").GetComponent<CardViewFull>();
        ServiceCardData cardData = new ServiceCardData(FREE_UPGRADE_CARD_ID, 1);

        tutorialFreeUpgradeCardReceivedPopup = Managers.Popup.Load<CardReceivedPopup>().Init(cardData, sourceCardView);
        tutorialFreeUpgradeCardReceivedPopup.Background = Color.clear;
        // On hide, the library is rebuilt from _InventoryCardData, which includes the granted card
        // if the grant request has already answered. The first queued recycle card, if any, is
        // taken back out of the library, and input is re-enabled.
        tutorialFreeUpgradeCardReceivedPopup.setOnHide((a) => {
            RefreshCardScroller(init: true);
            if (_RecycleCardData.Count > 0) Library.Remove(_RecycleCardData[0]);
            touchEnabled = true;
        });
        tutorialFreeUpgradeCardReceivedPopup.Show();
    }

    /// <summary>
    /// Input stays off until the popup's hide handler runs. The grant callback only reloads data
    /// and raises the next tutorial event.
    /// </summary>
    private void TutorialGiveFreeUpgradeCard() {
        touchEnabled = false;
        Managers.Deck.TutorialGiveUpgradeCard((response) => {
            RefreshInventory();

            tutorialFreeUpgradeCardUnitIndices = new List<int>();
            // For each card ID in the response, Find takes the first inventory entry with that
            // CardID. If the player already owned a copy, that earlier copy's UnitIndex is the one
            // recorded.
            foreach (int cardID in response.cards) tutorialFreeUpgradeCardUnitIndices.Add(_InventoryCardData.Find(x => x.CardID == cardID).UnitIndex);

            // A fresh CardFilter clears any filter the player set, which affects which library
            // cards are shown.
            Library.CardFilter = new CardFilter();
            Managers.Tutorial.EventTriggered("freeUpgradeCardReceived");
        });
    }

    /// <summary>
    /// Logs an "exit" analytics event for the card in the upgrade slot, if there is one, and
    /// disables input before navigating home.
    /// </summary>
    public void GoBack() {
        touchEnabled = false;
        if (_UpgradeCardData.Count > 0) {
            trackNavAction(_UpgradeCardData[0].CardID, "exit");
        }
        Managers.Screen.NavigateTo(TScreen.Home);
    }

    public void ShowCardFilterPopup() {
        // The popup opens with the library's current filter. Its action, set in Start, writes the
        // chosen filter back.
        FilterPopup.Init(Library.CardFilter).Show();
    }

    /// <summary>
    /// Only the top visible recycle card can be picked up. With ignoreOverflowCard, that is the
    /// last slot card even when the overflow card is showing.
    /// </summary>
    private void OnRecycleSlotCardDown(tk2dUIItem item) {
        if (item.GetComponent<CardViewFull>() != getTopRecycleCard(ignoreOverflowCard: true)) return;
        item.GetComponent<tk2dUIDragItem>().enabled = true;

        // Moving it 0.5 toward the camera and scaling it to 1.1 makes the held card draw above its
        // neighbours. PutCardBackInSlot undoes both.
        item.transform.localPosition += new Vector3(0f, 0f, -0.5f);
        Go.addTween(new GoTween(item.transform, 0.05f, new GoTweenConfig().scale(1.1f)));
    }

    private void OnRecycleSlotCardRelease(tk2dUIItem item) {
        if (item.GetComponent<CardViewFull>() != getTopRecycleCard(ignoreOverflowCard: true)) return;
        item.GetComponent<tk2dUIDragItem>().enabled = false;

        // The z extent is widened by 10 each way, so in practice only the x and y of the released
        // card decide the hit.
        Bounds bounds = RecycleSlot.GetComponent<BoxCollider>().bounds;
        bounds.extents += new Vector3(0f, 0f, 10f);
        bool isInRecycleHitbox = bounds.Contains(item.transform.position);

        // Released inside, the card stays queued and snaps back. Released outside,
        // ReturnRecycleCard removes the newest queued card, which is the one this card shows.
        if (isInRecycleHitbox) StartCoroutine(PutCardBackInSlot(item.GetComponent<CardViewFull>()));
        else StartCoroutine(ReturnRecycleCard(item.GetComponent<CardViewFull>()));
    }

    private void OnUpgradeSlotCardClick(tk2dUIItem item) {
        CardViewFull cardView = item.GetComponent<CardViewFull>();
        Library.InfoPopup.Init(cardView.CardData, cardView).Show();
    }

    /// <summary>
    /// Unlike the recycle handler, there is no top-card check, so either slot card can be lifted.
    /// </summary>
    private void OnUpgradeSlotCardDown(tk2dUIItem item) {
        item.GetComponent<tk2dUIDragItem>().enabled = true;

        item.transform.localPosition += new Vector3(0f, 0f, -0.5f);
        Go.addTween(new GoTween(item.transform, 0.05f, new GoTweenConfig().scale(1.1f)));
    }

    private void OnUpgradeSlotCardRelease(tk2dUIItem item) {
        item.GetComponent<tk2dUIDragItem>().enabled = false;

        Bounds bounds = UpgradeSlot.GetComponent<BoxCollider>().bounds;
        bounds.extents += new Vector3(0f, 0f, 10f);
        bool isInUpgradeHitbox = bounds.Contains(item.transform.position);

        // Released outside the slot, the folder closes and both slot cards go back to the library.
        if (isInUpgradeHitbox) StartCoroutine(PutCardBackInSlot(item.GetComponent<CardViewFull>()));
        else CloseUpgradeFolder();
    }

    /// <summary>
    /// Also called directly after local inventory changes, since the count is kept here rather than
    /// read from the scroller.
    /// </summary>
    protected void OnLibraryUpdate(CardScrollerViewNew scroller) {
        LibraryCount.text = inventoryCount.ToString();
    }

    /// <summary>
    /// Runs three checks in order. The first that fails shows a four-second message and returns
    /// false.
    /// </summary>
    private bool checkRecycleEligibility(CardViewFull draggedCard) {
        // Can't recycle if card is in deck and the result is the deck has less than the minimum amount of cards 
        if (Managers.Deck.IsCardInDeck(draggedCard.CardData.UnitIndex)) {
            // Counts the dragged card plus the queued cards that are in the deck. Example: 12 deck
            // cards, 2 queued deck cards and a minimum of 10 give 12 - 3 = 9, below 10, so the
            // drop is refused.
            int cardsAboutToGo = 1;
            foreach (ServiceDeckCardData cardData in _RecycleCardData) {
                cardsAboutToGo += Managers.Deck.IsCardInDeck(cardData.UnitIndex) ? 1 : 0;
            }
            if (Managers.Deck.getNumDeckCards(Managers.Deck.CurrentDeckID) - cardsAboutToGo < Managers.Player.ConfigData.MinimumDeckSizeRequirement) {
                Managers.Popup.Message("Recycling this card will leave less than " + Managers.Player.ConfigData.MinimumDeckSizeRequirement + " cards in deck.", duration: 4f);
                return false;
            }
        }

        // Can't recycle preset cards until level 5
        if (Managers.Deck.GetCard(draggedCard.CardData.UnitIndex).Reserved && Managers.Player.Level < Managers.Player.ConfigData.StartingCardSalvageLevel) {
            // The required level comes from config, not a fixed number.
            Managers.Popup.Message("Reach level " + Managers.Player.ConfigData.StartingCardSalvageLevel + " to recycle starter cards.", duration: 4f);
            return false;
        }

        // Can't recycle stuff that puts you above max salvage
        int numSalvageAfterRecycle = totalSalvagePoints;
        // Adds up the value of every queued card plus the dragged card on top of the current
        // total. Example: 90 shards, 5 queued and 10 for the dragged card give 105, which is
        // refused if MaxSalvage is 100.
        numSalvageAfterRecycle += _RecycleCardData.Aggregate(0, (sum, card) => sum + card.SalvageValue);
        numSalvageAfterRecycle += Managers.Deck.GetCard(draggedCard.CardData.UnitIndex).SalvageValue;
        if (numSalvageAfterRecycle > Managers.Player.MaxSalvage) {
            Managers.Popup.Message("Recycling this card would put you over the " + Managers.Player.MaxSalvage + " shard limit.", duration: 4f);
            return false;
        }

        return true;
    }

    // Return false reverts card scroller
    private bool OnLibraryDragEnd(CardScrollerViewNew scroller, int cardIndex, CardViewFull draggedCard) {
        // Expand grows the size, so the z extent widens by 1 on each side. Only the dragged card's
        // world position is tested against each slot.
        Bounds recycleSlotBounds = RecycleSlot.GetComponent<BoxCollider>().bounds;
        recycleSlotBounds.Expand(new Vector3(0f, 0f, 2f));
        Bounds upgradeSlotBounds = UpgradeSlot.GetComponent<BoxCollider>().bounds;
        upgradeSlotBounds.Expand(new Vector3(0f, 0f, 2f));
        bool isInRecycleHitbox = recycleSlotBounds.Contains(draggedCard.transform.position);
        bool isInUpgradeHitbox = upgradeSlotBounds.Contains(draggedCard.transform.position);

        // The outcome depends on which folder is open. A drop the current mode does not accept
        // returns false, so the card goes back into the library.
        switch (screenMode) {
            case ScreenMode.initial:
                // The recycle test comes first, so a card over both slots goes to recycling if
                // eligible. Because of the && short-circuit, the eligibility messages appear only
                // for drops inside the recycle slot.
                if (isInRecycleHitbox && checkRecycleEligibility(draggedCard)) {
                    screenMode = ScreenMode.recycle;
                    StartCoroutine(ExpandRecycle(draggedCard));
                    return true;
                }
                else if (isInUpgradeHitbox) {
                    // Upgrade boosts and cards at max level are refused with a message, without
                    // opening the folder.
                    if (draggedCard.CardData.IsUpgradeBoost) {
                        Managers.Popup.Message("Recycle this card for shards!", duration: 4f);
                        return false;
                    }
                    if (draggedCard.CardData.Level == draggedCard.CardData.MaxLevel) {
                        Managers.Popup.Message("Already at max level.", duration: 4f);
                        return false;
                    }

                    // The mode must be chosen before ExpandUpgrade runs, because
                    // RefreshUpgradeDisplay reads it to set the labels.
                    screenMode = Managers.Card.IsFusionReady(draggedCard.CardData) ? ScreenMode.fusion : ScreenMode.upgrade;
                    StartCoroutine(ExpandUpgrade(draggedCard));
                    return true;
                }
                return false;
            // While the recycle folder is open, only more recycle drops are accepted. Drops on the
            // upgrade slot return false.
            case ScreenMode.recycle:
                if (isInRecycleHitbox && checkRecycleEligibility(draggedCard)) {
                    StartCoroutine(RecycleCardSelected(draggedCard));
                    return true;
                }
                return false;
            // While the upgrade folder is open, a new card dropped on it replaces the current slot
            // card(s) rather than adding a partner.
            case ScreenMode.upgrade:
            case ScreenMode.fusion:
                if (isInUpgradeHitbox) {
                    if (draggedCard.CardData.IsUpgradeBoost) {
                        Managers.Popup.Message("Recycle this card for shards!", duration: 4f);
                        return false;
                    }
                    if (draggedCard.CardData.Level == draggedCard.CardData.MaxLevel) {
                        Managers.Popup.Message("Already at max level.", duration: 4f);
                        return false;
                    }

                    StartCoroutine(ReplaceUpgradeSlotCard(draggedCard));
                    return true;
                }
                return false;
        }
        return false;
    }

    /// <summary>
    /// Opens the recycle folder with the dragged card as the only queued card. It resets the points
    /// counter to 0, flies slot 0 from the drop point into place, and removes the card from the
    /// library.
    /// </summary>
    private IEnumerator ExpandRecycle(CardViewFull source) {
        touchEnabled = false;

        _RecycleCardData.Clear();
        _RecycleCardData.Add(Managers.Deck.GetCard(source.CardData.UnitIndex));

        RecyclePointsCounter.count = 0f;

        Managers.Audio.PlaySound("Combat/cardbabies_play_card");
        FoldersAnimator.Play("RecyclePreExpand");

        RecycleSlotCards[0].initialize(_RecycleCardData[0], CardView.CardStatus.offScreen);
        RecycleSlotCards[0].transform.position = source.transform.position;
        // Rescales by the ratio of world scales so the card starts at the dragged card's on-screen
        // size. Example: source lossy x 0.8 and slot lossy x 1.0 multiply the local scale by 0.8,
        // and the tween then grows it to 1.
        RecycleSlotCards[0].transform.localScale *= source.transform.lossyScale.x / RecycleSlotCards[0].transform.lossyScale.x;
        Go.addTween(new GoTween(RecycleSlotCards[0].transform, 0.125f, new GoTweenConfig().localPosition(Vector3.zero).scale(1f).setEaseType(GoEaseType.QuadOut)));

        yield return new WaitForSeconds(0.125f);

        Library.Remove(_RecycleCardData[0]);

        FoldersAnimator.SetInteger("NumCardsToRecycle", 1);
        FoldersAnimator.Play("RecycleExpand");

        yield return new WaitForSeconds(0.125f);

        // Flashes the card white, then fades it to clear, leaving the folder's own art visible.
        Go.addTween(new GoTween(RecycleSlotCards[0], 0.125f, new GoTweenConfig().colorProp("color", Color.white)));

        yield return new WaitForSeconds(0.25f);

        Go.addTween(new GoTween(RecycleSlotCards[0], 0.125f, new GoTweenConfig().colorProp("color", Color.clear)));

        yield return new WaitForSeconds(0.5f);

        // Fills the slot cards and counts the points counter up to the card's salvage value. The
        // recycle tutorial follows if it is still open.
        RefreshRecycleBinStatus();
        touchEnabled = true;
        if (!Managers.Tutorial.IsTutorialComplete(RECYCLE_TUTORIAL_ID)) StartCoroutine(StartRecycleTutorial(0.25f));
    }

    /// <summary>
    /// Sets the mode back to initial before the close animation. The animation returns every queued
    /// card to the library.
    /// </summary>
    public void CloseRecycleFolder() {
        screenMode = ScreenMode.initial;
        StartCoroutine(AnimateRecycleFolderClose());
    }

    /// <summary>
    /// Clips 1–3 match the queued count. Any other count, including 0 and more than 3, plays
    /// RecycleClose4. ConsumeCards passes putCardsBack false because those cards have already left
    /// the inventory.
    /// </summary>
    private IEnumerator AnimateRecycleFolderClose(bool putCardsBack = true) {
        touchEnabled = false;

        switch (FoldersAnimator.GetInteger("NumCardsToRecycle")) {
            case 1:  FoldersAnimator.Play("RecycleClose1"); break;
            case 2:  FoldersAnimator.Play("RecycleClose2"); break;
            case 3:  FoldersAnimator.Play("RecycleClose3"); break;
            default: FoldersAnimator.Play("RecycleClose4"); break;
        }

        yield return new WaitForSeconds(0.30f);

        if (putCardsBack) {
            foreach (ServiceDeckCardData cardData in _RecycleCardData) Library.Add(cardData);
            RefreshCardScroller();
        }

        yield return new WaitForSeconds(0.45f);

        // The queue is cleared only at the end, 0.75 s in, after the cards (if any) have been
        // added back to the library.
        _RecycleCardData.Clear();
        touchEnabled = true;
    }

    /// <summary>
    /// Fills _UpgradeCardData with the dragged card and, if Managers.Deck reports fusion available,
    /// its partner. It refreshes the slot display, flies the card in, and removes both from the
    /// library.
    /// </summary>
    private IEnumerator ExpandUpgrade(CardViewFull source) {
        touchEnabled = false;

        trackNavAction(source.cardID, "upgrade");

        _UpgradeCardData.Clear();
        _UpgradeCardData.Add(Managers.Deck.GetCard(source.CardData.UnitIndex));
        ServiceDeckCardData fusionCardData = getFusionCardPair(_UpgradeCardData[0]);
        if (fusionCardData != null) _UpgradeCardData.Add(fusionCardData);

        // Runs before any animation so both slot cards already show the right data and
        // UpgradeSlotCard2's visibility is set.
        RefreshUpgradeDisplay();

        Managers.Audio.PlaySound("Combat/cardbabies_play_card");
        FoldersAnimator.Play("UpgradePreExpand");

        UpgradeSlotCard.transform.position = source.transform.position;
        UpgradeSlotCard.transform.localScale *= source.transform.lossyScale.x / UpgradeSlotCard.transform.lossyScale.x;
        Go.addTween(new GoTween(UpgradeSlotCard.transform, 0.125f, new GoTweenConfig().localPosition(Vector3.zero).scale(1f).setEaseType(GoEaseType.QuadOut)));

        yield return new WaitForSeconds(0.125f);

        foreach (ServiceDeckCardData cardData in _UpgradeCardData) Library.Remove(cardData);
        RefreshCardScroller();

        FoldersAnimator.Play("UpgradeExpand");

        yield return new WaitForSeconds(0.125f);

        Go.addTween(new GoTween(UpgradeSlotCard, 0.125f, new GoTweenConfig().colorProp("color", Color.white)));
        // The partner card only flashes when RefreshUpgradeDisplay left it active, that is when a
        // partner was found.
        if (UpgradeSlotCard2.gameObject.activeSelf) Go.addTween(new GoTween(UpgradeSlotCard2, 0.125f, new GoTweenConfig().colorProp("color", Color.white)));

        yield return new WaitForSeconds(0.25f);

        Go.addTween(new GoTween(UpgradeSlotCard, 0.125f, new GoTweenConfig().colorProp("color", Color.clear)));
        if (UpgradeSlotCard2.gameObject.activeSelf) Go.addTween(new GoTween(UpgradeSlotCard2, 0.125f, new GoTweenConfig().colorProp("color", Color.clear)));

        yield return new WaitForSeconds(0.5f);

        // Tells an active tutorial the card is in place. Input is re-enabled only after this.
        if (Managers.Tutorial.IsActive) Managers.Tutorial.EventTriggered("cardToUpgradeSelected");

        touchEnabled = true;
    }

    public void CloseUpgradeFolder() {
        screenMode = ScreenMode.initial;
        StartCoroutine(AnimateUpgradeFolderClose());
    }

    /// <summary>
    /// Both slot cards fly to world point (0, -2.21), keeping their own z. The other
    /// return-to-library tweens in this class use the same point.
    /// </summary>
    private IEnumerator AnimateUpgradeFolderClose() {
        touchEnabled = false;

        Managers.Audio.PlaySound("UI/cardbabies_swipe");

        FoldersAnimator.Play("UpgradeClose");

        float worldPosZ = UpgradeSlotCard.transform.TransformPoint(Vector3.zero).z;
        Vector3 targetPos = new Vector3(0f, -2.21f, worldPosZ);
        Go.addTween(new GoTween(UpgradeSlotCard.transform, 0.25f, new GoTweenConfig().position(targetPos).setEaseType(GoEaseType.QuadIn)));

        worldPosZ = UpgradeSlotCard2.transform.TransformPoint(Vector3.zero).z;
        targetPos = new Vector3(0f, -2.21f, worldPosZ);
        Go.addTween(new GoTween(UpgradeSlotCard2.transform, 0.25f, new GoTweenConfig().position(targetPos).setEaseType(GoEaseType.QuadIn)));

        yield return new WaitForSeconds(0.25f);

        // The cards rejoin the library only after the fly-out, and the upgrade list is emptied at
        // the same moment.
        foreach (ServiceDeckCardData cardData in _UpgradeCardData) Library.Add(cardData);
        _UpgradeCardData.Clear();
        RefreshCardScroller();

        UpgradeSlotCard.gameObject.SetActive(false);
        UpgradeSlotCard2.gameObject.SetActive(false);

        yield return new WaitForSeconds(0.5f);

        // After half a second hidden, the slot cards are reactivated and re-centred for the next
        // open. RefreshUpgradeDisplay hides UpgradeSlotCard2 again if no partner exists.
        UpgradeSlotCard.gameObject.SetActive(true);
        UpgradeSlotCard2.gameObject.SetActive(true);
        UpgradeSlotCard.transform.localPosition = Vector3.zero;
        UpgradeSlotCard2.transform.localPosition = Vector3.zero;

        touchEnabled = true;
    }

    /// <summary>
    /// Undoes the lift from the down handlers: it tweens back to the slot centre at scale 1 over
    /// 0.1 s, with input off meanwhile.
    /// </summary>
    private IEnumerator PutCardBackInSlot(CardViewFull draggedCard) {
        touchEnabled = false;

        Go.addTween(new GoTween(draggedCard.transform, 0.1f, new GoTweenConfig().localPosition(Vector3.zero).scale(1f).setEaseType(GoEaseType.QuadOut)));

        yield return new WaitForSeconds(0.1f);

        touchEnabled = true;
    }

    /// <summary>
    /// Swaps the upgrade slot contents for a newly dropped card. The outgoing card(s) are copied
    /// onto the replacement views and fly back to the library, while the new card flies in from the
    /// drop point.
    /// </summary>
    private IEnumerator ReplaceUpgradeSlotCard(CardViewFull source) {
        touchEnabled = false;

        trackNavAction(source.cardID, "upgrade");

        Managers.Audio.PlaySound("UI/cardbabies_swipe");

        ServiceDeckCardData originalUpgradeCardData = _UpgradeCardData[0];
        ServiceDeckCardData originalUpgradeCardData2 = null;
        UpgradeSlotReplacementCard.initialize(originalUpgradeCardData, CardView.CardStatus.offScreen);
        UpgradeSlotReplacementCard.gameObject.SetActive(true);
        // The replacement views start at 1.1, the size of a lifted card, and the onComplete
        // handler resets them to scale 1 once they reach the return point.
        UpgradeSlotReplacementCard.transform.localScale = Vector3.one * 1.1f;
        float worldPosZ = UpgradeSlotReplacementCard.transform.TransformPoint(Vector3.zero).z;
        Vector3 targetPos = new Vector3(0f, -2.21f, worldPosZ);
        Go.addTween(new GoTween(UpgradeSlotReplacementCard.transform, 0.25f, new GoTweenConfig().position(targetPos).setEaseType(GoEaseType.QuadIn).onComplete(a => {
            UpgradeSlotReplacementCard.transform.localScale = Vector3.one;
        })));

        if (_UpgradeCardData.Count > 1) {
            originalUpgradeCardData2 = _UpgradeCardData[1];
            UpgradeSlotReplacementCard2.initialize(originalUpgradeCardData2, CardView.CardStatus.offScreen);
            UpgradeSlotReplacementCard2.gameObject.SetActive(true);
            UpgradeSlotReplacementCard2.transform.localScale = Vector3.one * 1.1f;
            worldPosZ = UpgradeSlotReplacementCard2.transform.TransformPoint(Vector3.zero).z;
            targetPos = new Vector3(0f, -2.21f, worldPosZ);
            Go.addTween(new GoTween(UpgradeSlotReplacementCard2.transform, 0.25f, new GoTweenConfig().position(targetPos).setEaseType(GoEaseType.QuadIn).onComplete(a => {
                UpgradeSlotReplacementCard2.transform.localScale = Vector3.one;
            })));
        }

        _UpgradeCardData.Clear();
        _UpgradeCardData.Add(Managers.Deck.GetCard(source.CardData.UnitIndex));

        // Unlike ExpandUpgrade, a partner is only looked up when the card is fusion-ready, and the
        // mode is set here rather than by OnLibraryDragEnd.
        if (Managers.Card.IsFusionReady(_UpgradeCardData[0])) {
            ServiceDeckCardData fusionCardData = getFusionCardPair(_UpgradeCardData[0]);
            if (fusionCardData != null) _UpgradeCardData.Add(fusionCardData);
            screenMode = ScreenMode.fusion;
        }
        else
            screenMode = ScreenMode.upgrade;
        RefreshUpgradeDisplay();

        FoldersAnimator.Play("AddFuseCard");

        UpgradeSlotCard.transform.position = source.transform.position;
        UpgradeSlotCard.transform.localScale *= source.transform.lossyScale.x / UpgradeSlotCard.transform.lossyScale.x;
        Go.addTween(new GoTween(UpgradeSlotCard.transform, 0.125f, new GoTweenConfig().localPosition(Vector3.zero).scale(1f).setEaseType(GoEaseType.QuadOut)));

        yield return new WaitForSeconds(0.25f);

        // The old cards are added before the new pair is removed, so a card in both sets ends up
        // out of the library. One example is the old slot card chosen as the new card's fusion
        // partner.
        Library.Add(originalUpgradeCardData);
        if (originalUpgradeCardData2 != null) Library.Add(originalUpgradeCardData2);
        foreach (ServiceDeckCardData cardData in _UpgradeCardData) Library.Remove(cardData);
        RefreshCardScroller();

        UpgradeSlotReplacementCard.gameObject.SetActive(false);
        UpgradeSlotReplacementCard.transform.localPosition = Vector3.zero;
        UpgradeSlotReplacementCard2.gameObject.SetActive(false);
        UpgradeSlotReplacementCard2.transform.localPosition = Vector3.zero;

        yield return new WaitForSeconds(0.25f);

        touchEnabled = true;
    }

    /// <summary>
    /// Replaces the local list with fresh data from Managers.Deck, discarding any local edits. It
    /// runs at Start, after the free-card grant, and around waited fusions.
    /// </summary>
    private void RefreshInventory() {
        _InventoryCardData = Managers.Deck.GetCardsInInventory();
        _InventoryCardData.AddRange(Managers.Deck.GetUpgradeBoostsInInventory());
    }

    /// <summary>
    /// Swaps the entry with the given unit index for a new object carrying the new level, cost and
    /// salvage value. CardID and UnitIndex are kept, and DeckID is kept unless a nonzero deckID is
    /// passed. It returns null if the unit is not in the list.
    /// </summary>
    private ServiceDeckCardData UpdateCardInInventory(int unitIndex, int level, int upgradeCost, int salvageValue, int deckID = 0) {
        ServiceDeckCardData oldCardData = _InventoryCardData.Find(card => card.UnitIndex == unitIndex);
        if (oldCardData == null) return null;
        ServiceDeckCardData updatedCardData = new ServiceDeckCardData(oldCardData.CardID, level);
        updatedCardData.UnitIndex = oldCardData.UnitIndex;
        updatedCardData.DeckID = deckID == 0 ? oldCardData.DeckID : deckID;
        updatedCardData.UpgradeCost = upgradeCost;
        updatedCardData.SalvageValue = salvageValue;

        // The new object goes to the end of the list. Any other reference to the old object, such
        // as one held by the library, still sees the old values.
        RemoveCardFromInventory(oldCardData);
        _InventoryCardData.Add(updatedCardData);

        return updatedCardData;
    }

    /// <summary>
    /// Matches by UnitIndex rather than by reference, so a different object for the same unit still
    /// removes the entry.
    /// </summary>
    private void RemoveCardFromInventory(ServiceDeckCardData card) {
        ServiceDeckCardData cardDataToRemove = _InventoryCardData.Find(x => x.UnitIndex == card.UnitIndex);
        if (cardDataToRemove != null) _InventoryCardData.Remove(cardDataToRemove);
    }

    private void RemoveCardsFromInventory(List<ServiceDeckCardData> cards) {
        foreach (ServiceDeckCardData card in cards) RemoveCardFromInventory(card);
    }

    /// <summary>
    /// With init, rebuilds the library from a copy of the inventory, leaving out cards sitting in
    /// the open folder. Without it, only re-sorts the library's current contents.
    /// </summary>
    private void RefreshCardScroller(bool init = false) {
        if (init) {
            List<ServiceDeckCardData> cardData = _InventoryCardData.ToList();
            if (screenMode == ScreenMode.recycle) foreach (ServiceDeckCardData recycleCardData in _RecycleCardData) cardData.Remove(recycleCardData);
            if (screenMode == ScreenMode.upgrade || screenMode == ScreenMode.fusion) foreach (ServiceDeckCardData upgradeCardData in _UpgradeCardData) cardData.Remove(upgradeCardData);
            Library.Init(cardData);
        }

        if (Managers.Tutorial.IsActive) {
            // While upgrade tutorial part 1 is open, the tutorial sort order is used. Otherwise
            // the default sort gets the free-card indices, which stay null until a card is
            // granted.
            if (!Managers.Tutorial.IsTutorialComplete(UPGRADE_TUTORIAL_1_ID)) Library.SortBy(CardScrollerViewNew.SortOrder.UpgradeTutorial);
            else Library.SortBy(CardScrollerViewNew.SortOrder.DustInDeckRarity, indices: tutorialFreeUpgradeCardUnitIndices); // <- NOTE: only works for one free card right now
        }
        else Library.SortBy(CardScrollerViewNew.SortOrder.DustInDeckRarity, indices: tutorialFreeUpgradeCardUnitIndices);
    }

    /// <summary>
    /// Does nothing when no card is in the slot. It reads screenMode for the cost, labels and
    /// icons, so the mode must be set before calling it.
    /// </summary>
    private void RefreshUpgradeDisplay() {
        if (_UpgradeCardData.Count == 0) return;

        // At max level the "next" card is the same data, so highlightChangedStats finds no stat
        // changes.
        ServiceCardData nextLevelCardData = _UpgradeCardData[0].Level == _UpgradeCardData[0].Stats.MaxLevel ?
            _UpgradeCardData[0] :
            new ServiceCardData(_UpgradeCardData[0].CardID, _UpgradeCardData[0].Level + 1);

        UpgradeSlotCard.initialize(_UpgradeCardData[0], CardView.CardStatus.offScreen);
        CardUpgradeAnimationCard.initialize(_UpgradeCardData[0], CardView.CardStatus.offScreen);
        CardFusionAnimationBottomCard.initialize(_UpgradeCardData[0], CardView.CardStatus.offScreen);
        UpgradeResultCard.initialize(nextLevelCardData, CardView.CardStatus.offScreen);
        CardFusionAnimationResultCard.initialize(nextLevelCardData, CardView.CardStatus.offScreen);
        // The partner view is shown only when exactly two entries are present.
        if (_UpgradeCardData.Count == 2) {
            UpgradeSlotCard2.initialize(_UpgradeCardData[1], CardView.CardStatus.offScreen);
            UpgradeSlotCard2.gameObject.SetActive(true);
            CardFusionAnimationTopCard.initialize(_UpgradeCardData[1], CardView.CardStatus.offScreen);
        }
        else {
            UpgradeSlotCard2.gameObject.SetActive(false);
        }
        UpgradeSlotCard.unhighlightAllCardFields();
        UpgradeResultCard.unhighlightAllCardFields();

        highlightChangedStats(UpgradeResultCard, _UpgradeCardData[0], nextLevelCardData);

        // The cost shown is the slot card's own UpgradeCost. The shard check in OnUpgradeCard
        // compares against that same value.
        foreach (TMPro.TextMeshPro tmp in UpgradeCostTexts) {
            tmp.text = _UpgradeCardData[0].UpgradeCost.ToString();
            tmp.gameObject.SetActive(screenMode != ScreenMode.fusion);
        }
        UpgradeSlotLeftText.text = screenMode == ScreenMode.fusion ? "Current" : "Current";
        UpgradeSlotRightText.text = screenMode == ScreenMode.fusion ? "FUSION" : "UPGRADE";

        foreach (TMPro.TextMeshPro tmp in UpgradeButtonTexts) tmp.text = screenMode == ScreenMode.fusion ? "Fuse Cards" : "Upgrade";
        foreach (GameObject go in UpgradeButtonIcons)         go.SetActive(screenMode != ScreenMode.fusion);
    }

    /// <summary>
    /// Handler for the action button. In upgrade mode it checks shards and upgrades. In any other
    /// mode it takes the fusion path.
    /// </summary>
    public void OnUpgradeCard() {
        if (screenMode == ScreenMode.upgrade) {
            if (totalSalvagePoints < _UpgradeCardData[0].UpgradeCost) {
                // The message's OK action closes the folder and, if the recycle tutorial is still
                // open, starts it so the player learns how to earn shards.
                Managers.Popup.Message("Not enough shards. Recycle some cards to get more.", okAction: a => {
                    CloseUpgradeFolder();
                    if (!Managers.Tutorial.IsTutorialComplete(RECYCLE_TUTORIAL_ID)) StartCoroutine(StartRecycleTutorial(0.25f));
                }, duration: 4f);
                return;
            }
            StartCoroutine(UpgradeCard());
        }
        else {
            if (!Managers.Deck.IsFusionAvailable(_UpgradeCardData[0])) {
                int displayLevel = UpgradeSlotCard.CardData.Stats.DisplayLevel;
                // The level is followed by one '*' per fusion level. Example: DisplayLevel 3 and
                // FusionLevel 2 give "3**".
                string stars = displayLevel + new string('*', UpgradeSlotCard.CardData.Stats.FusionLevel);
                string message ="Get another level " + stars + " copy of this card to fuse.";
                Managers.Popup.Message(message, okAction: a => { CloseUpgradeFolder(); }, duration: 4f);
                return;
            }
            // If fusing would shrink a deck already at its minimum and both copies are in it, a
            // confirm popup appears first. Autofill is offered only when some cards are outside
            // the deck.
            if (Managers.Deck.getNumDeckCards(Managers.Deck.CurrentDeckID) <= Managers.Deck.MinDeckCards && Managers.Deck.IsCardInDeck(UpgradeSlotCard.CardData.UnitIndex) && Managers.Deck.IsCardInDeck(UpgradeSlotCard2.CardData.UnitIndex)) {
                int numCardsWithoutDeck = Managers.Deck.getNumCardsWithoutDeck();
                bool canAutofill = numCardsWithoutDeck > 0 ? true : false;
                FusionConfirmPopup popup = Managers.Popup.Load<FusionConfirmPopup>().Init(canAutofill);
                if (canAutofill) popup.SetOnAutofill(() => { StartCoroutine(FuseCards(waitForServerResponse: false)); popup.Hide(); });
                else popup.SetOnFuse(() => { StartCoroutine(FuseCards(waitForServerResponse: true)); popup.Hide(); });
                popup.Show();
            }
            else {
                // The normal case animates first and sends the fuse request at the end without
                // waiting for it.
                StartCoroutine(FuseCards(waitForServerResponse: false));
            }
        }
    }

    /// <summary>
    /// Upgrades the slot card locally, plays the animation, then sends the Managers.Deck request
    /// without waiting for its answer. If the card can now fuse, its partner is brought into the
    /// slot.
    /// </summary>
    private IEnumerator UpgradeCard() {
        touchEnabled = false;

        if (Managers.Tutorial.IsActive) Managers.Tutorial.EventTriggered("upgradeStarted");

        ServiceDeckCardData oldCardData = new ServiceDeckCardData(_UpgradeCardData[0].CardID, _UpgradeCardData[0].Level);
        int unitIndex = _UpgradeCardData[0].UnitIndex;
        int level = _UpgradeCardData[0].Level + 1;
        int rarity = Managers.Card.GetCardByID(_UpgradeCardData[0].CardID).Rarity;
        // level is the new level. Example: a card at level 2 gives level 3, spends cost(rarity, 2,
        // 3), gets next cost(rarity, 3, 4), and gets salvage value at level 3.
        int previousUpgradeCost = Managers.Card.GetCardUpgradeCost(rarity, level-1, level);
        int newUpgradeCost = Managers.Card.GetCardUpgradeCost(rarity, level, level+1);
        int newSalvageValue = Managers.Card.GetCardRecycleValue(rarity, level);

        ServiceDeckCardData newCardData = UpdateCardInInventory(unitIndex, level, newUpgradeCost, newSalvageValue);
        // Next-level preview for the result card. At max level it is the card itself.
        ServiceDeckCardData nextLevelCardData = newCardData.Level == newCardData.Stats.MaxLevel ?
            newCardData :
            new ServiceDeckCardData(newCardData.CardID, newCardData.Level + 1);

        _UpgradeCardData.Clear();
        _UpgradeCardData.Add(newCardData);

        Managers.Audio.PlaySound("UpgradeRecycle/cardbabies_upgrade");
        FoldersAnimator.Play("UpgradeCard");
        UpgradeSlotCard.gameObject.SetActive(false);
        CardUpgradeAnimation.gameObject.SetActive(true);

        // The Full clip plays only when both skills and attack/health change. Otherwise the
        // top-left clip always plays, plus a bottom corner for each kind that changed.
        bool newSkills = skillsChanged(oldCardData, newCardData);
        bool newAttackHealth = attackHealthChanged(oldCardData, newCardData);
        if (newSkills && newAttackHealth) StartCoroutine(LanviMex.Utils.ScreenUtil.Play(CardUpgradeAnimation, "Card Upgrade Full"));
        else {
            StartCoroutine(LanviMex.Utils.ScreenUtil.Play(CardUpgradeAnimation, "Card Upgrade Top Left Corner"));
            if (newSkills) StartCoroutine(LanviMex.Utils.ScreenUtil.Play(CardUpgradeAnimation, "Card Upgrade Bottom Left Corner", 1));
            if (newAttackHealth) StartCoroutine(LanviMex.Utils.ScreenUtil.Play(CardUpgradeAnimation, "Card Upgrade Bottom Right Corner", 1));
        }

        // Shards are deducted locally from the cost computed above, before any response arrives.
        totalSalvagePoints -= previousUpgradeCost;
        SalvagePointsCounter.AnimateCount(totalSalvagePoints);

        yield return new WaitForSeconds(0.3f);

        // The mode is recomputed after a short delay because the new level may make the card
        // fusion-ready, which changes the labels RefreshUpgradeDisplay sets.
        screenMode = Managers.Card.IsFusionReady(_UpgradeCardData[0]) ? ScreenMode.fusion : ScreenMode.upgrade;

        RefreshUpgradeDisplay();
        highlightChangedStats(CardUpgradeAnimationCard, oldCardData, newCardData, pulse: true);
        highlightChangedStats(UpgradeResultCard, newCardData, nextLevelCardData, pulse: true);

        yield return new WaitForSeconds(1.3f);

        UpgradeSlotCard.gameObject.SetActive(true);
        CardUpgradeAnimation.gameObject.SetActive(false);
        CardUpgradeAnimationCard.unhighlightAllCardFields();

        // If a partner now exists, it joins the slot and leaves the library while the AddFuseCard
        // clip plays.
        ServiceDeckCardData fusionCardData = getFusionCardPair(_UpgradeCardData[0]);
        if (fusionCardData != null) {
            _UpgradeCardData.Add(fusionCardData);
            RefreshUpgradeDisplay();
            Library.Remove(_UpgradeCardData[1]);
            FoldersAnimator.Play("AddFuseCard");

            yield return new WaitForSeconds(0.25f);
        }

        // The request is not awaited. The callback only records the achievement on success and, in
        // fusion mode, raises the tutorial event.
        Managers.Deck.UpgradeCard(_UpgradeCardData[0].UnitIndex, response => {
            if (response.Response.Result) Managers.Achievement.recordCardUpgrade(level);
            else {}

            if (screenMode == ScreenMode.fusion) Managers.Tutorial.EventTriggered("cardReachedMaxLevel");
        });

        // At max level nothing more can be done here, so the folder closes and returns the card.
        // Otherwise a second passes before input returns.
        if (_UpgradeCardData[0].Level == _UpgradeCardData[0].Stats.MaxLevel) {
            screenMode = ScreenMode.initial;
            yield return StartCoroutine(AnimateUpgradeFolderClose());
        }
        else yield return new WaitForSeconds(1f);

        // During a tutorial input stays off, and the tutorial flow (EndTutorial or
        // StartUpgradeTutorialPart2) turns it back on.
        if (!Managers.Tutorial.IsActive) touchEnabled = true;
    }

    /// <summary>
    /// Merges the two slot cards. The first keeps its unit at level + 1, and the second leaves the
    /// local inventory. With waitForServerResponse the request is awaited behind a loading popup
    /// before animating; otherwise the animation plays first and the request follows.
    /// </summary>
    private IEnumerator FuseCards(bool waitForServerResponse = false) {
        touchEnabled = false;

        // IDs come from the slot views before _UpgradeCardData is rewritten below.
        int fusionCardID = UpgradeResultCard.CardData.CardID;
        int card1UnitIndex = UpgradeSlotCard.CardData.UnitIndex;
        int card2UnitIndex = UpgradeSlotCard2.CardData.UnitIndex;

        ServiceDeckCardData oldCardData = new ServiceDeckCardData(_UpgradeCardData[0].CardID, _UpgradeCardData[0].Level);
        int unitIndex = _UpgradeCardData[0].UnitIndex;
        int level = _UpgradeCardData[0].Level + 1;
        int rarity = Managers.Card.GetCardByID(_UpgradeCardData[0].CardID).Rarity;
        int newUpgradeCost = Managers.Card.GetCardUpgradeCost(rarity, level, level+1);
        int newSalvageValue = Managers.Card.GetCardRecycleValue(rarity, level);
        // If only the second copy was in a deck, the result takes that deck's ID. Otherwise 0 is
        // passed, which makes UpdateCardInInventory keep the first copy's DeckID.
        bool putFusionResultCardInDeck = !Managers.Deck.IsCardInDeck(card1UnitIndex) && Managers.Deck.IsCardInDeck(card2UnitIndex);
        int newDeckID = putFusionResultCardInDeck ? _InventoryCardData.Find(card => card.UnitIndex == card2UnitIndex).DeckID : 0;

        ServiceDeckCardData newCardData = UpdateCardInInventory(unitIndex, level, newUpgradeCost, newSalvageValue, newDeckID);
        ServiceDeckCardData nextLevelCardData = newCardData.Level == newCardData.Stats.MaxLevel ?
            newCardData :
            new ServiceDeckCardData(newCardData.CardID, newCardData.Level + 1);

        RemoveCardFromInventory(_UpgradeCardData[1]);

        _UpgradeCardData.Clear();
        _UpgradeCardData.Add(newCardData);
        // The list becomes [new card, copy of old card] until the animation ends and the copy is
        // removed.
        _UpgradeCardData.Add(oldCardData);

        // Only the non-waiting path lowers the count here. The label is refreshed in both paths.
        if (!waitForServerResponse) inventoryCount--;
        OnLibraryUpdate(Library);

        // On success the inventory is reloaded and the library rebuilt, and the fused card is
        // taken back out of the library. On failure the local edits are thrown away by
        // RefreshInventory, and both original cards are restored to the slots from Managers.Deck.
        if (waitForServerResponse) {
            bool fused = false;
            var loading = Managers.Popup.Loading("Processing...");
            yield return StartCoroutine(Managers.Deck.FuseCardAndWaitForResponse(fusionCardID, card1UnitIndex, card2UnitIndex, (response) => {
                if (response.Response.Result) {
                    int fusionLevel = Managers.Card.GetFusionLevel(rarity, level);
                    Managers.Achievement.recordFusion(fusionLevel);
                    fused = true;
                    RefreshInventory();
                    RefreshCardScroller(true);
                    Library.Remove(UpgradeSlotCard.CardData);
                }
                else {}
            }));
            loading.Hide();
            if (!fused) {
                RefreshInventory();
                _UpgradeCardData.Clear();
                _UpgradeCardData.Add(Managers.Deck.GetCard(card1UnitIndex));
                _UpgradeCardData.Add(Managers.Deck.GetCard(card2UnitIndex));
                RefreshUpgradeDisplay();
                touchEnabled = true;
                yield break;
            }
        }

        // Timeline: at 0.64 s the source cards and result card hide; at 2.055 s the result appears
        // with pulsing changes; at 2.805 s the slot shows the new card; at 3.205 s the slot views
        // are restored.
        Managers.Audio.PlaySound("UpgradeRecycle/cardbabies_upgrade");

        UpgradeSlotCard.gameObject.SetActive(false);
        UpgradeSlotCard2.gameObject.SetActive(false);
        CardFusionAnimation.gameObject.SetActive(true);
        CardFusionAnimationResultCard.gameObject.SetActive(false);

        FoldersAnimator.Play("FuseCards");
        StartCoroutine(LanviMex.Utils.ScreenUtil.Play(CardFusionAnimation, "Card Fusion Animation Final"));

        yield return new WaitForSeconds(0.64f);

        CardFusionAnimationTopCard.gameObject.SetActive(false);
        CardFusionAnimationBottomCard.gameObject.SetActive(false);
        UpgradeResultCard.gameObject.SetActive(false);
        UpgradeResultCard.unhighlightAllCardFields();

        yield return new WaitForSeconds(1.415f);

        CardFusionAnimationResultCard.gameObject.SetActive(true);
        highlightChangedStats(CardFusionAnimationResultCard, newCardData, nextLevelCardData, pulse: true);

        yield return new WaitForSeconds(0.75f);

        _UpgradeCardData.Remove(oldCardData);

        // After fusing, the card may be ready for another fusion, so the mode and labels are
        // recomputed from the new data.
        screenMode = Managers.Card.IsFusionReady(_UpgradeCardData[0]) ? ScreenMode.fusion : ScreenMode.upgrade;

        RefreshUpgradeDisplay();
        UpgradeResultCard.gameObject.SetActive(true);

        CardFusionAnimationResultCard.initialize(newCardData, CardView.CardStatus.offScreen);
        CardFusionAnimationResultCard.unhighlightAllCardFields();

        yield return new WaitForSeconds(0.40f);

        UpgradeSlotCard.gameObject.SetActive(true);
        UpgradeSlotCard2.gameObject.SetActive(false);
        CardFusionAnimation.gameObject.SetActive(false);
        CardFusionAnimationTopCard.gameObject.SetActive(true);
        CardFusionAnimationBottomCard.gameObject.SetActive(true);

        // In the non-waiting path the request goes out only after the animation. Its response is
        // used only for the fusion achievement.
        if (!waitForServerResponse) Managers.Deck.FuseCard(fusionCardID, card1UnitIndex, card2UnitIndex, response => {
            if (response.Response.Result) {
                int fusionLevel = Managers.Card.GetFusionLevel(rarity, level);
                Managers.Achievement.recordFusion(fusionLevel);
            }
            else {}
        });

        yield return new WaitForSeconds(1f);

        touchEnabled = true;
    }

    /// <summary>
    /// Adds a dropped card to the open recycle folder. It updates the animator count and, once the
    /// queue is longer than the slot array, plays Recycle4_5 and uses the overflow card as the top
    /// card.
    /// </summary>
    private IEnumerator RecycleCardSelected(CardViewFull source) {
        touchEnabled = false;

        Managers.Audio.PlaySound("UI/cardbabies_swipe");

        _RecycleCardData.Add(Managers.Deck.GetCard(source.CardData.UnitIndex));

        FoldersAnimator.SetInteger("NumCardsToRecycle", _RecycleCardData.Count);
        if (_RecycleCardData.Count > RecycleSlotCards.Length) FoldersAnimator.Play("Recycle4_5");

        // Without ignoreOverflowCard, the overflow card is returned once the queue exceeds the
        // slot count, so the newest card flies in on top.
        CardViewFull topCard = getTopRecycleCard();
        if (topCard != null) {
            topCard.initialize(_RecycleCardData.Last(), CardView.CardStatus.offScreen);
            topCard.transform.position = source.transform.position;
            topCard.transform.localScale *= source.transform.lossyScale.x / topCard.transform.lossyScale.x;
            Go.addTween(new GoTween(topCard.transform, 0.125f, new GoTweenConfig().localPosition(Vector3.zero).scale(1f).setEaseType(GoEaseType.QuadOut)));
        }

        yield return new WaitForSeconds(0.125f);

        RefreshRecycleBinStatus();
        touchEnabled = true;
    }

    /// <summary>
    /// Handler for the recycle button. It does nothing with an empty queue.
    /// </summary>
    public void OnRecycleCards() {
        if (_RecycleCardData.Count == 0) return;
        StartCoroutine(ConsumeCards());
    }

    /// <summary>
    /// Slot i shows queue entry max(0, count - length) + i. Example: 4 slots and 6 queued show
    /// entries 2–5; 2 queued fill slots 0–1 and leave slots 2–3 untouched.
    /// </summary>
    private void RefreshRecycleBinStatus() {
        for (int i = 0; i < RecycleSlotCards.Length; i++) {
            int mostRecentCardIndex = Mathf.Max(0, _RecycleCardData.Count - RecycleSlotCards.Length) + i;
            if (mostRecentCardIndex < _RecycleCardData.Count) RecycleSlotCards[i].initialize(_RecycleCardData[mostRecentCardIndex], CardView.CardStatus.offScreen);
        }

        // The points counter animates to the summed salvage value of every queued card, including
        // those not visible.
        int tempCalc = _RecycleCardData.Aggregate(0, (sum, card) => sum + card.SalvageValue);
        RecyclePointsCounter.AnimateCount(tempCalc);
    }

    /// <summary>
    /// Sends the newest queued card back to the library. When the queue empties, the mode returns
    /// to initial and the library is rebuilt. An empty queue is ignored.
    /// </summary>
    private IEnumerator ReturnRecycleCard(CardViewFull draggedCard = null) {
        if (_RecycleCardData.Count == 0) yield break;
        touchEnabled = false;

        Managers.Audio.PlaySound("UI/cardbabies_swipe");

        CardViewFull topCard = getTopRecycleCard();
        // The top view is set to the leaving card before the entry is removed, so the card that
        // flies back shows the right data.
        topCard.initialize(_RecycleCardData.Last(), CardView.CardStatus.offScreen);
        _RecycleCardData.Remove(_RecycleCardData.Last());

        FoldersAnimator.SetInteger("NumCardsToRecycle", _RecycleCardData.Count);
        // Plays only when the queue was above the slot count before removal. Example: with 4
        // slots, going from 5 to 4 plays Recycle5_4.
        if (_RecycleCardData.Count >= RecycleSlotCards.Length) FoldersAnimator.Play("Recycle5_4");

        RefreshRecycleBinStatus();

        // When the overflow card is on top, the player dragged the last slot card instead. The
        // overflow card takes its x/y and the dragged card snaps back to its slot.
        if (draggedCard != null && topCard != draggedCard) {
            topCard.transform.position = new Vector3(draggedCard.transform.position.x, draggedCard.transform.position.y, topCard.transform.position.z);
            draggedCard.transform.localPosition = Vector3.zero;
        }

        float worldPosZ = topCard.transform.TransformPoint(Vector3.zero).z;
        Vector3 targetPos = new Vector3(0f, -2.21f, worldPosZ);
        Go.addTween(new GoTween(topCard.transform, 0.25f, new GoTweenConfig().position(targetPos).setEaseType(GoEaseType.QuadIn)));

        yield return new WaitForSeconds(0.25f);

        topCard.transform.localPosition = Vector3.zero;
        Library.Add(topCard.CardData);
        RefreshCardScroller();

        if (_RecycleCardData.Count == 0) {
            yield return new WaitForSeconds(0.5f);
            screenMode = ScreenMode.initial;
            RefreshCardScroller(init: true);
        }

        touchEnabled = true;
    }

    /// <summary>
    /// Recycles every queued card. It counts the points up, removes the cards locally, flashes the
    /// slot cards away while dust flies to the shard counter, adds the shards, closes the folder,
    /// and sends the salvage request last.
    /// </summary>
    private IEnumerator ConsumeCards() {
        touchEnabled = false;

        int newRecyclePoints = _RecycleCardData.Aggregate(0, (sum, card) => sum + card.SalvageValue);
        yield return new WaitForSeconds(RecyclePointsCounter.AnimateCount(newRecyclePoints));

        // Unit indices are collected before the queue's cards leave the inventory. The queue
        // itself is cleared later by the folder close.
        List<int> cardIndices = new List<int>();
        foreach (ServiceDeckCardData cardData in _RecycleCardData) { cardIndices.Add(cardData.UnitIndex); }
        RemoveCardsFromInventory(_RecycleCardData);

        inventoryCount -= _RecycleCardData.Count;
        OnLibraryUpdate(Library);

        Managers.Audio.PlaySound("UpgradeRecycle/cardbabies_recycle");

        GoTweenFlow flashAnim = new GoTweenFlow();
        flashAnim.autoRemoveOnComplete = true;
        // The loop runs one step past the slot array so the overflow card flashes too. Each card
        // goes white in 0.1 s, grows to 1.1, shrinks to 0.25 from 0.2 s, and fades from 0.35 s.
        for (int i = 0; i <= RecycleSlotCards.Length; i++) {
            CardViewFull card = i == RecycleSlotCards.Length ? RecycleSlotOverflowCard : RecycleSlotCards[i];
            GoTween flashIn = new GoTween(card, 0.1f, new GoTweenConfig().colorProp("color", Color.white));
            GoTween scaleUp = new GoTween(card.transform, 0.2f, new GoTweenConfig().scale(1.1f).setEaseType(GoEaseType.QuadOut));
            GoTween scaleDown = new GoTween(card.transform, 0.25f, new GoTweenConfig().scale(0.25f).setEaseType(GoEaseType.QuadIn));
            GoTween flashOut = new GoTween(card, 0.1f, new GoTweenConfig().colorProp("color", Color.clear));
            flashAnim.insert(0, flashIn).insert(0, scaleUp).insert(0.2f, scaleDown).insert(0.35f, flashOut);
        }
        flashAnim.setOnBeginHandler(delegate(AbstractGoTween a) {
            for (int i = 0; i <= RecycleSlotCards.Length; i++) {
                CardViewFull card = i == RecycleSlotCards.Length ? RecycleSlotOverflowCard : RecycleSlotCards[i];
                card.transform.localPosition = Vector3.zero;
                card.gameObject.SetActive(true);
                card.color = Color.clear;
            }
        });
        flashAnim.setOnCompleteHandler(delegate(AbstractGoTween a) {
            for (int i = 0; i <= RecycleSlotCards.Length; i++) {
                CardViewFull card = i == RecycleSlotCards.Length ? RecycleSlotOverflowCard : RecycleSlotCards[i];
                card.transform.localPosition = Vector3.zero;
                card.gameObject.SetActive(false);
                card.color = Color.clear;
            }
        });
        flashAnim.play();

        // The dust amount and the shards added both come from the counter's rounded value rather
        // than from a fresh sum of the queue.
        AbstractGoTween dustAnim = DustTween(Mathf.RoundToInt(RecyclePointsCounter.count));
        dustAnim.play();

        totalSalvagePoints += Mathf.RoundToInt(RecyclePointsCounter.count);
        SalvagePointsCounter.AnimateCount(totalSalvagePoints);

        float countdownDuration = RecyclePointsCounter.AnimateCount(0f);
        // Waits for whichever of the flash, the dust and the count-down lasts longest, plus 0.25
        // s.
        float waitDuration = Mathf.Max(flashAnim.duration, Mathf.Max(dustAnim.duration, countdownDuration)) + 0.25f;
        yield return new WaitForSeconds(waitDuration);

        Managers.Audio.PlaySound("UI/cardbabies_swipe");
        screenMode = ScreenMode.initial;
        yield return StartCoroutine(AnimateRecycleFolderClose(putCardsBack: false));
        // The flash's complete handler hid every slot card, so they are switched back on for the
        // next open.
        foreach (CardViewFull cardView in RecycleSlotCards) cardView.gameObject.SetActive(true);
        RecycleSlotOverflowCard.gameObject.SetActive(true);

        Managers.Deck.SalvageCards(cardIndices.ToArray(), response => {
            if (!response.Response.Result) {}
        });

        touchEnabled = true;
    }

    /// <summary>
    /// Builds a flow of dust particles that fly from the recycle icon to the shard icon, pulsing
    /// the shard counter as each lands. Particles are destroyed when the flow completes.
    /// </summary>
    private AbstractGoTween DustTween(int dustAmount) {
        // Tiers: above 50 gives 4, above 30 gives 3, above 10 gives 2, otherwise 1. The particle
        // count is twice the tier, so 40 shards give 6 particles.
        int numParticlesType = dustAmount > 10 ? dustAmount > 30 ? dustAmount > 50 ? 4 : 3 : 2 : 1;
        GoTweenFlow dustParticlesAnim = new GoTweenFlow();
        dustParticlesAnim.autoRemoveOnComplete = true;

        Vector3 startPos = new Vector3(RecyclePointsIcon.transform.position.x, RecyclePointsIcon.transform.position.y, -11f);
        Vector3 finishPos = new Vector3(SalvagePointsCounter.Icon.transform.position.x, SalvagePointsCounter.Icon.transform.position.y, -11f);
        // Angle between the two position vectors measured from the world origin. It is applied as
        // the particles' z rotation.
        float particleAngle = Vector3.Angle(startPos, finishPos);

        int numParticles = numParticlesType * 2;
        float duration = 0f;
        List<GameObject> particles = new List<GameObject>();
        for (int i = 0; i < numParticles; i++) {
            // The range stops just below Length, so flooring gives an index from 0 to Length - 1.
            // The animation index below works the same way, giving 1–3.
            int prefabIndex = Mathf.FloorToInt(Random.Range(0f, DustPrefabs.Length - 0.001f));
            GameObject particle = GameObject.Instantiate(DustPrefabs[prefabIndex]);
            particle.SetActive(false);
            particle.transform.SetParent(DustContainer);
            particle.transform.position = startPos;
            particle.transform.localEulerAngles = new Vector3(0f, 0f, -particleAngle);
            GoTween tween = new GoTween(particle.transform, 0.35f, new GoTweenConfig().position(finishPos).setEaseType(GoEaseType.QuadInOut));
            tween.setOnBeginHandler(delegate(AbstractGoTween a) {
                particle.SetActive(true);
                int animIndex = Mathf.FloorToInt(Random.Range(1f, 3.999f));
                particle.GetComponent<Animator>().Play("Anim" + animIndex);
            });
            dustParticlesAnim.insert(duration, tween);
            dustParticlesAnim.insert(duration + 0.35f, SalvagePointsCounter.PulseTween(0.2f));

            // Each particle starts about 0.05 s after the last, jittered by ±0.025 s. The final
            // sum is also how long the icon takes to shrink.
            duration += 0.05f + Random.Range(-0.025f, 0.025f);
            particles.Add(particle);
        }

        GoTweenChain iconPulseAnim = new GoTweenChain();
        iconPulseAnim.autoRemoveOnComplete = true;
        // The recycle icon jumps to 1.5, shrinks to 0.5 while particles leave, then bounces to 1.2
        // and settles at 1.0.
        iconPulseAnim.setOnBeginHandler(a => { RecyclePointsIcon.transform.localScale = Vector3.one * 1.5f; });
        iconPulseAnim.append(new GoTween(RecyclePointsIcon.transform, duration, new GoTweenConfig().scale(0.5f)));
        iconPulseAnim.append(new GoTween(RecyclePointsIcon.transform, 0.125f, new GoTweenConfig().scale(1.2f).setEaseType(GoEaseType.QuadOut)));
        iconPulseAnim.append(new GoTween(RecyclePointsIcon.transform, 0.10f, new GoTweenConfig().scale(1.0f).setEaseType(GoEaseType.QuadInOut)));
        dustParticlesAnim.insert(0f, iconPulseAnim);

        dustParticlesAnim.setOnCompleteHandler(delegate(AbstractGoTween a) {
            foreach (GameObject particle in particles) Destroy(particle);
        });

        return dustParticlesAnim;
    }

    /// <summary>
    /// Highlights the level, attack, health and skill fields that differ between two versions of a
    /// card, and pulses them too if pulse is set.
    /// </summary>
    private void highlightChangedStats(CardView card, ServiceCardData oldCardData, ServiceCardData newCardData, bool pulse = false) {
        List<CardView.CardField> fieldsToHighlight = new List<CardView.CardField>();

        if (oldCardData.Stats.Level != newCardData.Stats.Level) fieldsToHighlight.Add(CardView.CardField.level);
        if (oldCardData.Stats.Attack != newCardData.Stats.Attack) fieldsToHighlight.Add(CardView.CardField.attack);
        if (oldCardData.Stats.Health != newCardData.Stats.Health) fieldsToHighlight.Add(CardView.CardField.health);

        // For each new skill, check if the skill name appeared in the old card data. If not, highlight.
        // For each new skill, check if the skill amount is different, using skill name to find correct amount. If so, highlight.
        for (int i = 0; i < newCardData.Stats.Skills.Count; i++) {
            // Skills are compared by their display text at each card's own level. A skill missing
            // from the old data is compared against "noSkill", so new skills count as changed.
            string newSkillDisplay = Managers.Card.getSkillDisplay(newCardData.CardID, newCardData.Stats.Skills[i].SkillID, newCardData.Stats.Level, percentOnly: true);
            string oldSkillDisplay = "noSkill";
            for (int j = 0; j < oldCardData.Stats.Skills.Count; j++) if (oldCardData.Stats.Skills[j].SkillID == newCardData.Stats.Skills[i].SkillID) oldSkillDisplay = Managers.Card.getSkillDisplay(oldCardData.CardID, oldCardData.Stats.Skills[j].SkillID, oldCardData.Stats.Level, percentOnly: true);
            // Only the first three skill positions map to card fields. A change at a later
            // position is not highlighted.
            if (newSkillDisplay != oldSkillDisplay) switch (i+1) { case 1: fieldsToHighlight.Add(CardView.CardField.skill1); break; case 2: fieldsToHighlight.Add(CardView.CardField.skill2); break; case 3: fieldsToHighlight.Add(CardView.CardField.skill3); break; }
        }

        for (int i = 0; i < fieldsToHighlight.Count; i++) {
            card.highlightCardField(fieldsToHighlight[i]);
            if (pulse) card.pulseCardField(fieldsToHighlight[i]);
        }
    }

    /// <summary>
    /// Uses the same comparison as highlightChangedStats but stops at the first difference. Only
    /// skills present in the new data are checked.
    /// </summary>
    private bool skillsChanged(ServiceCardData oldCardData, ServiceCardData newCardData) {
        bool skillChanged = false;
        for (int i = 0; i < newCardData.Stats.Skills.Count; i++) {
            string newSkillDisplay = Managers.Card.getSkillDisplay(newCardData.CardID, newCardData.Stats.Skills[i].SkillID, newCardData.Stats.Level, percentOnly: true);
            string oldSkillDisplay = "noSkill";
            for (int j = 0; j < oldCardData.Stats.Skills.Count; j++) if (oldCardData.Stats.Skills[j].SkillID == newCardData.Stats.Skills[i].SkillID) oldSkillDisplay = Managers.Card.getSkillDisplay(oldCardData.CardID, oldCardData.Stats.Skills[j].SkillID, oldCardData.Stats.Level, percentOnly: true);
            if (newSkillDisplay != oldSkillDisplay) {
                skillChanged = true;
                break;
            }
        }
        return skillChanged;
    }

    private bool attackHealthChanged(ServiceCardData oldCardData, ServiceCardData newCardData) {
        bool changed = false;

        if (oldCardData.Stats.Attack != newCardData.Stats.Attack) changed = true;
        if (oldCardData.Stats.Health != newCardData.Stats.Health) changed = true;

        return changed;
    }

    /// <summary>
    /// Returns null for an empty queue. Example with 4 slots: 2 queued give slot 1; 6 queued give
    /// the overflow card, or slot 3 when ignoreOverflowCard is set.
    /// </summary>
    private CardViewFull getTopRecycleCard(bool ignoreOverflowCard = false) {
        if (_RecycleCardData.Count == 0) return null;
        CardViewFull recycleOverflowCard = ignoreOverflowCard ? RecycleSlotCards.Last() : RecycleSlotOverflowCard;
        CardViewFull topCard = _RecycleCardData.Count > RecycleSlotCards.Length ? recycleOverflowCard : RecycleSlotCards[Mathf.Min(_RecycleCardData.Count, RecycleSlotCards.Length) - 1];
        return topCard;
    }

    /// <summary>
    /// Returns null when Managers.Deck reports no fusion available. Otherwise it searches a fresh
    /// Managers.Deck inventory rather than the local list, and returns the first valid match, which
    /// may also be null.
    /// </summary>
    private ServiceDeckCardData getFusionCardPair(ServiceDeckCardData cardData) {
        if (!Managers.Deck.IsFusionAvailable(cardData)) return null;
        return Managers.Deck.GetCardsInInventory().Find(x => Managers.Deck.IsValidFusion(x, cardData));
    }

    /// <summary>
    /// Sends a "nav_actions" analytics event with fixed element and origin names. Callers pass
    /// "upgrade" or "exit" as the result.
    /// </summary>
    private void trackNavAction(int cardID, string actionStr) {
        Managers.Analytics.SendBasicEvent("nav_actions", new Dictionary<string, object>() {
            {"nav_element_name", "upgrade"},
            {"sub_nav_element_name", cardID.ToString()},
            {"origin", "home_screen"},
            {"result", actionStr}
        });
    }
}
