/*
 * Builds and runs the home screen. Start subscribes to messenger events, arranges the island
 * buttons by tutorial progress and config flags, preloads reusable popups, loads the configured
 * island art and gives each feature button its locked or unlocked look. When the screen manager
 * reports SCREEN_INITIALIZED, StartRoutine shows the startup reward, news and purchase popups one
 * after another. It then handles screen parameters that request a destination, plays any pending
 * feature-unlock animations and starts a two-second polling loop. setButtonLockedState records
 * each button in _loadedIslands and queues newly reached features in unlockedButtons, and
 * unlockFeatures consumes that queue only after every island has reported. Each navigation method
 * checks the feature's configured level before it changes screen or opens a popup.
 */
using UnityEngine;
using System.Collections;
using LanviMex;
using LanviMex.Data;
using LanviMex.Utils;
using DorvaDex;
using DorvaDex.Data;
using System.Collections.Generic;
using static DorvaDex.AbstractManagers;

// Controls all of the actions available on the home screen.
public class HomeSceneController : MonoBehaviour
{
    /// <summary>
    /// Feature keys. Each one is used for the FeatureLockLevel lookup, for matching
    /// FeatureLevelLocks entries, in the saved "feature_unlocked_&lt;key&gt;" PlayerPrefs flag and
    /// as the unlockedButtons key. Each is also passed to LocalizeUI as the feature name in the
    /// lock message. Changing a value changes which config entry and which saved flag a feature
    /// maps to.
    /// </summary>
    public const string ADVENTURE = "adventure";
    public const string EDIT_DECK = "deck";
    public const string CHALLENGES = "challenges";
    public const string RESEARCH = "research";
    public const string SHOP = "shop";
    public const string ARENA = "arena";
    public const string RUMBLE = "rumbles";
    public const string SIEGE = "siege";
    public const string SWOLE = "swoleclub";
    public const string GUILDS = "guilds";
    public const string COMBO_MASTERY = "combomastery";

    public GameObject UIContainer;
    public GuildButton guildButton;
    public GuildChatButton guildChatButton;
    public GameObject KongButton;
    /// <summary>
    /// Objects whose active state Start sets to "tutorials 1 and 2 both complete", so they stay
    /// hidden during the first-time flow.
    /// </summary>
    public GameObject[] ButtonsToHideDuringFTUE;
    /// <summary>
    /// Scrollable row of islands. Start measures its content before and after buttons are hidden
    /// and shifts the children by half the difference to keep the row centred.
    /// </summary>
    public tk2dUIScrollableArea BackgroundScroller;
    /// <summary>
    /// Moved sideways by OnMenuScroll by a clamped fraction of the scroll position, unless the
    /// screen reports ultra-wide.
    /// </summary>
    public GameObject ScrollBackground;
    public GameObject ResearchButton;
    public GameObject ChallengesButton;
    public GameObject GuildWarButton;
    public GameObject EditDeckButton;
    public GameObject ShopButton;
    public GameObject AdventureButton;
    public GameObject ArenaButton;
    public GameObject GuildSiegeButton;
    public GameObject HeroSquadButton;
    public GameObject GuildIslandButton;
    public GameObject WatchAdsButton;
    public GameObject WatchAdsButtonAlt;
    public GameObject LootBoosterButton;
    public Transform SlidingMenu;
    public GameObject OptionsPopupPrefab;
    public GameObject ItemsPopupPrefab;
    public GameObject EventNewsPopupPrefab;
    public GameObject GuildPopupPrefab;
    public GameObject JoinGuildPopupPrefab;
    public GameObject WatchAdsPopupPrefab;
    public GameObject LootBoosterPopupPrefab;
    public GameObject SaleItemPopupPrefab;
    public GameObject CardpoolPopupPrefab;
    public GameObject ChallengesPopupPrefab;
    public GameObject SlotMachinePopupPrefab;

    public MainMenuCharacter Character1;
    public MainMenuCharacter Character2;

    public AssetPrefab ChallengeIslandOverlay;
    /// <summary>
    /// Indexed by feature in Start: 0 challenges, 1 research, 2 edit deck, 3 adventure, 4 shop, 5
    /// arena, 6 guild war, 7 siege, 8 hero squad, 9 guild island. Its Length is the count
    /// unlockFeatures waits for in _loadedIslands.
    /// </summary>
    public AssetPrefab[] Islands;

    /// <summary>
    /// Decided in Start and consumed at most once by StartRoutine, which resets it after the news
    /// popup closes.
    /// </summary>
    private bool showEventNewsPopup = false;
    /// <summary>
    /// Popups preloaded in Start with DontDestroyOnHide set, so the Show methods reuse one instance
    /// instead of loading a new one each time.
    /// </summary>
    private EventNewsPopup _eventNewsPopup;
    private OptionsPopup _optionsPopup;
    private ItemsPopup _itemsPopup;
    private JoinGuildPopup _joinGuildPopup;
    private GuildPopup _guildPopup;
    private WatchAdsPopup _watchAdsPopup;
    private LootBoosterPopup _lootBoosterPopup;
    private ChallengesPopup _challengesPopup;
    private SlotMachinePopup _slotMachinePopup;
    /// <summary>
    /// Features whose lock level the player has reached but whose unlock has not yet been saved.
    /// setButtonLockedState creates it on first use and fills it; unlockFeatures plays and clears
    /// it. A repeated feature key overwrites its entry rather than adding a second.
    /// </summary>
    private Dictionary<string, GameObject> unlockedButtons;
    /// <summary>
    /// Set by OnPlayerUpdate when unlockedButtons has entries, then polled and cleared by
    /// checkNewFeaturesUnlocked.
    /// </summary>
    private bool newFeaturesUnlocked = false;
    /// <summary>
    /// True while unlockFeatures is iterating unlockedButtons. setButtonLockedState asserts it is
    /// false before writing, because changing a Dictionary during a foreach over its keys throws.
    /// </summary>
    bool _areFeaturesUnlocking = false;
    /// <summary>
    /// Buttons that have had their lock state applied. A HashSet, so repeated calls for the same
    /// button count once. When the guild island is disabled, the regular guild button is added in
    /// its place.
    /// </summary>
    HashSet<GameObject> _loadedIslands = new HashSet<GameObject>();

    /// <summary>
    /// Forwards to the screen manager, so setting it false blocks input for the whole screen, for
    /// example while a mission starts or unlock animations play.
    /// </summary>
    public bool touchEnabled
    {
        get { return Managers.Screen.TouchEnabled; }
        set { Managers.Screen.TouchEnabled = value; }
    }

    private void Start()
    {
        // Every subscription here has a matching removal in OnDestroy. A listener added without
        // its removal would keep the messenger calling into this controller after the scene is
        // gone.
        Messenger.AddListener("SCREEN_INITIALIZED", OnScreenInitialized);
        Messenger.AddListener("SCREEN_LOADED", OnScreenLoaded);
        Messenger.AddListener("BACK_BUTTON_PRESSED", ShowExitPopup);
        Messenger<TutorialAction>.AddListener("TUTORIAL_ACTION", OnTutorialAction);
        Messenger.AddListener("TUTORIAL_DEACTIVATED", EndTutorial);
        Messenger.AddListener("DISPLAY_SHOP", GoToShop);
        Messenger<int, string>.AddListener("DISPLAY_STORE_ITEM", GoToStoreItem);
        Messenger.AddListener("DISPLAY_KONG_PANEL", ShowKongPopup);
        Messenger.AddListener("SHOW_GUILD_POPUP", ShowGuildPopup);
        Messenger.AddListener("SHOW_INVENTORY_POPUP", ShowItemsPopup);
        Messenger<int>.AddListener("SHOW_CHALLENGES", ShowChallengesPopup);
        Messenger.AddListener("GO_TO_GUILD_WAR", GoToGuildWar);
        Messenger.AddListener("GO_TO_GUILD_SIEGE", GoToGuildSiege);
        Messenger.AddListener("PLAYER_DATA_UPDATED", OnPlayerUpdate);

        // The home layout treats tutorials 1 and 2 together as the first-time flow, so both must
        // be complete for the full screen.
        bool tutorialComplete = Managers.Tutorial.IsTutorialComplete(1) && Managers.Tutorial.IsTutorialComplete(2);

        // During the first-time flow the four remaining buttons are pulled toward the centre. Only
        // x changes for research, edit deck and arena; adventure changes x and y; z is kept.
        if (!tutorialComplete)
        {
            // Move buttons towards the center of the screen/
            Vector3 adventurePos = AdventureButton.transform.localPosition;
            adventurePos.x = 0.4f;
            adventurePos.y = 0.4f;
            AdventureButton.transform.localPosition = adventurePos;

            Vector3 researchPos = ResearchButton.transform.localPosition;
            researchPos.x = -2.6f;
            ResearchButton.transform.localPosition = researchPos;

            Vector3 editDeckPos = EditDeckButton.transform.localPosition;
            editDeckPos.x = 3.0f;
            EditDeckButton.transform.localPosition = editDeckPos;

            Vector3 arenaPos = ArenaButton.transform.localPosition;
            arenaPos.x = 4.6f;
            ArenaButton.transform.localPosition = arenaPos;
        }

        // hide buttons we don't want
        foreach (var o in ButtonsToHideDuringFTUE)
        {
            o.SetActive(tutorialComplete);
        }

        UIContainer.SetActive(tutorialComplete);
        // Disabling the scroller stops the player dragging the island row while the tutorial
        // layout is shown.
        BackgroundScroller.enabled = tutorialComplete;

        // mark the first combat tutorial complete after returning home
        if (Managers.Tutorial.IsFirstCombatTutorialComplete() && !Managers.Tutorial.IsTutorialComplete(2))
        {
            Managers.Tutorial.AutoCompleteTutorial(2);
            Managers.Tutorial.EventTriggered("sceneOpen", "HomeScreen");
        }

        // Check for completed IAPs that haven't been consumed
        if (!Managers.Tutorial.IsActive)
            Managers.IAP.CheckAndQueueDeferredPayment();

        KongregateAPI k = KongregateAPI.GetAPI();
        if (k != null && k.IsReady())
        {
            k.Analytics.AddEvent("swrve.game_open");
            k.Mobile.ButtonHide();
        }

        guildButton.SetOnAction(ShowGuildPopup);
        guildButton.SetOnNoGuildAction(ShowJoinGuildPopup);
        guildChatButton.SetOnAction(ShowGuildChatPopup);
        // Measured before islands are hidden or moved, so the recentring step further down can
        // compare the two widths.
        float oldContentWidth = BackgroundScroller.MeasureContentLength();

        bool showGuildIsland = Managers.Player.ConfigData.GuildIslandEnabled;
        // Each button can only stay on if it was already active. Start therefore never shows a
        // button that the tutorial loop above just hid.
        showGuildIsland = showGuildIsland && GuildIslandButton.activeSelf;
        GuildIslandButton.SetActive(showGuildIsland);

        // Guild war is allowed when the player has reached GuildUnlockLevel, or when any
        // FeatureLevelLocks list exists. In that second case the per-feature lock from
        // setButtonLockedState decides how the button looks. The guild island, when shown,
        // replaces both the war and the siege buttons.
        bool showGuildWar = Managers.Player.Level >= Managers.Player.ConfigData.GuildUnlockLevel || Managers.Player.ConfigData.FeatureLevelLocks != null;
        showGuildWar = showGuildWar && !showGuildIsland && GuildWarButton.activeSelf;
        GuildWarButton.SetActive(showGuildWar);

        bool showGuildSiege = Managers.Player.ConfigData.SiegeEnabled && (Managers.Player.Level >= Managers.Player.ConfigData.GuildUnlockLevel || Managers.Player.ConfigData.FeatureLevelLocks != null);
        showGuildSiege = showGuildSiege && !showGuildIsland && GuildSiegeButton.activeSelf;
        GuildSiegeButton.SetActive(showGuildSiege && !showGuildIsland);

        bool showHeroSquad = Managers.Events.CurrentHeroSquadEvent != null && Managers.HeroTraining.IsSquadUnlocked();
        showHeroSquad = showHeroSquad && HeroSquadButton.activeSelf;
        HeroSquadButton.SetActive(showHeroSquad);
        // Without the hero squad button, the siege button is placed at the fixed local position
        // (3.7, -1.5, -0.2).
        if (!showHeroSquad)
        {
            GuildSiegeButton.transform.localPosition = new Vector3(3.7f, -1.5f, -0.2f);
        }
        StartCoroutine(Managers.Assets.PromptAndDownloadBundles());

        // The news popup is a candidate only after the first combat tutorial, when unlocked news
        // events exist, when this is the first screen of the session (no previous screen) and when
        // the events manager allows display.
        showEventNewsPopup = Managers.Tutorial.IsFirstCombatTutorialComplete() && Managers.Events.GetUnlockedNewsEvents().Count > 0 && Managers.Screen.PreviousScreen == TScreen.Null;

        showEventNewsPopup = showEventNewsPopup && Managers.Events.ShouldDisplayEvents();
        // The last display time is stored as a string of seconds. An empty value means it was
        // never shown and counts as 0. long.Parse throws if the stored text is not a number.
        string lastDateShown = PlayerPrefs.GetString("last_event_popup_shown");
        long lastDateShownValue = 0;
        if (lastDateShown != string.Empty)
        {
            lastDateShownValue = long.Parse(lastDateShown);
        }

        // Inside the threshold window, the popup also needs at least one unseen event. Example:
        // last shown at 1000, threshold 3600 and now 2000 gives 4600 > 2000, so an unseen event is
        // required. At 5000 this block is skipped and the earlier decision stands.
        if ((lastDateShownValue + Managers.Player.ConfigData.SpecialEventsPopupThreshold) > GameTime.seconds)
        {
            bool hasUnseenEvent = false;
            List<ServiceEventData> unlockedEvents = Managers.Events.GetUnlockedNewsEvents();
            foreach (ServiceEventData ev in unlockedEvents)
            {
                // An event counts as seen only when its EventSeen_<id> pref is exactly 1.
                if (PlayerPrefs.GetInt("EventSeen_" + ev.EventID) != 1)
                {
                    hasUnseenEvent = true;
                    continue;
                }
            }

            showEventNewsPopup = showEventNewsPopup && hasUnseenEvent;
        }

        // Preload popups
        _eventNewsPopup = Managers.Popup.Load<EventNewsPopup>(EventNewsPopupPrefab).Init();
        // Every hide of the news popup runs CheckIAPs, not only the first.
        _eventNewsPopup.OnHideEvent += a => CheckIAPs();
        _eventNewsPopup.DontDestroyOnHide = true;

        _optionsPopup = Managers.Popup.Load<OptionsPopup>(OptionsPopupPrefab).Init(false);
        _optionsPopup.DontDestroyOnHide = true;

        // -1 is passed again in ShowItemsPopup before each show.
        _itemsPopup = Managers.Popup.Load<ItemsPopup>(ItemsPopupPrefab).Init(-1);
        _itemsPopup.DontDestroyOnHide = true;

        _watchAdsPopup = Managers.Popup.Load<WatchAdsPopup>(WatchAdsPopupPrefab).Init("Home Screen");
        _watchAdsPopup.DontDestroyOnHide = true;

        _lootBoosterPopup = Managers.Popup.Load<LootBoosterPopup>(LootBoosterPopupPrefab).Init("Home Screen");
        _lootBoosterPopup.DontDestroyOnHide = true;

        _challengesPopup = Managers.Popup.Load<ChallengesPopup>(ChallengesPopupPrefab).Init();
        _challengesPopup.DontDestroyOnHide = true;

        _slotMachinePopup = (SlotMachinePopup)Managers.Popup.Load<SlotMachinePopup>(SlotMachinePopupPrefab).Init();
        _slotMachinePopup.DontDestroyOnHide = true;

        // Characters are initialised before the island loads, because the adventure island step
        // reparents them.
        LoadIslandOverlays();
        LoadCharacters();

        // can optimize by setting on the gameObject itself instead of having to find children
        if (Managers.Player.ConfigData.HomeChallengesAsset != null)
        {
            // The same pattern runs for each island. With a configured asset, the lock state is
            // applied in the load callback once the art exists; otherwise it is applied at once to
            // the built-in graphics. Both paths add the button to _loadedIslands, which lets
            // unlockFeatures wait for loads that finish later.
            Islands[0].SetCallback(obj =>
            {
                this.setButtonLockedState(ChallengesButton, CHALLENGES);
            });

            Islands[0].LoadAsset(Managers.Player.ConfigData.HomeChallengesAsset, "Prefabs/", "Prefabs/LoadWheel");
        }
        else
        {
            this.setButtonLockedState(ChallengesButton, CHALLENGES);
        }

        if (Managers.Player.ConfigData.HomeResearchsAsset != null)
        {
            Islands[1].SetCallback(obj =>
            {
                this.setButtonLockedState(ResearchButton, RESEARCH);
            });

            Islands[1].LoadAsset(Managers.Player.ConfigData.HomeResearchsAsset, "Prefabs/", "Prefabs/LoadWheel");
        }
        else
        {
            this.setButtonLockedState(ResearchButton, RESEARCH);
        }


        if (Managers.Player.ConfigData.HomeEditDeckAsset != null)
        {
            Islands[2].SetCallback(obj =>
            {
                this.setButtonLockedState(EditDeckButton, EDIT_DECK);
            });

            Islands[2].LoadAsset(Managers.Player.ConfigData.HomeEditDeckAsset, "Prefabs/", "Prefabs/LoadWheel");
        }
        else
        {
            this.setButtonLockedState(EditDeckButton, EDIT_DECK);
        }


        if (Managers.Player.ConfigData.HomeAdventureAsset != null)
        {
            Islands[3].SetCallback(obj =>
            {
                // The characters are parented to the loaded island's Sprite child so they move and
                // scale with it.
                this.Character1.transform.SetParent(obj.transform.Find("Sprite"));
                this.Character2.transform.SetParent(obj.transform.Find("Sprite"));
                this.setButtonLockedState(AdventureButton, ADVENTURE);
            });

            Islands[3].LoadAsset(Managers.Player.ConfigData.HomeAdventureAsset, "Prefabs/", "Prefabs/LoadWheel");
        }
        else
        {
            // Fallback path through the built-in hierarchy
            // ButtonGraphic/IslandAsset/Island/Sprite. A rename in the prefab makes Find return
            // null here.
            this.Character1.transform.SetParent(this.AdventureButton.transform.Find("ButtonGraphic").Find("IslandAsset").Find("Island").Find("Sprite"));
            this.Character2.transform.SetParent(this.AdventureButton.transform.Find("ButtonGraphic").Find("IslandAsset").Find("Island").Find("Sprite"));
            this.setButtonLockedState(AdventureButton, ADVENTURE);
        }


        if (Managers.Player.ConfigData.HomeShopAsset != null)
        {
            Islands[4].SetCallback(obj =>
            {
                this.setButtonLockedState(ShopButton, SHOP);
            });

            Islands[4].LoadAsset(Managers.Player.ConfigData.HomeShopAsset, "Prefabs/", "Prefabs/LoadWheel");
        }
        else
        {
            this.setButtonLockedState(ShopButton, SHOP);
        }


        if (Managers.Player.ConfigData.HomeArenaAsset != null)
        {
            Islands[5].SetCallback(obj =>
            {
                this.setButtonLockedState(ArenaButton, ARENA);
            });

            Islands[5].LoadAsset(Managers.Player.ConfigData.HomeArenaAsset, "Prefabs/", "Prefabs/LoadWheel");
        }
        else
        {
            this.setButtonLockedState(ArenaButton, ARENA);
        }

        // GuildWar has the guild badges which are different to the default island
        if (Managers.Player.ConfigData.HomeGuildWarAsset != null)
        {
            Islands[6].SetCallback(obj =>
            {
                // The two guild badges are moved off the default graphics onto the loaded island's
                // Sprite, so they stay visible on the replacement art.
                this.GuildWarButton.transform.Find("ButtonGraphic").Find("GuildBadges").Find("Sprite").Find("PlayerGuildBadge").SetParent(obj.transform.Find("Sprite"));
                this.GuildWarButton.transform.Find("ButtonGraphic").Find("GuildBadges").Find("Sprite").Find("OpponentGuildBadge").SetParent(obj.transform.Find("Sprite"));
                this.setButtonLockedState(GuildWarButton, RUMBLE);
            });

            Islands[6].LoadAsset(Managers.Player.ConfigData.HomeGuildWarAsset, "Prefabs/", "Prefabs/LoadWheel");
        }
        else
        {
            this.GuildWarButton.transform.Find("ButtonGraphic").Find("GuildBadges").Find("Sprite").Find("PlayerGuildBadge").SetParent(this.GuildWarButton.transform.Find("ButtonGraphic").Find("IslandAsset").Find("Island").Find("Sprite"));
            this.GuildWarButton.transform.Find("ButtonGraphic").Find("GuildBadges").Find("Sprite").Find("OpponentGuildBadge").SetParent(this.GuildWarButton.transform.Find("ButtonGraphic").Find("IslandAsset").Find("Island").Find("Sprite"));
            this.setButtonLockedState(GuildWarButton, RUMBLE);
        }

        if (Managers.Player.ConfigData.HomeGuildSiegeAsset != null)
        {
            Islands[7].SetCallback(obj =>
            {
                this.setButtonLockedState(GuildSiegeButton, SIEGE);
            });

            Islands[7].LoadAsset(Managers.Player.ConfigData.HomeGuildSiegeAsset, "Prefabs/", "Prefabs/LoadWheel");
        }
        else
        {
            this.setButtonLockedState(GuildSiegeButton, SIEGE);
        }

        if (Managers.Player.ConfigData.HomeHeroSquadAsset != null)
        {
            Islands[8].SetCallback(obj =>
            {
                this.setButtonLockedState(HeroSquadButton, SWOLE);
            });

            Islands[8].LoadAsset(Managers.Player.ConfigData.HomeHeroSquadAsset, "Prefabs/", "Prefabs/LoadWheel");
        }
        else
        {
            this.setButtonLockedState(HeroSquadButton, SWOLE);
        }

        // The guild lock state goes to the guild island when it is enabled and to the regular
        // guild button otherwise. Islands[9] is only loaded in the enabled case.
        if (Managers.Player.ConfigData.GuildIslandEnabled)
        {
            if (Managers.Player.ConfigData.HomeGuildAsset != null)
            {
                Islands[9].SetCallback(obj =>
                {
                    this.setButtonLockedState(GuildIslandButton, GUILDS);
                });

                Islands[9].LoadAsset(Managers.Player.ConfigData.HomeGuildAsset, "Prefabs/", "Prefabs/LoadWheel");
            }
            else
            {
                this.setButtonLockedState(GuildIslandButton, GUILDS);
            }
        }
        else
        {
            this.setButtonLockedState(guildButton.gameObject, GUILDS);
        }

        // scroll the island islands back over to the middle
        float offset = (oldContentWidth - BackgroundScroller.MeasureContentLength()) / 2f;
        foreach (Transform child in BackgroundScroller.contentContainer.transform)
        {
            child.localPosition = child.localPosition + new Vector3(offset, 0f, 0f);
        }

        // The visible width in world units, taken from the camera's left and right edges. Only 85%
        // of it is treated as the scroll view.
        float screenWidth = Camera.main.ScreenToWorldPoint(new Vector3(Camera.main.pixelWidth, 0, 0)).x - Camera.main.ScreenToWorldPoint(new Vector3(0, 0, 0)).x;
        screenWidth = screenWidth * 0.85f; // 85% of the screen width
        BackgroundScroller.VisibleAreaLength = screenWidth;
        BackgroundScroller.ContentLength = BackgroundScroller.MeasureContentLength();

        // When you're on screen on mobile, the island seems to peek onto the screen a little - let's stop this
        if (Mathf.Abs(BackgroundScroller.ContentLength - screenWidth) < 2.5f)
            BackgroundScroller.ContentLength = BackgroundScroller.ContentLength + 2.5f;

        // When the content is wider than the view, the scroller moves right by half the overflow.
        // Example: content 30 and view 20 give 5. Value 0.5 then starts the scroll in the middle.
        float posOffset = (screenWidth > BackgroundScroller.ContentLength ? 0f : (BackgroundScroller.ContentLength - screenWidth) / 2f);
        BackgroundScroller.transform.localPosition = new Vector3(posOffset, 0f, 0f);
        BackgroundScroller.Value = 0.5f;

        // adjust the sliding background to the scroller position
        BackgroundScroller.OnScroll += OnMenuScroll;
        // Called once by hand so the background matches the starting scroll position before any
        // scroll event arrives.
        OnMenuScroll(BackgroundScroller);

        // Exactly one of the two ad buttons is shown, chosen by the AdButtonSizeTest config flag.
        WatchAdsButton.SetActive(!Managers.Player.ConfigData.AdButtonSizeTest);
        WatchAdsButtonAlt.SetActive(Managers.Player.ConfigData.AdButtonSizeTest);

        this.newFeaturesUnlocked = false;
        Managers.Performance.MarkSegmentActive("full_session");
    }

    /// <summary>
    /// Mirrors every subscription made in Start.
    /// </summary>
    private void OnDestroy()
    {
        Messenger.RemoveListener("SCREEN_INITIALIZED", OnScreenInitialized);
        Messenger.RemoveListener("SCREEN_LOADED", OnScreenLoaded);
        Messenger.RemoveListener("BACK_BUTTON_PRESSED", ShowExitPopup);
        Messenger<TutorialAction>.RemoveListener("TUTORIAL_ACTION", OnTutorialAction);
        Messenger.RemoveListener("TUTORIAL_DEACTIVATED", EndTutorial);
        Messenger.RemoveListener("DISPLAY_SHOP", GoToShop);
        Messenger<int, string>.RemoveListener("DISPLAY_STORE_ITEM", GoToStoreItem);
        Messenger.RemoveListener("DISPLAY_KONG_PANEL", ShowKongPopup);
        Messenger.RemoveListener("SHOW_GUILD_POPUP", ShowGuildPopup);
        Messenger.RemoveListener("SHOW_INVENTORY_POPUP", ShowItemsPopup);
        Messenger<int>.RemoveListener("SHOW_CHALLENGES", ShowChallengesPopup);
        Messenger.RemoveListener("GO_TO_GUILD_WAR", GoToGuildWar);
        Messenger.RemoveListener("GO_TO_GUILD_SIEGE", GoToGuildSiege);
        Messenger.RemoveListener("PLAYER_DATA_UPDATED", OnPlayerUpdate);
    }

    private void OnScreenInitialized()
    {
        // Startup popups are driven from SCREEN_INITIALIZED rather than from Start, so they begin
        // only after the screen manager has finished setting up.
        StartCoroutine(StartRoutine());
    }

    private void OnScreenLoaded()
    {
    }

    /// <summary>
    /// Each step yields until its popup flow finishes, so rewards, achievements, login bonus,
    /// milestones and offers appear one at a time in this order.
    /// </summary>
    private IEnumerator StartRoutine()
    {
        yield return StartCoroutine(CheckInitRewards());
        yield return StartCoroutine(CheckOfferwallRewards());

        // check for achievements
        yield return StartCoroutine(Managers.Achievement.ShowCompletedAchievements());

        // CheckCoppa runs only when XP is above 5, because of the && short-circuit. If it returns
        // true, the routine waits for the tutorial it started to end.
        if (Managers.Player.XP > 5 && CheckCoppa())
        {
            while (Managers.Tutorial.IsActive)
                yield return null;
        }

        // Swrve user action for when you complete the first 20 waves
        if (Managers.Tutorial.IsTutorialComplete(50002))
        {
            // The crossPromo1 flag is written on every home entry once tutorial 50002 is complete.
            PlayerPrefs.SetInt("crossPromo1", 1);
            KongregateAPI k = KongregateAPI.GetAPI();
            if (k != null && k.IsReady())
            {
                k.Analytics.AddEvent("swrve.cross_promo1");
            }
        }

        yield return StartCoroutine(Managers.LoginBonus.ShowLoginBonus());
        yield return StartCoroutine(Managers.Events.ShowCompleteMilestoneRewards());
        yield return StartCoroutine(Managers.Events.ShowCompleteEventRewards());
        yield return StartCoroutine(Managers.Deck.ShowLeaderUnlock());
        yield return StartCoroutine(Managers.Events.ShowInAppPurchasePopup());
        yield return StartCoroutine(Managers.Items.ShowRewardChoices());

        // The unconsumed-purchase check runs either from the news popup's hide handler or directly
        // here for players at level 2 or above. It does not run here while the news popup path is
        // taken.
        if (showEventNewsPopup)
        {
            yield return StartCoroutine(ShowEventPopupAndWait());
            showEventNewsPopup = false;
        }
        // check for an iap that happened before first level complete
        else if (Managers.Player.Level >= 2)
            CheckIAPs();

        yield return null;

        // this goes here (after the initial popups) because startup popups are how some tutorials begin
        // display_shop means go to the shop directly instead of the home screen
        if (Managers.Screen.ScreenParams.ContainsKey("DISPLAY_SHOP"))
        {
            GoToShop();
        }

        if (Managers.Screen.ScreenParams.ContainsKey("DISPLAY_KONG_PANEL"))
        {
            ShowKongPopup();
        }

        if (Managers.Screen.ScreenParams.ContainsKey("SHOW_GUILD_POPUP"))
        {
            ShowGuildPopup();
        }

        if (Managers.Screen.ScreenParams.ContainsKey("SHOW_INVENTORY_POPUP"))
        {
            ShowItemsPopup();
        }

        if (Managers.Screen.ScreenParams.ContainsKey("GO_TO_GUILD_WAR"))
        {
            GoToGuildWar();
        }

        // The parameter is tried first as a challenge ID, then as an event ID. A non-numeric value
        // opens the plain challenges list. A number that matches neither opens nothing.
        if (Managers.Screen.ScreenParams.ContainsKey("SHOW_CHALLENGES"))
        {
            int EventID = 0;
            if (int.TryParse(Managers.Screen.ScreenParams["SHOW_CHALLENGES"], out EventID))
            {
                ServiceEventData evd = Managers.Events.GetChallenges().Find(x => x.ChallengeData.ChallengeID == EventID);
                // if the challenge was not found need to attempt to grab the data as if it was the event id instead
                if (evd == null)
                {
                    evd = Managers.Events.GetChallenges().Find(x => x.EventID == EventID);
                }

                if (evd != null)
                {
                    // Burger boss challenge events go to their own screen instead of the info
                    // popup and challenges list.
                    if (Managers.Events.IsBurgerBossChallengeEvent(evd.EventID))
                    {
                        Managers.Screen.NavigateTo(TScreen.BurgerBoss);
                    }
                    else
                    {
                        Managers.Popup.Load<EventInfoPopup>().Init(evd).Show();
                        _challengesPopup.ShowOrQueue();
                    }
                }
            }
            else
            {
                ShowChallengesPopup();
            }
        }
        //display VIPpass popup on return after purchase
        if (Managers.Items.HadVIPPass && !Managers.Items.HasVIPPass)
        {
            ServiceStoreItemData vipStoreItemData = Managers.Store.GetStoreItemByInventoryItemID(Managers.Items.VIP_PASS_ID);
            if (vipStoreItemData != null)
            {
                VIPPassPopup popVIPPass = Managers.Popup.Load<VIPPassPopup>().Init(vipStoreItemData, "home");
                popVIPPass.OnAfterShowEvent += x => Managers.Items.HadVIPPass = false;

                popVIPPass.ShowNext();
            }
            else
            {
                Managers.Store.Refresh();
            }
        }

        // Unlock animations wait until every startup popup and redirect has run. SCENE_READY is
        // broadcast only after they finish and the polling loop has started.
        yield return StartCoroutine(unlockFeatures());

        StopCoroutine(TimerLoop());
        StartCoroutine(TimerLoop());

        Messenger.Broadcast("SCENE_READY");
    }

    // check if we need to redirect to the coppa compliance screen
    bool CheckCoppa()
    {
        return Managers.Tutorial.EventTriggered("coppaComplianceCheck");
    }

    /// <summary>
    /// Shows a one-time reward saved as JSON under init_rewards. The key is deleted before the
    /// popup shows, so the reward appears once even if the popup is interrupted. With no key, done
    /// stays true and the loop exits at once. An empty reward title falls back to "VIP Reward".
    /// </summary>
    IEnumerator CheckInitRewards()
    {
        bool done = true;
        if (PlayerPrefs.HasKey("init_rewards"))
        {
            done = false;
            string data = PlayerPrefs.GetString("init_rewards");

            JSONObject vipObj = new JSONObject(data);
            ServiceRewardData rewardData = new ServiceRewardData(vipObj);
            PlayerPrefs.DeleteKey("init_rewards");

            string title = LocalizationUtil.LocalizeUI("VIP Reward");
            if (rewardData.Title != string.Empty)
            {
                title = LocalizationUtil.LocalizeUI(rewardData.Title);
            }

            RewardPopup vipRewardPopup = Managers.Popup.Load<RewardPopup>().Init(rewardData, null, true, "UI/cardbabies_crate_open", title, true, true);
            vipRewardPopup.OnHideEvent += x => done = true;
            vipRewardPopup.ShowOrQueue();
        }

        while (!done)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Same flow as CheckInitRewards, but the saved value is an integer amount of hard currency,
    /// placed in an otherwise empty reward.
    /// </summary>
    IEnumerator CheckOfferwallRewards()
    {
        bool done = true;
        if (PlayerPrefs.HasKey("offerwall_rewards"))
        {
            done = false;
            ServiceRewardData rewardData = new ServiceRewardData();
            rewardData.HardCurrency += PlayerPrefs.GetInt("offerwall_rewards");
            PlayerPrefs.DeleteKey("offerwall_rewards");

            RewardPopup offerRewardPopup = Managers.Popup.Load<RewardPopup>().Init(rewardData, null, true, "UI/cardbabies_crate_open", LocalizationUtil.LocalizeUI("Offerwall Reward"), true, true);
            offerRewardPopup.OnHideEvent += x => done = true;
            offerRewardPopup.ShowOrQueue();
        }

        while (!done)
        {
            yield return null;
        }
    }

    void CheckIAPs()
    {
        Managers.IAP.CheckUnconsumedPurchases();
    }

    /// <summary>
    /// Makes up to 50 random picks from the configured pairs. A pair is accepted when each bundle
    /// ID is 0 or below or already cached. The first acceptable pick initialises both characters;
    /// if none is found in 50 tries, the characters are left as they were.
    /// </summary>
    void LoadCharacters()
    {
        List<ServiceMenuCharacterData> characters = Managers.Player.ConfigData.MenuCharacters;

        for (int i = 0; i < 50; i++)
        {
            int index = UnityEngine.Random.Range(0, characters.Count);

            if (characters[index].Character1_BundleID > 0 && !Managers.Assets.IsBundleCached(characters[index].Character1_BundleID))
                continue;

            if (characters[index].Character2_BundleID > 0 && !Managers.Assets.IsBundleCached(characters[index].Character2_BundleID))
                continue;

            Debug.Log("Menu characters: " + characters[index].Character1 + ", " + characters[index].Character2);
            Character1.Init(characters[index].Character1, characters[index].Character1_BundleID, false);
            Character2.Init(characters[index].Character2, characters[index].Character2_BundleID, true);

            break;
        }
    }

    /// <summary>
    /// The challenge overlay is loaded from config, or hidden when no asset is set.
    /// </summary>
    void LoadIslandOverlays()
    {
        if (Managers.Player.ConfigData.ChallengeOverlayAsset != null)
        {
            ChallengeIslandOverlay.LoadAsset(Managers.Player.ConfigData.ChallengeOverlayAsset, "Prefabs/", "Prefabs/LoadWheel");
        }
        else
        {
            ChallengeIslandOverlay.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Maps tutorial actions to screen actions. showQuestsPrompt is accepted but does nothing. The
    /// guild tab actions expect ShowJoinGuildPopup to have created _joinGuildPopup already, and
    /// select tabs 2 and 0.
    /// </summary>
    void OnTutorialAction(TutorialAction action)
    {
        switch (action.Name)
        {
            case "showCoppaCompliance":
                ShowCOPPACompliancePopup();
                break;
            case "openShop":
                GoToShop();
                break;
            case "showQuestsPrompt":
                break;
            case "openQuests":
                this.ShowQuestsPopup();
                break;
            case "showGuildPopup":
                ShowGuildPopup();
                break;
            case "showGuildPerksTab":
                this._joinGuildPopup.Tabs.SelectedIndex = 2;
                break;
            case "showJoinGuildTab":
                this._joinGuildPopup.Tabs.SelectedIndex = 0;
                break;
        }
    }

    /// <summary>
    /// When the tutorial ends with the join-guild popup open, its OnAfterShow runs again.
    /// </summary>
    void EndTutorial()
    {
        if (_joinGuildPopup != null && _joinGuildPopup.IsVisible)
            _joinGuildPopup.OnAfterShow();
    }

    /// <summary>
    /// While tutorial missions are active, the current tutorial mission starts directly with input
    /// disabled. Success goes to combat. Failure restores input and offers an Invalid Deck popup
    /// whose action registers a hide handler, so the move to the edit-deck screen happens when that
    /// popup closes.
    /// </summary>
    public void OnAdventureClick()
    {
        TrackFirstClick("pve_screen");

        if (Managers.Mission.TutorialMissionsActive)
        {
            touchEnabled = false;

            LoadingPopup loading = Managers.Popup.Loading(LocalizationUtil.LocalizeUI("Loading...", "Loading..."));
            Managers.Mission.StartMission(Managers.Mission.CurrentTutorialMissionID, x =>
            {
                loading.Hide();

                if (x.Response.Result)
                {
                    Managers.Screen.NavigateTo(TScreen.Combat);
                }
                else
                {
                    touchEnabled = true;

                    CallToActionPopup popup = Managers.Popup.Load<CallToActionPopup>();
                    popup.Init(LocalizationUtil.LocalizeUI("Invalid Deck"), LocalizationUtil.LocalizeUI("Your active deck is not valid."), LocalizationUtil.LocalizeUI("Edit Deck"), "icon_pack1");
                    popup.setOnAction(y =>
                    {
                        popup.OnHideEvent += (a) =>
                        {
                            Managers.Screen.NavigateTo(TScreen.EditDeck);
                        };
                    });
                    popup.Show();
                }
            });
        }
        else
        {
            GoToMap();
        }
    }

    /// <summary>
    /// Fills the localized template: {x} becomes the lock level and {y} the localized feature key.
    /// The message stays for 4 seconds.
    /// </summary>
    public void DisplayFeatureLockedMessage(string feature, int lockLevel)
    {
        string message = LocalizationUtil.LocalizeMessage("Complete Quests to reach Level {x} and unlock the {y} Mode.", "Feature Locked Message");
        message = message.Replace("{x}", lockLevel.ToString());
        string featureName = LocalizationUtil.LocalizeUI(feature);
        message = message.Replace("{y}", featureName);

        Managers.Popup.Message(message, null, null, 4f);
    }

    public void GoToMap()
    {
        // A feature is blocked only when its lock level is above the player's level. Example: lock
        // 5 blocks a level 4 player but lets a level 5 player through.
        int reqLevel = Managers.Player.ConfigData.FeatureLockLevel(ADVENTURE);
        if (reqLevel > Managers.Player.Level)
        {
            DisplayFeatureLockedMessage(ADVENTURE, reqLevel);
            return;
        }

        Managers.Screen.NavigateTo(TScreen.Map);
    }

    public void GoToEditDeck()
    {
        int reqLevel = Managers.Player.ConfigData.FeatureLockLevel(EDIT_DECK);
        if (reqLevel > Managers.Player.Level)
        {
            DisplayFeatureLockedMessage(EDIT_DECK, reqLevel);
            return;
        }

        // Edit deck also needs tutorial 10001 complete, checked after the level lock.
        if (!Managers.Tutorial.IsTutorialComplete(10001))
        {
            Managers.Popup.Message(LocalizationUtil.LocalizeMessage("Beat Tina in Adventure mode to unlock this feature.", "Beat Tina in Adventure mode"));
            return;
        }

        TrackFirstClick("edit_deck");
        Managers.Screen.NavigateTo(TScreen.EditDeck);
    }

    public void GoToPvP()
    {
        int reqLevel = Managers.Player.ConfigData.FeatureLockLevel(ARENA);
        if (reqLevel > Managers.Player.Level)
        {
            DisplayFeatureLockedMessage(ARENA, reqLevel);
            return;
        }

        TrackFirstClick("pvp_screen");
        Managers.Screen.NavigateTo(TScreen.PvP);
    }

    public void GoToShop()
    {
        int reqLevel = Managers.Player.ConfigData.FeatureLockLevel(SHOP);
        if (reqLevel > Managers.Player.Level)
        {
            DisplayFeatureLockedMessage(SHOP, reqLevel);
            return;
        }

        TrackFirstClick(SHOP);
        Managers.Screen.NavigateTo(TScreen.Shop);
    }

    /// <summary>
    /// Picks a popup by the first matching item type: card gacha, reward list, hero XP, step box,
    /// then a plain sale item. An item with several flags gets only the first match.
    /// </summary>
    public void GoToStoreItem(int storeItemID, string origin)
    {
        ServiceStoreItemData item = Managers.Store.GetStoreItemByID(storeItemID);
        if (item.IsCardGacha)
        {
            CardpoolPopup cardpoolPopup = Managers.Popup.Load<CardpoolPopup>(CardpoolPopupPrefab).Init(item, origin);
            cardpoolPopup.Show();
        }
        else if (item.DisplayRewardList)
        {
            SaleBundleListPopup saleListPopup = Managers.Popup.Load<SaleBundleListPopup>().Init(item, origin);
            saleListPopup.Show();
        }
        else if (item.HeroXPID > 0)
        {
            LeaderSalePopup lsp = Managers.Popup.Load<LeaderSalePopup>().Init(new ServiceCardData(item.HeroXPID, 10), item);
            // Buying from the leader sale popup hides it first, then buys with the origin passed
            // in.
            lsp.OnBuyClick = (x) => { lsp.Hide(); Managers.Store.BuyItem(item, origin); };
            lsp.Show();
        }
        else if (item.StepBoxId > 0)
        {
            StepBoxPopup sbp = Managers.Popup.Load<StepBoxPopup>().Init(item);
            sbp.Show();
        }
        else
        {
            SaleItemPopup sip = Managers.Popup.Load<SaleItemPopup>(SaleItemPopupPrefab).Init(item, origin);
            sip.Show();
        }
    }

    public void GoToResearch()
    {
        int reqLevel = Managers.Player.ConfigData.FeatureLockLevel(RESEARCH);
        if (reqLevel > Managers.Player.Level)
        {
            DisplayFeatureLockedMessage(RESEARCH, reqLevel);
            return;
        }

        TrackFirstClick(RESEARCH);
        Managers.Screen.NavigateTo(TScreen.Research);
    }

    /// <summary>
    /// Checks run in order: level lock, siege enabled (a silent return), an active siege event,
    /// guild membership, then member count when a siege status is known.
    /// </summary>
    public void GoToGuildSiege()
    {
        int reqLevel = Managers.Player.ConfigData.FeatureLockLevel(SIEGE);
        if (reqLevel > Managers.Player.Level)
        {
            DisplayFeatureLockedMessage(SIEGE, reqLevel);
            return;
        }

        if (!Managers.Player.ConfigData.SiegeEnabled)
            return;

        if (Managers.GuildSiege.SiegeEvent == null)
        {
            Managers.Popup.Message(LocalizationUtil.LocalizeMessage("Check back later for a new Siege event!", "No Siege Event Message"));
            return;
        }

        if (Managers.Guild.Guild == null)
        {
            Managers.Popup.Message(LocalizationUtil.LocalizeMessage("Join a Guild to Participate in Sieges", "Siege Requirement"), null, a =>
            {
                ShowJoinGuildPopup();
            });

            return;
        }

        if (Managers.GuildSiege.SiegeStatus != null)
        {
            if (Managers.Guild.Guild.MemberCount < Managers.GuildSiege.SiegeStatus.MinimumMemberReq)
            {
                string message = LocalizationUtil.LocalizeMessage("Your Guild must have at least {x} members to participate!", "Rumble Guild Size Message");
                message = message.Replace("{x}", Managers.GuildSiege.SiegeStatus.MinimumMemberReq.ToString());

                Managers.Popup.Message(message);
                return;
            }
        }

        Managers.Screen.NavigateTo(TScreen.GuildSiege);
    }

    public void GoToGuildWar()
    {
        int reqLevel = Managers.Player.ConfigData.FeatureLockLevel(RUMBLE);
        if (reqLevel > Managers.Player.Level)
        {
            DisplayFeatureLockedMessage(RUMBLE, reqLevel);
            return;
        }

        if (!Managers.Guild.PlayerHasGuild)
        {
            Managers.Popup.Message(LocalizationUtil.LocalizeMessage("Join a Guild to participate in Rumbles!", "Join Guild to Rumble Message"), null, a =>
            {
                ShowJoinGuildPopup();
            });

            return;
        }

        var guildWarData = Managers.GuildWar.CurrentGuildWar;
        // With no current guild war the minimum is 0, so any guild passes the size check.
        int minimumGuildSize = guildWarData == null ? 0 : Managers.GuildWar.CurrentGuildWar.GuildWarData.MinimumGuildSizeReq;

        if (Managers.Guild.Guild.MemberCount < minimumGuildSize)
        {
            string message = LocalizationUtil.LocalizeMessage("Your Guild must have at least {x} members to participate!", "Rumble Guild Size Message");
            message = message.Replace("{x}", Managers.GuildWar.CurrentGuildWar.GuildWarData.MinimumGuildSizeReq.ToString());

            Managers.Popup.Message(message);
            return;
        }

        Managers.Screen.NavigateTo(TScreen.GuildWar);
    }

    public void GoToHeroSquad()
    {
        int reqLevel = Managers.Player.ConfigData.FeatureLockLevel(SWOLE);
        if (reqLevel > Managers.Player.Level)
        {
            DisplayFeatureLockedMessage(SWOLE, reqLevel);
            return;
        }

        Managers.Screen.NavigateTo(TScreen.HeroSquad);
    }

    public void ShowDailyRewardsPopup()
    {
        DailyRewardsPopup dailyRewardsPopup = Managers.Popup.Load<DailyRewardsPopup>().Init(0, 0);
        dailyRewardsPopup.Show();
    }

    public void ShowChallengesPopup()
    {
        // An event ID of 0 skips the event info popup and only opens the challenges list.
        ShowChallengesPopup(0);
    }

    public void ShowChallengesPopup(int eventId)
    {
        int reqLevel = Managers.Player.ConfigData.FeatureLockLevel(CHALLENGES);
        if (reqLevel > Managers.Player.Level)
        {
            DisplayFeatureLockedMessage(CHALLENGES, reqLevel);
            return;
        }

        if (eventId > 0)
        {
            Managers.Popup.Load<EventInfoPopup>().Init(Managers.Events.GetEvent(eventId)).Show();
        }

        _challengesPopup.ShowOrQueue();
    }

    public void ShowOptionsPopup()
    {
        TrackFirstClick("options");
        _optionsPopup.Show();
    }

    public void ShowQuestsPopup()
    {
        TrackFirstClick("quest");
        Managers.Achievement.ShowQuestsPopup(0);
    }

    public void ShowMailboxPopup()
    {
        Managers.Popup.Load<MailboxPopup>().Init().Show();
    }

    public void ShowItemsPopup()
    {
        _itemsPopup.Init(-1);
        _itemsPopup.Show();
    }

    /// <summary>
    /// Shows or queues the news popup and yields until a hide handler clears the wait flag, then
    /// one more frame. The handler runs CheckIAPs and adds another handler that runs it on later
    /// hides.
    /// </summary>
    public IEnumerator ShowEventPopupAndWait()
    {
        bool wait = true;
        _eventNewsPopup.OnHideEvent += x =>
        {
            wait = false;

            _eventNewsPopup.OnHideEvent += y => CheckIAPs();
            CheckIAPs();
        };
        _eventNewsPopup.ShowOrQueue();

        while (wait)
            yield return null;

        yield return null;
    }

    public void ShowEventPopup()
    {
        _eventNewsPopup.Show();
        // Marks the current events as displayed when the popup is opened on demand.
        Managers.Events.SetDisplayedEvents();
    }

    /// <summary>
    /// A player without a guild is sent to the join popup instead. The guild popup is created on
    /// first use and kept for later shows.
    /// </summary>
    public void ShowGuildPopup()
    {
        int reqLevel = Managers.Player.ConfigData.FeatureLockLevel(GUILDS);
        if (reqLevel > Managers.Player.Level)
        {
            DisplayFeatureLockedMessage(GUILDS, reqLevel);
            return;
        }

        if (!Managers.Tutorial.IsActive)
            CheckCoppa();

        TrackFirstClick("guild");
        if (!Managers.Guild.PlayerHasGuild)
        {
            ShowJoinGuildPopup();
            return;
        }

        if (_guildPopup == null)
        {
            _guildPopup = Managers.Popup.Load<GuildPopup>(GuildPopupPrefab).Init();
            _guildPopup.DontDestroyOnHide = true;
        }

        _guildPopup.Show();
    }

    public void ShowJoinGuildPopup()
    {
        int reqLevel = Managers.Player.ConfigData.FeatureLockLevel(GUILDS);
        if (reqLevel > Managers.Player.Level)
        {
            DisplayFeatureLockedMessage(GUILDS, reqLevel);
            return;
        }

        if (!Managers.Tutorial.IsActive)
            CheckCoppa();

        // Created on first use. After a successful join it opens the guild popup, records the
        // achievement and clears DontDestroyOnHide.
        if (_joinGuildPopup == null)
        {
            _joinGuildPopup = Managers.Popup.Load<JoinGuildPopup>(JoinGuildPopupPrefab);
            _joinGuildPopup.Init();
            _joinGuildPopup.setOnJoinAction(() =>
            {
                ShowGuildPopup();
                Managers.Achievement.recordGuildJoined();
                _joinGuildPopup.DontDestroyOnHide = false;
            });
            // hook into the on show function
            _joinGuildPopup.OnAfterShowEvent += a => Managers.Tutorial.EventTriggered("guildPopupOpened");

            _joinGuildPopup.DontDestroyOnHide = true;
        }

        _joinGuildPopup.Show();
    }

    public void ShowGuildChatPopup()
    {
        KongregateAPI k = KongregateAPI.GetAPI();
        if (k != null && k.IsReady())
        {
            k.Mobile.OpenKongregateWindow("guild_chat");
        }
    }

    public void ShowKongPopup()
    {
        StartCoroutine(KongPopupRoutine());
    }

    IEnumerator KongPopupRoutine()
    {
        CheckCoppa();

        // Waits while a tutorial is running, but only once tutorial 2 is complete. During the
        // first-time tutorials it goes on at once.
        while (Managers.Tutorial.IsActive && Managers.Tutorial.IsTutorialComplete(2))
        {
            yield return null;
        }

        TrackFirstClick("kong_panel");

        // Testing
        if (Managers.Analytics.PlayerAge == 0)
        {
            ShowCOPPACompliancePopup();
            yield break;
        }

        Debug.Log("KONG TOUCH");
        KongregateAPI k = KongregateAPI.GetAPI();
        if (k != null && k.IsReady())
        {
            k.Mobile.OpenKongregateWindow();
        }
    }

    /// <summary>
    /// During a tutorial, hiding this popup fires coppaComplianceComplete. If tutorial 2 is still
    /// open, the tutorial container is disabled while the popup shows and re-enabled on hide.
    /// </summary>
    public void ShowCOPPACompliancePopup()
    {
        COPPACompliancePopup cp = Managers.Popup.Load<COPPACompliancePopup>().Init("game_load");
        if (Managers.Tutorial.IsActive)
        {
            cp.OnHideEvent += a => Managers.Tutorial.EventTriggered("coppaComplianceComplete");
            if (!Managers.Tutorial.IsTutorialComplete(2))
            {
                Managers.Tutorial.DisableContainer();
                cp.OnHideEvent += a => Managers.Tutorial.EnabledContainer();
            }
        }
        cp.Show();
    }

    public void ShowWatchAdsPopup()
    {
        _watchAdsPopup.Show();
    }

    public void ShowLootBoosterPopup()
    {
        _lootBoosterPopup.Show();
    }

    public void ShowSlotMachinePopup()
    {
        _slotMachinePopup.Show();
    }

    public void ShowComingSoonPopup()
    {
        var title = LocalizationUtil.getLocalizedString("Messages/Coming Soon!");
        var message = LocalizationUtil.getLocalizedString("Messages/Coming Soon Message");
        var cta = LocalizationUtil.getLocalizedString("UI Text/OK");

        CallToActionPopup ctap = Managers.Popup.Load<CallToActionPopup>().Init(title, message, cta);
        ctap.Show();
    }

    public void ShowExitPopup()
    {
        var title = LocalizationUtil.getLocalizedString("Messages/Quit Game?");
        var message = LocalizationUtil.getLocalizedString("Messages/Quit Game Message");
        var cta = LocalizationUtil.getLocalizedString("Messages/Quit Game CTA");

        CallToActionPopup ctap = Managers.Popup.Load<CallToActionPopup>();
        ctap.Init(title, message, cta);
        // Confirming quits the application.
        ctap.setOnAction(x => Application.Quit());

        ctap.Show();
    }

    /// <summary>
    /// A reward-list item gets the bundle list popup; anything else gets the single-item popup.
    /// Both use the origin "home_screen".
    /// </summary>
    void showSaleItem(ServiceStoreItemData item)
    {
        if (item.DisplayRewardList)
        {
            SaleBundleListPopup saleListPopup = Managers.Popup.Load<SaleBundleListPopup>().Init(item, "home_screen");
            saleListPopup.Show();
        }
        else
        {
            SaleItemPopup sip = Managers.Popup.Load<SaleItemPopup>().Init(item, "home_screen");
            sip.Show();
        }
    }

    /// <summary>
    /// Sends one navigation analytics event per device, remembered in the tutorial_click pref.
    /// Calls made during a tutorial, or with TutorialSetting 1, return before setting the flag, so
    /// a later click can still be the one recorded.
    /// </summary>
    protected void TrackFirstClick(string clickTarget)
    {
        bool hasClicked = PlayerPrefs.GetInt("tutorial_click", 0) == 1;

        if (hasClicked || Managers.Tutorial.IsActive || Managers.Player.TutorialSetting == 1)
        {
            return;
        }

        PlayerPrefs.SetInt("tutorial_click", 1);

        Managers.Analytics.SendBasicEvent("nav_actions",
            new Dictionary<string, object>() { { "nav_element_name", clickTarget }, { "origin", "tutorial_end" }, { "result", "navigation" } });
    }

    private void OnMenuScroll(tk2dUIScrollableArea scroll)
    {
        // Example: content 30, view 18 and container x -3 give 12 / 6 + (-3) / 3 = 1, inside the
        // ±1.5 clamp. When the view is wider than the content, half the gap is used instead, so
        // view 20 and content 16 give 2.
        float offset = Mathf.Clamp((scroll.ContentLength - scroll.VisibleAreaLength) / 6f + scroll.contentContainer.transform.localPosition.x / 3f, -1.5f, 1.5f);
        if (scroll.VisibleAreaLength > BackgroundScroller.ContentLength)
            offset = Mathf.Max(0f, (scroll.VisibleAreaLength - BackgroundScroller.ContentLength) / 2f);

        if (!Managers.Screen.IsUltraWide)
            ScrollBackground.transform.localPosition = new Vector3(offset, 0f, 0f);
    }

    /// <summary>
    /// When FeatureLevelLocks is null, only the button is recorded and its look is left unchanged.
    /// A feature with no lock entry or level 0 is displayed unlocked. Otherwise: lock 10 at player
    /// level 8 is greyed and not queued; at level 10 with no saved flag it is greyed and queued for
    /// the unlock animation; at level 10 with the flag saved it is shown white.
    /// </summary>
    void setButtonLockedState(GameObject button, string feature)
    {
        _loadedIslands.Add(button);

        if (Managers.Player.ConfigData.FeatureLevelLocks == null)
            return;

        ServiceFeatureLevelLockingData featureLock = Managers.Player.ConfigData.FeatureLevelLocks.Find(x => x.Feature == feature);
        bool featureUnlocked = PlayerPrefs.GetInt("feature_unlocked_" + feature, 0) > 0;
        bool display = featureLock == null || featureLock.Level == 0;
        bool showUnlock = !display && featureLock.Level > Managers.Player.Level;

        if (showUnlock || (!display && !featureUnlocked))
        {
            // The regular guild button uses UpState and DownState trees, each with a LockContainer
            // and including sliced sprites. Islands use ButtonGraphic/IslandAsset with a single
            // LockContainer.
            if(feature == GUILDS && !Managers.Player.ConfigData.GuildIslandEnabled)
            {
                foreach(var s in button.GetComponentsInChildren<tk2dSprite>(true))
                {
                    s.color = new Color(.25f, .25f, .25f);
                }
                foreach(var s in button.GetComponentsInChildren<tk2dSlicedSprite>(true))
                {
                    s.color = new Color(.25f, .25f, .25f);
                }
                button.transform.Find("UpState").Find("LockContainer").gameObject.SetActive(true);
                button.transform.Find("DownState").Find("LockContainer").gameObject.SetActive(true);
            }
            else
            {
                foreach (var s in button.transform.Find("ButtonGraphic").Find("IslandAsset").GetComponentsInChildren<tk2dSprite>(true))
                {
                    s.color = new Color(.25f, .25f, .25f);
                }
                button.transform.Find("ButtonGraphic").Find("LockContainer").gameObject.SetActive(true);
            }

            // featureLock is non-null here because this branch requires display to be false. Only
            // features the player has reached are queued; those still above the player's level
            // just stay grey.
            if (featureLock.Level <= Managers.Player.Level)
            {
                MilaNex.Assert(!_areFeaturesUnlocking, "Unlocking feature {0} while unlockFeatures() is running", feature);

                if (unlockedButtons == null)
                {
                    unlockedButtons = new Dictionary<string, GameObject>();
                }
                unlockedButtons[feature] = button;
            }
        }
        else
        {
            if (feature == GUILDS && !Managers.Player.ConfigData.GuildIslandEnabled)
            {
                foreach (var s in button.GetComponentsInChildren<tk2dSprite>(true))
                {
                    s.color = Color.white;
                }
                foreach (var s in button.GetComponentsInChildren<tk2dSlicedSprite>(true))
                {
                    s.color = Color.white;
                }
                button.transform.Find("UpState").Find("LockContainer").gameObject.SetActive(false);
                button.transform.Find("DownState").Find("LockContainer").gameObject.SetActive(false);
            }
            else
            {
                foreach (var s in button.transform.Find("ButtonGraphic").Find("IslandAsset").GetComponentsInChildren<tk2dSprite>())
                {
                    s.color = Color.white;
                }
                button.transform.Find("ButtonGraphic").Find("LockContainer").gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Saves the unlocked flag first, so a later setButtonLockedState shows the button as open even
    /// if the animation is cut short. It then plays the Unlock animator state, waits 1.5 seconds
    /// and hides the lock. Island sprites tween to white over 0.6 seconds rather than switching at
    /// once.
    /// </summary>
    IEnumerator showButtonUnlock(GameObject button, string feature)
    {
        PlayerPrefs.SetInt("feature_unlocked_" + feature, 1);
        if (feature == GUILDS && !Managers.Player.ConfigData.GuildIslandEnabled)
        {
            foreach (var s in button.GetComponentsInChildren<tk2dSprite>(true))
            {
                s.color = Color.white;
            }
            foreach (var s in button.GetComponentsInChildren<tk2dSlicedSprite>(true))
            {
                s.color = Color.white;
            }
            button.transform.Find("UpState").Find("LockContainer").Find("FeatureLock").GetComponent<Animator>().Play("Unlock");
            yield return new WaitForSeconds(1.5f);
            button.transform.Find("UpState").Find("LockContainer").gameObject.SetActive(false);
            button.transform.Find("DownState").Find("LockContainer").gameObject.SetActive(false);
        }
        else
        {
            foreach (var s in button.transform.Find("ButtonGraphic").Find("IslandAsset").GetComponentsInChildren<tk2dSprite>(true))
            {
                GoTween tween = new GoTween(s, 0.6f, new GoTweenConfig().colorProp("color", Color.white));
                Go.addTween(tween);
            }
            button.transform.Find("ButtonGraphic").Find("LockContainer").Find("FeatureLock").GetComponent<Animator>().Play("Unlock");
            yield return new WaitForSeconds(1.5f);
            button.transform.Find("ButtonGraphic").Find("LockContainer").gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Re-evaluates every feature button whenever player data changes. Any queued unlock raises
    /// newFeaturesUnlocked, which TimerLoop picks up on its next tick.
    /// </summary>
    void OnPlayerUpdate()
    {
        setButtonLockedState(ChallengesButton, CHALLENGES);
        setButtonLockedState(ResearchButton, RESEARCH);
        setButtonLockedState(EditDeckButton, EDIT_DECK);
        setButtonLockedState(AdventureButton, ADVENTURE);
        setButtonLockedState(ShopButton, SHOP);
        setButtonLockedState(ArenaButton, ARENA);
        setButtonLockedState(GuildWarButton, RUMBLE);
        setButtonLockedState(GuildSiegeButton, SIEGE);
        setButtonLockedState(HeroSquadButton, SWOLE);
        if (Managers.Player.ConfigData.GuildIslandEnabled)
        {
            setButtonLockedState(GuildIslandButton.gameObject, GUILDS);
        }
        else
        {
            setButtonLockedState(guildButton.gameObject, GUILDS);
        }

        if (unlockedButtons != null && unlockedButtons.Keys.Count > 0)
            newFeaturesUnlocked = true;
    }

    /// <summary>
    /// Unlocks are put off while a tutorial runs or any popup is open. The flag is cleared before
    /// the coroutine starts, so one raise of the flag leads to at most one run.
    /// </summary>
    void checkNewFeaturesUnlocked()
    {
        if (Managers.Tutorial.IsActive)
            return;

        if (Managers.Popup.popupIsOpen)
            return;

        if (newFeaturesUnlocked)
        {
            this.newFeaturesUnlocked = false;
            StartCoroutine(unlockFeatures());
        }
    }

    /// <summary>
    /// Input is disabled for the whole loop, and the unlocks start 0.5 seconds apart while each
    /// animation runs on its own. Example: three features start at 0.5, 1.0 and 1.5 seconds, and
    /// the last finishes about 1.5 seconds later. An unlocked guild island also triggers the guild
    /// tutorial one second after the loop.
    /// </summary>
    IEnumerator unlockFeatures()
    {
        MilaNex.Assert(!_areFeaturesUnlocking, "Started unlockFeatures() while it was already running, that's a no-no!");

        while (_loadedIslands.Count < Islands.Length)
        {
            // Necessary because these scripts are toggled on and off so they may get missed by the loading counter.
            yield return null;
        }

        bool guildUnlocked = false;
        if (unlockedButtons != null)
        {
            touchEnabled = false;
            _areFeaturesUnlocking = true;
            foreach (string feature in unlockedButtons.Keys)
            {
                if (feature == GUILDS)
                {
                    guildUnlocked = true;
                }
                yield return new WaitForSeconds(0.5f);
                StartCoroutine(showButtonUnlock(unlockedButtons[feature], feature));
            }
            _areFeaturesUnlocking = false;
            touchEnabled = true;
            unlockedButtons.Clear();
        }

        if (guildUnlocked && Managers.Player.ConfigData.GuildIslandEnabled)
        {
            yield return new WaitForSeconds(1f);
            Managers.Tutorial.EventTriggered("triggerGuildTutorial");
        }

        yield return null;
    }

    /// <summary>
    /// Runs for as long as this component lives, checking for pending unlocks every 2 seconds.
    /// </summary>
    IEnumerator TimerLoop()
    {
        while (true)
        {
            checkNewFeaturesUnlocked();
            yield return new WaitForSeconds(2f);
        }

    }
}
