/*
 * Test screen that makes its canvas interactable on Start, makes it non-interactable on destroy,
 * and returns Home on Escape.
 */
using UnityEngine;

public class TestSceneController : MonoBehaviour {
    public CanvasGroup MainCanvas;

    private bool _touchEnabled = false;
    /// <summary>
    /// The setter changes MainCanvas only when the value differs from _touchEnabled; since that
    /// starts false, Start's true first makes the canvas interactable.
    /// </summary>
    public bool touchEnabled {
        get {
            return _touchEnabled;
        }
        set {
            if (value == true) {
                OnTouchEnable();
            }
            else {
                OnTouchDisable();
            }
        }
    }

    private void OnTouchEnable() {
        if (!_touchEnabled) {
            MainCanvas.interactable = true;
            _touchEnabled = true;
        }
    }

    private void OnTouchDisable() {
        if (_touchEnabled) {
            MainCanvas.interactable = false;
            _touchEnabled = false;
        }
    }

    private void Start() {
        touchEnabled = true;
    }

    private void Update() {
        // In Unity, Escape also reports the Android back button.
        if (Input.GetKeyDown(KeyCode.Escape)) {
            GoBack();
        }
    }

    private void OnDestroy() {
        touchEnabled = false;
    }

    public void GoBack() {
        Managers.Screen.NavigateTo(TScreen.Home);
    }
}
