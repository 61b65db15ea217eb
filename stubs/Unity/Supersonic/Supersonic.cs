// Stand-in for the Supersonic (ironSource) ads SDK's Unity plugin (global namespace: Supersonic,
// SupersonicEvents, SupersonicPlacement). No ad network is reached: once initialised, a rewarded
// video is always available, "plays" at once and is reported watched, then closed; on the offerwall
// the player completes its one offer at once, which the network credits on the game's server (see
// OfferwallCallback), then the wall closes.
using System;

public class Supersonic
{
    private static readonly Supersonic s_agent = new Supersonic();

    private bool _rewardedVideoReady;
    private string _offerwallUserId;

    /// <summary>What the offerwall's one offer is worth, in gems.</summary>
    private const int OfferGems = 10;

    /// <summary>
    /// The network's server-to-server callback that credits a completed offer to the game's server, here a plain
    /// call: whoever runs the game-server stand-in (the player, the tests) sets it to credit the gems there. It gets
    /// the user id given to initOfferwall and the offer's gems.
    /// </summary>
    public static Action<string, int> OfferwallCallback;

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
        _offerwallUserId = userId;
    }

    /// <summary>The player completes the wall's offer at once: the network credits it to the game's server, then the wall closes.</summary>
    public void showOfferwall()
    {
        OfferwallCallback?.Invoke(_offerwallUserId, OfferGems);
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
