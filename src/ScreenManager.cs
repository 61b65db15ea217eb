/*
 * Drives navigation between scenes. NavigateTo records the target, picks music by screen kind and
 * starts LoadScreen. LoadScreen blocks input, plays the transition out, and broadcasts
 * SCREEN_NAVIGATING_AWAY so popups and the old screen clean up. It then loads the scene
 * asynchronously, waits for assets, shifts side anchors on ultra-wide displays and plays the
 * transition in. _isLoading turns away overlapping requests and the Escape key during a load, and
 * a request made before the shared managers are ready is kept in _nextScreen and replayed by
 * WaitForReady. Startup measures the camera's world-space size, which IsUltraWide and the anchor
 * shift rely on.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using LanviMex;
using LanviMex.Utils;
using UnityEngine.SceneManagement;

public class ScreenManager : GameManager {
    /// <summary>
    /// Extra wait after the managers become ready, before the first stored navigation runs.
    /// </summary>
    private const int MinLoadingSeconds = 1;

    /// <summary>
    /// OnEnable keeps it across scene loads and OnDisable destroys it.
    /// </summary>
    public ScreenTransition TransitionOverlay;

    public float ScreenWidth { get; set; }
    public float ScreenHeight { get; set; }
    public float MaxScreenWidth { get; set; }
    /// <summary>
    /// Horizontal pixel shift for side anchors: half the width beyond MaxScreenWidth, times 100.
    /// With ScreenHeight 10 and ScreenWidth 24, MaxScreenWidth is 20.05 and the offset is (24 -
    /// 20.05) * 0.5 * 100 = 197.5. It is 0 when the screen is no wider than MaxScreenWidth.
    /// </summary>
    public float CameraAnchorOffset { get; set; }

    /// <summary>
    /// Each accepted navigation either clears this or replaces it with the caller's dictionary
    /// object itself, not a copy.
    /// </summary>
    public Dictionary<string, string> ScreenParams { get; set; }
    public TScreen PreviousScreen { get { return _prevScreen; } }
    public TScreen CurrentScreen { get { return _curScreen; } }
    public TScreen NextScreen { get { return _nextScreen; } }
    public bool TouchEnabled {
        get { return Camera.main.GetComponent<tk2dUICamera>().enabled; }
        set { Camera.main.GetComponent<tk2dUICamera>().enabled = value; }
    }

    private TScreen _prevScreen;
    private TScreen _curScreen;
    private TScreen _nextScreen;
    private bool _isLoading;
    private GameObject _questToast;

    public KeyboardUtil keyboard;

    void OnEnable(){

       
        DontDestroyOnLoad(TransitionOverlay.gameObject);

    }
    void OnDisable()
    {
        if (TransitionOverlay != null)
        {
            GameObject.Destroy(TransitionOverlay.gameObject);
        }
    }
    /// <summary>
    /// True when the world width exceeds 2.005 times the height.
    /// </summary>
    public bool IsUltraWide {
        get { return MaxScreenWidth < ScreenWidth; }
    }

  
    // Init
    public override void Startup() {
		Messenger<string>.AddListener("SPECIAL_EVENT_AVAILABLE", OnEventAvailable);
        Messenger.AddListener("NEW_REPORTS_AVAILABLE", OnReportsAvailable);

        // Keeps the device screen from dimming or sleeping while the game runs.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        ScreenParams = new Dictionary<string, string>();
        // Runs alongside the rest of Startup, so the status reads Started before the managers are
        // ready.
        StartCoroutine(WaitForReady());

        _status = TManagerStatus.Started;


        keyboard = new KeyboardUtil();
        // Width and height are the world-space distances between the camera's pixel edges,
        // measured at z 0.
        ScreenWidth = Camera.main.ScreenToWorldPoint(new Vector3(Camera.main.pixelWidth, 0, 0)).x - Camera.main.ScreenToWorldPoint(new Vector3(0, 0, 0)).x;
        ScreenHeight = Camera.main.ScreenToWorldPoint(new Vector3(0, Camera.main.pixelHeight, 0)).y - Camera.main.ScreenToWorldPoint(new Vector3(0, 0, 0)).y;

        MaxScreenWidth = ScreenHeight * 2.005f;
        CameraAnchorOffset = MaxScreenWidth >= ScreenWidth ? 0 : (ScreenWidth - MaxScreenWidth) * 0.5f * 100;

    }

    void Update() {
        if(keyboard != null)
            keyboard.Update();

        // Escape is ignored while a screen loads.
        if (!_isLoading && Input.GetKeyDown(KeyCode.Escape)) {
            NavigateBack();
        }
    }

    // Shutdown
    public override void Shutdown() {
		Messenger<string>.RemoveListener ("SPECIAL_EVENT_AVAILABLE", OnEventAvailable);
        Messenger.RemoveListener("NEW_REPORTS_AVAILABLE", OnReportsAvailable);
        _isLoading = false;
        _prevScreen = TScreen.None;
        _curScreen = TScreen.None;
        _nextScreen = TScreen.None;
        _status = TManagerStatus.Shutdown;
    }

    private void OnEventAvailable(string banner) {
		
    }

    private void OnReportsAvailable() {
    }

    /// <summary>
    /// Polls once per frame until the managers are ready, then waits MinLoadingSeconds more.
    /// </summary>
    private IEnumerator WaitForReady() {
        while (!DorvaDex.AbstractManagers.IsReady)
            yield return 0;

        yield return new WaitForSeconds(MinLoadingSeconds);
        BecameReady();
    }

    private void BecameReady() {
        // Navigates to the last screen requested before the managers were ready, if there was one.
        if (_nextScreen != TScreen.None) {
            NavigateTo(_nextScreen);
        }
    }

    public bool NavigateTo(TScreen screen) {
        return NavigateTo(screen, null);
    }

    public bool NavigateTo(TScreen screen, bool instant) {
        return NavigateTo(screen, null, false, instant);
    }

    public bool NavigateTo(TScreen screen, Dictionary<string, string> screenParams, bool force = false, bool instant = false) {

        Debug.Log("current level: " + SceneManager.GetActiveScene().name + ", loading level: " + screen.ToString());
        // Written before the checks, so a request turned away because the managers are not ready
        // is the one BecameReady later loads.
        _nextScreen = screen;

        if (_isLoading || !DorvaDex.AbstractManagers.IsReady) {
            Debug.Log("waiting for screen load...");
            return false;
        }

        // Navigating to the current screen is refused unless force is set.
        if (!force && _curScreen == screen) {
            return false;
        }

        if (screenParams == null) {
            ScreenParams.Clear();
        } else {
            ScreenParams = screenParams;
        }

        // Only intro, home, transition and combat change the music; every other screen keeps what
        // is playing.
        switch (_nextScreen) {
            case TScreen.Intro:
            case TScreen.Home:
            case TScreen.Transition:
            {
                Managers.Audio.PlayDefaultMusic();
                break;
            }
            case TScreen.Combat: {
                Managers.Audio.PlayCombatMusic();
                break;
            }
            case TScreen.EditDeck:
            case TScreen.Shop:
            case TScreen.PvP:
            case TScreen.Map:
            case TScreen.EventMap:
            case TScreen.Research:
            case TScreen.GuildWar:
            case TScreen.GuildSiege:
            case TScreen.HeroSquad:
            case TScreen.BurgerBoss:
            case TScreen.SpriteLoadingTest:
            case TScreen.LostConnection:
                break;
        }

        StartCoroutine(LoadScreen(_nextScreen, instant));
        return true;
    }


    private IEnumerator LoadScreen(TScreen screen, bool instant) {
        float startTime = Time.time;
        // The segment of the screen being left is marked dormant unless no screen is current yet.
        if (_curScreen != TScreen.None && _curScreen != default(TScreen)) {
            string curSceneName = TScreenNames.Get(_curScreen);
            Managers.Performance.MarkSegmentDormant(curSceneName);
        }

        string nextSceneName = TScreenNames.Get(screen);
        Managers.Performance.MarkSegmentLoading(nextSceneName);

        // Input stays off until the new screen has transitioned in.
        tk2dUIManager.Instance.InputEnabled = false;

        _isLoading = true;

        // we might be loading the next scene before DorvaDex is ready if it is exiting early
        // or if we are excluding priority data
        while (DorvaDex.AbstractManagers.IsReady == false) {
            yield return null;
        }

        if (!instant) {
            Messenger.Broadcast("SCREEN_TRANSITION_OUT"); // screen out
            yield return StartCoroutine(TransitionOverlay.TransitionOut());
        }

        // Sent after the transition out has covered the screen; the popup manager destroys all
        // popups when it receives this.
        Messenger.Broadcast("SCREEN_NAVIGATING_AWAY"); // current screen clean up

        ScreenUtil.ClearCustomMaterials();

        // CurrentScreen already reports the target while the scene is still loading.
        _prevScreen = _curScreen;
        _curScreen = screen;
        _nextScreen = TScreen.None;

        yield return new WaitForEndOfFrame();

        // Stops every running tween, including any popup background fade.
        Go.killAllTweens();

        // Loaded in single mode, so only objects kept with DontDestroyOnLoad survive, and the
        // popup manager's sceneLoaded handler resets its background.
        yield return SceneManager.LoadSceneAsync(nextSceneName);

        Managers.Initialization.Refresh();

        yield return null;

        Resources.UnloadUnusedAssets();
        ResourceCache.Flush();

        yield return Managers.Assets.WaitForLoading(true);

        yield return null;

        // Left-anchored objects move right and right-anchored ones move left by the offset, while
        // centre, top and bottom anchors stay put. With an offset of 197.5, a left anchor at 20
        // pixels ends at 217.5.
        if (CameraAnchorOffset != 0) {
            GameObject[] roots = SceneManager.GetActiveScene().GetRootGameObjects();
            foreach (var root in roots) {
                var anchors = root.GetComponentsInChildren<tk2dCameraAnchor>(true);
                foreach (var a in anchors) {
                    if (a.AnchorPoint == tk2dBaseSprite.Anchor.LowerLeft || a.AnchorPoint == tk2dBaseSprite.Anchor.MiddleLeft || a.AnchorPoint == tk2dBaseSprite.Anchor.UpperLeft) {
                        a.AnchorOffsetPixels = a.AnchorOffsetPixels + new Vector2(CameraAnchorOffset, 0);
                    } else if (a.AnchorPoint == tk2dBaseSprite.Anchor.LowerRight || a.AnchorPoint == tk2dBaseSprite.Anchor.MiddleRight || a.AnchorPoint == tk2dBaseSprite.Anchor.UpperRight) {
                        a.AnchorOffsetPixels = a.AnchorOffsetPixels + new Vector2(-CameraAnchorOffset, 0);
                    }
                 }
            }
        }
        

        // The new screen sets itself up before the transition in reveals it.
        Messenger.Broadcast("SCREEN_INITIALIZED"); // next screen setup

        if (!instant) {
            Messenger.Broadcast("SCREEN_TRANSITION_IN"); // screen in
            yield return StartCoroutine(TransitionOverlay.TransitionIn());
        }
        yield return null;
        // Input and the Escape key resume only after the transition in.
        tk2dUIManager.Instance.InputEnabled = true;
        _isLoading = false;
        Debug.Log("Loading screen " + nextSceneName + " took " + ((Time.time - startTime)) + " seconds");
        Messenger.Broadcast("SCREEN_LOADED");
        Managers.Performance.MarkSegmentActive(nextSceneName);
    }

    /// <summary>
    /// Handles the back key in order. A visible tutorial gets a tap; otherwise the top popup is
    /// hidden; otherwise nothing happens while touch is off. Failing those, the home screen asks to
    /// quit and any other screen gets BACK_BUTTON_PRESSED.
    /// </summary>
    public void NavigateBack()
    {
        if (Managers.Tutorial.IsVisible)
        {
            Managers.Tutorial.EventTriggered("tap", null);
        }
        else if (Managers.Popup.popupIsOpen)
        {
            Managers.Popup.HideTopPopup(); // There are many different "hide" popup functions. This made the most sense
        }
        else if (!TouchEnabled)
        {
            // some actions such as Menu cheats disable input.
            // do not process any further if that is the case
        }
        else if (CurrentScreen == TScreen.Home)
        {
            // present a yes/no dialog from the home screen
            string Title = LocalizationUtil.LocalizeMessage("Quit Game?"); // use same label as Options menu
            string Message = LocalizationUtil.LocalizeMessage("Leaving so soon?", "Quit Game Message"); // use same label as Options menu
            string okButton = LocalizationUtil.LocalizeUI("Quit Game"); // use same label as Options menu
            // With no prefab given, Load reads "Prefabs/Popups/CallToActionPopup" from Resources.
            CallToActionPopup popup = Managers.Popup.Load<CallToActionPopup>();
            popup.Init(Title, Message, okButton, null, null, false, false, string.Empty);
			popup.setOnAction((CallToActionPopup x) => {
                Application.Quit();
            });
			popup.Show();
        }
        else
        {
            Messenger.Broadcast("BACK_BUTTON_PRESSED");
        }
    }

    #region debug
    public void Say(string message) {
        Debug.Log(message);
    }

    private void confirmQuit()
    {
        Application.Quit();
    }

    public void Say(string title, string message, Action closeCallback = null) {

    }
    #endregion
}
