/*
 * Times how long five sprites take to load from asset bundles, showing each time and the total.
 * When the screen reports it is initialized, InitRoutine blocks touch, waits for completed
 * achievements to show, and runs LoadSprites. It then re-enables touch and broadcasts SCENE_READY.
 * Update refreshes the total label while the loads run. OnDestroy removes the listeners that Start
 * added.
 */
using System.Collections;
using UnityEngine;

public class SpriteLoadingTestSceneController : MonoBehaviour {
    [System.Serializable]
    private struct AssetReference {
        public tk2dSprite sprite;
        public TMPro.TextMeshPro timeLabel;
        public string assetName;
        public int bundleID;
    }

    [SerializeField] private TMPro.TextMeshPro totalTimeLabel;

    [Header("Bundle 1")]
    [SerializeField] private AssetReference sprite1;

    [Header("Bundle 2")]
    [SerializeField] private AssetReference sprite2;

    [Header("Bundle 3")]
    [SerializeField] private AssetReference sprite3;

    [Header("Bundle 4")]
    [SerializeField] private AssetReference sprite4;

    [Header("Bundle 5")]
    [SerializeField] private AssetReference sprite5;


    /// <summary>
    /// Recreated by each LoadSprites run; isStopwatchStopped starts true so Update shows nothing
    /// until a run begins, and becomes true again after the last load.
    /// </summary>
    Stopwatch stopwatch;
    bool isStopwatchStopped = true;

    /// <summary>
    /// Forwards to Managers.Screen.TouchEnabled, so this scene shares the screen manager's touch
    /// state instead of keeping its own.
    /// </summary>
    public bool touchEnabled {
        get {
            return Managers.Screen.TouchEnabled;
        }
        set {
            Managers.Screen.TouchEnabled = value;
        }
    }

    private void Start() {
        Messenger.AddListener(BaseMessageConstants.SCREEN_TRANSITION_IN, ScreenTransitionIn);
        Messenger.AddListener(BaseMessageConstants.SCREEN_TRANSITION_OUT, ScreenTransitionOut);
        Messenger.AddListener(BaseMessageConstants.SCREEN_INITIALIZED, OnScreenInitialized);
        Messenger.AddListener(BaseMessageConstants.SCREEN_LOADED, OnScreenLoaded);
        Messenger.AddListener(BaseMessageConstants.BACK_BUTTON_PRESSED, GoBack);
    }

    private void Update() {
        if (totalTimeLabel != null && stopwatch != null && !isStopwatchStopped) {
            totalTimeLabel.SetText("{0}", stopwatch.Elapsed);
        }
    }

    IEnumerator LoadSprites() {
        stopwatch = new Stopwatch();
        isStopwatchStopped = false;

        // Each yield waits for the load routine to finish, so the five loads run one after
        // another.
        yield return Managers.Sprite.LoadSpriteRoutine<tk2dSprite>(sprite1.sprite, sprite1.assetName, sprite1.bundleID);
        sprite1.timeLabel.text = stopwatch.ElapsedSinceMark.ToString();

        // Marking before each later load makes ElapsedSinceMark cover that load alone, while
        // Elapsed keeps counting from the start for the total.
        stopwatch.Mark();
        yield return Managers.Sprite.LoadSpriteRoutine<tk2dSprite>(sprite2.sprite, sprite2.assetName, sprite2.bundleID);
        sprite2.timeLabel.text = stopwatch.ElapsedSinceMark.ToString();

        stopwatch.Mark();
        yield return Managers.Sprite.LoadSpriteRoutine<tk2dSprite>(sprite3.sprite, sprite3.assetName, sprite3.bundleID);
        sprite3.timeLabel.text = stopwatch.ElapsedSinceMark.ToString();

        stopwatch.Mark();
        yield return Managers.Sprite.LoadSpriteRoutine<tk2dSprite>(sprite4.sprite, sprite4.assetName, sprite4.bundleID);
        sprite4.timeLabel.text = stopwatch.ElapsedSinceMark.ToString();

        stopwatch.Mark();
        yield return Managers.Sprite.LoadSpriteRoutine<tk2dSprite>(sprite5.sprite, sprite5.assetName, sprite5.bundleID);
        sprite5.timeLabel.text = stopwatch.ElapsedSinceMark.ToString();

        totalTimeLabel.text = stopwatch.Elapsed.ToString();
        isStopwatchStopped = true;
    }

    private void OnDestroy() {
        // Removes the same message and handler pairs Start added, one for one.
        Messenger.RemoveListener(BaseMessageConstants.SCREEN_TRANSITION_IN, ScreenTransitionIn);
        Messenger.RemoveListener(BaseMessageConstants.SCREEN_TRANSITION_OUT, ScreenTransitionOut);
        Messenger.RemoveListener(BaseMessageConstants.SCREEN_INITIALIZED, OnScreenInitialized);
        Messenger.RemoveListener(BaseMessageConstants.SCREEN_LOADED, OnScreenLoaded);
        Messenger.RemoveListener(BaseMessageConstants.BACK_BUTTON_PRESSED, GoBack);
    }

    private void OnScreenInitialized() {
        StartCoroutine(InitRoutine());
    }

    /// <summary>
    /// Touch stays off in both transition directions; only InitRoutine turns it back on.
    /// </summary>
    private void ScreenTransitionIn() {
        touchEnabled = false;
    }

    private void ScreenTransitionOut() {
        touchEnabled = false;
    }

    private void OnScreenLoaded() {
    }

    IEnumerator InitRoutine() {
        touchEnabled = false;

        yield return(StartCoroutine(Managers.Achievement.ShowCompletedAchievements()));

        // Yielding the bare enumerator runs LoadSprites as a nested step, so touch stays off and
        // SCENE_READY waits until all five sprites are loaded.
        yield return(LoadSprites());

        touchEnabled = true;

        Messenger.Broadcast(BaseMessageConstants.SCENE_READY);
    }

    public void GoBack() {
        Managers.Screen.NavigateTo(TScreen.Home);
    }
}
