using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DorvaDex.Data;

/// <summary>
/// The server's events (active_events): which are running, what kind each is, their claims of
/// milestone and end-of-event rewards, rankings, and the event popups shown when entering a
/// screen.
/// </summary>
[AddComponentMenu("Tyrant/Managers/Events Manager")]
public class EventsManager : GameManager
{
	private List<ServiceEventData> _events = new List<ServiceEventData>();

	/// <summary>
	/// Offer popups already shown this session, for events that ask for once a session.
	/// </summary>
	private readonly HashSet<int> _offersShownThisSession = new HashSet<int>();

	private static long Now
	{
		get { return DorvaDex.AbstractManagers.GameTime.seconds; }
	}

	#region Initialization

	public override void Startup()
	{
		_status = TManagerStatus.Started;
	}

	public override void Shutdown()
	{
		_status = TManagerStatus.Shutdown;
	}
	#endregion

	public override void OnAPIResponse(JSONObject json)
	{
		if (json.HasField("active_events"))
		{
			_events = json.ToJSONList<ServiceEventData>("active_events");
			Messenger.Broadcast("EVENTS_UPDATED");
		}
	}

	#region Lookups

	/// <summary>
	/// An event is current from its start until its claim period ends, so results can still be
	/// shown after the tracking end.
	/// </summary>
	private static bool IsCurrent(ServiceEventData e)
	{
		return e.StartTime <= Now && (e.Permanent || e.ClaimEndTime > Now);
	}

	private ServiceEventData CurrentEvent(Func<ServiceEventData, bool> match)
	{
		return _events.Where(x => IsCurrent(x) && match(x)).OrderBy(x => x.Priority).FirstOrDefault();
	}

	public ServiceEventData GetEvent(int eventID)
	{
		return _events.Find(x => x.EventID == eventID);
	}

	/// <summary>
	/// The event in the given cycle: the current one or the cycle before it. Cycle 0 is any.
	/// </summary>
	public ServiceEventData GetEvent(int eventID, int cycleID)
	{
		ServiceEventData e = GetEvent(eventID);
		if (e == null || cycleID == 0 || e.CycleID == cycleID)
		{
			return e;
		}
		if (e.PreviousCycle != null && e.PreviousCycle.CycleID == cycleID)
		{
			return e.PreviousCycle;
		}
		return null;
	}

	/// <summary>
	/// Whole seconds until the event stops counting, 0 when over or unknown.
	/// </summary>
	public int EventTimeLeft(int eventID)
	{
		ServiceEventData e = GetEvent(eventID);
		return e == null ? 0 : (int)Math.Max(0, e.EndTime - Now);
	}

	public ServiceEventData CurrentPVPEvent
	{
		get { return CurrentEvent(x => x.Action == ServiceEventData.EVENT_ACTION_PVP && x.Type != ServiceEventData.EVENT_TYPE_CHALLENGE); }
	}

	public ServiceEventData CurrentPVEEvent
	{
		get { return CurrentEvent(x => x.Action == ServiceEventData.EVENT_ACTION_PVE && x.Type != ServiceEventData.EVENT_TYPE_CHALLENGE); }
	}

	public ServiceEventData CurrentHeroSquadEvent
	{
		get { return CurrentEvent(x => IsHeroSquadChallenge(x)); }
	}

	public ServiceEventData CurrentBurgerBossEvent
	{
		get { return CurrentEvent(x => IsChallenge(x) && x.ChallengeData.IsBurgerBossChallenge); }
	}

	/// <summary>
	/// The latest guild siege event, including one that is over (GuildSiegeManager reads its
	/// phase from the times).
	/// </summary>
	public ServiceEventData GetGuildSiegeEvent()
	{
		return _events.Where(x => x.Type == ServiceEventData.EVENT_TYPE_GUILD_SIEGE && x.StartTime <= Now).OrderByDescending(x => x.StartTime).FirstOrDefault();
	}

	/// <summary>
	/// Current challenge events of every kind, by priority.
	/// </summary>
	public List<ServiceEventData> GetChallenges()
	{
		return _events.Where(x => IsCurrent(x) && IsChallenge(x)).OrderBy(x => x.Priority).ToList();
	}

	/// <summary>
	/// Running events with a news banner that the player's level has unlocked.
	/// </summary>
	public List<ServiceEventData> GetUnlockedNewsEvents()
	{
		int challengeLevel = Managers.Player.ConfigData != null ? Managers.Player.ConfigData.ChallengeUnlockLevel : 0;
		return _events.Where(x => x.HasBanner && x.StartTime <= Now && x.EndTime > Now
			&& (!IsChallenge(x) || Managers.Player.Level >= challengeLevel)).ToList();
	}

	/// <summary>
	/// The running event with a store offer that comes first by priority, if its item is in the
	/// store.
	/// </summary>
	public ServiceEventData GetTopPriorityStoreItem()
	{
		return _events.Where(x => x.StoreItem > 0 && x.StartTime <= Now && x.EndTime > Now && Managers.Store.GetStoreItemByID(x.StoreItem) != null)
			.OrderBy(x => x.Priority).FirstOrDefault();
	}

	public bool ShouldDisplayEvents()
	{
		return Managers.Player.ConfigData != null && Managers.Player.ConfigData.DisplayEventPopup;
	}

	/// <summary>
	/// Marks the news events as seen now, for Home's news-popup throttle.
	/// </summary>
	public void SetDisplayedEvents()
	{
		foreach (ServiceEventData e in GetUnlockedNewsEvents())
		{
			PlayerPrefs.SetInt("EventSeen_" + e.EventID, 1);
		}
		PlayerPrefs.SetString("last_event_popup_shown", Now.ToString());
	}

	/// <summary>
	/// Event campaigns are the ones an event lists.
	/// </summary>
	public bool IsEventCampaign(int campaignID)
	{
		return _events.Any(x => x.Campaigns != null && x.Campaigns.Contains(campaignID));
	}

	public bool IsEventMission(int missionID)
	{
		return missionID > 0 && _events.Any(x => x.Campaigns != null && x.Campaigns.Any(c => {
			LanviMex.Data.Campaign campaign = Managers.Mission.GetCampaign(c);
			return campaign != null && campaign.Missions.Contains(missionID);
		}));
	}
	#endregion

	#region Event kinds

	private static bool IsChallenge(ServiceEventData e)
	{
		return e.Type == ServiceEventData.EVENT_TYPE_CHALLENGE && e.ChallengeData != null;
	}

	private static bool IsHeroSquadChallenge(ServiceEventData e)
	{
		return IsChallenge(e) && e.ChallengeData.Type == ServiceChallengeData.CHALLENGE_TYPE_HERO_SQUAD;
	}

	private bool Is(int eventID, Func<ServiceEventData, bool> match)
	{
		ServiceEventData e = GetEvent(eventID);
		return e != null && match(e);
	}

	public bool IsBrawlEvent(int eventID)
	{
		return Is(eventID, x => x.Type == ServiceEventData.EVENT_TYPE_BRAWL);
	}

	public bool IsGuildWarEvent(int eventID)
	{
		return Is(eventID, x => x.Type == ServiceEventData.EVENT_TYPE_GUILD_WAR);
	}

	public bool IsChallengeEvent(int eventID)
	{
		return Is(eventID, IsChallenge);
	}

	public bool IsGuildChallengeEvent(int eventID)
	{
		return Is(eventID, x => IsChallenge(x) && x.ChallengeData.IsGuildChallenge);
	}

	public bool IsPvPChallengeEvent(int eventID)
	{
		return Is(eventID, x => IsChallenge(x) && x.ChallengeData.IsPvPChallenge);
	}

	public bool IsBurgerBossChallengeEvent(int eventID)
	{
		return Is(eventID, x => IsChallenge(x) && x.ChallengeData.IsBurgerBossChallenge);
	}

	public bool IsHeroSquadChallengeEvent(int eventID)
	{
		return Is(eventID, IsHeroSquadChallenge);
	}
	#endregion

	#region Server calls

	public void GetEventRankings(int eventID, Action<GetRankingsResponse> callback)
	{
		StartCoroutine(Service.GetEventRankings(eventID, callback));
	}

	/// <summary>
	/// Asks the server for fresh events, e.g. once a cycling challenge's cycle has ended.
	/// </summary>
	public Coroutine UpdateCyclingChallenges(Action onDone = null)
	{
		return StartCoroutine(Service.UpdateGame(x => {
			if (onDone != null)
			{
				onDone();
			}
		}));
	}

	public IEnumerator ClaimMilestoneRewards(int eventID, Action<ClaimEventRewardsResponse> callback)
	{
		return OnManager(Service.ClaimEventMilestoneRewards(eventID, x => OnMilestonesClaimed(GetEvent(eventID), x, callback)));
	}

	public IEnumerator ClaimCyclingMilestoneRewards(int eventID, int cycleID, Action<ClaimEventRewardsResponse> callback)
	{
		return OnManager(Service.ClaimCyclingEventMilestoneRewards(eventID, cycleID, x => OnMilestonesClaimed(GetEvent(eventID, cycleID), x, callback)));
	}

	public IEnumerator ClaimEventRewards(int eventID, Action<ClaimEventRewardsResponse> callback)
	{
		return OnManager(Service.ClaimEventRewards(eventID, x => OnEventRewardsClaimed(GetEvent(eventID), x, callback)));
	}

	public IEnumerator ClaimCyclingEventRewards(int eventID, int cycleID, Action<ClaimEventRewardsResponse> callback)
	{
		return OnManager(Service.ClaimCyclingEventRewards(eventID, cycleID, x => OnEventRewardsClaimed(GetEvent(eventID, cycleID), x, callback)));
	}

	/// <summary>
	/// Runs the request as this manager's coroutine, so it completes even when the popup that
	/// started it is hidden meanwhile; the returned routine ends with it.
	/// </summary>
	private IEnumerator OnManager(IEnumerator request)
	{
		bool done = false;
		StartCoroutine(Finish(request, () => done = true));
		while (!done)
		{
			yield return null;
		}
	}

	private IEnumerator Finish(IEnumerator request, Action onDone)
	{
		yield return request;
		onDone();
	}

	/// <summary>
	/// A successful claim marks the reached milestones claimed here too, so the same claim is not
	/// offered again before the server's next event list.
	/// </summary>
	private void OnMilestonesClaimed(ServiceEventData e, ClaimEventRewardsResponse response, Action<ClaimEventRewardsResponse> callback)
	{
		if (response.Response.Result && e != null)
		{
			foreach (ServiceEventRewardData milestone in ReachedMilestones(e))
			{
				milestone.IsClaimed = true;
			}
			Messenger.Broadcast("EVENTS_UPDATED");
		}
		if (callback != null)
		{
			callback(response);
		}
	}

	private void OnEventRewardsClaimed(ServiceEventData e, ClaimEventRewardsResponse response, Action<ClaimEventRewardsResponse> callback)
	{
		if (response.Response.Result && e != null)
		{
			e.HasClaimed = true;
			Messenger.Broadcast("EVENTS_UPDATED");
		}
		if (callback != null)
		{
			callback(response);
		}
	}
	#endregion

	#region Claims shown on entering a screen

	/// <summary>
	/// Milestones the player has met (rank requirement, if any, and points) and not yet claimed.
	/// </summary>
	private static List<ServiceEventRewardData> ReachedMilestones(ServiceEventData e)
	{
		return e.MilestoneRewards.Where(x => !x.IsClaimed
			&& (x.MinRank == 0 || (e.Rank > 0 && e.Rank <= x.MinRank))
			&& e.Points >= x.MinPoints).ToList();
	}

	/// <summary>
	/// An event and, for a cycling event, the cycle before it.
	/// </summary>
	private IEnumerable<ServiceEventData> EventsAndPreviousCycles()
	{
		foreach (ServiceEventData e in _events.ToList())
		{
			yield return e;
			if (e.PreviousCycle != null)
			{
				yield return e.PreviousCycle;
			}
		}
	}

	/// <summary>
	/// Shows the milestone popup, one event after another, for each event with reached unclaimed
	/// milestones. eventType limits it to events of that type; 0 is every event.
	/// </summary>
	public IEnumerator ShowCompleteMilestoneRewards(int eventType = 0)
	{
		foreach (ServiceEventData e in EventsAndPreviousCycles().ToList())
		{
			if ((eventType != 0 && e.Type != eventType) || ReachedMilestones(e).Count == 0)
			{
				continue;
			}

			bool done = false;
			EventMilestoneCompletePopup popup = Managers.Popup.Load<EventMilestoneCompletePopup>().Init(e);
			// Kept after hiding until its rewards have been shown; destroyed below.
			popup.DontDestroyOnHide = true;
			popup.setOnAfterRewards(x => done = true);
			popup.ShowOrQueue();
			while (!done && popup != null)
			{
				yield return null;
			}
			if (popup != null)
			{
				Destroy(popup.gameObject);
			}
		}
	}

	/// <summary>
	/// For each ended event in its claim period whose rewards the player has earned and not
	/// claimed, shows the claim popup and waits until the claim is done. The popup cannot be
	/// closed without claiming.
	/// </summary>
	public IEnumerator ShowCompleteEventRewards()
	{
		foreach (ServiceEventData e in EventsAndPreviousCycles().ToList())
		{
			if (e.HasClaimed || Now < e.ClaimStartTime || Now >= e.ClaimEndTime || !HasEarnedEventReward(e))
			{
				continue;
			}

			bool done = false;
			EventClaimRewardsPopup popup = Managers.Popup.Load<EventClaimRewardsPopup>().Init(e.EventID, e.IsCycling ? e.CycleID : 0);
			popup.CanClose = false;
			// Kept after hiding until its claim has finished; destroyed below.
			popup.DontDestroyOnHide = true;
			popup.setOnClaimed(() => done = true);
			popup.ShowOrQueue();
			while (!done && popup != null)
			{
				yield return null;
			}
			if (popup != null)
			{
				Destroy(popup.gameObject);
			}
		}
	}

	private static bool HasEarnedEventReward(ServiceEventData e)
	{
		return e.EventRewards.Any(x => (x.MinRank == 0 || (e.Rank > 0 && e.Rank <= x.MinRank)) && e.Points >= x.MinPoints);
	}

	/// <summary>
	/// Offers the bundle of each running event that asks for a popup, at most once every
	/// display_popup_delay hours (and once a session when display_popup_session is set), waiting
	/// for each offer to close.
	/// </summary>
	public IEnumerator ShowInAppPurchasePopup()
	{
		foreach (ServiceEventData e in _events.ToList())
		{
			if (!e.DisplayPopup || e.StoreItem <= 0 || e.StartTime > Now || e.EndTime <= Now
				|| Managers.Store.GetStoreItemByID(e.StoreItem) == null)
			{
				continue;
			}
			if (e.DisplayPopupSession > 0 && _offersShownThisSession.Contains(e.EventID))
			{
				continue;
			}
			string key = "event_popup_shown_" + e.EventID;
			long lastShown = long.Parse(PlayerPrefs.GetString(key, "0"));
			if (lastShown + e.DisplayPopupFrequencyHours * 3600L > Now)
			{
				continue;
			}

			PlayerPrefs.SetString(key, Now.ToString());
			_offersShownThisSession.Add(e.EventID);

			bool done = false;
			InAppPurchasePopup popup = Managers.Popup.Load<InAppPurchasePopup>().Init(e);
			popup.OnHideEvent += x => done = true;
			popup.ShowOrQueue();
			while (!done && popup != null)
			{
				yield return null;
			}
		}
	}
	#endregion
}
