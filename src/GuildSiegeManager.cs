/*
 * Keeps the client's guild siege state. The current siege event comes from the events manager,
 * while status and history are replaced whenever an API response carries the matching field, and a
 * message is broadcast after each update. The phase and its end time come from comparing the
 * event's deadlines with game time. Server calls run as coroutines that hand their callbacks
 * through, and whether an event has been seen is stored in PlayerPrefs per event ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DorvaDex.Data;
using static DorvaDex.AbstractManagers;

public class GuildSiegeManager : GameManager
{
	
	public ServiceEventData SiegeEvent
	{
		get
		{
			return Managers.Events.GetGuildSiegeEvent();
		}
	}
	
	public ServiceSiegeStatusData SiegeStatus
	{
		get;
		private set;
	}
	
	public List<ServiceSiegeHistoryData> SiegeHistory
	{
		get;
		private set;
	}
	
	public override void Startup()
	{
		_status = TManagerStatus.Started;
		
		// History starts as an empty list so GetSiegeRank can read it before any response arrives;
		// SiegeStatus stays null until one does.
		SiegeHistory = new List<ServiceSiegeHistoryData> ();
	}
	
	public override void Shutdown()
	{
		_status = TManagerStatus.Shutdown;
	}
	
	/// <summary>
	/// Each field is handled on its own, so a response may update status, history, both or neither.
	/// The property is assigned before the broadcast, so listeners read the new value.
	/// </summary>
	public override void OnAPIResponse(JSONObject json)
	{
		if (json.HasField("guild_siege_status"))
		{
			SiegeStatus = json.ToJSONValue<ServiceSiegeStatusData>("guild_siege_status", null);
			Messenger.Broadcast("GUILD_SIEGE_STATUS_UPDATED");
		}
		
		if (json.HasField("guild_siege_history"))
		{
			SiegeHistory = json.ToJSONList<ServiceSiegeHistoryData>("guild_siege_history");
			Messenger.Broadcast("GUILD_SIEGE_HISTORY_UPDATED");
		}
	}
	
	/// <summary>
	/// Falls back in order: final rank, then live guild rank, then the first history entry; zero or
	/// less counts as unset. For example, EndRank 0 and PlayerGuildRank 5 returns 5, and -1 means
	/// no rank is known.
	/// </summary>
	public int GetSiegeRank()
	{
		if (SiegeStatus != null && SiegeStatus.EndRank > 0)
			return SiegeStatus.EndRank;
		
		if (SiegeStatus != null && SiegeStatus.PlayerGuildRank > 0)
			return SiegeStatus.PlayerGuildRank;
		
		if (SiegeHistory != null && SiegeHistory.Count > 0)
			return SiegeHistory.First().Rank;
		
		return -1;
	}
	
	public TSiegePhase GetSiegePhase(ServiceEventData e = null)
	{
		if (e == null)
			e = SiegeEvent;
		
		if (e == null)
			return TSiegePhase.None;
		
		// Deadlines are checked earliest first, so the first one not yet passed names the phase,
		// and a deadline equal to now still counts. For example, if opt-in and matchmaking have
		// ended but prep has not, the result is Prep.
		var now = GameTime.seconds;
		if (e.OptInEndTime >= now)
			return TSiegePhase.OptIn;
		
		if (e.MatchmakingEndTime >= now)
			return TSiegePhase.Matchmaking;
		
		if (e.PrepEndTime >= now)
			return TSiegePhase.Prep;
		
		if (e.EndTime >= now)
			return TSiegePhase.Battle;
		
		if (e.ScoringEndTime >= now)
			return TSiegePhase.Scoring;
		
		if (e.ClaimEndTime >= now)
			return TSiegePhase.Ended;
		
		return TSiegePhase.Over;
	}
	
	public long GetSiegePhaseEndTime(ServiceEventData e = null)
	{
		if (e == null)
			e = SiegeEvent;
		
		switch (GetSiegePhase(e))
		{
			case TSiegePhase.OptIn:
				return e.OptInEndTime;
			
			case TSiegePhase.Matchmaking:
				return e.MatchmakingEndTime;
				
			case TSiegePhase.Prep:
				return e.PrepEndTime;
				
			case TSiegePhase.Battle:
				return e.EndTime;
				
			// Scoring and Ended both end at the claim deadline.
			case TSiegePhase.Scoring:
			case TSiegePhase.Ended:
				return e.ClaimEndTime;
		}
		
		// Reached for None and Over, including when there is no event.
		return 0;
	}
	
	public Coroutine GetGuildSiegeStatus(Action<GameServiceResponse> callback = null)
	{
		return StartCoroutine(Service.GetGuildSiegeStatus(callback));
	}

	public Coroutine SelectUserGuildSiegeLocation(int slotID, Action<GameServiceResponse> callback)
	{
		return StartCoroutine(Service.SelectUserGuildSiegeLocation(slotID, callback));
	}

	public Coroutine SelectGuildSiegeLocation(List<int> slotIDs, List<int> locationIDs, Action<GameServiceResponse> callback = null)
	{
		return StartCoroutine(Service.SelectGuildSiegeLocation(slotIDs, locationIDs, callback));
	}
		
	/// <summary>
	/// These return no Coroutine, so callers cannot yield on them and learn the result only through
	/// the callback.
	/// </summary>
	public void SetGuildSiegeDefenseDeck(int deckID, Action<GameServiceResponse> callback)
	{
		StartCoroutine(Service.SetGuildSiegeDefenseDeck(deckID, callback));
	}

	public void JoinGuildSiege(Action<GameServiceResponse> callback)
	{
		StartCoroutine(Service.JoinGuildSiege(callback));
	}		
		
	public void FightGuildSiege(int slotID, Action<GameServiceResponse> callback)
	{
		StartCoroutine(Service.FightGuildSiege(slotID, callback));
	}

	public Coroutine GetGuildSiegeHistory(Action<GameServiceResponse> callback = null)
	{
		return StartCoroutine(Service.GetGuildSiegeHistory(callback));
	}
	
	public Coroutine GetGuildSiegeCurrentMatchRankings(bool forOpponent, Action<GetRankingsResponse> callback)
	{
		return StartCoroutine(Service.GetGuildSiegeRankingsForCurrentMatch(forOpponent, callback));
	}
	
	public Coroutine GetGlobalGuildSiegeRankings(Action<GetRankingsResponse> callback)
	{
		return StartCoroutine(Service.GetGuildSiegeRankings(callback));
	}
	
	public bool HasSeenGuildSiege(int eventID)
	{
		// The key is "guildSiege." plus the event ID; an absent key reads as 0, meaning not seen.
		return (PlayerPrefs.GetInt("guildSiege." + eventID.ToString(), 0) > 0);
	}
	
	public void MarkGuildSiegeAsSeen(int eventID)
	{
		PlayerPrefs.SetInt("guildSiege." + eventID.ToString(), 1);
	}
}
