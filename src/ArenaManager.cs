/*
 * Holds arena state parsed from API responses (the current hunting target, the player's PvP data
 * and the rank table) and starts arena, auto, practice and guild battles through the game service.
 * Rank helpers convert between levels and points, treating each rank's MaxPoints as the upper
 * bound of that rank, so the previous rank's MaxPoints is the next rank's base. RankData stays
 * unset until a response with pvp_ranks arrives, and the rank helpers need it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DorvaDex.Data;

[AddComponentMenu("Tyrant/Managers/Arena Manager")]
public class ArenaManager : GameManager
{
	private PlayerPvpData _playerPvpData;

	public ServiceOpponentData PVPOpponent { get; private set; }

	public List<ServicePVPLevelData> RankData { get; private set; }

	private GetRankingsResponse GlobalRankings;
	private GetRankingsResponse LocalRankings;

	public PlayerPvpData PlayerPvPData { get { return _playerPvpData; } }
	public event Action<PlayerPvpData> PvpDataUpdated;

	public ServicePVPLevelData PlayerPvPLevelData { get { return GetRankData(PlayerPvPData.Level); } }
	
	public int WinStreak {
		get {
			// Streak values count only while WinStreakEndTime is ahead of game time; after that,
			// WinStreak and WinStreakBonus read 0 even though the stored data is unchanged.
			if(PlayerPvPData.WinStreakEndTime > DorvaDex.AbstractManagers.GameTime.seconds) {
				return PlayerPvPData.WinStreakWins;
			} else {
				return 0;
			}
		}
	}

	public float WinStreakBonus {
		get {
			if(PlayerPvPData.WinStreakEndTime > DorvaDex.AbstractManagers.GameTime.seconds) {
				return PlayerPvPData.WinStreakBonus;
			} else {
				return 0;
			}
		}
	}

	#region Initialization
	
	public override void Startup() {
		_status = TManagerStatus.Started;
	}
	
	public override void Shutdown() {
		_status = TManagerStatus.Shutdown;
	}
	#endregion

	// --------------
	// GameManager methods:
	// --------------
	
	public override void OnAPIResponse(JSONObject json) {
		if(json.HasField("hunting_targets")) {
			List<ServiceOpponentData> OpponentList = json.ToJSONList<ServiceOpponentData>("hunting_targets");

			// Only the first target is kept; an empty list clears PVPOpponent without broadcasting
			// HUNTING_RIVALS_UPDATED.
			if(OpponentList.Count > 0) {
				PVPOpponent = OpponentList[0];
				Messenger.Broadcast("HUNTING_RIVALS_UPDATED");
			} else {
				PVPOpponent = null;
			}
		}

		// Parse the PvP data:
		if (json.DeserializeField("pvp_data", ref _playerPvpData)) {
			// Listeners are notified only when this response contained pvp_data.
			if (PvpDataUpdated != null) {
				PvpDataUpdated(PlayerPvPData);
			}

		}

		if(json.HasField("pvp_ranks")) {
			// Sorted by Id so GetTierForPoints scans ranks in order.
			RankData = json.ToJSONList<ServicePVPLevelData>("pvp_ranks").OrderBy(rankLevel => rankLevel.Id).ToList();
		}
	}
	
	public void StartArenaBattle(Action<StartArenaBattleResponse> callback) {
		// PVPOpponent must be set by an earlier response; the literal is the same value as
		// ADJUST_TOKEN_COMPLETED_ARENA_BATTLE.
		StartCoroutine (GameManager.Service.StartArenaBattle(PVPOpponent.UserID, callback));

		Managers.Analytics.SendAdjustEvent("adjust.12rcrl");
	}

	public Coroutine StartAutoBattle(Action<AutoBattleResponse> callback) {
		Managers.Analytics.SendAdjustEvent("adjust.12rcrl");
		return StartCoroutine(GameManager.Service.ArenaAutoBattle(PVPOpponent.UserID, callback));
	}

	public void StartPracticeBattle(Action<StartArenaBattleResponse> callback) {
		StartCoroutine(GameManager.Service.StartPracticeBattle(PVPOpponent.UserID, callback));
	}
	
	public void StartGuildBattle(int OpponentID, Action<StartArenaBattleResponse> callback) {
		StartCoroutine(GameManager.Service.StartPracticeBattle(OpponentID, callback));
	}

	public void RefreshArenaOpponent(Action<RefreshArenaOpponentResponse> callback) {
		StartCoroutine (GameManager.Service.RefreshArenaOpponent(callback));
	}
	
	public void GetArenaOpponent(Action<GetArenaOpponentResponse> callback = null) {
		StartCoroutine (GameManager.Service.GetArenaOpponent(callback));
	}

	public void GetGlobalRankings(Action<GetRankingsResponse> callback) {
		// Only call the server if we have no rankings or they are expired
		if(GlobalRankings != null && GlobalRankings.NextUpdateTime > DorvaDex.AbstractManagers.GameTime.seconds) {
			if(callback != null) { callback(GlobalRankings); }
			return;
		}


		StartCoroutine (GameManager.Service.GetArenaGlobalRankings( (GetRankingsResponse res) => {
			// Failed fetches still reach the callback but are not cached, so the next call asks
			// the server again.
			if (res.Response.Result) {
				GlobalRankings = res;
			}

			if(callback != null) { callback(res); }
		}));
	}

	// ----------------
	// Public methods:
	// ----------------

	public int GetRankBasePoints(int RankLevel) {
		// Level 1 starts at 0 points; each higher level starts at the previous level's MaxPoints.
		return RankLevel <= 1 ? 0 : GetRankData(RankLevel - 1).MaxPoints;
	}

	public ServicePVPLevelData GetRankData(int RankLevel) {
		// Levels below 1 become 1, and an Id missing from the table falls back to the last,
		// highest-Id rank.
		RankLevel = Mathf.Max(1, RankLevel);
		
		ServicePVPLevelData rankData = RankData.Find(x => x.Id == RankLevel);
	   		
		if(rankData == null) {
			rankData = RankData.Last();
		}

		return rankData;
	}

	public int GetTierForPoints(int Points) {

		int result = 0;
		
		// With MaxPoints 100, 250 and 500 for Ids 1 to 3, 180 points gives tier 2; 500 or more
		// matches no rank and returns 0.
		for (int cur = 0; cur < RankData.Count; cur++) {
			if (Points < RankData[cur].MaxPoints) {
				result = RankData[cur].Id;
				break;
			}
		}

		return result;
	}

	public int GetPoints(int PVPLevel, float Percentage) {
		int basePoints = 0;
		if(PVPLevel > 1) {
			var rankData = GetRankData(PVPLevel - 1);
			basePoints = rankData.MaxPoints;
		}

		var curData = GetRankData(PVPLevel);
		int maxPoints = curData.MaxPoints;

		// Interpolates within the level: level 2 with base 100, max 250 and Percentage 0.4 gives
		// 100 + round(150 * 0.4) = 160.
		return basePoints + Mathf.RoundToInt((maxPoints - basePoints) * Percentage);
	}

	public int GetBasePoints(int PVPLevel) {
		if(PVPLevel > 1) {
			var rankData = GetRankData(PVPLevel - 1);
			return rankData.MaxPoints;
		} else {
			return 0;
		}
	}

	public int GetMaxPoints(int PVPLevel) {
		var curData = GetRankData(PVPLevel);
		return curData.MaxPoints;
	}

	public int GetPoints(int PVPLevel, int Points) {
		int basePoints = 0;
		if(PVPLevel > 1) {
			var rankData = GetRankData(PVPLevel - 1);
			basePoints = rankData.MaxPoints;
		}

		// Points are relative to the level's base: level 2 with 30 points returns 130 when level
		// 1's MaxPoints is 100.
		return basePoints + Points;
	}

	public ServicePVPLevelData GetPlatinumRank() {
		// Returns null when no rank has IsPlatinum set.
		return RankData.FirstOrDefault(x => x.IsPlatinum);
	}
}
