/*
 * Shows the player's salvage points through the Counter base and can pulse its icon. Start sets
 * the count directly, so the bar opens on the current value without animating. After that, the
 * listener added in Awake and removed in OnDestroy animates the count toward each new total, but
 * only while AutoUpdate is true.
 */
using UnityEngine;

public class SalvagePointsBar : Counter
{
    public tk2dSprite Icon;

    public tk2dSprite IconOverlay;

    public bool AutoUpdate = true;

    private void Awake()
    {
        Messenger.AddListener("PLAYER_CURRENCY_UPDATED", updateCurrencyDisplay);
    }

    private void OnDestroy()
    {
        Messenger.RemoveListener("PLAYER_CURRENCY_UPDATED", updateCurrencyDisplay);
    }

    private void Start()
    {
        count = Managers.Player.SalvagePoints;
    }

    public void updateCurrencyDisplay()
    {
        // When false, currency messages are ignored and the shown count stays where it is.
        if (AutoUpdate)
        {
            AnimateCount(Managers.Player.SalvagePoints, 0.1f, 1f);
        }
    }

    /// <summary>
    /// Starts the pulse at once and returns its length in seconds, so a caller can wait for it to
    /// finish.
    /// </summary>
    public float Pulse()
    {
        AbstractGoTween abstractGoTween = PulseTween();
        abstractGoTween.play();
        return abstractGoTween.duration;
    }

    public AbstractGoTween PulseTween()
    {
        GoTweenFlow goTweenFlow = new GoTweenFlow();
        goTweenFlow.autoRemoveOnComplete = true;
        // The icon dips to 0.8 scale by 0.05s and swells to 1.5 while the overlay brightens to
        // white until 0.2s. Both then return to scale 1 and clear by 0.3s.
        goTweenFlow.insert(0f, new GoTween(Icon.transform, 0.05f, new GoTweenConfig().scale(0.8f).setEaseType(GoEaseType.QuadIn)));
        goTweenFlow.insert(0.05f, new GoTween(Icon.transform, 0.15f, new GoTweenConfig().scale(1.5f).setEaseType(GoEaseType.QuadOut)));
        goTweenFlow.insert(0.05f, new GoTween(IconOverlay, 0.15f, new GoTweenConfig().colorProp("color", Color.white).setEaseType(GoEaseType.QuadOut)));
        goTweenFlow.insert(0.2f, new GoTween(Icon.transform, 0.1f, new GoTweenConfig().scale(1f).setEaseType(GoEaseType.QuadInOut)));
        goTweenFlow.insert(0.2f, new GoTween(IconOverlay, 0.1f, new GoTweenConfig().colorProp("color", Color.clear).setEaseType(GoEaseType.QuadInOut)));
        return goTweenFlow;
    }
}
