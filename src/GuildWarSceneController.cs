/*
 * Runs the guild war screen. On load it places projectile effects into slots and registers message
 * listeners. Once the screen is initialized it fetches the war status and plays the intro
 * sequence. AnimateGuildWarUpdate is the shared path, used at start and on each
 * "UPDATE_GUILD_WAR_STATUS" message. It compares the current match with the last match ID and
 * point totals stored on the guild war manager. From that it chooses a full cliff out/in sequence
 * or a plain score refresh. _displayInitialized, _isAnimating and _explosionRoutine keep that
 * sequence and the looping explosion coroutine apart.
 */
using LanviMex.Utils;
using static DorvaDex.AbstractManagers;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GuildWarSceneController : MonoBehaviour
{
    public Transform Background;
    public Transform BottomCenterUI;
    public Transform TopLeftUI;
    public Transform TopCenterUI;
    public Transform TopRightUI;
    public tk2dCameraAnchor BottomUICameraAnchor;
    public Animator LeftCliffAnimator;
    public Animator RightCliffAnimator;
    public tk2dSpriteAnimator LeftExplosion;
    public tk2dSpriteAnimator RightExplosion;
    /// <summary>
    /// Start gives each slot one distinct projectile, picked at random. Projectiles needs at least
    /// as many entries as there are slots: when the working list is empty, Random.Range(0, 0)
    /// returns 0 and indexing the empty list throws.
    /// </summary>
    public Transform[] ProjectileSlots;
    public GameObject[] Projectiles;
    /// <summary>
    /// Start sets alpha to 0. The full update sequence drives it toward 1 when the cliffs move in
    /// and back toward 0 when they move out.
    /// </summary>
    public Fader SkyRedTintFader;

    public GuildWarMatchDisplay CurrentMatchDisplay;
    public GameObject FightButton;
    public GameObject WaitingText;

    public AssetPrefab[] EnergyIcons;
    public GuildWarEnergyBar EnergyBar;

    public GameObject PlayerRankingsTab;
    public GameObject OpponentRankingsTab;

    public GuildChatButton guildChatButton;

    // Prefabs
    public GameObject GuildWarMatchResultPopupPrefab;
    public GameObject GuildWarMatchRankingsPopupPrefab;
    public GameObject GuildWarInfoPopupPrefab;
    public GameObject GuildWarRewardsPopupPrefab;
    public GameObject DeckSelectPopupPrefab;

    /// <summary>
    /// The rankings and info popups are kept so OnUpdateGuildWarStatus can put off a refresh while
    /// either one is visible.
    /// </summary>
    private GuildWarMatchRankingsPopup _rankingsPopup;
    private EventInfoPopup _infoPopup;
    /// <summary>
    /// Read inside its own hide callback to get the deck the player picked.
    /// </summary>
    private DeckSelectPopup _deckPopup;

    /// <summary>
    /// False until the first AnimateGuildWarUpdate with data reaches its end. While false, the
    /// energy bar is set directly instead of animated, and the move-out half of the sequence is
    /// skipped.
    /// </summary>
    private bool _displayInitialized;
    /// <summary>
    /// Holds whichever of FightButton or WaitingText was last slid in. It starts null, so the first
    /// full sequence always slides its button in.
    /// </summary>
    private GameObject _currentButtonOnScreen;
    /// <summary>
    /// Set while AnimateGuildWarUpdate runs, so ShowExplosion skips its sound and shake during the
    /// sequence.
    /// </summary>
    private bool _isAnimating;
    /// <summary>
    /// Filled in slot order by Start. The full sequence stops these on move-out and plays them only
    /// while a match is in progress.
    /// </summary>
    private List<ParticleSystem> _particleSystems;
    /// <summary>
    /// Each ShowExplosion pass stores its successor here, so one StopCoroutine on this handle ends
    /// the whole loop.
    /// </summary>
    private Coroutine _explosionRoutine;

    /// <summary>
    /// Passed to the tutorial manager: 1 goes with the "guildWarWaitingForMatch" event and 2 with
    /// "guildWarMatchInProgress".
    /// </summary>
    public const int RUMBLE_TUTORIAL_1_ID = 750;
    public const int RUMBLE_TUTORIAL_2_ID = 751;

    private bool touchEnabled
    {
        get { return Managers.Screen.TouchEnabled; }
        set { Managers.Screen.TouchEnabled = value; }
    }

    private void Awake()
    {
        _displayInitialized = false;
        _currentButtonOnScreen = null;
        _isAnimating = false;

        _particleSystems = new List<ParticleSystem>();

        // Each call builds a new Callback. OnDestroy removes listeners with freshly built
        // delegates, which match because C# delegate equality compares target and method.
        Messenger.AddListener("SCREEN_TRANSITION_IN", new Callback(this.ScreenTransitionIn));
        Messenger.AddListener("SCREEN_TRANSITION_OUT", new Callback(this.ScreenTransitionOut));
        Messenger.AddListener("SCREEN_INITIALIZED", new Callback(this.OnScreenInitialized));
        Messenger.AddListener("SCREEN_LOADED", new Callback(this.OnScreenLoaded));
        // The status listener is added only when a war exists at Awake, and OnDestroy repeats that
        // check before removing it.
        if (Managers.GuildWar.CurrentGuildWar != null)
        {
            Messenger.AddListener("UPDATE_GUILD_WAR_STATUS", new Callback(this.OnUpdateGuildWarStatus));
        }
        Messenger.AddListener("TUTORIAL_DEACTIVATED", new Callback(this.EndTutorial));
        Messenger.AddListener("BACK_BUTTON_PRESSED", new Callback(this.GoBack));
    }

    private void Start()
    {
        guildChatButton.SetOnAction(ShowGuildChatPopup);
        EnergyBar.gameObject.SetActive(false);
        // Start puts the elements at their hidden offsets. The 5 unit drop equals the net +5 (5.5
        // then -0.5) of the slide-in chain in AnimateGuildWarUpdate, and the +2 on TopCenterUI
        // equals its net -2 (-2.5 then +0.5).
        FightButton.transform.localPosition -= new Vector3(0, 5f);
        WaitingText.transform.localPosition -= new Vector3(0, 5f);
        TopCenterUI.localPosition += new Vector3(0, 2f, 0);
        // Tabs start at x ±1.14, the same x the waiting layout uses on ultra-wide screens.
        PlayerRankingsTab.transform.localPosition = new Vector3(-1.14f, PlayerRankingsTab.transform.localPosition.y, PlayerRankingsTab.transform.localPosition.z);
        OpponentRankingsTab.transform.localPosition = new Vector3(1.14f, OpponentRankingsTab.transform.localPosition.y, OpponentRankingsTab.transform.localPosition.z);
        // TransitionInAnimation scales the background from this 0.8 up to 1, and
        // TransitionOutAnimation takes it back to 0.8.
        Background.localScale = Vector3.one * 0.8f;
        SkyRedTintFader.alpha = 0f;
        if (Managers.Screen.IsUltraWide)
        {
            SkyRedTintFader.transform.localPosition += new Vector3(0.64f, 0f, 0f);
        }
        // The copy lets picked projectiles be removed so no projectile fills two slots. Any
        // projectile left over stays inactive.
        List<GameObject> projectiles = new List<GameObject>(Projectiles);
        foreach (var projectile in projectiles)
        {
            projectile.SetActive(false);
        }

        foreach (var slot in ProjectileSlots)
        {
            // The int overload excludes the upper bound, so the index is always valid. With 4
            // projectiles and 3 slots the ranges are 0–3, 0–2 and 0–1, and one projectile is left
            // unused.
            int i = Random.Range(0, projectiles.Count);
            var projectile = projectiles[i];
            projectiles.Remove(projectile);
            projectile.transform.SetParent(slot);
            projectile.transform.localPosition = Vector3.zero;
            projectile.transform.localEulerAngles = Vector3.zero;
            projectile.SetActive(true);
            _particleSystems.Add(projectile.GetComponent<ParticleSystem>());
        }

        if (Managers.GuildWar.CurrentGuildWar != null)
        {
            // The war is marked as seen by its EventID as soon as this screen starts.
            Managers.GuildWar.MarkGuildWarAsSeen(Managers.GuildWar.CurrentGuildWar.EventID);
        }
    }

    private void OnDestroy()
    {
        Messenger.RemoveListener("SCREEN_TRANSITION_IN", new Callback(this.ScreenTransitionIn));
        Messenger.RemoveListener("SCREEN_TRANSITION_OUT", new Callback(this.ScreenTransitionOut));
        Messenger.RemoveListener("SCREEN_INITIALIZED", new Callback(this.OnScreenInitialized));
        Messenger.RemoveListener("SCREEN_LOADED", new Callback(this.OnScreenLoaded));
        // A restart has cleared the managers before the scene unloads; the listener goes then too.
        if (Managers.GuildWar == null || Managers.GuildWar.CurrentGuildWar != null)
        {
            Messenger.RemoveListener("UPDATE_GUILD_WAR_STATUS", new Callback(this.OnUpdateGuildWarStatus));
        }
        Messenger.RemoveListener("TUTORIAL_DEACTIVATED", new Callback(this.EndTutorial));
        Messenger.RemoveListener("BACK_BUTTON_PRESSED", new Callback(this.GoBack));
    }

    private void OnScreenInitialized()
    {
        // The status fetch and intro wait for SCREEN_INITIALIZED instead of running in Start.
        StartCoroutine(StartRoutine());
    }

    private void OnScreenLoaded()
    {
        // Automatic achievement popups are turned off so StartRoutine can show completed
        // achievements itself, after the status call.
        Managers.Achievement.AutoShowCompleted = false;
    }

    private void EndTutorial()
    {
        // After a tutorial closes, this starts the in-match tutorial if a match is running and
        // tutorial 2 isn't done. It marks tutorial 1 complete first, the same branch used at the
        // end of AnimateGuildWarUpdate.
        if (Managers.GuildWar.CurrentGuildWar == null || Managers.GuildWar.CurrentGuildWar.GuildWarData == null)
        {
            return;
        }

        // A match is in progress when the event hasn't ended and its start time has passed. With
        // EndTime 1000 and MatchStartTime 400, a time of 500 counts as in a match; a time of 300
        // is still waiting.
        bool eventInProgress = Managers.GuildWar.CurrentGuildWar.EndTime > GameTime.seconds;
        bool matchInProgress = eventInProgress && Managers.GuildWar.CurrentGuildWar.GuildWarData.MatchStartTime < GameTime.seconds;
        bool tutorial2Triggered = matchInProgress && !Managers.Tutorial.IsTutorialComplete(RUMBLE_TUTORIAL_2_ID);
        if (tutorial2Triggered)
        {
            Managers.Tutorial.AutoCompleteTutorial(RUMBLE_TUTORIAL_1_ID);
            Managers.Tutorial.EventTriggered("guildWarMatchInProgress");
        }
    }

    private IEnumerator StartRoutine()
    {
        // Touch stays off from here through the leader unlock, the status call and the popups
        // until the intro sequence ends.
        touchEnabled = false;

        // Wait for the player leader to be unlocked
		yield return StartCoroutine(Managers.Deck.ShowLeaderUnlock());

        // The callback clears wait and the loop below checks it once per frame.
        // guildWarStatusResponse stays null when the call reports failure.
        bool wait = true;
        GetGuildWarStatusResponse guildWarStatusResponse = null;

        LoadingPopup loading = Managers.Popup.Loading(LocalizationUtil.LocalizeUI("Loading...", "Loading..."));
        Managers.GuildWar.GetGuildWarStatus((response) =>
        {
            loading.Hide();

            if (response.Response.Result)
            {
                guildWarStatusResponse = response;
            }

            wait = false;
        });

        while (wait)
        {
            yield return null;
        }

        // Achievement and milestone popups are skipped while a tutorial is active so they don't
        // cover it.
        if (!Managers.Tutorial.IsActive)
        {
            yield return StartCoroutine(Managers.Achievement.ShowCompletedAchievements());
            yield return StartCoroutine(Managers.Events.ShowCompleteMilestoneRewards(8));
        }

        yield return StartCoroutine(AnimateGuildWarUpdate(guildWarStatusResponse));

        touchEnabled = true;
        // SCENE_READY is broadcast only after the whole intro has played and touch is back on.
        Messenger.Broadcast("SCENE_READY");
    }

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
        // The wait below equals the 0.6 duration passed here.
        Go.to(Background, 0.6f, new GoTweenConfig().scale(Vector3.one, false).setEaseType(GoEaseType.QuadInOut));

        yield return new WaitForSeconds(0.6f);
    }

    private IEnumerator TransitionOutAnimation()
    {
        Go.to(Background, 0.6f, new GoTweenConfig().scale(Vector3.one * 0.8f, false).setEaseType(GoEaseType.QuadInOut));
        // The +2.5 move on TopCenterUI reverses the -2.5 drop used when it enters.
        Go.to(TopCenterUI, 0.25f, new GoTweenConfig().localPosition(new Vector3(0f, 2.5f, 0), true).setEaseType(GoEaseType.QuadIn));

        yield return new WaitForSeconds(0.6f);
    }

    private IEnumerator ShowExplosion(float delay = 0)
    {
        // A delay of 0 means a random 3–5 seconds. The float overload of Random.Range includes
        // both ends.
        if (delay == 0)
        {
            delay = UnityEngine.Random.Range(3f, 5f);
        }

        yield return new WaitForSeconds(delay);

        // GuildWarData is read with no null check. This holds because the loop is only started at
        // the end of AnimateGuildWarUpdate, which that method reaches only when the data is
        // non-null.
        bool eventInProgress = Managers.GuildWar.CurrentGuildWar.EndTime > GameTime.seconds;
        bool matchInProgress = eventInProgress && Managers.GuildWar.CurrentGuildWar.GuildWarData.MatchStartTime < GameTime.seconds;

        if (!_isAnimating && matchInProgress)
        {
            // The int range 0–1 gives an even chance of the left or right cliff.
            if (UnityEngine.Random.Range(0, 2) == 0)
            {
                Managers.Audio.PlaySound("GuildWar/SFX_explosion1");
                LeftExplosion.Play();
                LeftCliffAnimator.Play("shake");
            }
            else
            {
                Managers.Audio.PlaySound("GuildWar/SFX_explosion2");
                RightExplosion.Play();
                RightCliffAnimator.Play("shake");
            }
        }

        // Each pass waits 1 s and then starts the next pass with a fresh 3–5 s delay, so
        // explosions come 4–6 seconds apart until the handle is stopped.
        yield return new WaitForSeconds(1);
        _explosionRoutine = StartCoroutine(ShowExplosion(UnityEngine.Random.Range(3f, 5f)));
    }

    private void OnUpdateGuildWarStatus()
    {
        // If the rankings or info popup is open, the refresh is put off by rebroadcasting the same
        // message when that popup hides. Rankings is checked first, so only one hook is set.
        if (_rankingsPopup != null && _rankingsPopup.IsVisible)
        {
            _rankingsPopup.setOnHide((a) => Messenger.Broadcast("UPDATE_GUILD_WAR_STATUS"));
            return;
        }
        else if (_infoPopup != null && _infoPopup.IsVisible)
        {
            _infoPopup.setOnHide((a) => Messenger.Broadcast("UPDATE_GUILD_WAR_STATUS"));
            return;
        }

        touchEnabled = false;
        LoadingPopup loading = Managers.Popup.Loading(LocalizationUtil.LocalizeUI("Updating...", "Updating..."));
        // Touch stays off until AnimateGuildWarUpdate turns it back on.
        Managers.GuildWar.GetGuildWarStatus((response) =>
        {
            loading.Hide();
            StartCoroutine(AnimateGuildWarUpdate(response));
        });
    }

    private IEnumerator AnimateGuildWarUpdate(GetGuildWarStatusResponse response)
    {
        _isAnimating = true;
        // The explosion loop is stopped so no new explosion starts during the sequence. It is
        // restarted near the end.
        if (_explosionRoutine != null)
        {
            StopCoroutine(_explosionRoutine);
            _explosionRoutine = null;
        }

        var _eventData = Managers.GuildWar.CurrentGuildWar;
        var _guildWarData = _eventData == null ? null : _eventData.GuildWarData;
        // With no war data, the leaders are hidden, "Next Event Soon" is shown on the timers and
        // the cliffs move in. TopCenterUI moves by -2.5 then +0.5, a net -2 that undoes the +2
        // offset from Start. This branch returns before _displayInitialized, _isAnimating and the
        // explosion loop are touched.
        if (_guildWarData == null)
        {
            foreach (var obj in CurrentMatchDisplay.PlayerLeaders)
            {
                obj.gameObject.SetActive(false);
            }

            foreach (var obj in CurrentMatchDisplay.OpponentLeaders)
            {
                obj.gameObject.SetActive(false);
            }

            foreach (var obj in CurrentMatchDisplay.TimerTexts)
            {
                obj.text = LocalizationUtil.LocalizeMessage("Next Event Soon", "Next Event Soon Message");
            }

            Managers.Audio.PlaySound("GuildWar/SFX_island_move");

            LeftCliffAnimator.Play("moveIn");
            RightCliffAnimator.Play("moveIn");
            Go.to(TopCenterUI, 0.25f, new GoTweenConfig().localPosition(new Vector3(0f, -2.5f, 0), true).setEaseType(GoEaseType.QuadIn));

            yield return new WaitForSeconds(0.25f);

            Go.to(TopCenterUI, 0.10f, new GoTweenConfig().localPosition(new Vector3(0f, 0.5f, 0), true).setEaseType(GoEaseType.QuadOut));

            yield return new WaitForSeconds(0.10f);
            yield return new WaitForSeconds(1f);

            touchEnabled = true;

            yield break;
        }

        bool eventInProgress = Managers.GuildWar.CurrentGuildWar.EndTime > GameTime.seconds;
        // Example: a stored LastMatchID of 5 against a current MatchID of 6 makes this a new
        // match. Both point changes are then forced to 0.
        bool isNewMatch = eventInProgress && Managers.GuildWar.LastMatchID != _guildWarData.CurrentMatch.MatchID;
        bool matchInProgress = eventInProgress && _guildWarData.MatchStartTime < GameTime.seconds;
        // Outside a new match the change is current kills minus the stored total. For example, 12
        // kills against a stored 9 gives +3.
        int playerPointsChange = isNewMatch ? 0 : _guildWarData.CurrentMatch.PlayerGuildKills - Managers.GuildWar.LastPlayerGuildPoints;
        int opponentPointsChange = isNewMatch ? 0 : _guildWarData.CurrentMatch.OpponentGuildKills - Managers.GuildWar.LastOpponentGuildPoints;

        // The first pass sets the energy value outright. Later passes animate from the bar's
        // current value.
        if (!_displayInitialized)
        {
            EnergyBar.initialize(_guildWarData);
            foreach (var icon in EnergyIcons)
            {
                // The check runs per icon, so with a null EnergyAsset every icon is left as it is.
                if (_guildWarData.EnergyAsset != null)
                {
                    icon.SetCallback((GameObject go) => { });
                    icon.LoadAsset(_guildWarData.EnergyAsset, "Prefabs/", "Prefabs/LoadWheel");
                }
            }
            EnergyBar.Value = _guildWarData.Energy;
        }
        else
        {
            StartCoroutine(EnergyBar.AnimateUpdate(_guildWarData.Energy));
        }

        // Tutorial 1 applies while waiting for a match and tutorial 2 during one, each only if not
        // yet complete. When either applies, touch stays off through the sequence; it is set true
        // again at the end in every case.
        bool tutorial1Triggered = !matchInProgress && !Managers.Tutorial.IsTutorialComplete(RUMBLE_TUTORIAL_1_ID);
        bool tutorial2Triggered = matchInProgress && !Managers.Tutorial.IsTutorialComplete(RUMBLE_TUTORIAL_2_ID);

        // Only reset the touch when it's truly ready for the player to fight
        if (!(tutorial1Triggered || tutorial2Triggered))
        {
            touchEnabled = true;
        }

        // Initial match display setup only
        if (!_displayInitialized || isNewMatch || !eventInProgress)
        {
            // Only show results when not in a match
            if (!matchInProgress)
            {
                // The last match result is shown only while it hasn't been viewed and only when it
                // isn't None. The coroutine waits until that popup hides.
                if (!Managers.GuildWar.LastMatchResultsViewed)
                {
                    var data = Managers.GuildWar.GetLastMatchResult();
                    if (data.Result != (int) GuildWarMatchResults.None)
                    {
                        bool wait = true;
                        var resultPopup = Managers.Popup.Load<GuildWarMatchResultPopup>(GuildWarMatchResultPopupPrefab).Init(data, _eventData);
                        resultPopup.setOnHide((a) => wait = false);
                        resultPopup.Show();
                        while (wait)
                        {
                            yield return null;
                        }
                    }
                }
            }
            else if (isNewMatch && eventInProgress)
            {
                // A new match in progress shows the popup with a None result. Its hide callback
                // stores the match ID and kill totals, so the next update treats this match as
                // known and starts its point changes from these totals.
                bool wait = true;
                var data = new ServiceGuildWarMatchData { Result = (int) GuildWarMatchResults.None };
                var resultPopup = Managers.Popup.Load<GuildWarMatchResultPopup>(GuildWarMatchResultPopupPrefab).Init(data, _eventData);
                resultPopup.setOnHide((a) =>
                {
                    // Set the last match ID so it doesn't show the result
                    Managers.GuildWar.LastMatchID = _guildWarData.CurrentMatch.MatchID;
                    Managers.GuildWar.LastPlayerGuildPoints = _guildWarData.CurrentMatch.PlayerGuildKills;
                    Managers.GuildWar.LastOpponentGuildPoints = _guildWarData.CurrentMatch.OpponentGuildKills;
                    wait = false;
                });
                resultPopup.Show();
                while (wait)
                {
                    yield return null;
                }
            }

            // The move-out half plays only when a previous sequence already put the display on
            // screen.
            if (_displayInitialized)
            {
                Managers.Audio.PlaySound("GuildWar/SFX_island_move");

                LeftCliffAnimator.Play("moveOut");
                RightCliffAnimator.Play("moveOut");
                Go.to(SkyRedTintFader, 1f, new GoTweenConfig().floatProp("alpha", 0, false));
                foreach (var ps in _particleSystems)
                {
                    ps.Stop();
                }

                // The button the new state won't show is slid out, but only if it is the one on
                // screen. Its chain moves +0.5 then -5.5, a net -5 back to the hidden offset.
                GameObject buttonOut = matchInProgress ? WaitingText : FightButton;
                if (buttonOut == _currentButtonOnScreen)
                {
                    var tween = new GoTweenChain();
                    tween.autoRemoveOnComplete = true;
                    tween.append(new GoTween(buttonOut.transform, 0.10f, new GoTweenConfig().localPosition(new Vector3(0f, 0.5f, 0), true).setEaseType(GoEaseType.QuadOut), null));
                    tween.append(new GoTween(buttonOut.transform, 0.25f, new GoTweenConfig().localPosition(new Vector3(0f, -5.5f, 0), true).setEaseType(GoEaseType.QuadIn), null));
                    tween.play();
                }
                // TopCenterUI moves by -0.5 then +2.5, a net +2 that returns it to the hidden
                // offset set in Start.
                Go.to(TopCenterUI, 0.10f, new GoTweenConfig().localPosition(new Vector3(0f, -0.5f, 0), true).setEaseType(GoEaseType.QuadOut));

                yield return new WaitForSeconds(0.10f);

                Go.to(TopCenterUI, 0.25f, new GoTweenConfig().localPosition(new Vector3(0f, 2.5f, 0), true).setEaseType(GoEaseType.QuadIn));

                yield return new WaitForSeconds(0.25f);
                yield return new WaitForSeconds(1f);
            }


            // The last argument is true on this full path and false on the refresh path below.
            CurrentMatchDisplay.initialize(_eventData, _guildWarData.CurrentMatch, playerPointsChange, opponentPointsChange, true);

            yield return new WaitForSeconds(0.5f);

            // Once the event has ended, the top and bottom UI stay hidden.
            TopCenterUI.gameObject.SetActive(eventInProgress);
            BottomCenterUI.gameObject.SetActive(eventInProgress);

            if (isNewMatch && matchInProgress)
            {
                Managers.Audio.PlaySound("GuildWar/stg_kongregate_throwdown_battle_start");
            }

            Managers.Audio.PlaySound("GuildWar/SFX_island_move");

            LeftCliffAnimator.Play("moveIn");
            RightCliffAnimator.Play("moveIn");
            Go.to(SkyRedTintFader, 1f, new GoTweenConfig().floatProp("alpha", 1, false));

            GameObject buttonIn = matchInProgress ? FightButton : WaitingText;
            // The chain moves +5.5 then -0.5, a net +5 that cancels the 5 unit drop applied in
            // Start.
            if (buttonIn != _currentButtonOnScreen)
            {
                _currentButtonOnScreen = buttonIn;
                var tween = new GoTweenChain();
                tween.autoRemoveOnComplete = true;
                tween.append(new GoTween(buttonIn.transform, 0.25f, new GoTweenConfig().localPosition(new Vector3(0f, 5.5f, 0), true).setEaseType(GoEaseType.QuadIn), null));
                tween.append(new GoTween(buttonIn.transform, 0.10f, new GoTweenConfig().localPosition(new Vector3(0f, -0.5f, 0), true).setEaseType(GoEaseType.QuadOut), null));
                tween.play();
            }

            // In a match the tabs meet near the middle at x +0.3 for the player and -0.3 for the
            // opponent. While waiting they sit at -0.5 and +0.5, or ±1.14 on ultra-wide screens.
            if (matchInProgress)
            {
                Vector3 playerRankingsTabPos = PlayerRankingsTab.transform.localPosition;
                playerRankingsTabPos.x = 0.3f;
                Vector3 opponentRankingsTabPos = OpponentRankingsTab.transform.localPosition;
                opponentRankingsTabPos.x = -0.3f;
                Go.to(PlayerRankingsTab.transform, 0.2f, new GoTweenConfig().localPosition(playerRankingsTabPos, false).setEaseType(GoEaseType.QuadIn));
                Go.to(OpponentRankingsTab.transform, 0.2f, new GoTweenConfig().localPosition(opponentRankingsTabPos, false).setEaseType(GoEaseType.QuadIn));
            }
            else
            {
                Vector3 playerRankingsTabPos = PlayerRankingsTab.transform.localPosition;
                playerRankingsTabPos.x = Managers.Screen.IsUltraWide ? -1.14f : -0.5f;
                Vector3 opponentRankingsTabPos = OpponentRankingsTab.transform.localPosition;
                opponentRankingsTabPos.x = Managers.Screen.IsUltraWide ? 1.14f : 0.5f;
                Go.to(PlayerRankingsTab.transform, 0.2f, new GoTweenConfig().localPosition(playerRankingsTabPos, false).setEaseType(GoEaseType.QuadIn));
                Go.to(OpponentRankingsTab.transform, 0.2f, new GoTweenConfig().localPosition(opponentRankingsTabPos, false).setEaseType(GoEaseType.QuadIn));
            }

            Go.to(TopCenterUI, 0.25f, new GoTweenConfig().localPosition(new Vector3(0f, -2.5f, 0), true).setEaseType(GoEaseType.QuadIn));

            yield return new WaitForSeconds(0.25f);

            Go.to(TopCenterUI, 0.10f, new GoTweenConfig().localPosition(new Vector3(0f, 0.5f, 0), true).setEaseType(GoEaseType.QuadOut));

            yield return new WaitForSeconds(0.10f);
            yield return new WaitForSeconds(0.5f);

            // Projectile effects run only during a match. Otherwise they stay stopped from the
            // move-out.
            if (matchInProgress)
            {
                foreach (var ps in _particleSystems)
                {
                    ps.Play();
                }
            }

            yield return new WaitForSeconds(0.5f);
        }
        // Other updates will just update the % happening
        else
        {
            CurrentMatchDisplay.initialize(_eventData, _guildWarData.CurrentMatch, playerPointsChange, opponentPointsChange, false);
            yield return null;
        }

        // The stored totals are updated and animated only when a side gained points. A zero or
        // negative change leaves the stored totals as they were.
        if (playerPointsChange > 0 || opponentPointsChange > 0)
        {
            Managers.GuildWar.LastPlayerGuildPoints = _guildWarData.CurrentMatch.PlayerGuildKills;
            Managers.GuildWar.LastOpponentGuildPoints = _guildWarData.CurrentMatch.OpponentGuildKills;

            yield return StartCoroutine(CurrentMatchDisplay.animatePointsChange(playerPointsChange, opponentPointsChange));
        }

        // _eventData is non-null here because the null-data case returned earlier. The end message
        // depends on whether rewards were claimed.
        if (!eventInProgress)
        {
            if (_eventData.HasClaimed)
            {
                Managers.Popup.Message(LocalizationUtil.LocalizeMessage("Rumble has ended. You've already claimed the rewards.", "Guild Rumble Ended And Rewards Claimed Message"), null, null, 4f, 0, 600, 208);
            }
            else
            {
                Managers.Popup.Message(LocalizationUtil.LocalizeMessage("Rumble has ended. Rewards will be distrubuted shortly.", "Guild Rumble Ended Message"), null, null, 4f, 0, 600, 208);
            }
        }

        _displayInitialized = true;
        _isAnimating = false;
        // With no argument, the restarted explosion loop waits a random 3–5 s before its first
        // check.
        _explosionRoutine = StartCoroutine(ShowExplosion());

        // Tutorial events fire only when no tutorial is active. The in-match path marks tutorial 1
        // complete first so it is never shown after tutorial 2.
        if (tutorial1Triggered && !Managers.Tutorial.IsActive)
        {
            Managers.Tutorial.EventTriggered("guildWarWaitingForMatch");
        }
        else if (tutorial2Triggered && !Managers.Tutorial.IsActive)
        {
            Managers.Tutorial.AutoCompleteTutorial(RUMBLE_TUTORIAL_1_ID);
            Managers.Tutorial.EventTriggered("guildWarMatchInProgress");
        }

        touchEnabled = true;
    }

    public void GoBack()
    {
        // Also called by the BACK_BUTTON_PRESSED listener added in Awake.
        Managers.Screen.NavigateTo(TScreen.Home);
    }

    public void ShowGuildChatPopup()
    {
        // Opens the external guild chat window through the API object, using the "guild_chat" key.
        KongregateAPI api = KongregateAPI.GetAPI();
        api.Mobile.OpenKongregateWindow("guild_chat");
    }

    public void OnFight()
    {
        // CurrentGuildWar is dereferenced before the null check, so this needs an active war. Only
        // its GuildWarData may be null.
        var data = Managers.GuildWar.CurrentGuildWar.GuildWarData;
        if (data == null)
        {
            // Match is not available right now
            return;
        }

        if (data.Energy == 0)
        {
            Managers.Popup.Message(LocalizationUtil.LocalizeMessage("Energy refreshes with each match.", "Guild Rumble Energy Message"), null, null, 4f, 0, 600, 208);
            return;
        }

        // On success touch stays off through the navigation to combat. It is turned back on only
        // if the fight request fails.
        touchEnabled = false;

        LoadingPopup loading = Managers.Popup.Loading(LocalizationUtil.LocalizeUI("Loading...", "Loading..."));
        Managers.GuildWar.FightGuildWar((res) =>
        {
            loading.Hide();

            if (res.Response.Result)
            {
                Managers.Screen.NavigateTo(TScreen.Combat);
            }
            else
            {
                touchEnabled = true;

                var popup = Managers.Popup.Load<CallToActionPopup>(null);
                popup.Init(LocalizationUtil.LocalizeUI("Invalid Deck"), LocalizationUtil.LocalizeUI("Your active deck is not valid."),
                                  LocalizationUtil.LocalizeUI("Edit Deck"), "icon_pack1", null, false, false);
                // The action only registers a hide handler, so navigation to the deck editor waits
                // until the popup hides.
                popup.setOnAction((y) =>
                {
                    popup.setOnHide(a => Managers.Screen.NavigateTo(TScreen.EditDeck));
                });
                popup.Show();
            }
        });
    }

    public void ShowMatchRankings()
    {
        // Rankings open only once the match start time has passed. The end time is not checked
        // here.
        bool matchInProgress = Managers.GuildWar.CurrentGuildWar.GuildWarData.MatchStartTime < GameTime.seconds;

        // If match not started, don't ask to show rankings
        if (!matchInProgress)
        {
            return;
        }

        // The popup is stored so a status update arriving while it is visible is put off until it
        // hides.
        _rankingsPopup = Managers.Popup.Load<GuildWarMatchRankingsPopup>(GuildWarMatchRankingsPopupPrefab);
        // false marks the player's own rankings, and the matching tab is passed along with it.
        // ShowOpponentMatchRankings passes true and the opponent tab.
        _rankingsPopup.Init(Managers.GuildWar.CurrentGuildWar, false, PlayerRankingsTab).Show();
    }

    public void ShowOpponentMatchRankings()
    {
        bool matchInProgress = Managers.GuildWar.CurrentGuildWar.GuildWarData.MatchStartTime < GameTime.seconds;

        // If match not started, don't ask to show rankings
        if (!matchInProgress)
        {
            return;
        }

        _rankingsPopup = Managers.Popup.Load<GuildWarMatchRankingsPopup>(GuildWarMatchRankingsPopupPrefab);
        _rankingsPopup.Init(Managers.GuildWar.CurrentGuildWar, true, OpponentRankingsTab).Show();
    }

    public void ShowEventPopup()
    {
        if (Managers.GuildWar.CurrentGuildWar == null)
        {
            Managers.Popup.Message (LocalizationUtil.LocalizeMessage("Available once the Rumble begins.", "Available Once Rumble Begins Message"), null, null, 4f, 0, 600, 208);
            return;
        }

        _infoPopup = Managers.Popup.Load<EventInfoPopup>(GuildWarInfoPopupPrefab);
        // The popup's fight action hides the popup before running the same OnFight checks as the
        // main button.
        _infoPopup.SetOnFight(() =>
        {
            _infoPopup.Hide();
            OnFight();
        });
        _infoPopup.Init(Managers.GuildWar.CurrentGuildWar);
        _infoPopup.Show();

        // The info popup opens on its Rankings tab. ShowRewardsPopup reuses the same prefab on the
        // Rewards tab and sets no fight action.
        _infoPopup.SelectTab(EventInfoPopup.PopupTabs.Rankings);
    }

    public void ShowRewardsPopup()
    {
        if (Managers.GuildWar.CurrentGuildWar == null)
        {
            Managers.Popup.Message(LocalizationUtil.LocalizeMessage("Available once the Rumble begins.", "Available Once Rumble Begins Message"), null, null, 4f, 0, 600, 208);
            return;    
        }

        _infoPopup = Managers.Popup.Load<EventInfoPopup>(GuildWarInfoPopupPrefab);
        _infoPopup.Init(Managers.GuildWar.CurrentGuildWar);
        _infoPopup.Show();

        _infoPopup.SelectTab(EventInfoPopup.PopupTabs.Rewards);
    }

    public void ShowSelectDeckPopup()
    {
        _deckPopup = Managers.Popup.Load<DeckSelectPopup>(DeckSelectPopupPrefab);
        _deckPopup.setOnHide((a) =>
        {
            // Closing with the current defense deck still selected changes nothing. Any other
            // choice is sent to the deck manager with touch off until its callback runs.
            if (_deckPopup.SelectedDeckID == Managers.Deck.CurrentRumbleDefenseDeckID)
            {
                return;
            }

            touchEnabled = false;

            var loading = Managers.Popup.Loading(string.Empty, null, null, true);
            Managers.Deck.SetRumbleDefenseDeck(_deckPopup.SelectedDeckID, (x) =>
            {
                loading.Hide();
                touchEnabled = true;
            });
        });
        // The popup opens with the current defense deck as its starting selection.
        _deckPopup.Init(Managers.Deck.CurrentRumbleDefenseDeckID, LanviMex.Utils.LocalizationUtil.LocalizeUI("Defense Deck Selection")).Show();
    }

    public void EnergyTap()
    {
        // Shows the same message OnFight shows when energy is 0.
        Managers.Popup.Message(LocalizationUtil.LocalizeMessage("Energy refreshes with each match.", "Guild Rumble Energy Message"), null, null, 4f, 0, 600, 208);
    }
}
