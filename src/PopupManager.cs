/*
 * Loads popup prefabs under one persistent container, shows and hides them with pop or custom
 * tweens, and keeps a tinted background and an input blocker just behind the topmost popup.
 * Visible popups are not kept in a list but found on each read as the active Popup components
 * under V2Container. ShowCoroutine makes each new popup the last sibling and one unit nearer in z,
 * so the last entry is the top one. The popupQueue linked list is shared by Show, Hide and
 * HideCoroutine: every finished hide calls ShowNextInQueue, which shows the queue head once
 * nothing is visible. Startup creates that queue, so the queue methods need it to have run first,
 * and screen navigation clears everything through unloadAllPopups.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using LanviMex;
using LanviMex.Utils;
using UnityEngine.SceneManagement;

[AddComponentMenu("Tyrant/Managers/Popup Manager")]
public class PopupManager : GameManager {
    /// <summary>
    /// Parent of every popup. OnEnable keeps it across scene loads and OnDisable destroys it. Its
    /// active Popup children are what count as visible.
    /// </summary>
    public GameObject V2Container;
    /// <summary>
    /// Shared tiled sprite that ShowBackground tints and patterns for the top popup and places just
    /// behind it.
    /// </summary>
    public tk2dTiledSprite V2Background;
    public Camera V2Camera;
    /// <summary>
    /// Sits behind the top popup while popups show. HideBackground, OnSceneLoaded and
    /// unloadAllPopups turn it off.
    /// </summary>
    public GameObject V2Blocker;

    public GameObject MessagePopupPrefab;
    public GameObject LoadingPopupPrefab;
    public GameObject ShopPopupPrefab;

    /// <summary>
    /// Assigned only in OnSceneLoaded, so it is null until the first scene has loaded.
    /// </summary>
    public Camera CurrentCamera {get { return _currentCamera; }}
    /// <summary>
    /// Toggles input on the popup camera's tk2dUICamera. It reads _currentCamera, so it also needs
    /// a scene load first.
    /// </summary>
    public bool TouchEnabled {
        get { return _currentCamera.GetComponent<tk2dUICamera>().enabled; }
        set {
            _currentCamera.GetComponent<tk2dUICamera>().enabled = value;
        }
    }
    /// <summary>
    /// Counts only active popups, so queued or hidden ones leave this false.
    /// </summary>
    public bool popupIsOpen {get { return visiblePopups.Length > 0; }}
    /// <summary>
    /// Also true before Startup, while the queue is still null.
    /// </summary>
    public bool queueIsEmpty {get { return popupQueue == null || popupQueue.Count == 0;}}
    public int openPopupCount { get { return visiblePopups.Length; }}

    private Camera _currentCamera;
    private bool fadingBackground;
    private float backgroundFadeDelay = 0.25f;
    /// <summary>
    /// Popups waiting to be shown, with the head going next. Show and ShowNext use AddFirst to put
    /// a popup ahead of the rest.
    /// </summary>
    private LinkedList<Popup> popupQueue;
    private Queue<Popup> queuedPopups;
    /// <summary>
    /// Single shop popup that Shop reuses across calls.
    /// </summary>
    private ShopPopup _shopPopup;

    /// <summary>
    /// Optional hooks, skipped when null. They receive a popup or type name when loading starts,
    /// after the show animation ends, and on close.
    /// </summary>
    public static Action<string> PerformanceTrackingOnBeginLoad;
    public static Action<string> PerformanceTrackingOnEndLoad;
    public static Action<string> PerformanceTrackingOnClose;

    private int V2PopupCount { get { return V2Container.GetComponentsInChildren<Popup>(false).Length; } }
    /// <summary>
    /// GetComponentsInChildren with false returns only active components, in hierarchy order. The
    /// array is rebuilt on every read, so each use scans the container again.
    /// </summary>
    private Popup[] visiblePopups { get { return V2Container.GetComponentsInChildren<Popup>(false).ToList().ToArray(); } }

    // Init
    public override void Startup() {
        popupQueue = new LinkedList<Popup>();
        fadingBackground = false;
        _status = TManagerStatus.Started;
    }

    /// <summary>
    /// Keeps the container and camera alive across scene loads and adds the runner used by
    /// StartPopupCoroutine. It also clears all popups whenever a screen broadcasts that it is
    /// navigating away.
    /// </summary>
    private void OnEnable()
    {
        DontDestroyOnLoad(V2Container);
        DontDestroyOnLoad(V2Camera);

        // Coroutines on this runner belong to the container, not to this manager, so the
        // StopAllCoroutines call in unloadAllPopups does not stop them.
        V2Container.AddComponent<PopupCoroutineRunner>();

        Messenger.AddListener("SCREEN_NAVIGATING_AWAY", unloadAllPopups);
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    /// <summary>
    /// Destroys the persistent objects, since no scene unload will remove them, and drops both
    /// subscriptions.
    /// </summary>
    private void OnDisable()
    {
        if (V2Camera != null)
        {
            GameObject.Destroy(V2Camera.gameObject);
        }
        GameObject.Destroy(V2Container);

        Messenger.RemoveListener("SCREEN_NAVIGATING_AWAY", unloadAllPopups);
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    public override void Shutdown() {
        _status = TManagerStatus.Shutdown;
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // After any scene load the background and blocker start hidden. The new main camera stops
        // drawing both popup layers, so only V2Camera renders popups, and popup touch input is
        // turned back on.
        V2Background.gameObject.SetActive(false);
        V2Blocker.SetActive(false);

        // If a layer name is missing, NameToLayer returns -1, and since C# masks the shift count,
        // 1 << -1 clears bit 31 instead.
        Camera.main.cullingMask &= ~(1 << LayerMask.NameToLayer("Popups"));
        Camera.main.cullingMask &= ~(1 << LayerMask.NameToLayer("Disabled Popups"));
        _currentCamera = V2Camera;
        TouchEnabled = true;
    }

    /// <summary>
    /// Stops this manager's show, hide, background and auto-hide coroutines, empties the queue, and
    /// destroys every popup under the container, inactive ones included.
    /// </summary>
    public void unloadAllPopups() {
        StopAllCoroutines();
        if (popupQueue != null)
            popupQueue.Clear();

        foreach (var popup in V2Container.GetComponentsInChildren<Popup>(true)) {
            // Destroy only takes effect at the end of the frame, so detaching first keeps the
            // dying popup out of visiblePopups for the rest of this frame.
            popup.transform.SetParent(null);
            GameObject.Destroy(popup.gameObject);
        }

        V2Background.gameObject.SetActive(false);
        V2Blocker.gameObject.SetActive(false);
    }

    /// <summary>
    /// Parents the object under the container as inactive and Hidden, so it is not counted as
    /// visible until shown. Passing false keeps its prefab-local transform. The result is null if
    /// the Popup component is not a T.
    /// </summary>
    public T Add<T>(GameObject obj) where T : Popup{
        obj.SetActive(false);
        obj.transform.SetParent(V2Container.transform, false);
        obj.GetComponent<Popup>().State = Popup.TState.Hidden;

        T newPopup = obj.GetComponent<Popup>() as T;
        return newPopup;
    }

    /// <summary>
    /// Without a prefab it loads one from Resources by type name, so Load&lt;MessagePopup&gt;()
    /// reads "Prefabs/Popups/MessagePopup". The instance is renamed to the type name, which is what
    /// the tracking hooks later receive.
    /// </summary>
    public T Load<T>(GameObject prefab = null) where T : Popup, new() {
        string name = typeof(T).Name;

        if (PerformanceTrackingOnBeginLoad != null)
            PerformanceTrackingOnBeginLoad(name);

        if (prefab == null) {
            prefab = Resources.Load("Prefabs/Popups/" + name) as GameObject;
        }

        if (prefab == null) {
            Debug.Log(name + " prefab not found");
        }

        GameObject wrapper = GameObject.Instantiate(prefab) as GameObject;
        wrapper.name = name;

        return Add<T>(wrapper);
    }

    /// <summary>
    /// Only one non-stackable popup is shown at a time. If one is visible, the new popup goes to
    /// the queue head and the visible one right behind it before it is hidden. When that hide ends,
    /// ShowNextInQueue brings up the new popup, and the displaced one returns after the new one
    /// closes. A popup already Hiding is not requeued. Stackable popups, or any popup shown while
    /// no non-stackable one is visible, appear at once.
    /// </summary>
    public void Show(Popup popup) {
        if (!popup.Stackable) {
            var lastPopup = visiblePopups.LastOrDefault(x => !x.Stackable);
            if (lastPopup != null) {
                popupQueue.AddFirst(popup); // skip all previous non-stackable popups
                if (lastPopup.State != Popup.TState.Hiding) {
                    popupQueue.AddAfter(popupQueue.First, lastPopup);
                    StartCoroutine(HideCoroutine(lastPopup));
                }
                return;
            }
        }
        StartCoroutine(ShowCoroutine(popup));
    }

    private IEnumerator ShowCoroutine(Popup popup) {
        // Only a warning results, so calling Show on a shown popup has no effect.
        if (popup.State == Popup.TState.Visible || popup.State == Popup.TState.Showing) {
            Debug.LogWarning("Trying to show popup that's already visible");
            yield break;
        }

        if (PerformanceTrackingOnBeginLoad != null)
        {
            PerformanceTrackingOnBeginLoad(popup.gameObject.name);
        }

        // The popup is still inactive here, so it is not in visiblePopups. For example, with the
        // top visible popup at z -2 it goes to -3; with none visible it goes to 0.
        popup.transform.localPosition = new Vector3(0, 0, (visiblePopups.Length > 0 ? visiblePopups.Last().transform.localPosition.z - 1 : 0)); // in front of all visible popups
        popup.transform.SetAsLastSibling();
        popup.gameObject.SetActive(true);
        popup.OnShow();
        // Started after activation so ShowBackground sees this popup as the top one.
        StartCoroutine(ShowBackground());

        switch (popup.PopAnimation) {
            // Scales from 0.5 to 1.1 over 0.1 s, then back to 1 over 0.075 s, so the chain lasts
            // 0.175 s. The tween starts one frame after activation, and OnAfterShow waits for it.
            case Popup.TPopAnimation.PopSettle:
                popup.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
                GoTween popIn = new GoTween(popup.transform, 0.1f, new GoTweenConfig().scale(new Vector3(1.1f, 1.1f, 1.1f), false).setEaseType(GoEaseType.QuadIn));
                GoTween settle = new GoTween(popup.transform, 0.075f, new GoTweenConfig().scale(new Vector3(1, 1, 1), false).setEaseType(GoEaseType.QuadOut));
                GoTweenChain popInAnim = new GoTweenChain();
                popInAnim.append(popIn).append(settle);
                yield return null;
                popInAnim.play();
                Managers.Audio.PlaySound(popup.ShowSound);
                yield return new WaitForSeconds(popInAnim.duration);
                break;
            case Popup.TPopAnimation.Custom:
                // When the popup supplies no tween, no sound plays and OnAfterShow follows with no
                // wait.
                AbstractGoTween customPopInAnim = popup.PopInAnimation();
                if (customPopInAnim != null) {
                    yield return null;
                    customPopInAnim.play();
                    Managers.Audio.PlaySound(popup.ShowSound);
                    yield return new WaitForSeconds(customPopInAnim.duration);
                }
                break;
            case Popup.TPopAnimation.None:
                break;
        }

        popup.OnAfterShow();
        if (PerformanceTrackingOnEndLoad != null)
        {
            PerformanceTrackingOnEndLoad(popup.gameObject.name);
        }
    }

    /// <summary>
    /// With an empty queue it broadcasts POPUP_HIDDEN even if stackable popups are still visible.
    /// Otherwise the head stays queued while anything is visible, and a later hide shows it.
    /// </summary>
    private void ShowNextInQueue() {
        if (popupQueue.Count == 0) {
            Messenger.Broadcast("POPUP_HIDDEN");
            return;
        }

        if (visiblePopups.Length > 0)
            return;

        Popup popup = popupQueue.First();
        popupQueue.RemoveFirst();
        Show(popup);
    }

    /// <summary>
    /// Appends at the tail. This popup appears right away only if the queue held nothing else and
    /// no popup is visible.
    /// </summary>
    public void ShowOrQueue(Popup popup) {
        popupQueue.AddLast(popup);
        ShowNextInQueue();
    }

    /// <summary>
    /// Puts the popup at the head, so it is the next one shown, immediately if nothing is visible.
    /// </summary>
    public void ShowNext(Popup popup) {
        popupQueue.AddFirst(popup);
        ShowNextInQueue();
    }

    public void Hide(Popup popup) {
        // Removing it keeps a hidden popup from reappearing from the queue and lets HideCoroutine
        // destroy it. One hidden while still queued, never shown, runs its hide step here, so what
        // its caller hung on it (e.g. a loading popup's follow-up) still happens.
        if (popupQueue.Remove(popup) && popup.State == Popup.TState.Hidden)
            popup.OnHide();

        // Seems the best way to clean up resources of wrapper
        if (popup.State == Popup.TState.Hidden && !popup.DontDestroyOnHide)
            GameObject.Destroy(popup.gameObject);

        // For a popup that is already Hidden, HideCoroutine only logs a warning and stops.
        StartCoroutine(HideCoroutine(popup));
    }

    /// <summary>
    /// Mirrors ShowCoroutine: OnBeforeHide, the out animation, then deactivation, OnHide and the
    /// close hook.
    /// </summary>
    private IEnumerator HideCoroutine(Popup popup) {
        if (popup.State == Popup.TState.Hidden || popup.State == Popup.TState.Hiding) {
            Debug.LogWarning("Trying to hide popup that's already hidden");
            yield break;
        }

        popup.OnBeforeHide();

        switch (popup.PopAnimation) {
            // Swells to 1.1 over 0.075 s and shrinks to 0.5 over 0.1 s, 0.175 s in all.
            case Popup.TPopAnimation.PopSettle:
                GoTweenChain popOut = new GoTweenChain();
                GoTween scaleUp = new GoTween(popup.transform, 0.075f, new GoTweenConfig().scale(new Vector3(1.1f, 1.1f, 1.1f), false).setEaseType(GoEaseType.QuadOut));
                GoTween scaleDown = new GoTween(popup.transform, 0.1f, new GoTweenConfig().scale(new Vector3(0.5f, 0.5f, 0.5f), false).setEaseType(GoEaseType.QuadIn));
                popOut.append(scaleUp).append(scaleDown);
                yield return null;
                popOut.play();
                Managers.Audio.PlaySound(popup.HideSound);
                yield return new WaitForSeconds(popOut.duration);
                break;
            case Popup.TPopAnimation.Custom:
                AbstractGoTween customPopOutAnim = popup.PopOutAnimation();
                if (customPopOutAnim != null) {
                    yield return null;
                    customPopOutAnim.play();
                    Managers.Audio.PlaySound(popup.HideSound);
                    yield return new WaitForSeconds(customPopOutAnim.duration);
                }
                break;
            case Popup.TPopAnimation.None:
                break;
        }

        popup.transform.SetAsFirstSibling();
        popup.gameObject.SetActive(false);
        popup.OnHide();

        if (PerformanceTrackingOnClose != null)
        {
            PerformanceTrackingOnClose(popup.gameObject.name);
        }

        // A popup still in the queue, such as one displaced by Show, is kept so it can be shown
        // again.
        if (!popup.DontDestroyOnHide && !popupQueue.Contains(popup)) {
            GameObject.Destroy(popup.gameObject);
        }

        // Refreshes or fades the background for whatever is now on top, then lets the queue head
        // show.
        StartCoroutine(ShowBackground());
        ShowNextInQueue();
    }

    /// <summary>
    /// Acts only on the top popup. It does nothing, with no warning, when that popup cannot close
    /// or touch is off for the manager or the popup.
    /// </summary>
    public void HideTopPopup() {
        if (popupIsOpen == false) {
            Debug.LogWarning("Trying to hide popup when none are visible");
            return;
        }
        if (visiblePopups.Last().CanClose && TouchEnabled && visiblePopups.Last().IsTouchEnabled)
            visiblePopups.Last().Hide();
    }

    /// <summary>
    /// emptyQueue clears the queue even when nothing is visible. Without it, each hide ends in
    /// ShowNextInQueue, so queued popups can still appear afterwards.
    /// </summary>
    public void HideAllPopups(bool emptyQueue = false) {
        if (emptyQueue)
            popupQueue.Clear();

        if (popupIsOpen == false) {
            Debug.LogWarning("Trying to hide popup when none are visible");
            return;
        }

        foreach (Popup popup in visiblePopups) {
            if (popup.CanClose && TouchEnabled && popup.IsTouchEnabled)
                popup.Hide();
        }
    }

    /// <summary>
    /// When nothing is visible, the background is faded out only if the queue is also empty, so it
    /// stays up while a non-stackable popup is swapped for a queued one. Otherwise the blocker and
    /// background go 0.02 behind the top popup; for example, a popup at z -3 puts them at -2.98.
    /// </summary>
    private IEnumerator ShowBackground() {
        if (visiblePopups.Length == 0) {
            if (popupQueue.Count == 0) {
                yield return StartCoroutine(HideBackground());
            }
            yield break;
        }
        
        Popup popup = visiblePopups.LastOrDefault();
        V2Blocker.transform.localPosition = new Vector3(0, 0, popup.transform.localPosition.z + 0.02f); // behind focused popup
        V2Blocker.gameObject.SetActive(true);

        V2Background.transform.localPosition = new Vector3(0, 0, popup.transform.localPosition.z + 0.02f); // behind focused popup
        string oldBackgroundTexture = V2Background.CurrentSprite.name;
        // The pattern comes from the top popup and defaults to "solid_pattern" when it sets none.
        string newBackgroundTexture = string.IsNullOrEmpty(popup.BackgroundPattern) ? "solid_pattern" : popup.BackgroundPattern;
        bool backgroundTextureChanged = newBackgroundTexture != oldBackgroundTexture;

        // The background is only changed when it is off, still tweening, differs in color from the
        // top popup, or needs a new pattern. Otherwise only the blocker and positions change.
        if (V2Background.gameObject.activeSelf == false || Go.tweensWithTarget(V2Background).Count > 0
            || V2Background.color != popup.Background || backgroundTextureChanged) {

            // The color follows the topmost popup whose Background is not clear, which can be
            // lower than the popup that picked the pattern.
            popup = visiblePopups.LastOrDefault(x => x.Background != Color.clear);

            if (popup != null) {
                if (V2Background.gameObject.activeSelf) {
                    Go.killAllTweensWithTarget(V2Background);

                    // Leaving the solid pattern swaps the sprite before the 0.1 s color fade.
                    // Leaving any other pattern fades first and swaps afterwards.
                    if (backgroundTextureChanged) {
                        if (oldBackgroundTexture == "solid_pattern") {
                            V2Background.SetSprite(newBackgroundTexture);
                            V2Background.Build();

                            Go.addTween(new GoTween(V2Background, 0.1f, new GoTweenConfig().colorProp("color", popup.Background)));
                            yield return new WaitForSeconds(0.1f);
                        } else {
                            Go.addTween(new GoTween(V2Background, 0.1f, new GoTweenConfig().colorProp("color", popup.Background)));
                            yield return new WaitForSeconds(0.1f);

                            V2Background.SetSprite(newBackgroundTexture);
                            V2Background.Build();
                        }
                    } else {
                        Go.addTween(new GoTween(V2Background, 0.1f, new GoTweenConfig().colorProp("color", popup.Background)));
                        yield return new WaitForSeconds(0.1f);
                    }
                }
                else {
                    // A hidden background is rebuilt, made clear and activated, then faded up to
                    // the popup's color over 0.1 s.
                    V2Background.SetSprite(newBackgroundTexture);
                    V2Background.Build();
                    V2Background.color = Color.clear;
                    V2Background.gameObject.SetActive(true);

                    Go.addTween(new GoTween(V2Background, 0.1f, new GoTweenConfig().colorProp("color", popup.Background)));
                    yield return new WaitForSeconds(0.1f);
                }
            } else {
                // If every visible popup has a clear Background, the top popup's clear color is
                // applied at once with no fade.
                popup = visiblePopups.LastOrDefault();

                V2Background.SetSprite(newBackgroundTexture);
                V2Background.Build();
                V2Background.color = popup.Background;
                V2Background.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Fades the background to clear over 0.1 s and deactivates it and the blocker in the tween's
    /// completion callback. With the background already off, only the blocker is turned off.
    /// </summary>
    private IEnumerator HideBackground() {
        if (V2Background.gameObject.activeSelf) {
            Go.killAllTweensWithTarget(V2Background);
            Go.addTween(new GoTween(V2Background, 0.1f, new GoTweenConfig().colorProp("color", Color.clear), x => {
                V2Background.gameObject.SetActive(false);
                V2Blocker.SetActive(false);
            }));
            yield return new WaitForSeconds(0.1f);
        } else {
            V2Blocker.SetActive(false);
        }
    }

    /// <summary>
    /// Shows a message popup and, for a positive duration (4 s by default), hides it that many
    /// seconds later. Zero or less leaves it up until something else hides it.
    /// </summary>
    public MessagePopup Message(string Message, Action<Popup> OnShow = null, Action<Popup> OnHide = null, float duration = 4.0f, float verticalOffset = 0, float width = 600, float height = 208, bool resizeToFit = false) {
        MessagePopup popup = Load<MessagePopup>(MessagePopupPrefab);
        popup.Init(Message, verticalOffset, width, height, resizeToFit);
        popup.setOnShow(OnShow);
        popup.setOnHide(OnHide);
        popup.Show();

        if (duration > 0) {
            StartCoroutine(AutoHidePopup(popup, duration));
        }

        return popup;
    }

    /// <summary>
    /// Stackable is set before Show, so it is in effect when the popup is shown. By default a
    /// loading popup is non-stackable.
    /// </summary>
    public LoadingPopup Loading(string Message, Action<Popup> OnShow = null, Action<Popup> OnHide = null, bool isStackable = false) {
        LoadingPopup popup = Load<LoadingPopup>(LoadingPopupPrefab);
        popup.Init(Message);
        popup.setOnShow(OnShow);
        popup.setOnHide(OnHide);
        popup.Stackable = isStackable;
        popup.Show();
        return popup;
    }

    /// <summary>
    /// Loads the shop popup once and re-initialises it on each call without showing it. A destroyed
    /// cached popup compares equal to null under Unity's overloaded equality, so it gets reloaded.
    /// </summary>
    public ShopPopup Shop(int tab = 0, string clickSource = "shop", string originSource = "home_screen") {
        if (_shopPopup == null) {
            _shopPopup = Managers.Popup.Load<ShopPopup>(ShopPopupPrefab);
        }

        _shopPopup.Init(tab, clickSource, originSource, false);
        return _shopPopup;
    }

    /// <summary>
    /// The null check also catches a popup destroyed during the delay, since Unity's equality
    /// treats destroyed objects as null.
    /// </summary>
    public IEnumerator AutoHidePopup(Popup popup, float delay) {
        yield return new WaitForSeconds(delay);
        if (popup != null) {
            popup.Hide();
        }
    }

    /// <summary>
    /// These run on the container's runner, so unloadAllPopups leaves them running; only
    /// StopAllPopupCoroutines stops them.
    /// </summary>
    public void StartPopupCoroutine(IEnumerator coroutine)
    {
        V2Container.GetComponent<PopupCoroutineRunner>().StartCoroutine(coroutine);
    }

    public void StopAllPopupCoroutines()
    {
        V2Container.GetComponent<PopupCoroutineRunner>().StopAllCoroutines();
    }
}
