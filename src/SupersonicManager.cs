using System;
using UnityEngine;

/// <summary>
/// Rewarded videos and the offerwall through the Supersonic ad network. A watched video is
/// recorded with the server (recordAdBoost), and the caller gets that reply. Offerwall gems are
/// credited by the server and arrive as offerwall_rewards after the wall closes.
/// </summary>
[AddComponentMenu("Tyrant/Managers/Supersonic Manager")]
public class SupersonicManager : GameManager
{
	/// <summary>
	/// The ad network's app key; none is configured for this build.
	/// </summary>
	private const string APP_KEY = "";

	private Action<RecordAdBoostResponse> _videoCallback;
	private bool _videoRewarded;

	/// <summary>
	/// Whether a rewarded video can be shown now.
	/// </summary>
	public bool rewardedVideoAvailability { get; private set; }

	protected override void Awake()
	{
		base.Awake();
		SupersonicEvents.onRewardedVideoAvailabilityChangedEvent += OnVideoAvailabilityChanged;
		SupersonicEvents.onRewardedVideoAdRewardedEvent += OnVideoRewarded;
		SupersonicEvents.onRewardedVideoAdClosedEvent += OnVideoClosed;
		SupersonicEvents.onOfferwallClosedEvent += OnOfferwallClosed;
	}

	protected override void OnDestroy()
	{
		SupersonicEvents.onRewardedVideoAvailabilityChangedEvent -= OnVideoAvailabilityChanged;
		SupersonicEvents.onRewardedVideoAdRewardedEvent -= OnVideoRewarded;
		SupersonicEvents.onRewardedVideoAdClosedEvent -= OnVideoClosed;
		SupersonicEvents.onOfferwallClosedEvent -= OnOfferwallClosed;
		base.OnDestroy();
	}

	public override void Startup()
	{
		string userID = Managers.Authentication.UserID;
		Supersonic.Agent.start();
		Supersonic.Agent.initRewardedVideo(APP_KEY, userID);
		Supersonic.Agent.initOfferwall(APP_KEY, userID);
		_status = TManagerStatus.Started;
	}

	public override void Shutdown()
	{
		_status = TManagerStatus.Shutdown;
	}

	/// <summary>
	/// Asks the network again whether a video is ready.
	/// </summary>
	public void CheckRewardedVideo()
	{
		rewardedVideoAvailability = Supersonic.Agent.isRewardedVideoAvailable();
	}

	/// <summary>
	/// Plays a rewarded video at the placement. context names the screen asking. Once the video
	/// has been watched and closed, the view is recorded with the server and the callback gets the
	/// reply; a video closed early calls nothing.
	/// </summary>
	public void StartRewardVideo(string context, string placement, Action<RecordAdBoostResponse> callback)
	{
		Debug.Log("Rewarded video requested by " + context + " at " + placement);
		_videoCallback = callback;
		_videoRewarded = false;
		Supersonic.Agent.showRewardedVideo(placement);
	}

	public void OpenOfferwall()
	{
		Supersonic.Agent.showOfferwall();
	}

	private void OnVideoAvailabilityChanged(bool available)
	{
		rewardedVideoAvailability = available;
	}

	private void OnVideoRewarded(SupersonicPlacement placement)
	{
		Debug.Log("Rewarded video watched at " + placement.getPlacementName());
		_videoRewarded = true;
	}

	private void OnVideoClosed()
	{
		Action<RecordAdBoostResponse> callback = _videoCallback;
		bool rewarded = _videoRewarded;
		_videoCallback = null;
		_videoRewarded = false;
		CheckRewardedVideo();

		if (rewarded)
		{
			Managers.Player.RecordAdBoost(callback);
		}
	}

	/// <summary>
	/// The server credits offerwall gems; fetching the player's data brings them
	/// (offerwall_rewards), which Home then shows.
	/// </summary>
	private void OnOfferwallClosed()
	{
		Managers.Player.Refresh();
	}
}
