/*
 * Runs the PvP arena screen, from showing the current opponent to starting a battle. Awake asks
 * for an opponent, preloads popups that are reused and subscribes to messenger events. Start lays
 * out the screen for platinum or normal rank and starts a countdown for the event that ticks once
 * a second. When the screen is initialized, StartRoutine plays the opening sequence, shows at most
 * one prompt popup and broadcasts SCENE_READY. Fight and practice play the VS animation while the
 * server request runs: ShowVS goes to combat only after a success callback sets
 * _isNavigatingToCombat, and HideVS reverses the layout on failure. Win-streak display is rebuilt
 * by RefreshWinStreak from the arena manager and a saved count, and touch input is switched off
 * around animations and requests.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DorvaDex;
using LanviMex.Data;
using LanviMex.Utils;
using TMPro;

public class PvPSceneController : MonoBehaviour
{
    /// <summary>
    /// Scaled to 0.8 when off screen, to 1 after the transition in, and toward 1.2 during the VS
    /// animation.
    /// </summary>
    public Transform Background;
    public Animator IslandAnimator;
    /// <summary>
    /// Start moves it 6 units down; StartRoutine slides it back, and ShowVS and
    /// TransitionOutAnimation push it off again.
    /// </summary>
    public Transform OpponentPanel;
    public Transform TopLeftUI;
    public Transform TopCenterUI;
    public Transform TopRightUI;
    public Transform BottomLeftUI;
    public Transform VSPanel;
    public TextMeshPro OpponentNameText;
    public TextMeshPro CoinRewardText;
    public TextMeshPro BattlePointsRewardText;
    public GameObject BattlePointsReward;
    public GameObject ItemReward;
    public AssetPrefab ItemRewardAsset;
    public tk2dSprite TokenRewardSprite;

    public LeaderIsland OppIsland;
    public PvPXPProgressBar PvPProgressBar;

    public GameObject EventButton;
    public TextMeshPro EventTimeRemainingText;

    public EventPointsDisplay EventPoints;
    public EventRankDisplay EventRank;
    public SpriteRenderer EventBanner;
    public GameObject WatchAdButton;
    public GameObject LootBoosterButton;

    public tk2dSprite PlayerFightPose;
    public GameObject PlayerSpeechBubble;
    public TextMeshPro PlayerSpeechText;

    public tk2dSprite OpponentFightPose;
    public GameObject OpponentSpeechBubble;
    public TextMeshPro OpponentSpeechText;

    public GameObject RewardPanel;
    public GameObject PracticeButton;
    public Transform PlatinumSky;
    public Transform PlatinumClouds;
    public Transform NormalClouds;
    public GameObject AutoBattleButton;
    /// <summary>
    /// Tinted red in ShowVS, then restored in HideVS to a color chosen by rank.
    /// </summary>
    public tk2dSprite[] IslandTints;

    /// <summary>
    /// Faded to alpha 0 in ShowVS and back to 1 in HideVS.
    /// </summary>
    public Fader Clouds;
    public Fader VSBackground;

    public GuildChatButton guildChatButton;

    //Win Streak
    public Transform WinStreakPanel;
    public tk2dUIProgressBar WinStreakProgress;
    public TextMeshPro WinStreakWinsText;
    public TextMeshPro WinStreakTimerText;
    public Transform WinStreakBonusPanel;
    public TextMeshPro WinStreakBonusText;
    public Transform RewardTitlePanel;
    public Transform WinStreakPlatinumPanel;
    public Animator WinStreakAnimator;
    public GameObject[] WinStreakBonusRewardIcons;
    public GameObject[] PlatinumBonusRewardIcons;
    public GameObject[] WinStreakFlames;

    // Popups
    public GameObject PlayerProfilePopupPrefab;
    public GameObject LeaderboardPopupPrefab;
    public GameObject LeaderInfoPopupPrefab;
    public GameObject WatchAdsPopupPrefab;
    public GameObject LootBoosterPopupPrefab;

    PvPLeaderboardPopup _leaderboardPopup;
    LeaderInfoPopup _infoPopup;
    WatchAdsPopup _watchAdsPopup;
    LootBoosterPopup _lootBoosterPopup;

    /// <summary>
    /// Cached opponent. OnOpponentUpdate replaces it, and OnRefresh reads its RefreshCost.
    /// </summary>
    ServiceOpponentData Opponent;
    /// <summary>
    /// Seconds left until the current PvP event ends; 0 when there is no event.
    /// </summary>
    float _eventTimeLeft;
    ServiceEventData _event;

    /// <summary>
    /// Set true only by a successful battle-start callback. ShowVS waits on it before going to
    /// combat, TransitionOutAnimation skips its exit animation while it is true, and HideVS clears
    /// it.
    /// </summary>
    bool _isNavigatingToCombat;
    /// <summary>
    /// Handle to the running ShowVS coroutine, kept so that HideVS can stop it when a battle
    /// request fails.
    /// </summary>
    Coroutine _showVSRoutine;
    /// <summary>
    /// Has no field behind it: VS mode is simply whether VSBackground is active. OnOpponentUpdate
    /// ignores updates while it is true, so the opponent cannot change during the fight intro.
    /// </summary>
    bool _isVSMode { get { return VSBackground.gameObject.activeSelf; } set { VSBackground.gameObject.SetActive(value); } }
    /// <summary>
    /// Read once in Start. Later layout code (HideVS tints, ShowLeaderboard tab) uses this captured
    /// value rather than asking the manager again.
    /// </summary>
    bool _isPlatinumRank;

    /// <summary>
    /// Tutorial IDs checked through IsTutorialComplete: 101 gates the new-leader event and 102
    /// gates the platinum event.
    /// </summary>
    const int PVP_TUTORIAL_2_ID = 101;
    const int PVP_TUTORIAL_3_ID = 102;
    /// <summary>
    /// Filled by the "openLeaderSelect" tutorial action. "selectNewlyUnlockedLeader" uses it, so
    /// that action must come first.
    /// </summary>
    LeaderSelectPopup leaderSelectPopupForTutorial;

    private void Awake()
    {
        // Asks for an opponent before any listener is attached. Start later reads PVPOpponent
        // directly to fill the panel.
        Managers.Arena.GetArenaOpponent();
        // The four popups are loaded once, with DontDestroyOnHide, so each later Show call reuses
        // the same instance instead of loading the prefab again.
        _leaderboardPopup = Managers.Popup.Load<PvPLeaderboardPopup>(LeaderboardPopupPrefab).Init();
        _leaderboardPopup.DontDestroyOnHide = true;
        _infoPopup = Managers.Popup.Load<LeaderInfoPopup>(LeaderInfoPopupPrefab);
        _infoPopup.DontDestroyOnHide = true;
        _watchAdsPopup = Managers.Popup.Load<WatchAdsPopup>(WatchAdsPopupPrefab).Init("PVP Screen");
        _watchAdsPopup.DontDestroyOnHide = true;
        _lootBoosterPopup = Managers.Popup.Load<LootBoosterPopup>(LootBoosterPopupPrefab).Init("PVP Screen");
        _lootBoosterPopup.DontDestroyOnHide = true;

        _event = Managers.Events.CurrentPVPEvent;
        // Seconds from the current game time to the event end. showEventTimeRemaining recomputes
        // it each tick.
        _eventTimeLeft = _event == null ? 0 : _event.EndTime - AbstractManagers.GameTime.seconds;

        if (_event != null)
        {
            EventPoints.initialize(_event);
            EventRank.initialize(_event);
        }

        _isNavigatingToCombat = false;

        // Each listener added here has a matching RemoveListener in OnDestroy; keep the two lists
        // paired when adding one.
        Messenger.AddListener("HUNTING_RIVALS_UPDATED", OnOpponentUpdate);
        Messenger.AddListener("DISPLAY_SHOP", ShowShopPopup);
        Messenger.AddListener("SCREEN_TRANSITION_IN", ScreenTransitionIn);
        Messenger.AddListener("SCREEN_TRANSITION_OUT", ScreenTransitionOut);
        Messenger.AddListener("SCREEN_INITIALIZED", OnScreenInitialized);
        Messenger.AddListener("SCREEN_LOADED", OnScreenLoaded);
        Messenger.AddListener("BACK_BUTTON_PRESSED", GoBack);

        Messenger.AddListener("PLAYER_DATA_UPDATED", updatePlayer);
        Messenger.AddListener("DECK_UPDATED", updatePlayer);

        Messenger.AddListener("TUTORIAL_DEACTIVATED", EndTutorial);
        Messenger<TutorialAction>.AddListener("TUTORIAL_ACTION", OnTutorialAction);

        // A C# event rather than a messenger key. OnDestroy detaches it only while Managers.Arena
        // still exists.
        Managers.Arena.PvpDataUpdated += OnPvpDataUpdated;
    }

	// Use this for initialization
	void Start()
	{
	    // Captured once per scene, so a rank change while the screen is open does not relayout
	    // clouds, sky or tints.
	    _isPlatinumRank = Managers.Arena.PlayerPvPLevelData.IsPlatinum;

        // Pushes the current level and points into the progress bar before any PvpDataUpdated
        // event arrives.
        OnPvpDataUpdated(Managers.Arena.PlayerPvPData);

        guildChatButton.SetOnAction(ShowGuildChatPopup);
        Opponent = Managers.Arena.PVPOpponent;
        // Fills the opponent panel right away. The BattlePointsReward line below runs after this
        // call, so on the first layout platinum rank hides that reward whatever PointsReward says;
        // later updates decide by PointsReward alone.
        OnOpponentUpdate();

        // The event button and its timer only matter for Quest-type events.
        EventButton.SetActive(_event != null && _event.Action == (int)ServiceEventData.ActionType.Quest);
        showEventTimeRemaining();

        // Starts the opponent panel 6 units below its rest position. StartRoutine slides it back
        // once the screen is initialized.
        OpponentPanel.localPosition += new Vector3(0, -6, 0);
        // 0.8 matches the scale TransitionOutAnimation ends on; TransitionInAnimation tweens it to
        // 1.
        Background.localScale = Vector3.one * 0.8f;
        // Deactivates VSBackground, which is also what makes _isVSMode false.
        _isVSMode = false;

        BattlePointsReward.SetActive(!_isPlatinumRank);
        NormalClouds.gameObject.SetActive(!_isPlatinumRank);
        PlatinumClouds.gameObject.SetActive(_isPlatinumRank);
        PlatinumSky.gameObject.SetActive(_isPlatinumRank);
        Array.ForEach(PlatinumBonusRewardIcons, x => x.gameObject.SetActive(_isPlatinumRank));
        if (_isPlatinumRank)
        {
            // Platinum tint for the islands. HideVS later restores platinum islands with a
            // different color of its own.
            Array.ForEach(IslandTints, x => x.color = new Color(1, 0.5f, 0.5f, 0.4f));
            // Moves the win-streak panel under the platinum container. Passing false keeps local
            // values, and the next line zeroes the position inside the new parent.
            WinStreakPanel.SetParent(WinStreakPlatinumPanel, false);
            WinStreakPanel.localPosition = Vector3.zero;
        }

        AutoBattleButton.SetActive(Managers.Player.AutoBattleEnabled);
        updatePlayer();

        StopCoroutine(TimerLoop());
        // Keeps the event countdown text updated once a second for the lifetime of this component.
        StartCoroutine(TimerLoop());
    }

    /// <summary>
    /// Swaps the reward panel for the practice button only when stamina is zero or below and the
    /// config enables practice mode; otherwise the reward panel shows. updatePlayer calls it, so it
    /// reruns whenever player data or the deck changes.
    /// </summary>
    private void RefreshButtons()
    {
        if (Managers.Player.Stamina <= 0 && Managers.Player.ConfigData.PracticeModeEnabled)
        {
            RewardPanel.gameObject.SetActive(false);
            PracticeButton.gameObject.SetActive(true);
        }
        else
        {
            RewardPanel.gameObject.SetActive(true);
            PracticeButton.gameObject.SetActive(false);
        }
    }

    private IEnumerator TimerLoop()
    {
        while (true)
        {
            showEventTimeRemaining();
            yield return new WaitForSeconds(1.0f);
        }
    }

    /// <summary>
    /// Unsubscribes everything Awake registered, so that a destroyed controller gets no messenger
    /// callbacks.
    /// </summary>
    private void OnDestroy()
    {
        Messenger.RemoveListener("HUNTING_RIVALS_UPDATED", OnOpponentUpdate);
        Messenger.RemoveListener("DISPLAY_SHOP", ShowShopPopup);
        Messenger.RemoveListener("SCREEN_TRANSITION_IN", ScreenTransitionIn);
        Messenger.RemoveListener("SCREEN_TRANSITION_OUT", ScreenTransitionOut);
        Messenger.RemoveListener("SCREEN_INITIALIZED", OnScreenInitialized);
        Messenger.RemoveListener("SCREEN_LOADED", OnScreenLoaded);
        Messenger.RemoveListener("BACK_BUTTON_PRESSED", GoBack);

        Messenger.RemoveListener("PLAYER_DATA_UPDATED", updatePlayer);
        Messenger.RemoveListener("DECK_UPDATED", updatePlayer);

        Messenger.RemoveListener("TUTORIAL_DEACTIVATED", EndTutorial);
        Messenger<TutorialAction>.RemoveListener("TUTORIAL_ACTION", OnTutorialAction);

        // A restart has cleared the managers before the scene unloads.
        if (Managers.Arena != null)
            Managers.Arena.PvpDataUpdated -= OnPvpDataUpdated;
    }

    /// <summary>
    /// Redraws the PvP progress bar from the level and points in the pushed data.
    /// </summary>
    private void OnPvpDataUpdated(PlayerPvpData data)
    {
        PvPProgressBar.Init(data.Level, data.Points);
    }

    /// <summary>
    /// Wraps the screen manager's shared touch flag, so setting it false here blocks input on the
    /// whole screen until some path sets it true again.
    /// </summary>
    bool touchEnabled
    {
        get
        {
            return Managers.Screen.TouchEnabled;
        }
        set
        {
            Managers.Screen.TouchEnabled = value;
        }
    }

    /// <summary>
    /// When the tutorial ends: restores touch, plays the streak-lost animation if one was due, and
    /// shows the achievements that StartRoutine skipped while the tutorial was active.
    /// </summary>
    void EndTutorial()
    {
        touchEnabled = true;

        if (RefreshWinStreak())
        {
            StartCoroutine(WinStreakLostRoutine());
        }

        StartCoroutine(Managers.Achievement.ShowCompletedAchievements());
    }

    /// <summary>
    /// Tutorial scripts drive the screen by action name. Names not listed here are ignored.
    /// </summary>
    void OnTutorialAction(TutorialAction action)
    {
        switch (action.Name)
        {
            case "openPlayerProfile":
                StartCoroutine(ShowPlayerProfilePopupForTutorial());
                break;
            case "openLeaderSelect":
                // Loaded with a null prefab reference. The afterShow callback tells the tutorial
                // that the popup is on screen.
                leaderSelectPopupForTutorial = Managers.Popup.Load<LeaderSelectPopup>(null).Init();
                leaderSelectPopupForTutorial.setOnAfterShow(a =>
                {
                    Managers.Tutorial.EventTriggered("leaderSelectOpened");
                });
                leaderSelectPopupForTutorial.Show();
                break;
            case "selectNewlyUnlockedLeader":
                // Throws if "openLeaderSelect" has not run first, because the field is still null.
                leaderSelectPopupForTutorial.SelectLeader(1);
                break;
            case "highlightBattleRewards":
                StartCoroutine(HighlightBattleRewards());
                break;
            case "unhighlightBattleRewards":
                StartCoroutine(UnhighlightBattleRewards());
                break;
        }
    }

    /// <summary>
    /// Waits half a second before showing the profile. The afterShow callback fires the tutorial
    /// event that lets the tutorial move on.
    /// </summary>
    IEnumerator ShowPlayerProfilePopupForTutorial()
    {
        PlayerProfilePopup popup = Managers.Popup.Load<PlayerProfilePopup>(PlayerProfilePopupPrefab).Init();
        popup.setOnAfterShow(a =>
        {
            Managers.Tutorial.EventTriggered("playerProfileOpened");
        });
        yield return new WaitForSeconds(0.5f);
        popup.Show();
    }

    /// <summary>
    /// Kills earlier tweens on the panel first, so that highlight and unhighlight can interrupt
    /// each other cleanly. It moves the panel to y 0 and scale 1.2, keeping its x and z.
    /// </summary>
    IEnumerator HighlightBattleRewards()
    {
        Managers.Audio.PlaySound("UI/cardbabies_swipe");
        Go.killAllTweensWithTarget(RewardPanel.transform);
        Vector3 targetPos = RewardPanel.transform.localPosition;
        targetPos.y = 0;
        Go.addTween(new GoTween(RewardPanel.transform, 0.25f, new GoTweenConfig()
            .scale(1.2f, false)
            .localPosition(targetPos, false)
            .setEaseType(GoEaseType.QuadInOut)
        ));
        yield return new WaitForSeconds(0.25f);
    }

    /// <summary>
    /// Reverses HighlightBattleRewards, returning the panel to y -1.9 at scale 1.0 over the same
    /// 0.25 seconds.
    /// </summary>
    IEnumerator UnhighlightBattleRewards()
    {
        Managers.Audio.PlaySound("UI/cardbabies_swipe");
        Go.killAllTweensWithTarget(RewardPanel.transform);
        Vector3 targetPos = RewardPanel.transform.localPosition;
        targetPos.y = -1.9f;
        Go.addTween(new GoTween(RewardPanel.transform, 0.25f, new GoTweenConfig()
            .scale(1.0f, false)
            .localPosition(targetPos, false)
            .setEaseType(GoEaseType.QuadInOut)
        ));
        yield return new WaitForSeconds(0.25f);        
    }

    /// <summary>
    /// The opening sequence starts here, not in Start, so it waits for the screen manager's
    /// initialized message.
    /// </summary>
    private void OnScreenInitialized()
    {
        StartCoroutine(StartRoutine());
    }

    private void OnScreenLoaded()
    {
        // Prevent auto show achievements until battle is complete
        Managers.Achievement.AutoShowCompleted = false;
    }

    /// <summary>
    /// Opening sequence: touch off, leader unlock, a short pause, tutorial and achievement
    /// follow-ups, opponent panel slide-in, the streak-lost animation, at most one prompt popup,
    /// then touch back on and SCENE_READY.
    /// </summary>
    IEnumerator StartRoutine()
    {
        touchEnabled = false;

        // The streak is evaluated first, but its lost animation is held until the opponent panel
        // has slid in below.
        bool winStreakLost = RefreshWinStreak();
        // Read before ShowLeaderUnlock runs; a nonzero ID later triggers the new-leader tutorial
        // event.
        int unlockedCommander = Managers.Deck.UnlockedCommanderID;
        yield return StartCoroutine(Managers.Deck.ShowLeaderUnlock());

        if (_event != null && _event.Action == (int)ServiceEventData.ActionType.Quest)
        {
            float loadImageStartTime = Time.time;
            // The banner download runs in its own coroutine and is not waited on. Both Time.time
            // reads fall in the same frame, so loadImageDuration is 0 and the wait comes to 0.2
            // seconds, as in the else branch.
            StartCoroutine(ScreenUtil.WWWDownloadImage(EventBanner, _event.WebPicture));
            float loadImageDuration = Time.time - loadImageStartTime;

            yield return new WaitForSeconds(Mathf.Max(0.2f - loadImageDuration, 0));
        }
        else
        {
            yield return new WaitForSeconds(0.2f);
        }

        // Fires only while tutorial 101 is unfinished and a commander was actually unlocked.
        if (!Managers.Tutorial.IsTutorialComplete(PVP_TUTORIAL_2_ID) && unlockedCommander != 0)
        {
            Managers.Tutorial.EventTriggered("newLeaderUnlocked");
        }

        // During an active tutorial, achievements and PvP milestone rewards are skipped here;
        // EndTutorial shows achievements afterwards.
        if (!Managers.Tutorial.IsActive)
        {
            yield return StartCoroutine(Managers.Achievement.ShowCompletedAchievements());
            yield return StartCoroutine(Managers.Events.ShowCompleteMilestoneRewards((int)ServiceEventData.ActionType.PVP));
        }

        // Relative moves that overshoot and settle: Start left the panel at -6, +6.5 takes it to
        // 0.5, and -0.5 brings it back to 0.
        Go.addTween(new GoTween(OpponentPanel, 0.25f, new GoTweenConfig()
            .localPosition(new Vector3(0, 6.5f, 0), true)
            .setEaseType(GoEaseType.QuadIn)
        ));

        yield return new WaitForSeconds(0.25f);

        Go.addTween(new GoTween(OpponentPanel, 0.1f, new GoTweenConfig()
            .localPosition(new Vector3(0, -0.5f, 0), true)
            .setEaseType(GoEaseType.QuadOut)
        ));

        yield return new WaitForSeconds(0.1f);

        if (winStreakLost)
        {
            // Not awaited, so the popups below can appear while the exit animation plays.
            StartCoroutine(WinStreakLostRoutine());
        }

        // Picks at most one popup, in priority order. The platinum welcome shows once per install
        // through a PlayerPrefs key, then the ad crate named in the screen params, then a
        // POPUP_PROMPT, where rate-us wins over the named prompt.
        if (!Managers.Tutorial.IsActive)
        {
            // Show popup if there is one
            Popup popup = null;

            // Platinum Welcome
            if (Managers.Arena.PlayerPvPLevelData.IsPlatinum && !PlayerPrefs.HasKey("platinum_rank_popup"))
            {
                // Don't show this again
                PlayerPrefs.SetInt("platinum_rank_popup", 1);
                popup = Managers.Popup.Load<PlatinumWelcomePopup>(null).Init();
            }

            // Ad Crate
            if (popup == null && Managers.Screen.ScreenParams.ContainsKey("SHOW_AD_CRATE"))
            {
                // Get crate
                ServiceItemData crate = Managers.Items.GetItem(int.Parse(Managers.Screen.ScreenParams["SHOW_AD_CRATE"]));
                if (crate != null)
                {
                    popup = Managers.Popup.Load<AdCratePopup>(null).Init(crate);
                }
            }

            // Other
            if (popup == null && Managers.Screen.ScreenParams.ContainsKey("POPUP_PROMPT"))
            {
                popup = CheckRateUsPopup();
                if (popup == null)
                {
                    // Each known prompt opens a suggestion popup whose action goes to the matching
                    // screen or shop, and records the prompt name as a session event. Unknown
                    // values leave popup null.
                    switch (Managers.Screen.ScreenParams["POPUP_PROMPT"])
                    {
                        case "SHOP_PROMPT":
                            popup = Managers.Popup.Load<PostBattleSuggestionPopup>(null).Init("Shop", false);
                            ((PostBattleSuggestionPopup)popup).setOnAction((PostBattleSuggestionPopup x) =>
                            {
                                Managers.Popup.Load<ShopPopup>(null).Init(0, "shop", "home_screen", false).ShowOrQueue();
                            });
                            Managers.Player.SessionEventAdd("SHOP_PROMPT");
                            break;
                        case "RESEARCH_PROMPT":
                            popup = Managers.Popup.Load<PostBattleSuggestionPopup>(null).Init("Research", false);
                            ((PostBattleSuggestionPopup)popup).setOnAction((PostBattleSuggestionPopup x) =>
                            {
                                Managers.Screen.NavigateTo(TScreen.Research);
                            });
                            Managers.Player.SessionEventAdd("RESEARCH_PROMPT");
                            break;
                        case "UPGRADE_PROMPT":
                            popup = Managers.Popup.Load<PostBattleSuggestionPopup>(null).Init("Upgrade", false);
                            ((PostBattleSuggestionPopup)popup).setOnAction((PostBattleSuggestionPopup x) =>
                            {
                                Managers.Screen.NavigateTo(TScreen.EditDeck);
                            });
                            Managers.Player.SessionEventAdd("UPGRADE_PROMPT");
                            break;
                        case "EDIT_DECK_PROMPT":
                            popup = Managers.Popup.Load<PostBattleSuggestionPopup>(null).Init("Edit Deck", false);
                            ((PostBattleSuggestionPopup)popup).setOnAction((PostBattleSuggestionPopup x) =>
                            {
                                Managers.Screen.NavigateTo(TScreen.EditDeck);
                            });
                            Managers.Player.SessionEventAdd("EDIT_DECK_PROMPT");
                            break;
                        default:
                            break;
                    }
                }
            }

            // While tutorial 102 is unfinished on platinum rank, the platinum event waits until
            // the popup closes; with no popup it fires at once.
            if (popup != null)
            {
                if (!Managers.Tutorial.IsTutorialComplete(PVP_TUTORIAL_3_ID) && _isPlatinumRank)
                {
                    popup.setOnHide((Popup a) =>
                    {
                        Managers.Tutorial.EventTriggered("platinumLevelReached");
                    });
                }

                popup.Show();
            }
            else
            {
                if (!Managers.Tutorial.IsTutorialComplete(PVP_TUTORIAL_3_ID) && _isPlatinumRank)
                {
                    Managers.Tutorial.EventTriggered("platinumLevelReached");
                }
            }
        }

        // Touch stays disabled during an active tutorial, and EndTutorial re-enables it.
        if (!Managers.Tutorial.IsActive)
        {
            touchEnabled = true;
        }

        Messenger.Broadcast("SCENE_READY");
    }

    /// <summary>
    /// Returns a rate-us popup only when every gate passes: not yet shown this session, reviews
    /// enabled in config, not skipped, show count within the limit, enough recorded wins, research
    /// done if the config requires it, and the minimum player level. This method reads
    /// num_review_shown and review_wins but never writes them.
    /// </summary>
    private Popup CheckRateUsPopup()
    {
        if (Managers.Player.SessionEventExists("RATE_US_PROMPT"))
        {
            return null;
        }

        if (!Managers.Player.ConfigData.ReviewEnabled)
        {
            return null;
        }

        if (PlayerPrefs.GetInt("skip_review") == 1)
        {
            return null;
        }

        int timesShown = PlayerPrefs.GetInt("num_review_shown");
        // The check is strictly greater: with ReviewMaxCount 3, a stored count of 3 still passes
        // and only 4 or more blocks.
        if (timesShown > Managers.Player.ConfigData.ReviewMaxCount)
        {
            return null;
        }

        int wins = PlayerPrefs.GetInt("review_wins");
        bool triggerThresholdMet = wins >= Managers.Player.ConfigData.ReviewTriggerThreshold;

        // Completion of tutorials 200 and 201 is read straight from their PlayerPrefs keys, not
        // through the tutorial manager.
        bool haveResearchedCommander = PlayerPrefs.GetInt("TutorialComplete_" + 200) == 1;
        bool haveResearchedEnergyGen = PlayerPrefs.GetInt("TutorialComplete_" + 201) == 1;
        bool researchRequirementMet = !Managers.Player.ConfigData.ReviewResearchRequired || (haveResearchedCommander && haveResearchedEnergyGen);

        bool levelRequirementMet = Managers.Player.Level >= Managers.Player.ConfigData.ReviewMinLevel;
        if (triggerThresholdMet && researchRequirementMet && levelRequirementMet)
        {
            // Only show once per session
            Managers.Player.SessionEventAdd("RATE_US_PROMPT");

            return Managers.Popup.Load<RateUs5StarPopup>(null).Init();
        }
        else
        {
            return null;
        }        
    }

    /// <summary>
    /// Disables touch for the duration of the entry animation.
    /// </summary>
    private void ScreenTransitionIn()
    {
        touchEnabled = false;
        StartCoroutine(TransitionInAnimation());
    }

    private void ScreenTransitionOut()
    {
        touchEnabled = false;
        StartCoroutine(TransitionOutAnimation());
    }

    private IEnumerator TransitionInAnimation()
    {
        IslandAnimator.Play("In");

        Go.addTween(new GoTween(Background, 0.6f, new GoTweenConfig()
            .scale(Vector3.one, false)
            .setEaseType(GoEaseType.QuadInOut)
        ));

        yield return new WaitForSeconds(0.6f);
    }

    /// <summary>
    /// When leaving for combat the VS animation has already rearranged the screen, so the island
    /// and background exit animation is skipped.
    /// </summary>
    private IEnumerator TransitionOutAnimation()
    {
        if (!_isNavigatingToCombat)
        {
            IslandAnimator.Play("Out");

            Go.addTween(new GoTween(Background, 0.6f, new GoTweenConfig()
                .scale(Vector3.one * 0.8f, false)
                .setEaseType(GoEaseType.QuadInOut)
            ));

            // Moves the opponent panel 6.5 units down relative to where it is now.
            Go.addTween(new GoTween(OpponentPanel, 0.25f, new GoTweenConfig()
                .localPosition(new Vector3(0, -6.5f, 0), true)
                .setEaseType(GoEaseType.QuadIn)
            ));

            yield return new WaitForSeconds(0.6f);
        }
    }

    public void GoBack()
    {
        Managers.Screen.NavigateTo(TScreen.Home);
    }

    public void ShowGuildChatPopup()
    {
        KongregateAPI api = KongregateAPI.GetAPI();

        api.Mobile.OpenKongregateWindow("guild_chat");
    }

    public void ShowPlayerProfilePopup()
    {
        Managers.Popup.Load<PlayerProfilePopup>(PlayerProfilePopupPrefab).Init().Show();
    }

    /// <summary>
    /// Platinum players open the rankings tab (0); everyone else opens the milestones tab (1).
    /// </summary>
    public void ShowLeaderboard()
    {
        if (_isPlatinumRank)
        {
            ShowLeaderboardRankings();
        }
        else
        {
            ShowLeaderboardMilestones();
        }
    }

    public void ShowLeaderboardRankings()
    {
        ShowLeaderboardPopup(0);
    }

    public void ShowLeaderboardMilestones()
    {
        ShowLeaderboardPopup(1);
    }

    /// <summary>
    /// The preloaded popup is shown first and then switched to the tab.
    /// </summary>
    public void ShowLeaderboardPopup(int tabIndex)
    {
        _leaderboardPopup.Show();
        _leaderboardPopup.ShowTab(tabIndex);
    }

    public void ShowQuestsPopup()
    {
        Managers.Achievement.ShowQuestsPopup(0);
    }

    /// <summary>
    /// Builds the card data from the island's model and level, with the level display turned off.
    /// </summary>
    public void ShowOppLeaderInfoPopup()
    {
        _infoPopup.ShowLevel = false;
        _infoPopup.Init(new ServiceCardData(OppIsland.model, OppIsland.level), OppIsland).Show();
    }

    public void ShowShopPopup()
    {
        ShopPopup s = Managers.Popup.Shop(0, "quest", "pvp_screen");
        s.Show();
    }

    /// <summary>
    /// Reads the event fresh from the events manager, not the _event cached in Awake.
    /// </summary>
    public void ShowEventPopup()
    {
        EventInfoPopup popup = Managers.Popup.Load<EventInfoPopup>().Init(Managers.Events.CurrentPVPEvent);
        popup.SetOnFight(() =>
        {
            // The fight button first hides the popup, and the decision is made once it has closed.
            // The event counts as over when the countdown text equals the localized "Ended" that
            // showEventTimeRemaining writes once no time is left. For permanent events that method
            // leaves the text alone, so this goes to OnFight.
            popup.setOnHide((Popup a) =>
            {
                // Handle dialog where the action click the popup close event.
                if (EventTimeRemainingText.text == LocalizationUtil.LocalizeUI("Ended"))
                {
                    // Show "Event has ended." message.
                    Managers.Popup.Message(LocalizationUtil.LocalizeMessage("Event has ended."), null);
                }
                else
                {
                    OnFight();
                }
            });

            popup.Hide();
        });

        popup.Show();
    }

    public void ShowWatchAdsPopup()
    {
        _watchAdsPopup.Show();
    }

    public void ShowLootBoosterPopup()
    {
        _lootBoosterPopup.Show();
    }

    /// <summary>
    /// With no stamina, shows the recharge popup. Otherwise the VS animation starts at once while
    /// the request runs: success sets the flag that ShowVS waits for, and failure runs HideVS,
    /// which stops ShowVS after a one-second delay.
    /// </summary>
    public void OnFight()
    {
        if (Managers.Player.Stamina == 0)
        {
            Managers.Popup.Load<RechargePopup>(null).Init(true).Show();
        }
        else
        {
            touchEnabled = false;
            _showVSRoutine = StartCoroutine(ShowVS());

            // Request battle start
            Managers.Arena.StartArenaBattle((StartArenaBattleResponse res) =>
            {
                // Navigate to combat screen on success
                if (res.Response.Result)
                {
                    _isNavigatingToCombat = true;
                }
                else
                {
                    StartCoroutine(HideVS());
                }
            });
        }
    }

    public void OnAutoFight()
    {
        StartCoroutine(AutoBattleRoutine());
    }

    /// <summary>
    /// Auto battle stays on this screen. A loading popup covers the request, achievement auto-show
    /// stays off until the end, and results show only when the server reports success.
    /// </summary>
    IEnumerator AutoBattleRoutine()
    {
        if (Managers.Player.Stamina == 0)
        {
            Managers.Popup.Load<RechargePopup>(null).Init(true).Show();
            yield break;
        }

        touchEnabled = false;

        LoadingPopup loadingPrefab = Managers.Popup.Loading(LocalizationUtil.LocalizeUI("Loading"));

        // Prevent auto show achievements until battle is complete
        Managers.Achievement.AutoShowCompleted = false;

        // Request battle
        AutoBattleResponse response = null;
        // The request's enumerator is yielded so that the routine resumes after it finishes; the
        // callback stores the response read below.
        yield return Managers.Arena.StartAutoBattle((AutoBattleResponse res) =>
        {
            response = res;
        });

        loadingPrefab.Hide();

        touchEnabled = true;

        // Re-evaluated after the battle, since the result can start, extend or end the streak.
        // Here the lost animation is awaited before achievements show.
        bool winStreakLost = RefreshWinStreak();

        // Show benefits popup
        if (response.Response.Result)
        {
            yield return BattleResultsPopup.Show(response.BattleData);

            yield return BattleResultsPopup.PromptAdCrate(response.BattleData);
        }

        if (winStreakLost)
        {
            yield return WinStreakLostRoutine();
        }

        yield return Managers.Achievement.ShowCompletedAchievements();

        Managers.Achievement.AutoShowCompleted = true;
    }

    /// <summary>
    /// Same flow as OnFight, with no stamina check, sending a practice battle request instead.
    /// </summary>
    public void OnPractice()
    {
        touchEnabled = false;
        _showVSRoutine = StartCoroutine(ShowVS());

        // Request common battle start
        Managers.Arena.StartPracticeBattle((StartArenaBattleResponse res) =>
        {
            // Navigate to combat screen on success
            if (res.Response.Result)
            {
                _isNavigatingToCombat = true;
            }
            else
            {
                StartCoroutine(HideVS());
            }
        });
    }

    /// <summary>
    /// Checks coins first. The confirmation popup appears once per session: the session event is
    /// recorded only when the player confirms, so declining asks again next time.
    /// </summary>
    public void OnRefresh()
    {
        if (Managers.Player.SoftCurrency < Opponent.RefreshCost)
        {
            Managers.Popup.Message(LocalizationUtil.getLocalizedString("Messages/Not Enough Coins Refresh Message"));
        }
        else if (!Managers.Player.SessionEventExists("REFRESH_OPPONENT_CONFIRMATION"))
        {
            String title = LocalizationUtil.getLocalizedString("Messages/Refresh Opponent");
            String message = LocalizationUtil.getLocalizedString("Messages/Refresh Opponent Message");
            // Puts the refresh cost in place of the {x} placeholder in the localized message.
            message = message.Replace("{x}", Opponent.RefreshCost.ToString());
            String buttonText = LocalizationUtil.getLocalizedString("UI Text/Refresh");
            CallToActionPopup popup = Managers.Popup.Load<CallToActionPopup>();
            popup.Init(title, message, buttonText, null, "SoftCurrencyIconLarge");
            popup.setOnAction((CallToActionPopup x) =>
            {
                Managers.Player.SessionEventAdd("REFRESH_OPPONENT_CONFIRMATION");
                RefreshOpponent();
            });
            popup.Show();
        }
        else
        {
            RefreshOpponent();
        }
    }

    /// <summary>
    /// Removes the opponent-update listener so that the server update cannot swap the panel before
    /// the island has left the screen. AnimateOpponentUpdate swaps it at mid-flight and adds the
    /// listener back; on failure it is added back here and touch is restored.
    /// </summary>
    void RefreshOpponent()
    {
        Managers.Audio.PlaySound("PvP/cardbabies_refresh_opponent");

        touchEnabled = false;
        Messenger.RemoveListener("HUNTING_RIVALS_UPDATED", OnOpponentUpdate);

        Managers.Arena.RefreshArenaOpponent((RefreshArenaOpponentResponse res) =>
        {
            if (res.Response.Result)
            {
                StartCoroutine(AnimateOpponentUpdate());
            }
            else
            {
                touchEnabled = true;
                Messenger.AddListener("HUNTING_RIVALS_UPDATED", OnOpponentUpdate);
            }
        });
    }

    /// <summary>
    /// Relative x moves: -1 is a wind-up, +10.2 leaves the screen at +9.2, the swap happens off
    /// screen, -10.2 returns to -1, and +1 settles at 0. The 0.5-second wait after the 0.25-second
    /// tween leaves the island off screen for a quarter second.
    /// </summary>
    IEnumerator AnimateOpponentUpdate()
    {
        touchEnabled = false;
        Go.addTween(new GoTween(OppIsland.transform, 0.1f, new GoTweenConfig()
            .position(new Vector3(-1, 0, 0), true)
            .setEaseType(GoEaseType.QuadOut)
        ));

        yield return new WaitForSeconds(0.1f);

        Go.addTween(new GoTween(OppIsland.transform, 0.25f, new GoTweenConfig()
            .position(new Vector3(10.2f, 0, 0), true)
            .setEaseType(GoEaseType.QuadIn)
        ));

        yield return new WaitForSeconds(0.5f);

        OnOpponentUpdate();

        Go.addTween(new GoTween(OppIsland.transform, 0.25f, new GoTweenConfig()
            .position(new Vector3(-10.2f, 0, 0), true)
            .setEaseType(GoEaseType.QuadIn)
        ));

        yield return new WaitForSeconds(0.25f);

        Go.addTween(new GoTween(OppIsland.transform, 0.1f, new GoTweenConfig()
            .position(new Vector3(1, 0, 0), true)
            .setEaseType(GoEaseType.QuadOut)
        ));

        yield return new WaitForSeconds(0.1f);
        touchEnabled = true;

        Messenger.AddListener("HUNTING_RIVALS_UPDATED", OnOpponentUpdate);
    }

    /// <summary>
    /// Rebuilds the opponent panel from Managers.Arena.PVPOpponent: name, island, portrait,
    /// rewards, reward token and dialog bubbles.
    /// </summary>
    void OnOpponentUpdate()
    {
        if (_isVSMode)
        {
            return;
        }

        Opponent = Managers.Arena.PVPOpponent;

        OpponentNameText.text = Opponent.Name;

        Card opponentCommander = Managers.Card.GetCardByID(Opponent.Commander.CardID);
        OppIsland.Init(opponentCommander, Opponent.Commander.Level, 0);
        OppIsland.SetOnClick(()=>
        {
            ShowOppLeaderInfoPopup();
        });

        string portraitImageName = opponentCommander.LeaderPictureBust;
        string flippedPortraitImageName = opponentCommander.LeaderPictureBustFlipped;
        var opponentCommanderPortraits = new List<string>();
        // The pre-flipped bust is listed first and the normal bust second.
        opponentCommanderPortraits.Add(flippedPortraitImageName);
        opponentCommanderPortraits.Add(portraitImageName);

        SpriteUtils.SetSprite(OpponentFightPose, opponentCommanderPortraits, opponentCommander.CharacterBustBundleID, "CharacterBusts", (x) =>
        {
            // If the loaded sprite is not the pre-flipped image, FlipX mirrors it so the opponent
            // faces the same way. The bubble sits 0.4 above the sprite's full height, which is
            // twice the y extent.
            OpponentFightPose.FlipX = x.CurrentSprite.name != flippedPortraitImageName;
            float yPos = OpponentFightPose.GetBounds().extents.y * 2 + 0.4f;
            OpponentSpeechBubble.transform.localPosition = new Vector3(OpponentSpeechBubble.transform.localPosition.x, yPos, OpponentSpeechBubble.transform.localPosition.z);
        });

        CoinRewardText.text = "+" + Opponent.GoldReward;

        // Default item reward values
        ItemReward.SetActive(false);

        // Show BP reward if there is one
        if (Opponent.PointsReward > 0)
        {
            BattlePointsReward.SetActive(true);
            BattlePointsRewardText.text = "+" + Opponent.PointsReward;
        }
        else // Otherwise show item reward if there is one
        {
            BattlePointsReward.SetActive(false);

            if (Opponent.ItemRewardIDs.Count > 0)
            {
                ServiceItemData item = Managers.Items.GetItem(Opponent.ItemRewardIDs[0]);
                if (item != null)
                {
                    ItemReward.SetActive(true);
                    ItemRewardAsset.LoadAsset(item.AssetPrefab, "Prefabs/", "Prefabs/LoadWheel");
                }
            }
        }

        // Show leader token reward if there is one
        TokenRewardSprite.gameObject.SetActive(Opponent.LeaderTokenIDReward > 0);
        if (Opponent.LeaderTokenIDReward > 0)
        {
            Card opponentTokenCard = Managers.Card.GetCardByID(Opponent.LeaderTokenIDReward);
            Managers.Sprite.LoadSprite<tk2dSprite>(TokenRewardSprite, opponentTokenCard.LeaderPictureToken, opponentTokenCard.BundleID);
        }

        // Found by child name, so the VS panel's children must keep the names "OpponentNameText"
        // and "PlayerNameText".
        VSPanel.Find("OpponentNameText").GetComponent<TextMeshPro>().text = Opponent.Name;
        // A bubble is hidden when its dialog is the empty string.
        PlayerSpeechBubble.SetActive(Opponent.PlayerDialog != string.Empty);
        PlayerSpeechText.text = Opponent.PlayerDialog;
        OpponentSpeechBubble.SetActive(Opponent.OpponentDialog != string.Empty);
        OpponentSpeechText.text = Opponent.OpponentDialog;
    }

    /// <summary>
    /// Does nothing without an event or for a permanent one. More than one day shows whole days,
    /// for example 200000 s gives "2 Days". Under a day it shows hh:mm:ss, yellow when more than 6
    /// hours remain, for example 30000 s gives "08:20:00" in yellow, while 21600 s gives "06:00:00"
    /// in red. Zero or less shows "Ended" in red.
    /// </summary>
    void showEventTimeRemaining()
    {
        if (_event == null || _event.Permanent)
        {
            return;
        }

        _eventTimeLeft = _event.EndTime - AbstractManagers.GameTime.seconds;

        string eventRemainingText = string.Empty;
        Color eventRemainingColor = Color.white;

        if (_eventTimeLeft > 86400)
        {
            int days = Mathf.FloorToInt(_eventTimeLeft / 86400);
            eventRemainingText = string.Format("{0} Day{1}", days, days == 1 ? string.Empty : "s");
        }
        else if (_eventTimeLeft > 0)
        {
            var t = TimeSpan.FromSeconds(_eventTimeLeft);
            eventRemainingText = string.Format("{0:D2}:{1:D2}:{2:D2}", t.Hours, t.Minutes, t.Seconds);

            if (t.Hours > 6)
            {
                eventRemainingColor = Color.yellow;
            }
            else
            {
                eventRemainingColor = Color.red;
            }
        }
        else
        {
            eventRemainingText = LocalizationUtil.LocalizeUI("Ended");
            eventRemainingColor = Color.red;
        }

        EventTimeRemainingText.text = eventRemainingText;
        EventTimeRemainingText.color = eventRemainingColor;
    }

    /// <summary>
    /// Refreshes the player's name in the VS panel and the commander bust, places the speech bubble
    /// 0.4 above the bust, then reruns RefreshButtons since stamina may have changed.
    /// </summary>
    void updatePlayer()
    {
        VSPanel.Find("PlayerNameText").GetComponent<TextMeshPro>().text = Managers.Player.PlayerName;

        Card commander = Managers.Card.GetCardByID(Managers.Deck.CurrentDeckCommander.CardID);
        SpriteUtils.SetSprite(PlayerFightPose, commander.LeaderPictureBust, commander.CharacterBustBundleID, "CharacterBusts", (x)=>
        {
            float yPos = PlayerFightPose.GetBounds().extents.y * 2 + 0.4f;
            PlayerSpeechBubble.transform.localPosition = new Vector3(PlayerSpeechBubble.transform.localPosition.x, yPos, PlayerSpeechBubble.transform.localPosition.z);
        });

        RefreshButtons();
    }

    /// <summary>
    /// Blocks achievement popups and opponent updates, tints the islands red, swaps the clouds for
    /// the VS background, and pushes the HUD groups off screen: left groups -3.64, right +3.64, top
    /// center up 2.6. HideVS later puts them back at local zero.
    /// </summary>
    IEnumerator ShowVS()
    {
        Managers.Achievement.AutoShowCompleted = false;

        _isVSMode = true;

        VSBackground.alpha = 0;
        VSBackground.gameObject.SetActive(true);

        foreach (tk2dSprite tint in IslandTints)
        {
            Go.killAllTweensWithTarget(tint);
            Go.addTween(new GoTween(tint, 0.5f, new GoTweenConfig()
                .colorProp("color", new Color(0.69f, 0.08f, 0.16f, 0.4f), false)
            ));
        }

        Go.killAllTweensWithTarget(Clouds);
        Go.addTween(new GoTween(Clouds, 0.5f, new GoTweenConfig()
            .floatProp("alpha", 0, false)
        ));

        Go.killAllTweensWithTarget(VSBackground);
        Go.addTween(new GoTween(VSBackground, 0.5f, new GoTweenConfig()
            .floatProp("alpha", 1, false)
        ));

        // A slow 6-second zoom to 1.2 that is usually still running when the screen goes to
        // combat.
        Go.addTween(new GoTween(Background, 6, new GoTweenConfig()
			.scale(Vector3.one * 1.2f, false)
			.setEaseType(GoEaseType.QuadOut)
		));

        Go.addTween(new GoTween(OpponentPanel, 0.2f, new GoTweenConfig()
            .localPosition(new Vector3(0, -6.5f, 0), true)
            .setEaseType(GoEaseType.QuadIn)
        ));

        Go.addTween(new GoTween(TopLeftUI, 0.2f, new GoTweenConfig()
            .localPosition(new Vector3(-3.64f, 0, 0), true)
            .setEaseType(GoEaseType.QuadIn)
        ));

        Go.addTween(new GoTween(BottomLeftUI, 0.2f, new GoTweenConfig()
            .localPosition(new Vector3(-3.64f, 0, 0), true)
            .setEaseType(GoEaseType.QuadIn)
        ));

        Go.addTween(new GoTween(TopRightUI, 0.2f, new GoTweenConfig()
            .localPosition(new Vector3(3.64f, 0, 0), true)
            .setEaseType(GoEaseType.QuadIn)
        ));

        Go.addTween(new GoTween(TopCenterUI, 0.2f, new GoTweenConfig()
            .localPosition(new Vector3(0, 2.6f, 0), true)
            .setEaseType(GoEaseType.QuadIn)
        ));

        yield return new WaitForSeconds(0.1f);

        // Relative -2 then +1 gives a net -1: from the rest position HideVS uses, (0,1,-0.1), the
        // panel lands at (0,0,-0.1).
        Go.addTween(new GoTween(VSPanel, 0.2f, new GoTweenConfig()
            .localPosition(new Vector3(0, -2, 0), true)
            .setEaseType(GoEaseType.QuadIn)
        ));

        yield return new WaitForSeconds(0.2f);

        Go.addTween(new GoTween(VSPanel, 0.1f, new GoTweenConfig()
            .localPosition(new Vector3(0, 1, 0), true)
            .setEaseType(GoEaseType.QuadOut)
        ));

        // The busts slide in by 11.2 from opposite sides. HideVS returns them to the absolute x
        // values -11.2 and 11.
        Go.addTween(new GoTween(PlayerFightPose.transform, 0.3f, new GoTweenConfig()
            .localPosition(new Vector3(11.2f, 0, 0), true)
            .setEaseType(GoEaseType.QuadOut)
        ));

        Go.addTween(new GoTween(OpponentFightPose.transform, 0.3f, new GoTweenConfig()
            .localPosition(new Vector3(-11.2f, 0, 0), true)
            .setEaseType(GoEaseType.QuadOut)
        ));

        // The intro always runs at least 2.5 seconds, then polls once a frame until the battle
        // request succeeds. If the request fails, HideVS stops this coroutine.
        yield return new WaitForSeconds(2.5f);

        while (!_isNavigatingToCombat)
        {
            yield return null;
        }

        Managers.Screen.NavigateTo(TScreen.Combat);
    }

    /// <summary>
    /// Runs after a failed battle request. The one-second wait lets the intro play on before it is
    /// cancelled. It kills and reverses each tween with absolute targets, then leaves VS mode and
    /// restores touch and achievement auto-show.
    /// </summary>
    IEnumerator HideVS()
    {
        yield return new WaitForSeconds(1);

        _isNavigatingToCombat = false;

        if (_showVSRoutine != null)
        {
            StopCoroutine(_showVSRoutine);
            _showVSRoutine = null;
        }

        foreach (tk2dSprite tint in IslandTints)
        {
            Go.killAllTweensWithTarget(tint);

            if (_isPlatinumRank)
            {
                Go.addTween(new GoTween(tint, 0.5f, new GoTweenConfig()
                    .colorProp("color", new Color(1, 1, 0.5f, 0.4f), false)
                ));
            }
            else
            {
                Go.addTween(new GoTween(tint, 0.5f, new GoTweenConfig()
                    .colorProp("color", new Color(0.4f, 0.8f, 1, 0.4f), false)
                ));
            }
        }

        Go.killAllTweensWithTarget(Clouds);
        Go.addTween(new GoTween(Clouds, 0.5f, new GoTweenConfig()
            .floatProp("alpha", 1, false)
        ));

        Go.killAllTweensWithTarget(VSBackground);
        Go.addTween(new GoTween(VSBackground, 0.5f, new GoTweenConfig()
            .floatProp("alpha", 0, false)
        ));

        Go.killAllTweensWithTarget(Background);
        Go.addTween(new GoTween(Background, 0.5f, new GoTweenConfig()
			.scale(Vector3.one, false)
			.setEaseType(GoEaseType.QuadOut)
		));

        Go.killAllTweensWithTarget(OpponentPanel);
        Go.addTween(new GoTween(OpponentPanel, 0.2f, new GoTweenConfig()
            .localPosition(Vector3.zero, false)
            .setEaseType(GoEaseType.QuadIn)
        ));

        Go.killAllTweensWithTarget(TopLeftUI);
        Go.addTween(new GoTween(TopLeftUI, 0.2f, new GoTweenConfig()
            .localPosition(Vector3.zero, false)
            .setEaseType(GoEaseType.QuadIn)
        ));

        Go.killAllTweensWithTarget(BottomLeftUI);
        Go.addTween(new GoTween(BottomLeftUI, 0.2f, new GoTweenConfig()
            .localPosition(Vector3.zero, false)
            .setEaseType(GoEaseType.QuadIn)
        ));

        Go.killAllTweensWithTarget(TopRightUI);
        Go.addTween(new GoTween(TopRightUI, 0.2f, new GoTweenConfig()
            .localPosition(Vector3.zero, false)
            .setEaseType(GoEaseType.QuadIn)
        ));

        Go.killAllTweensWithTarget(TopCenterUI);
        Go.addTween(new GoTween(TopCenterUI, 0.2f, new GoTweenConfig()
            .localPosition(Vector3.zero, false)
            .setEaseType(GoEaseType.QuadIn)
        ));

        Go.killAllTweensWithTarget(VSPanel);
        Go.addTween(new GoTween(VSPanel, 0.2f, new GoTweenConfig()
            .localPosition(new Vector3(0, 1f, -0.1f), false)
            .setEaseType(GoEaseType.QuadIn)
        ));

        Go.killAllTweensWithTarget(PlayerFightPose.transform);
        Go.addTween(new GoTween(PlayerFightPose.transform, 0.3f, new GoTweenConfig()
            .localPosition(new Vector3(-11.2f, 0, 0), false)
            .setEaseType(GoEaseType.QuadOut)
        ));

        Go.killAllTweensWithTarget(OpponentFightPose.transform);
        Go.addTween(new GoTween(OpponentFightPose.transform, 0.3f, new GoTweenConfig()
            .localPosition(new Vector3(11f, 0, 0), false)
            .setEaseType(GoEaseType.QuadOut)
        ));

        yield return new WaitForSeconds(0.5f);

        _isVSMode = false;
        touchEnabled = true;
        Managers.Achievement.AutoShowCompleted = true;
    }

    /// <summary>
    /// PlayerPrefs key holding the last nonzero streak, so that a loss can still be detected after
    /// the arena count has dropped to 0.
    /// </summary>
    const string LAST_WIN_STREAK_KEY = "last_winstreak";

    /// <summary>
    /// Handle to the streak countdown; null means no countdown is running.
    /// </summary>
    Coroutine _winStreakTimer = null;
    bool _winStreakLostAnimRunning = false;

    /// <summary>
    /// Updates the streak panel, bar, bonus text and flames, and returns true when a streak has
    /// just been lost. The saved count is shown when the arena reports 0, so the bar still shows
    /// the old streak while the exit animation plays. For example, saved 4 with arena 0 shows 4
    /// wins and returns true; arena 3 shows 3, saves 3 and returns false.
    /// </summary>
    bool RefreshWinStreak()
    {
        WinStreakPanel.gameObject.SetActive(Managers.Player.ConfigData.WinStreaksEnabled);
        WinStreakBonusPanel.gameObject.SetActive(Managers.Player.ConfigData.WinStreaksEnabled);
        RewardTitlePanel.gameObject.SetActive(!Managers.Player.ConfigData.WinStreaksEnabled);

        // With win streaks turned off in config, the reward title shows instead and no loss is
        // ever reported.
        if (!Managers.Player.ConfigData.WinStreaksEnabled)
        {
            Array.ForEach(WinStreakBonusRewardIcons, icon => icon.gameObject.SetActive(false));
            return false;
        }

        int winStreakWins = Managers.Arena.WinStreak;
        if (winStreakWins == 0)
        {
            winStreakWins = PlayerPrefs.GetInt(LAST_WIN_STREAK_KEY, 0);
        }

        // Comes down to: the arena streak is 0 and the saved streak is not 0.
        bool winStreakLost = Managers.Arena.WinStreak == 0 && !(winStreakWins == Managers.Arena.WinStreak);
        float winStreakBonus = Managers.Arena.WinStreakBonus;

        WinStreakProgress.MaxValue = Managers.Arena.PlayerPvPData.WinStreakMaxWins;
        WinStreakProgress.Value = winStreakWins;
        WinStreakProgress.progressTextFormat = LocalizationUtil.LocalizeUI("{0} wins");

        // Check at max streak
        if (WinStreakProgress.Value >= WinStreakProgress.MaxValue)
        {
            WinStreakBonusText.text = LocalizationUtil.LocalizeUI("{0}MAX{1} Win Streak Bonus").Replace("{0}", "<color=red>").Replace("{1}", "</color>");
        }
        else
        {
            // The bonus is a fraction: 0.25 shows as "25%" in red.
            WinStreakBonusText.text = LocalizationUtil.LocalizeUI("{0} Win Streak Bonus").Replace("{0}", "<color=red>" + Mathf.RoundToInt(winStreakBonus * 100) + "%</color>");
        }

        Array.ForEach(WinStreakBonusRewardIcons, x => x.gameObject.SetActive(winStreakBonus > 0));

        for (int i = 0; i < WinStreakFlames.Length; i++) {
            // Flame i lights when its midpoint (i+0.5)/count is below Percent. With four flames at
            // Percent 0.5, flames 0 and 1 light (0.125 and 0.375) and flames 2 and 3 stay off.
            WinStreakFlames[i].gameObject.SetActive((i + 0.5f) / WinStreakFlames.Length < WinStreakProgress.Percent);
        }

        // Check if wins are started
        if (winStreakWins > 0) {
            WinStreakPanel.gameObject.SetActive(true);
            // The first flame always shows once there is at least one win, even at a low Percent.
            WinStreakFlames[0].gameObject.SetActive(true);
            Managers.Tutorial.EventTriggered("winStreakBegun");
        }
        else if (winStreakWins == 0 && !winStreakLost)
        {
            // With no streak and no loss the panel hides. On a loss it stays visible so that
            // WinStreakLostRoutine can animate it away.
            WinStreakPanel.gameObject.SetActive(false);
        }

        // A loss stops the countdown. A live streak saves its count and starts a countdown only if
        // none is running.
        if (winStreakLost)
        {
            // Stop tracking timer until animation is complete
            if (_winStreakTimer != null)
            {
                StopCoroutine(_winStreakTimer);
                _winStreakTimer = null;
            }
        }
        else if (Managers.Arena.WinStreak > 0)
        {
            PlayerPrefs.SetInt(LAST_WIN_STREAK_KEY, Managers.Arena.WinStreak);

            if (_winStreakTimer == null)
            {
                _winStreakTimer = StartCoroutine(WinStreakTimerRoutine());
            }
        }

        return winStreakLost;
    }

    /// <summary>
    /// Shows the time left as mm:ss using total minutes, so 4500 s shows as "75:00". Seconds are
    /// clamped at 0.
    /// </summary>
    IEnumerator WinStreakTimerRoutine()
    {
        while (true)
        {
            int seconds = Mathf.Max(0, (int)(Managers.Arena.PlayerPvPData.WinStreakEndTime - AbstractManagers.GameTime.seconds));
            TimeSpan timeSpan = TimeSpan.FromSeconds(seconds);
            WinStreakTimerText.text = String.Format("{0:D2}:{1:D2}", (int)timeSpan.TotalMinutes, timeSpan.Seconds);
            // At zero it asks for a new opponent and plays the streak-lost animation, except
            // during an active tutorial, where EndTutorial plays it instead. It then exits and
            // clears its handle.
            if (seconds == 0)
            {
                // Refresh opponent
                Managers.Arena.GetArenaOpponent();

                if (!Managers.Tutorial.IsActive)
                {
                    StartCoroutine(WinStreakLostRoutine());
                }
                break;
            }

            yield return new WaitForSeconds(1.0f);
        }

        _winStreakTimer = null;
    }

    /// <summary>
    /// Plays the exit animation and waits 2 seconds for it. It then hides the panel and saves the
    /// current arena streak, normally 0, so the next RefreshWinStreak does not report the same loss
    /// again.
    /// </summary>
    IEnumerator WinStreakLostRoutine()
    {
        _winStreakLostAnimRunning = true;

        WinStreakAnimator.Play("winStreakExit");

        yield return new WaitForSeconds(2.0f);

        WinStreakPanel.gameObject.SetActive(false);

        PlayerPrefs.SetInt(LAST_WIN_STREAK_KEY, Managers.Arena.WinStreak);

        _winStreakLostAnimRunning = false;
    }

    void ShowWinStreakPopup()
    {
        Managers.Popup.Load<WinStreakPopup>(null).Init().Show();
    }

    private void ShowInventoryPopup()
    {
        Managers.Popup.Load<ItemsPopup>(null).Init().Show();
    }
}
