// Stand-in for the Supersonic (ironSource) ads SDK's Unity plugin (global namespace: Supersonic,
// SupersonicEvents, SupersonicPlacement). No ad network is reached: once initialised, a rewarded
// video is always available, "plays" at once and is reported watched, then closed; the offerwall
// opens and closes without crediting anything.
using System;

public class Supersonic
{
    private static readonly Supersonic s_agent = new Supersonic();

    private bool _rewardedVideoReady;

    /// <summary>The SDK's single agent.</summary>
    public static Supersonic Agent
    {
        get { return s_agent; }
    }

    public void start()
    {
    }

    public void initRewardedVideo(string appKey, string userId)
    {
        _rewardedVideoReady = true;
        SupersonicEvents.RaiseRewardedVideoAvailabilityChanged(true);
    }

    public bool isRewardedVideoAvailable()
    {
        return _rewardedVideoReady;
    }

    /// <summary>The video is watched to the end at once: rewarded, then closed.</summary>
    public void showRewardedVideo(string placementName)
    {
        if (!_rewardedVideoReady)
        {
            return;
        }
        SupersonicEvents.RaiseRewardedVideoAdRewarded(new SupersonicPlacement(placementName));
        SupersonicEvents.RaiseRewardedVideoAdClosed();
    }

    public void initOfferwall(string appKey, string userId)
    {
    }

    /// <summary>Opens and closes at once; nothing is credited.</summary>
    public void showOfferwall()
    {
        SupersonicEvents.RaiseOfferwallClosed();
    }
}

public static class SupersonicEvents
{
    public static event Action<bool> onRewardedVideoAvailabilityChangedEvent;
    public static event Action<SupersonicPlacement> onRewardedVideoAdRewardedEvent;
    public static event Action onRewardedVideoAdClosedEvent;
    public static event Action onOfferwallClosedEvent;

    internal static void RaiseRewardedVideoAvailabilityChanged(bool available)
    {
        onRewardedVideoAvailabilityChangedEvent?.Invoke(available);
    }

    internal static void RaiseRewardedVideoAdRewarded(SupersonicPlacement placement)
    {
        onRewardedVideoAdRewardedEvent?.Invoke(placement);
    }

    internal static void RaiseRewardedVideoAdClosed()
    {
        onRewardedVideoAdClosedEvent?.Invoke();
    }

    internal static void RaiseOfferwallClosed()
    {
        onOfferwallClosedEvent?.Invoke();
    }
}

public class SupersonicPlacement
{
    private readonly string _placementName;

    public SupersonicPlacement(string placementName)
    {
        _placementName = placementName;
    }

    public string getPlacementName()
    {
        return _placementName;
    }
}
