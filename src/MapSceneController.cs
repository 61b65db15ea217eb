/*
 * Drives the campaign map screen: it fills the map scroller with every non-LTE campaign, opens the
 * shared BossSelectPopup when a map node is tapped, and starts either a full battle or an auto
 * battle from that popup. Start wires up the scroller, the popup and the Messenger listeners, and
 * OnDestroy removes the same listeners. When the screen manager reports SCREEN_INITIALIZED,
 * StartRoutine plays the queued unlock and achievement displays and at most one prompt popup, then
 * broadcasts SCENE_READY. Starting a battle keeps the current campaign's map objects alive across
 * the scene load, tweens the rest of the map and UI off screen, and then navigates to Combat.
 */
using LanviMex.Data;
using LanviMex.Utils;
using DorvaDex;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MapSceneController : MonoBehaviour
{
    /// <summary>
    /// Reads and writes the screen manager's global touch flag rather than a local field, so every
    /// place here that sets it to false must later set it back to true, or input stays blocked
    /// after this screen.
    /// </summary>
    public bool touchEnabled
    {
        get {
            return Managers.Screen.TouchEnabled;
        }
        set {
            Managers.Screen.TouchEnabled = value;
        }
    }

    public const string PARAM_OUTRO = "PARAM_OUTRO";
    /// <summary>
    /// ScreenParams holds its values as strings, so Start parses these IDs with int.TryParse; an
    /// unparsable value is ignored rather than thrown.
    /// </summary>
    public const string PARAM_CAMPAIGN_ID = "PARAM_CAMPAIGN_ID";
    public const string PARAM_MISSION_ID = "PARAM_MISSION_ID";
    public GameObject UIContainer;

    public tk2dCameraAnchor BottomUICameraAnchor;
    public LTEButton LimitedEventButton;
    public MapScroller Scroller;
    public Transform Vortex;
    public GuildChatButton guildChatButton;

    /// <summary>
    /// Runs once before any Messenger event can reach this object, so the scroller and
    /// BossSelectPopup are ready by the time StartRoutine or a node tap uses them.
    /// </summary>
    private void Start()
    {
        LimitedEventButton.SetOnTap(delegate
        {  
            NavigateTo(TScreen.EventMap);
        });

        // LTE campaigns are filtered out here, and this filtered list is what the scroller, the
        // unlocked-campaign lookup and the popup's first Init all use.
        var campaings = Managers.Mission.GetCampaigns().FindAll(x => !Managers.Mission.IsLTECampaign(x.ID));

        int initialCampaignID = Managers.Mission.CurrentCampaignID;
        // The mission popup is only considered when a campaign ID was passed; for example, a
        // PARAM_CAMPAIGN_ID of "3" with a PARAM_MISSION_ID of "12" opens the scroller at campaign
        // 3 and shows mission 12's popup.
        if (Managers.Screen.ScreenParams.ContainsKey(PARAM_CAMPAIGN_ID)) {
            int id;
            if (int.TryParse(Managers.Screen.ScreenParams[PARAM_CAMPAIGN_ID], out id)) {
                initialCampaignID = id;
            }

            int missionId;
            if (Managers.Screen.ScreenParams.ContainsKey(PARAM_MISSION_ID) && int.TryParse(Managers.Screen.ScreenParams[PARAM_MISSION_ID], out missionId)) {
                ShowMissionPopup(missionId);
            }
        }

        // initialCampaignID was read before this block, so the scroller still opens on that
        // campaign; this block only moves the mission manager's current campaign to the one that
        // contains the newly unlocked mission.
        if (Managers.Mission.UnlockedMissionID > 0)
        {
            Campaign unlockedCampaign = campaings.Find(x => x.Missions.Contains(Managers.Mission.UnlockedMissionID));

            if(unlockedCampaign != null) {
                Managers.Mission.CurrentCampaignID = unlockedCampaign.ID;
            }
        }

        this.Scroller.Init(campaings, initialCampaignID);
        // A tap on a node opens the popup only if the mission manager returns data for that
        // mission; otherwise a message tells the player whether the whole campaign or an earlier
        // mission is still locked.
        Scroller.SetOnMapNodeTap(new Action<int, int>((missionID, campaignID) => {
            ServiceMissionData mission = Managers.Mission.UnlockedMissionData(missionID);

            if (mission != null)
            {
                ShowMissionPopup(missionID);
            }
            else
            {
                string text;
                if (Managers.Mission.IsCampaignLocked(campaignID)) {
                    text = LocalizationUtil.getLocalizedString("Messages/Complete Campaign Message", string.Empty);
                }
                else {
                    text = LocalizationUtil.getLocalizedString("Messages/Complete Mission Message", string.Empty);
                }
              
                Managers.Popup.Message(text, null, null, 4f, 0f, 600f, 208f, false);
            }

        }));

        // The popup is registered and given the first mission of the first listed campaign, so
        // this line expects at least one non-LTE campaign with at least one mission; an empty list
        // makes the index throw.
        Managers.Popup.Add<BossSelectPopup>(BossSelectPopup.gameObject).Init(campaings[0].Missions[0]);
        // The popup is hidden and shown many times from here on, so it is kept rather than rebuilt
        // on each ShowMissionPopup call.
        BossSelectPopup.DontDestroyOnHide = true;
        BossSelectPopup.setOnPlayCutscene(new Action<Mission>(m => {
            StartCoroutine(AutoCloseMissionPopup(m));
        }));

        guildChatButton.SetOnAction(
            () =>
                {
                    ShowGuildChatPopup();
                });
        
        // Every listener added here has a matching RemoveListener in OnDestroy; keep the two lists
        // identical when adding events.
        Messenger.AddListener("DISPLAY_SHOP", ShowShopPopup);
        Messenger.AddListener("BACK_BUTTON_PRESSED", GoBack);
        Messenger<int>.AddListener("MAP_SCROLL_TO_CAMPAIGN", GoToCampaign);
        Messenger<int>.AddListener("MAP_SHOW_MISSION", ShowMissionPopup);
        Messenger.AddListener("SCREEN_INITIALIZED", OnScreenInitialized);
        Messenger.AddListener("SCREEN_LOADED", OnScreenLoaded);

        // The hide handler is set before Hide is called, so OnStartBattle runs only after the
        // popup has finished hiding, not while it is still on screen.
        BossSelectPopup.setOnStartBattle(new Action<int>(id => {
            BossSelectPopup.setOnHide(p => OnStartBattle(id));
            BossSelectPopup.Hide();
        }));
        BossSelectPopup.OnAutoBattle += id => {
            StartCoroutine(AutoBattleRoutine(id));
        };


    }

    /// <summary>
    /// Messenger is static, so without these removals it would keep calling methods on this
    /// destroyed controller after the scene unloads.
    /// </summary>
    private void OnDestroy() {
        Messenger.RemoveListener("DISPLAY_SHOP", ShowShopPopup);
        Messenger.RemoveListener("BACK_BUTTON_PRESSED", GoBack);
        Messenger<int>.RemoveListener("MAP_SCROLL_TO_CAMPAIGN", GoToCampaign);
        Messenger<int>.RemoveListener("MAP_SHOW_MISSION", ShowMissionPopup);
        Messenger.RemoveListener("SCREEN_INITIALIZED", OnScreenInitialized);
        Messenger.RemoveListener("SCREEN_LOADED", OnScreenLoaded);
    }

    /// <summary>
    /// StartRoutine waits for this event instead of Start, so the post-load sequence begins only
    /// once the screen manager has finished initializing.
    /// </summary>
    void OnScreenInitialized()
    {
        StartCoroutine(StartRoutine());
    }

    void OnScreenLoaded()
    {
    }

    
    /// <summary>
    /// Touch stays disabled for the whole sequence: leader unlock, then map unlock animations, then
    /// completed achievements, each waiting for the one before to finish.
    /// </summary>
    IEnumerator StartRoutine()
    {
        touchEnabled = false;

        yield return StartCoroutine(Managers.Deck.ShowLeaderUnlock());

        yield return StartCoroutine(Scroller.UnlockRoutine());

        yield return StartCoroutine(Managers.Achievement.ShowCompletedAchievements());

        // The analytics event is sent only when COMBAT_WON is among the screen params and the
        // session value stored under COMBAT_WON is exactly 3, and only if the API object exists
        // and reports ready.
        if (Managers.Screen.ScreenParams.ContainsKey("COMBAT_WON") && (int)Managers.Player.SessionEventGet("COMBAT_WON") == 3) {
            var data = KongregateAPI.GetAPI();
            if (null != data && data.IsReady()) {
                data.Analytics.AddEvent("swrve.cross_promo2", new Dictionary<string, object>());
            }
        }

        Popup promptPopup = null;
        // SHOW_AD_CRATE takes precedence, so when it is present POPUP_PROMPT is ignored and at
        // most one prompt popup is shown. int.Parse throws on a non-numeric value.
        if (Managers.Screen.ScreenParams.ContainsKey("SHOW_AD_CRATE")) {
            ServiceItemData crate = Managers.Items.GetItem(int.Parse(Managers.Screen.ScreenParams["SHOW_AD_CRATE"]));
            if (crate != null) {
                promptPopup = Managers.Popup.Load<AdCratePopup>().Init(crate);
            }
        }
        else if (Managers.Screen.ScreenParams.ContainsKey("POPUP_PROMPT")) {
            // A pending post-battle guide wins over the rate-us check, and it is cleared after use
            // so it is shown only once.
            if (Managers.Player.PostBattleGuide != null) {
                promptPopup = Managers.Popup.Load<PostBattleSuggestionPopup>().Init(Managers.Player.PostBattleGuide);
                Managers.Player.PostBattleGuide = null;
            }
            else {
                promptPopup = CheckRateUsPopup();
            }

            // The switch runs only when neither the guide nor the rate-us popup was chosen; an
            // unknown prompt value leaves promptPopup null, so no popup appears.
            if (promptPopup == null) {
                switch (Managers.Screen.ScreenParams["POPUP_PROMPT"]) {
                case "SHOP_PROMPT":
                    promptPopup = Managers.Popup.Load<PostBattleSuggestionPopup>().Init("Shop");
                    (promptPopup as PostBattleSuggestionPopup).setOnAction(x =>
                        {
                            Managers.Popup.Load<ShopPopup>().Init
                                (0, "shop", "home_screen").ShowOrQueue();
                        });
                    // Each prompt records a session event under its own name, which other code can
                    // check to avoid repeating that prompt in the same session.
                    Managers.Player.SessionEventAdd("SHOP_PROMPT");
                    break;

                case "RESEARCH_PROMPT":
                    promptPopup = Managers.Popup.Load<PostBattleSuggestionPopup>().Init("Research");
                    (promptPopup as PostBattleSuggestionPopup).setOnAction(x =>
                        {
                            NavigateTo(TScreen.Research);
                        });
                    Managers.Player.SessionEventAdd("RESEARCH_PROMPT");
                    break;

                case "UPGRADE_PROMPT":
                    promptPopup = Managers.Popup.Load<PostBattleSuggestionPopup>().Init("Upgrade");
                    (promptPopup as PostBattleSuggestionPopup).setOnAction(x =>
                        {
                            NavigateTo(TScreen.EditDeck);
                        });
                    Managers.Player.SessionEventAdd("UPGRADE_PROMPT");
                    break;

                case "ARENA_PROMPT":
                    promptPopup = Managers.Popup.Load<PostBattleSuggestionPopup>().Init("Arena");
                    (promptPopup as PostBattleSuggestionPopup).setOnAction(x =>
                        {
                            NavigateTo(TScreen.PvP);
                        });
                    Managers.Player.SessionEventAdd("ARENA_PROMPT");
                    break;

                case "EDIT_DECK_PROMPT":
                    promptPopup = Managers.Popup.Load<PostBattleSuggestionPopup>().Init("Edit Deck");
                    (promptPopup as PostBattleSuggestionPopup).setOnAction(x =>
                        {
                            NavigateTo(TScreen.EditDeck);
                        });
                    Managers.Player.SessionEventAdd("EDIT_DECK_PROMPT");
                    break;
                }
            }
        }

        if (promptPopup != null) {
            promptPopup.Show();
        }

        // Touch returns and SCENE_READY is broadcast only after the prompt is shown, so listeners
        // see the screen once its opening sequence is complete.
        touchEnabled = true;

        Messenger.Broadcast("SCENE_READY");
    }

    /// <summary>
    /// Returns the rate-us popup only when every gate passes, and records RATE_US_PROMPT so it
    /// appears at most once per session. This method reads the counters in PlayerPrefs but never
    /// increments them.
    /// </summary>
    Popup CheckRateUsPopup() {
        // CHeck for no repeats.
        if (Managers.Player.SessionEventExists("RATE_US_PROMPT")) {
            return null;
        }

        // CHeck for active review.
        if (!Managers.Player.ConfigData.ReviewEnabled) {
            return null;
        }
        // check for already reviewed.
        if (PlayerPrefs.GetInt("skip_review") == 1) {
            return null;
        }

        // check for number of times shown.
        int timeRemaining = PlayerPrefs.GetInt("num_review_shown");
        // The check is strictly greater-than; with ReviewMaxCount 3, a stored count of 3 still
        // passes and a count of 4 returns null.
        if (timeRemaining > Managers.Player.ConfigData.ReviewMaxCount) {
            return null;
        }

        // check for threshold.
        int winCount = PlayerPrefs.GetInt("review_wins");
        bool winningReady = (winCount >= Managers.Player.ConfigData.ReviewTriggerThreshold);

        // Check Tutorial.. actually check research preference
        bool research_widg = (PlayerPrefs.GetInt("TutorialComplete_" + 200) == 1);
        bool research_preference = (PlayerPrefs.GetInt("TutorialComplete_" + 201) == 1);
        // When ReviewResearchRequired is false the tutorial flags are ignored; otherwise both
        // tutorial-complete prefs, keyed 200 and 201, must equal 1.
        bool isTutorialReady = !Managers.Player.ConfigData.ReviewResearchRequired || (research_widg && research_preference);

        // check for level.
        bool levelReady = Managers.Player.Level >= Managers.Player.ConfigData.ReviewMinLevel;

        if (winningReady && isTutorialReady && levelReady) {
            Managers.Player.SessionEventAdd("RATE_US_PROMPT");
            return Managers.Popup.Load<RateUs5StarPopup>().Init();
        }


        return null;
    }

    public void ShowGuildChatPopup()
    {
        // Opens the external guild chat window through the API; the result of GetAPI is used
        // directly, with none of the IsReady check done in StartRoutine.
        KongregateAPI Kong = KongregateAPI.GetAPI();
        Kong.Mobile.OpenKongregateWindow("guild_chat");
    }


    /// <summary>
    /// Keeps touch off while it waits half a second and shows the popup for the last mission; if a
    /// mission was just unlocked, it hides the popup again after three more seconds.
    /// </summary>
    IEnumerator AutoOpenMissionPopup()
    {
        if(BossSelectPopup == null)
            yield return null;

        touchEnabled = false;
        yield return new WaitForSeconds(0.5f);
        ShowMissionPopup(Managers.Mission.LastMissionID);
        if (Managers.Mission.UnlockedMissionID != 0)
        {
            yield return new WaitForSeconds(3);

            BossSelectPopup.Hide();
        }
        touchEnabled = true;

    }

    /// <summary>
    /// Blocks touch for half a second while the popup hides before a cutscene plays, so no tap
    /// lands on the map during the hide.
    /// </summary>
    IEnumerator AutoCloseMissionPopup(Mission m)
    {
        touchEnabled = false;
        BossSelectPopup.Hide();
        yield return new WaitForSeconds(.5f);
        touchEnabled = true;
    }

    /// <summary>
    /// A single entry point used by node taps, the MAP_SHOW_MISSION message and screen params; it
    /// re-inits the shared popup with the given mission and shows it.
    /// </summary>
    void ShowMissionPopup(int missionID)
    {
        if (BossSelectPopup == null)
            return;

        BossSelectPopup.Init(missionID).Show();
    }

    /// <summary>
    /// The campaign shown in the scroller becomes the manager's current campaign before the
    /// request, the same as a normal battle start does.
    /// </summary>
    IEnumerator AutoBattleRoutine(int missionId)
    {
        BossSelectPopup.Hide();

        Managers.Mission.CurrentCampaignID = Scroller.CurrentCampaignID;

        touchEnabled = false;
        // Automatic achievement display is turned off so achievements appear at a set point after
        // the results. It is turned back on after that point.
        Managers.Achievement.AutoShowCompleted = false;

        LoadingPopup loadingPopup = Managers.Popup.Loading(LocalizationUtil.LocalizeUI("Loading"));

        AutoBattleResponse response = null;
        // The callback stores the reply in response, and the routine continues only after the
        // yielded request has finished.
        yield return Managers.Mission.AutoBattle(missionId, res => {
            response = res;
        });

        MilaNex.Assert(response != null, "Didn't recieve a response from auto battle request");

        loadingPopup.Hide();

        if (response.Response.Result) {
            // On success, if the battle unlocked a mission, the final ShowMissionPopup opens that
            // new mission instead of the one just played.
            if (Managers.Mission.UnlockedMissionID != 0) {
                missionId = Managers.Mission.UnlockedMissionID;
            }

            yield return BattleResultsPopup.Show(response.BattleData);
            // The scroller is refreshed before UnlockRoutine so the unlock animation plays on the
            // updated map.
            Scroller.Refresh();
            yield return Scroller.UnlockRoutine();
            yield return Managers.Achievement.ShowCompletedAchievements();
            Managers.Achievement.AutoShowCompleted = true;

            yield return BattleResultsPopup.PromptAdCrate(response.BattleData);
        }

        ShowMissionPopup(missionId);

        touchEnabled = true;
    }

    /// <summary>
    /// Called from the popup's hide handler; it locks touch and syncs the current campaign before
    /// StartMission sends the request.
    /// </summary>
    void OnStartBattle(int missionID)
    {
        this.touchEnabled = false;
        Managers.Mission.CurrentCampaignID = Scroller.CurrentCampaignID;
        StartMission(missionID);
    }

    /// <summary>
    /// Sends the start request behind a loading popup; on failure it restores touch and
    /// achievements and offers a deck edit, and on success it plays the exit transition and then
    /// loads Combat.
    /// </summary>
    void StartMission(int missionID)
    {
        Managers.Achievement.AutoShowCompleted = false;
        this.touchEnabled = false;

        LoadingPopup loading = Managers.Popup.Loading(LocalizationUtil.LocalizeUI("Loading...", "Loading..."));

        Managers.Mission.StartMission(missionID, new Action<StartMissionResponse>(
            (StartMissionResponse response) => {
                loading.Hide();

                if (!response.Response.Result)
                {
                    Managers.Achievement.AutoShowCompleted = true;
                    touchEnabled = true;

                    var popup = Managers.Popup.Load<CallToActionPopup>();
                    popup.Init(LocalizationUtil.LocalizeUI("Invalid Deck"),
                        LocalizationUtil.LocalizeUI("Your active deck is not valid."),
                        LocalizationUtil.LocalizeUI("Edit Deck"),
                        "icon_pack1");

                    // The action only installs a hide handler, so navigating to EditDeck waits
                    // until the call-to-action popup has finished hiding.
                    popup.setOnAction((x => {
                        popup.setOnHide(a =>
                            {
                                Managers.Screen.NavigateTo(TScreen.EditDeck);
                            });
                    }));

                    popup.Show();

                    return;
                }

                MapCampaignView mapCampaign = Scroller.CurrentCampaignView;

                // The current campaign view, background and sky are unparented and marked
                // DontDestroyOnLoad so they outlive the scene change to Combat, while the rest of
                // the map is destroyed.
                mapCampaign.transform.SetParent(null);
                DontDestroyOnLoad(mapCampaign.gameObject);

                MapBackground BG = Scroller.CurrentBackground;

                BG.transform.SetParent(null);
                DontDestroyOnLoad(BG.gameObject);

                tk2dSlicedSprite sky = Scroller.CurrentSky;

                sky.transform.SetParent(null);
                DontDestroyOnLoad(sky.gameObject);

                // Every tween is inserted at time 0, so all of them play at the same time, and the
                // flow removes itself when it completes.
                GoTweenFlow flow = new GoTweenFlow();
                flow.autoRemoveOnComplete = true;
                foreach (MapNodeView node in mapCampaign.Nodes)
                {
                    // Only active nodes are faded; inactive ones get no tween.
                    if (node.gameObject.activeSelf)
                        flow.insert(0, node.FadeOutTween());
                }

                if (Vortex != null)
                {
                    GoTween vortTween = new GoTween(Vortex, 0.2f, new GoTweenConfig().localPosition(new Vector3(0, -2, 0)).setEaseType(GoEaseType.QuadIn));
                    flow.insert(0, vortTween);
                }
                tk2dCameraAnchor ulAnchor = UIContainer.transform.Find("UpperLeft").GetComponent<tk2dCameraAnchor>();
                // Each screen anchor is moved 400 pixels outward in its own direction (left,
                // right, up or down) over 0.2 seconds, so the UI slides off screen.
                GoTween ulAnchorTween = new GoTween(ulAnchor, 0.2f, new GoTweenConfig().vector2Prop("AnchorOffsetPixels", new Vector2(-400, 0)).setEaseType(GoEaseType.QuadIn));
                flow.insert(0, ulAnchorTween);

                tk2dCameraAnchor urAnchor = UIContainer.transform.Find("UpperRight").GetComponent<tk2dCameraAnchor>();
                GoTween urAnchorTween = new GoTween(urAnchor, 0.2f, new GoTweenConfig().vector2Prop("AnchorOffsetPixels", new Vector2(400, 0)).setEaseType(GoEaseType.QuadIn));
                flow.insert(0, urAnchorTween);

                tk2dCameraAnchor ucAnchor = UIContainer.transform.Find("UpperCenter").GetComponent<tk2dCameraAnchor>();
                GoTween ucAnchorTween = new GoTween(ucAnchor, 0.2f, new GoTweenConfig().vector2Prop("AnchorOffsetPixels", new Vector2(0, 400)).setEaseType(GoEaseType.QuadIn));
                flow.insert(0, ucAnchorTween);

                tk2dCameraAnchor mlAnchor = UIContainer.transform.Find("MiddleLeft").GetComponent<tk2dCameraAnchor>();
                GoTween mlAnchorTween = new GoTween(mlAnchor, 0.2f, new GoTweenConfig().vector2Prop("AnchorOffsetPixels", new Vector2(-400, 0)).setEaseType(GoEaseType.QuadIn));
                flow.insert(0, mlAnchorTween);

                tk2dCameraAnchor mrAnchor = UIContainer.transform.Find("MiddleRight").GetComponent<tk2dCameraAnchor>();
                GoTween mrAnchorTween = new GoTween(mrAnchor, 0.2f, new GoTweenConfig().vector2Prop("AnchorOffsetPixels", new Vector2(400, 0)).setEaseType(GoEaseType.QuadIn));
                flow.insert(0, mrAnchorTween);

                tk2dCameraAnchor llAnchor = UIContainer.transform.Find("LowerLeft").GetComponent<tk2dCameraAnchor>();
                GoTween llAnchorTween = new GoTween(llAnchor, 0.2f, new GoTweenConfig().vector2Prop("AnchorOffsetPixels", new Vector2(-400, 0)).setEaseType(GoEaseType.QuadIn));
                flow.insert(0, llAnchorTween);

                tk2dCameraAnchor lrAnchor = UIContainer.transform.Find("LowerRight").GetComponent<tk2dCameraAnchor>();
                GoTween lrAnchorTween = new GoTween(lrAnchor, 0.2f, new GoTweenConfig().vector2Prop("AnchorOffsetPixels", new Vector2(400, 0)).setEaseType(GoEaseType.QuadIn));
                flow.insert(0, lrAnchorTween);

                tk2dCameraAnchor lcAnchor = UIContainer.transform.Find("LowerCenter").GetComponent<tk2dCameraAnchor>();
                GoTween lcAnchorTween = new GoTween(lcAnchor, 0.2f, new GoTweenConfig().vector2Prop("AnchorOffsetPixels", new Vector2(0, -400)).setEaseType(GoEaseType.QuadIn));
                flow.insert(0, lcAnchorTween);

                if (Scroller.PrevCampaignView)
                {
                    // The passing of true makes the neighbouring campaign views move 4 units left
                    // or right of their current position rather than to a fixed point.
                    GoTween prevCampTween = new GoTween(Scroller.PrevCampaignView.transform, 0.2f, new GoTweenConfig().localPosition(new Vector3(-4, 0, 0), true).setEaseType(GoEaseType.QuadIn));
                    flow.insert(0, prevCampTween);
                }
                if (Scroller.NextCampaignView)
                {
                    GoTween nextCampTween = new GoTween(Scroller.NextCampaignView.transform, 0.2f, new GoTweenConfig().localPosition(new Vector3(4, 0, 0), true).setEaseType(GoEaseType.QuadIn));
                    flow.insert(0, nextCampTween);
                }

                // Combat is loaded only after the whole flow has finished, and by the no-fade path
                // of NavigateTo.
                flow.setOnCompleteHandler(x => {
                    NavigateTo(TScreen.Combat, false);
                });

                flow.play();
        }));
    }

    /// <summary>
    /// With fadeOut false, keepBundleIDs is set to the current campaign's bundle before navigating;
    /// this is the path StartMission uses after it keeps that campaign's objects across the load.
    /// </summary>
    void NavigateTo(TScreen screen, bool fadeOut = true)
    {
        if (fadeOut)
        {
            Managers.Screen.NavigateTo(screen);
        }
        else
        {
            Managers.Assets.keepBundleIDs = new int[] { Scroller.CurrentCampaignView.campaign.BundleID };
            Managers.Screen.NavigateTo(screen, true);
        }
    }

    void GoToCampaign(int campaignID)
    {
        Scroller.GoToCampaign(campaignID);
    }

    /// <summary>
    /// Touch stays off until the scroller calls back at the end of the scroll, so a second tap
    /// cannot start a competing scroll.
    /// </summary>
    public void GoToPreviousCampaign()
    {
        touchEnabled = false;
        Scroller.ScrollToPreviousCampaign(() => touchEnabled = true);
    }

    public void GoToNextCampaign()
    {
        touchEnabled = false;
        Scroller.ScrollToNextCampaign(() => touchEnabled = true);
    }

    public void ShowChapterSelectPopup()
    {
        // The popup gets the scroller's campaign list and unlocked index; the picked index scrolls
        // the map there and then closes the popup.
        var popup = Managers.Popup.Load<ChapterSelectPopup>().Init(Scroller.Campaigns, Scroller.CurrentUnlockedCampaignIndex);
        popup.SetOnAction(index => {
            Scroller.GoToIndex(index);
            popup.Hide();
        });

        popup.Show();
    }

    /// <summary>
    /// Also the DISPLAY_SHOP message handler, so other screens can open the shop while this map is
    /// loaded.
    /// </summary>
    public void ShowShopPopup()
    {        
        ShopPopup popup = Managers.Popup.Shop(0, "quest", "pve_screen");
        popup.Show();
    }

    public void ShowQuestsPopup()
    {
        Managers.Achievement.ShowQuestsPopup(0);
    }

    /// <summary>
    /// Handles BACK_BUTTON_PRESSED and always returns to the Home screen.
    /// </summary>
    public void GoBack()
    {
        Managers.Screen.NavigateTo(TScreen.Home);
    }

    void ShowInventoryPopup()
    {
        ItemsPopup popup = Managers.Popup.Load<ItemsPopup>().Init(-1);
        popup.Show();
    }

    /// <summary>
    /// The shared mission popup; Start registers it with the popup manager, sets DontDestroyOnHide
    /// and wires its callbacks, and every other method reuses this one instance.
    /// </summary>
    public BossSelectPopup BossSelectPopup;

 
}
