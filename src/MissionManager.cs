using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DorvaDex.Data;
using LanviMex.Data;

/// <summary>
/// Campaigns and their missions, which missions the player has unlocked and at what mastery, and
/// the mission battles. Static campaigns and missions come from campaign_data and mission_data;
/// the player's progress from user_missions, completed_missions and user_campaigns.
/// </summary>
[AddComponentMenu("Tyrant/Managers/Mission Manager")]
public class MissionManager : GameManager
{
	/// <summary>
	/// The missions of the first-run tutorial, in play order. While one is not complete, Home's
	/// Adventure button starts it directly instead of opening the map.
	/// </summary>
	private static readonly int[] TUTORIAL_MISSION_IDS = { 1, 2 };

	private Dictionary<int, Campaign> _campaigns;
	private Dictionary<int, Mission> _missions;
	private List<Campaign> _campaignList = new List<Campaign>();
	private Dictionary<int, ServiceMissionData> _unlockedMissions = new Dictionary<int, ServiceMissionData>();
	private HashSet<int> _completedMissions = new HashSet<int>();
	private List<ServiceCampaignData> _campaignProgress = new List<ServiceCampaignData>();
	private int _currentCampaignID;
	private bool _hasMissionList;

	/// <summary>
	/// The mission a battle response newly unlocked, until the map has shown it (then 0).
	/// </summary>
	public int UnlockedMissionID { get; set; }

	/// <summary>
	/// The newly unlocked mission whose reward has not been shown yet; BossSelectPopup clears it.
	/// </summary>
	public int UnlockedMissionReward { get; set; }

	/// <summary>
	/// The mission whose mastery the last response raised, until the map has animated it (then 0).
	/// </summary>
	public int IncreasedMissionMastery { get; set; }

	/// <summary>
	/// The mission last started, or the newly unlocked one once the map has shown it.
	/// </summary>
	public int LastMissionID { get; set; }

	/// <summary>
	/// The campaign the map shows. Until one is chosen, the campaign of the latest unlocked
	/// mission outside events.
	/// </summary>
	public int CurrentCampaignID
	{
		get
		{
			if (_currentCampaignID == 0)
			{
				Campaign latest = _campaignList.LastOrDefault(x => !IsLTECampaign(x.ID) && x.Missions.Any(m => _unlockedMissions.ContainsKey(m)));
				if (latest != null)
				{
					return latest.ID;
				}
				return _campaignList.Count > 0 ? _campaignList[0].ID : 0;
			}
			return _currentCampaignID;
		}
		set { _currentCampaignID = value; }
	}

	/// <summary>
	/// The first tutorial mission not yet complete, or 0 when all are.
	/// </summary>
	public int CurrentTutorialMissionID
	{
		get { return TUTORIAL_MISSION_IDS.FirstOrDefault(x => !CheckMissionCompletion(x)); }
	}

	/// <summary>
	/// True while a tutorial mission remains and the player has not skipped the tutorial
	/// (tutorial flag 1).
	/// </summary>
	public bool TutorialMissionsActive
	{
		get { return CurrentTutorialMissionID != 0 && Managers.Player.TutorialSetting != 1; }
	}

	public int CompleteCampaignCount
	{
		get { return _campaignProgress.Count(x => x.Completed); }
	}

	#region Initialization

	/// <summary>
	/// Started once the static campaign and mission data have arrived (see OnAPIResponse).
	/// </summary>
	public override void Startup()
	{
		if (_campaigns != null && _missions != null)
		{
			_status = TManagerStatus.Started;
		}
	}

	public override void Shutdown()
	{
		_status = TManagerStatus.Shutdown;
	}
	#endregion

	public override void OnAPIResponse(JSONObject json)
	{
		if (json.DeserializeField<Dictionary<int, Campaign>>("campaign_data", ref _campaigns))
		{
			_campaignList = _campaigns.Values.OrderBy(x => x.ID).ToList();
		}

		json.DeserializeField<Dictionary<int, Mission>>("mission_data", ref _missions);

		if (json.HasField("user_missions"))
		{
			UpdateUnlockedMissions(json.ToJSONList<ServiceMissionData>("user_missions"));
		}

		if (json.HasField("completed_missions"))
		{
			_completedMissions = new HashSet<int>(json.ToJSONList<ServiceMissionCompleteData>("completed_missions").Where(x => x.IsComplete).Select(x => x.MissionId));
		}

		if (json.HasField("user_campaigns"))
		{
			_campaignProgress = json.ToJSONList<ServiceCampaignData>("user_campaigns");
		}

		if (_status == TManagerStatus.Uninitialized && _campaigns != null && _missions != null)
		{
			_status = TManagerStatus.Started;
		}
	}

	/// <summary>
	/// Replaces the unlocked missions. After the first list, a mission that is new in the list
	/// becomes UnlockedMissionID (and UnlockedMissionReward), and one whose level rose becomes
	/// IncreasedMissionMastery, so the map can animate them.
	/// </summary>
	private void UpdateUnlockedMissions(List<ServiceMissionData> missions)
	{
		Dictionary<int, ServiceMissionData> previous = _unlockedMissions;
		bool firstList = !_hasMissionList;
		_hasMissionList = true;

		_unlockedMissions = new Dictionary<int, ServiceMissionData>();
		foreach (ServiceMissionData mission in missions)
		{
			_unlockedMissions[mission.MissionID] = mission;
		}

		if (firstList)
		{
			return;
		}

		foreach (ServiceMissionData mission in missions)
		{
			ServiceMissionData before;
			if (!previous.TryGetValue(mission.MissionID, out before))
			{
				UnlockedMissionID = mission.MissionID;
				UnlockedMissionReward = mission.MissionID;
			}
			else if (mission.Level > before.Level)
			{
				IncreasedMissionMastery = mission.MissionID;
			}
		}
	}

	#region Campaigns and missions

	/// <summary>
	/// All campaigns by ascending id, event campaigns included.
	/// </summary>
	public List<Campaign> GetCampaigns()
	{
		return _campaignList;
	}

	public Campaign GetCampaign(int campaignID)
	{
		Campaign campaign;
		if (_campaigns != null && _campaigns.TryGetValue(campaignID, out campaign))
		{
			return campaign;
		}
		return null;
	}

	public Mission GetMission(int missionID)
	{
		Mission mission;
		if (_missions != null && _missions.TryGetValue(missionID, out mission))
		{
			return mission;
		}
		return null;
	}

	/// <summary>
	/// The campaign's missions in its order; ids missing from mission_data are left out.
	/// </summary>
	public List<Mission> CampaignMissions(int campaignID)
	{
		Campaign campaign = GetCampaign(campaignID);
		if (campaign == null)
		{
			return new List<Mission>();
		}
		return campaign.Missions.Select(GetMission).Where(x => x != null).ToList();
	}

	/// <summary>
	/// The player's data for an unlocked mission, or null when the mission is locked.
	/// </summary>
	public ServiceMissionData UnlockedMissionData(int missionID)
	{
		ServiceMissionData mission;
		_unlockedMissions.TryGetValue(missionID, out mission);
		return mission;
	}

	/// <summary>
	/// A campaign is open once any of its missions is unlocked.
	/// </summary>
	public bool IsCampaignLocked(int campaignID)
	{
		Campaign campaign = GetCampaign(campaignID);
		return campaign == null || !campaign.Missions.Any(x => _unlockedMissions.ContainsKey(x));
	}

	/// <summary>
	/// Event (limited-time) campaigns are the ones an active event lists.
	/// </summary>
	public bool IsLTECampaign(int campaignID)
	{
		return Managers.Events != null && Managers.Events.IsEventCampaign(campaignID);
	}

	public bool CheckMissionCompletion(int missionID)
	{
		return _completedMissions.Contains(missionID);
	}

	public bool IsTutorialMission(int missionID)
	{
		return TUTORIAL_MISSION_IDS.Contains(missionID);
	}

	/// <summary>
	/// True the first time the mission's outro is asked for; it then counts as seen.
	/// </summary>
	public bool IsUnseenMissionOutro(int missionID)
	{
		string key = "mission_outro_seen_" + missionID;
		bool unseen = PlayerPrefs.GetInt(key, 0) == 0;
		PlayerPrefs.SetInt(key, 1);
		return unseen;
	}
	#endregion

	#region Battles

	/// <summary>
	/// Starts the mission's battle. The reply carries battle_data, which CombatManager picks up;
	/// a failed result means the active deck is not valid. Energy is checked by the caller.
	/// </summary>
	public void StartMission(int missionID, Action<StartMissionResponse> callback)
	{
		LastMissionID = missionID;
		StartCoroutine(Service.StartMission(missionID, callback));
	}

	/// <summary>
	/// Fights the mission at once; the reply holds the finished battle.
	/// </summary>
	public Coroutine AutoBattle(int missionID, Action<AutoBattleResponse> callback)
	{
		LastMissionID = missionID;
		return StartCoroutine(Service.AutoBattleMission(missionID, callback));
	}
	#endregion
}
