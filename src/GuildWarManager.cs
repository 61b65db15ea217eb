/*
 * Tracks guild war timing and the current war's matches from server responses, and keeps per-war
 * progress in PlayerPrefs keyed by event ID. OnAPIResponse updates the start time and the active
 * flag. While a war is active, it rebuilds CurrentGuildWar with its matches and current match,
 * then broadcasts status and event updates. The PlayerPrefs properties and GetLastMatchResult all
 * read CurrentGuildWar.EventID, so a response with war data must arrive before they are used. The
 * remaining methods start service coroutines and pass the results to optional callbacks.
 */
using UnityEngine;
using System;
using DorvaDex.Data;

[AddComponentMenu("Tyrant/Managers/Guild War Manager")]
public class GuildWarManager : GameManager
{
	public long NextGuildWarStartTime { get; private set; }
	public bool GuildWarActive { get; private set; }
	public ServiceEventData CurrentGuildWar { get; private set; }

	/// <summary>
	/// Keys end with the event ID, so event 12 uses "guild_war_last_match.12" and each war keeps
	/// its own values; -1 means no match has been stored.
	/// </summary>
	public int LastMatchID {
		get {
			return PlayerPrefs.GetInt("guild_war_last_match." + CurrentGuildWar.EventID, -1);
		}
		// Storing a new match ID resets the viewed flag to 0, so the results count as unseen until
		// GetLastMatchResult marks them.
		set {
			PlayerPrefs.SetInt("guild_war_last_match." + CurrentGuildWar.EventID, value);
			PlayerPrefs.SetInt("guild_war_last_match_results_viewed." + CurrentGuildWar.EventID, 0);
		}
	}
	public bool LastMatchResultsViewed {
		get {
			return PlayerPrefs.GetInt("guild_war_last_match_results_viewed." + CurrentGuildWar.EventID, 0) == 1;
		}
	}
	public int LastPlayerGuildPoints {
		get {
			return PlayerPrefs.GetInt("guild_war_last_player_guild_points." + CurrentGuildWar.EventID, 0);
		}
		set {
			PlayerPrefs.SetInt("guild_war_last_player_guild_points." + CurrentGuildWar.EventID, value);
		}
	}
	public int LastOpponentGuildPoints {
		get {
			return PlayerPrefs.GetInt("guild_war_last_opponent_guild_points." + CurrentGuildWar.EventID, 0);
		}
		set {
			PlayerPrefs.SetInt("guild_war_last_opponent_guild_points." + CurrentGuildWar.EventID, value);
		}
	}
	
	public override void Startup()
	{
		_status = TManagerStatus.Started;
	}
	
	public override void Shutdown()
	{
		_status = TManagerStatus.Shutdown;
	}

	public override void OnAPIResponse(JSONObject json)
	{
		if(json.HasField("guild_war_next_start")) {
			NextGuildWarStartTime = json.ToJSONLong("guild_war_next_start", 0);
		}
		
		// GuildWarActive keeps its previous value when the field is absent, so a later response
		// without it can still refresh the war data.
		if(json.HasField("guild_war_active")) {
			GuildWarActive = json.ToJSONBool("guild_war_active", false);
		}
		
		if(GuildWarActive && json.HasField("guild_war_event_data")) {
			CurrentGuildWar = new ServiceEventData(json.GetField("guild_war_event_data"));

			if(json.HasField("guild_war_matches")) {
				CurrentGuildWar.GuildWarData.Matches = json.ToJSONList<ServiceGuildWarMatchData>("guild_war_matches");

				// Each match gets the guild rank from the event data, because the match list is
				// parsed separately from it.
				foreach(ServiceGuildWarMatchData match in CurrentGuildWar.GuildWarData.Matches) {
					match.PlayerGuildRank = CurrentGuildWar.GuildWarData.GuildRank;
				}
			}

			if(json.HasField("guild_war_current_match")) {
				CurrentGuildWar.GuildWarData.CurrentMatch = new ServiceGuildWarMatchData(json.GetField("guild_war_current_match"));
				CurrentGuildWar.GuildWarData.CurrentMatch.PlayerGuildRank = CurrentGuildWar.GuildWarData.GuildRank;
				// The current match's start time comes from the event data, not from the match
				// JSON.
				CurrentGuildWar.GuildWarData.CurrentMatch.StartTime = CurrentGuildWar.GuildWarData.MatchStartTime;
			}
			
			// Both broadcasts fire only when active war data was parsed; responses that change
			// only the start time or the active flag send none.
			Messenger.Broadcast("GUILD_WAR_STATUS_UPDATED");
			Messenger.Broadcast("EVENTS_UPDATED");
		}
	}

	public void GetGuildWarStatus(Action<GetGuildWarStatusResponse> callback)
	{
		StartCoroutine(Service.GetGuildWarStatus(callback));
	}

	public void FightGuildWar(Action<FightGuildWarResponse> callback)
	{
		StartCoroutine(Service.FightGuildWar(callback));
	}

	public ServiceGuildWarMatchData GetLastMatchResult()
	{
		// Reading the result marks it as viewed even when no match has the stored LastMatchID. In
		// that case a blank match with result Unknown is returned instead of null.
		PlayerPrefs.SetInt("guild_war_last_match_results_viewed." + CurrentGuildWar.EventID, 1);

		ServiceGuildWarMatchData lastMatch = CurrentGuildWar.GuildWarData.Matches.Find(x => x.MatchID == LastMatchID);
		if(lastMatch == null) {
			lastMatch = new ServiceGuildWarMatchData();
			lastMatch.Result = TIMatchResult.Unknown;
		}
		
		return lastMatch;
	}

	public void GetEventRankings(Action<GetRankingsResponse> callback)
	{
		StartCoroutine(Service.GetEventRankings(CurrentGuildWar.EventID, res => {
			if(callback != null)
				callback(res);
		}));
	}

	public void GetGuildEventRankings(int eventID, Action<GetRankingsResponse> callback)
	{
		StartCoroutine(Service.GetGuildEventRankings(eventID, res => {
			if(callback != null)
				callback(res);
		}));
	}

	public void GetCurrentMatchRankings(bool forOpponent, Action<GetRankingsResponse> callback)
	{
		StartCoroutine(Service.GetGuildWarRankingsForCurrentMatch(forOpponent, res => {
			if(callback != null)
				callback(res);
		}));
	}

	public void GetGuildWarHistory(Action<GetRankingsResponse> callback)
	{
		StartCoroutine(Service.GetGuildWarHistory(res => {
			if(callback != null)
				callback(res);
		}));
	}

	public void GetGuildWarMatchRankings(Action<GetRankingsResponse> callback)
	{
		StartCoroutine(Service.GetGuildWarMatchRankings(res => {
			if(callback != null)
				callback(res);
		}));
	}

	/// <summary>
	/// Uses a separate "guildWar." key per event ID, unrelated to the match results; any stored
	/// value above 0 counts as seen.
	/// </summary>
	public bool HasSeenGuildWar(int eventID)
	{
		return PlayerPrefs.GetInt("guildWar." + eventID, 0) > 0;
	}

	public void MarkGuildWarAsSeen(int eventID)
	{
		PlayerPrefs.SetInt("guildWar." + eventID, 1);
	}
}
