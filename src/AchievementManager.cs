/*
 * Keeps the player's server-driven quests (achievements) and reports platform achievement progress
 * and leaderboard scores. OnAPIResponse replaces the sorted achievement list and its ID lookup,
 * then may start ShowCompletedAchievements, which shows one completion popup at a time until no
 * finished quest remains. Seen, completed, old, progress-checkpoint and dialog-shown flags live in
 * PlayerPrefs under per-ID keys, apart from the server list. Startup must run first: it subscribes
 * the handlers that pause display during tutorials, add or remove the quest toast per screen and
 * resend platform progress when managers are ready.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using DorvaDex;
using DorvaDex.Data;
using LanviMex.Utils;

/// <summary>
/// Uses GameManager's _status, Status, Service and OnAPIResponse hook; Startup and Shutdown add and
/// remove the same listeners and scene callback.
/// </summary>
public class AchievementManager : GameManager
{
	// const settings
	private const string STAT_CHAPTER = "chapter_stat";
	private const string STAT_PVP_RANK = "pvp_stat";
	private const string STAT_COMBOS_RESEARCHED = "research_stat";
	private const string STAT_UPGRADE_LEVEL = "upgrade_stat";
	private const string STAT_FUSION_LEVEL = "fusion_stat";

	/// <summary>
	/// Platform achievement IDs for Social.ReportProgress; recordProgress makes no report for an
	/// empty ID.
	/// </summary>
	private const string ACHIEVEMENT_LEADER_CHOSEN = "ACHIEVEMENT_ID_LEADER_CHOSEN"; // Choose a leader
	private const string ACHIEVEMENT_CHAPTER_1 = "ACHIEVEMENT_ID_CHAPTER_1"; // Complete chapter 1
	private const string ACHIEVEMENT_CHAPTER_5 = "ACHIEVEMENT_ID_CHAPTER_5"; // Complete chapter 5
	private const string ACHIEVEMENT_CHAPTER_10 = "ACHIEVEMENT_ID_CHAPTER_10"; // Complete chapter 10
	private const string ACHIEVEMENT_CHAPTER_15 = "ACHIEVEMENT_ID_CHAPTER_15"; // Complete chapter 15
	private const string ACHIEVEMENT_CHAPTER_20 = "ACHIEVEMENT_ID_CHAPTER_20"; // Complete chapter 20
	private const string ACHIEVEMENT_CHAPTER_25 = "ACHIEVEMENT_ID_CHAPTER_25"; // Complete chapter 25
	private const string ACHIEVEMENT_COMBO_RESEARCH_1 = "ACHIEVEMENT_ID_COMBO_RESEARCH_1"; // Research 1 combo
	private const string ACHIEVEMENT_COMBO_RESEARCH_100 = "ACHIEVEMENT_ID_COMBO_RESEARCH_100"; // Unlock 100 combos
	private const string ACHIEVEMENT_COMBO_RESEARCH_150 = "ACHIEVEMENT_ID_COMBO_RESEARCH_150"; // Unlock 150 combos
	private const string ACHIEVEMENT_PVP_RANK_1 = "ACHIEVEMENT_ID_PVP_RANK_1"; // Reach rank 1
	private const string ACHIEVEMENT_PVP_RANK_5 = "ACHIEVEMENT_ID_PVP_RANK_5"; // Reach rank 5
	private const string ACHIEVEMENT_PVP_RANK_10 = "ACHIEVEMENT_ID_PVP_RANK_10"; // Reach rank 10
	private const string ACHIEVEMENT_PVP_RANK_15 = "ACHIEVEMENT_ID_PVP_RANK_15"; // Reach rank 15
	private const string ACHIEVEMENT_GUILD_JOINED = "ACHIEVEMENT_ID_GUILD_JOINED"; // Join a guild
	private const string ACHIEVEMENT_FUSION_LV1 = "ACHIEVEMENT_ID_FUSION_LV1"; // Fuse a level 1 card
	private const string ACHIEVEMENT_FUSION_LV2 = "ACHIEVEMENT_ID_FUSION_LV2"; // Fuse a level 2 card
	private const string ACHIEVEMENT_UPGRADE = "ACHIEVEMENT_ID_UPGRADE"; // Experience a card
	private const string ACHIEVEMENT_UPGRADE_LV5 = "ACHIEVEMENT_ID_UPGRADE_LV5"; // Max out a card

	/// <summary>
	/// Leaderboard IDs for Social.ReportScore through recordScore, which also reports nothing for
	/// an empty ID.
	/// </summary>
	private const string LEADERBOARD_PVE_LEVEL = "LEADERBOARD_ID_PVE_LEVEL";
	private const string LEADERBOARD_PVP_WINS = "unused";
	private const string LEADERBOARD_PVP_SCORE = "LEADERBOARD_ID_PVP_SCORE";

	/// <summary>
	/// Setting true starts the completed-quest coroutine at once unless one is already showing;
	/// setting false only stops later automatic starts and leaves a running routine alone.
	/// </summary>
	public bool AutoShowCompleted
	{
		get
		{
			return _autoShowCompleted;
		}
		set
		{
			_autoShowCompleted = value;
			if(value == true && !_showing)
			{
				_showRoutine = StartCoroutine(ShowCompletedAchievements());
			}
		}
	}

	// private members
	private List<ServiceAchievementData> achievements;
	/// <summary>
	/// Keyed by AchievementID and rebuilt on each response with user_achievements; null before the
	/// first such response, so GetAchievement and its callers fail if used earlier.
	/// </summary>
	private Dictionary<int, ServiceAchievementData> dict;
	private List<ServiceAchievementData> completed;
	/// <summary>
	/// An achievement ID from the show_achievement field, used once by CheckAchievementToShow,
	/// which resets it to 0.
	/// </summary>
	private int achievementToDisplay;

	/// <summary>
	/// Set by tutorial messages; ShowCompletedAchievements waits at its start while this is true.
	/// </summary>
	private bool _paused;
	/// <summary>
	/// True while ShowCompletedAchievements runs, so AutoShow and the AutoShowCompleted setter
	/// never start a second one.
	/// </summary>
	private bool _showing;
	private bool _autoShowCompleted;
	/// <summary>
	/// Kept so OnSceneLoaded can stop a routine left over from the previous scene.
	/// </summary>
	private Coroutine _showRoutine;

	/// <summary>
	/// The single toast instance: created on screens other than Nil, Intro and Combat, destroyed
	/// when navigating to one of them.
	/// </summary>
	private GameObject _questToast;

	override public void Startup () 
	{
		// Each listener added here is removed in Shutdown; the two lists must stay in step.
		Messenger.AddListener("SCREEN_NAVIGATING_AWAY", OnScreenNavigatingAway);
		Messenger.AddListener("SCENE_READY", OnSceneReady);
		Messenger.AddListener("TUTORIAL_ACTIVATED", Pause);
		Messenger.AddListener("TUTORIAL_DEACTIVATED", Resume);
		Messenger.AddListener("MANAGERS_BECAME_READY", AwardPendingAchievements);
		Messenger<int>.AddListener("DISPLAY_ACHIEVEMENTS_POPUP", ShowQuestsPopup);
		SceneManager.sceneLoaded += OnSceneLoaded;

		// DisplayUnseenAchievements returns early unless the status is Started.
		_status = TManagerStatus.Started;
	}

	override public void Shutdown()
	{
		Messenger.RemoveListener("SCREEN_NAVIGATING_AWAY", OnScreenNavigatingAway);
		Messenger.RemoveListener("SCENE_READY", OnSceneReady);
		Messenger.RemoveListener("TUTORIAL_ACTIVATED", Pause);
		Messenger.RemoveListener("TUTORIAL_DEACTIVATED", Resume);
		Messenger.RemoveListener("MANAGERS_BECAME_READY", AwardPendingAchievements);
		Messenger<int>.RemoveListener("DISPLAY_ACHIEVEMENTS_POPUP", ShowQuestsPopup);
		SceneManager.sceneLoaded -= OnSceneLoaded;
		_status = TManagerStatus.Shutdown;
	}

	/// <summary>
	/// A coroutine stopped mid-loop would leave _showing true and block AutoShow for good, so the
	/// handle and both flags are reset on every scene load.
	/// </summary>
	void OnSceneLoaded(Scene scene, LoadSceneMode mode)
	{
		if(_showRoutine != null)
		{
			StopCoroutine(_showRoutine);
			_showRoutine = null;
		}
		_paused = false;
		_showing = false;

		if(Managers.Screen != null)
		{
			// Auto-display is on for every screen except Nil, Intro and Combat, so completion
			// popups are never started automatically on those three.
			_autoShowCompleted = Managers.Screen.CurrentScreen != TScreen.Nil
				&& Managers.Screen.CurrentScreen != TScreen.Intro
				&& Managers.Screen.CurrentScreen != TScreen.Combat;


			// The null check keeps one toast across screens that all allow it; a new one is made
			// only after OnScreenNavigatingAway destroyed the old one.
			if (Managers.Screen.CurrentScreen != TScreen.Nil && Managers.Screen.CurrentScreen != TScreen.Intro && Managers.Screen.CurrentScreen != TScreen.Combat && _questToast == null)
			{
				// show it
				GameObject questToastPrefab = Resources.Load<GameObject>("Prefabs/QuestToast");
				_questToast = GameObject.Instantiate(questToastPrefab);
				_questToast.name = "QuestToast";
				// Parented under the popup container at local z of -20.
				_questToast.transform.SetParent(Managers.Popup.V2Container.transform);
				_questToast.transform.localPosition = new Vector3(0f, 0f, -20);
			}
		}
	}

	void OnScreenNavigatingAway()
	{
		// The toast is only removed when heading to Nil, Intro or Combat; moving between other
		// screens keeps the same instance.
		if(Managers.Screen.NextScreen == TScreen.Nil || Managers.Screen.NextScreen == TScreen.Intro || Managers.Screen.NextScreen == TScreen.Combat)
		{
			if (_questToast != null)
			{
				// hide it
				GameObject.Destroy(_questToast);
				_questToast = null;
			}
		}
	}

	void OnSceneReady()
	{
		// AutoShow does nothing unless this scene's screen enabled auto-display and no routine is
		// showing.
		AutoShow();
	}

	void Pause()
	{
		_paused = true;
	}

	void Resume()
	{
		_paused = false;
		// If a routine is already waiting in its pause loop, _showing is true and AutoShow does
		// nothing; that routine moves on by itself next frame.
		AutoShow();
	}

	/// <summary>
	/// Each JSON field is optional and handled on its own; a response without user_achievements
	/// leaves the list, lookup and display untouched.
	/// </summary>
	public override void OnAPIResponse(JSONObject json)
	{
		if(json.HasField("completed_achievements"))
		{
			completed = json.ToJSONList<ServiceAchievementData>("completed_achievements");
		}
		
		if(json.HasField("user_achievements"))
		{
			achievements = json.ToJSONList<ServiceAchievementData>("user_achievements");
			// Sorts by Order, then ID: Order 1 ID 9999 gives 19999 and comes before Order 2 ID 5
			// at 20005, as long as IDs stay below 10000. This order decides GetNextAchievementID
			// and which dialog HandleDialogTrigger shows first.
			achievements = achievements.OrderBy(x => x.Order * 10000 + x.ID).ToList();

			if(dict == null)
			{
				dict = new Dictionary<int, ServiceAchievementData>();
			}
			else
			{
				dict.Clear();
			}
			foreach(ServiceAchievementData achievementData in achievements)
			{
				// Dictionary.Add throws if two entries share an AchievementID.
				dict.Add(achievementData.AchievementID, achievementData);
			}
			// Sent after the lookup is rebuilt, so listeners read the new data.
			Messenger.Broadcast("ACHIEVEMENTS_UPDATED");

			DisplayUnseenAchievements();
			AutoShow();
		}

		if(json.HasField("show_achievement"))
		{
			// A missing or unreadable value gives 0, which CheckAchievementToShow treats as
			// nothing to show.
			achievementToDisplay = json.ToJSONInt("show_achievement", 0);
		}
	}

	public ServiceAchievementData GetAchievement(int AchievementID)
	{
		ServiceAchievementData result = null;
		// Returns null for an unknown ID.
		dict.TryGetValue(AchievementID, out result);
		return result;
	}

	/// <summary>
	/// Maps a deep-link type to a target screen plus navigation parameters; when already on that
	/// screen, the matching message is broadcast instead of navigating.
	/// </summary>
	public void GoToQuest(ServiceDeepLinkData achievementData)
	{
		// Hide first time quest login popup
		PlayerPrefs.SetInt("showFirstQuestPrompt", 0);
		Messenger.Broadcast("PLAYER_SETTING_UPDATED");

		// Starting from the current screen means any case that leaves it unchanged, such as
		// MultiStepQuest or an unlisted type, ends without navigation.
		TScreen targetScreen = Managers.Screen.CurrentScreen;

		Dictionary<string, string> data = new Dictionary<string, string>();
		switch(achievementData.Type)
		{
		case Constants.DeepLinkType.Mission:
		case Constants.DeepLinkType.Battles:
			if(Managers.Mission.TutorialMissionsActive)
			{
				// Touch stays off while the mission starts; it is turned back on only on failure,
				// since success moves to combat.
				Managers.Screen.TouchEnabled = false;
				LoadingPopup loading = Managers.Popup.Loading("Loading...".Localize("Loading..."));
				Managers.Mission.StartMission
				(
					Managers.Mission.CurrentTutorialMissionID,
					(StartMissionResponse x) =>
					{
						loading.Hide();
						if (x.Response.Result)
						{
							Managers.Screen.NavigateTo(TScreen.Combat, null, false, false);
						}
						else
						{
							Managers.Screen.TouchEnabled = true;
							CallToActionPopup popup = Managers.Popup.Load<CallToActionPopup>();
							
							// setup text
							popup.Init("Invalid Deck".Localize(),
								"Your active deck is not valid.".Localize(),
								"Edit Deck".Localize(),
								"icon_pack1");
							
							// setup buttons
							popup.setOnAction(
								(p) =>
								{
									// The hide callback is set only inside the action handler, so
									// EditDeck is opened only when the popup closes after its
									// action button, not on any other dismissal.
									popup.setOnHide(
										(m) => {
											Managers.Screen.NavigateTo(TScreen.EditDeck);
										}
										);
								}
								);
							
							popup.Show();
						}
					}
					);
				// Skips the shared navigation at the end; the mission callback handles the screen
				// change.
				return;
			}
			else
			{
				targetScreen = TScreen.Map;
				if(achievementData.Requirement != null)
				{
					// Only positive IDs become parameters, so 0 means no campaign or mission.
					if(achievementData.Requirement.CampaignID > 0)
					{
						data.Add("PARAM_CAMPAIGN_ID", achievementData.Requirement.CampaignID.ToString());
					}
					if(achievementData.Requirement.MissionID > 0)
					{
						data.Add("PARAM_MISSION_ID", achievementData.Requirement.MissionID.ToString());
					}
				}
			}
		break;

		case Constants.DeepLinkType.PvPWins:
		case Constants.DeepLinkType.Plays:
			targetScreen = TScreen.PvP;
			break;

		case Constants.DeepLinkType.Activators:
		case Constants.DeepLinkType.Rarity:
			targetScreen = TScreen.EditDeck;
			break;

		case Constants.DeepLinkType.PvP:
			targetScreen = TScreen.PvP;
			break;

		case Constants.DeepLinkType.BuyOrUpgradePack:
			// On PvP, Map or Home the shop opens as an overlay and targetScreen stays current, so
			// no navigation follows.
			switch(Managers.Screen.CurrentScreen)
			{
				case TScreen.PvP:
				case TScreen.Map:
				case TScreen.Home:
					Messenger.Broadcast("DISPLAY_SHOP");
					break;
				default:
					targetScreen = TScreen.Shop;
					break;
			}
			break;

		case Constants.DeepLinkType.Tag:
			targetScreen = TScreen.EditDeck;
			break;

		case Constants.DeepLinkType.Research:
			targetScreen = TScreen.Research;
			break;

		case Constants.DeepLinkType.MultiStepQuest:
			Messenger<int>.Broadcast("DISPLAY_MULTI_QUEST", achievementData.ID);
			break;
		case Constants.DeepLinkType.Kongregate:
			targetScreen = TScreen.Home;
                data.Add("DISPLAY_KONG_PANEL", "DISPLAY_KONG_PANEL");
			break;
		case Constants.DeepLinkType.JoinGuild:
			targetScreen = TScreen.Home;
			data.Add("SHOW_GUILD_POPUP", "SHOW_GUILD_POPUP");
			break;
		case Constants.DeepLinkType.Inventory:
			targetScreen = TScreen.Home;
			data.Add("SHOW_INVENTORY_POPUP", "SHOW_INVENTORY_POPUP");
			break;
		case Constants.DeepLinkType.Challenge:
			targetScreen = TScreen.Home;
			// The value is empty because only the key's presence is checked below.
			data.Add("SHOW_CHALLENGES", string.Empty);
			break;
		case Constants.DeepLinkType.GuildWar:
			targetScreen = TScreen.GuildWar;
			break;
		}
		
		if(targetScreen != Managers.Screen.CurrentScreen)
		{
			Managers.Screen.NavigateTo(targetScreen, data, false, false);
		}
		else if(Managers.Screen.CurrentScreen == TScreen.Map && data.ContainsKey("PARAM_CAMPAIGN_ID"))
		{
			int campaignID;
			if(Int32.TryParse(data["PARAM_CAMPAIGN_ID"], out campaignID))
			{
				Messenger<int>.Broadcast("MAP_SCROLL_TO_CAMPAIGN", campaignID);
			}
			
			int missionID;
			if(data.ContainsKey("PARAM_MISSION_ID") && Int32.TryParse(data["PARAM_MISSION_ID"], out missionID))
			{
				Messenger<int>.Broadcast("MAP_SHOW_MISSION", missionID);
			}
		}
		else if(Managers.Screen.CurrentScreen == TScreen.Home && data.ContainsKey("DISPLAY_KONG_PANEL"))
		{
			Messenger.Broadcast("DISPLAY_KONG_PANEL");
		}
		else if(Managers.Screen.CurrentScreen == TScreen.Home && data.ContainsKey("SHOW_GUILD_POPUP"))
		{
			Messenger.Broadcast("SHOW_GUILD_POPUP");
		}
		else if(Managers.Screen.CurrentScreen == TScreen.Home && data.ContainsKey("SHOW_INVENTORY_POPUP"))
		{
			Messenger.Broadcast("SHOW_INVENTORY_POPUP");
		}
		else if(Managers.Screen.CurrentScreen == TScreen.Home && data.ContainsKey("SHOW_CHALLENGES"))
		{
			Messenger<int>.Broadcast("SHOW_CHALLENGES", 0);
		}
	}

	public List<ServiceAchievementData> GetAllAchievements()
	{
		// A new list with the same entries, so callers can reorder it without changing the
		// manager's order.
		return new List<ServiceAchievementData>(achievements);
	}

	public List<ServiceAchievementData> GetFinishedAchievements()
	{
		// ShowCompletedAchievements takes the first entry of this list on each pass.
		return achievements.FindAll((x) => x.Status == Constants.AchievementStatus.Finished);
	}

	public void MarkAchievementCompleted(int AchievementID)
	{
		PlayerPrefs.SetInt("ach_" + AchievementID + "_completed", Constants.Int_True);
		// Key ach_<id> holds the seen flag; writing Int_False here makes IsUnseenAchievement
		// report the achievement as unseen again.
		PlayerPrefs.SetInt("ach_" + AchievementID, Constants.Int_False);
	}

	public bool IsAchievementActive(int AchievementID)
	{
		// Need to check all achievements because we don't want expired achievements to show up in the overlay
		return achievements.Find(x => x.AchievementID == AchievementID) != null;
	}

	public bool IsAchievementCompleted(int AchievementID)
	{
		// A missing key reads as 0.
		return PlayerPrefs.GetInt("ach_" + AchievementID + "_completed") == Constants.Int_True;
	}

	public bool IsUnseenAchievement(int AchievementID)
	{
		return PlayerPrefs.GetInt("ach_" + AchievementID) == Constants.Int_False;
	}

    public void MarkSeenAchievement(int AchievementID)
    {
        PlayerPrefs.SetInt("ach_" + AchievementID, Constants.Int_True);
        Messenger.Broadcast("ACHIEVEMENTS_UPDATED");
    }

	public void MarkSeenAllAchievements()
	{
		// Sets the seen flag only for IDs in the current list; other stored keys are untouched.
		foreach(ServiceAchievementData achievementData in achievements)
		{
			PlayerPrefs.SetInt("ach_" + achievementData.AchievementID, Constants.Int_True);
		}
		Messenger.Broadcast("ACHIEVEMENTS_UPDATED");
	}

	public int UnseenAchievementCount()
	{
		int result = 0;
		foreach(ServiceAchievementData achievementData in achievements)
		{
			result += IsUnseenAchievement(achievementData.AchievementID) ? 1 : 0;
		}
		return result;
	}

	public int GetAchievementTimeLeft(int AchievementID)
	{
		// A missing achievement gives an end time of 0, so the result clamps to 0. Example:
		// EndTime 1000 and game time 400 give 600 seconds.
		long endTime = GetAchievement(AchievementID) != null ? GetAchievement(AchievementID).EndTime : 0;
		int achSecondsLeft = (int)(endTime - DorvaDex.AbstractManagers.GameTime.seconds); 
		return achSecondsLeft > 0 ? achSecondsLeft : 0;
	}
	
	public bool IsNewAchievement(int AchievementID)
	{
		// Uses its own old_ach_ key, so the new marker is separate from the seen flag.
		return PlayerPrefs.GetInt("old_ach_" + AchievementID) == Constants.Int_False;
	}
	
	public void MarkOldAchievement(int AchievementID)
	{
		PlayerPrefs.SetInt("old_ach_" + AchievementID, Constants.Int_True);
		Messenger.Broadcast("ACHIEVEMENTS_UPDATED");
	}

	public void CompleteAchievement(int AchievementID, Action<CompleteAchievementResponse> callback)
	{
		// Runs the service request as a coroutine on this component; the callback gets the
		// response.
		StartCoroutine(Service.CompleteAchievement(AchievementID, callback));
	}

	// progress tracking
	public void SetProgressCheckpointForAllAchievements()
	{
		// Saves each current Progress as a checkpoint; IsUnseenProgress later compares newer
		// server progress against it.
		foreach(ServiceAchievementData achievementData in achievements)
		{
			PlayerPrefs.SetInt("ach_progress_" + achievementData.AchievementID, achievementData.Progress);
		}
		Messenger.Broadcast("ACHIEVEMENTS_UPDATED");
	}

	public int GetNextAchievementID()
	{
		// First entry in sorted order with Progress below MaxProgress; 0 if every one is full or
		// the list is empty.
		foreach(ServiceAchievementData achievementData in achievements)
		{
			if(achievementData.Progress < achievementData.MaxProgress)
			{
				return achievementData.AchievementID;
			}
		}
		return 0;
	}

	public int GetPreviousProgressForAchievement(int AchievementID)
	{
		// -1 marks a missing checkpoint, which falls back to current progress. Example: no key and
		// Progress 3 returns 3, so IsUnseenProgress compares 3 with 3 and reports no change.
		int result = PlayerPrefs.GetInt("ach_progress_" + AchievementID, -1);
		if(result == -1)
		{
			ServiceAchievementData originalAchievementData = GetAchievement(AchievementID);
			if(originalAchievementData != null)
			{
				result = originalAchievementData.Progress;
			}
			else
			{
				result = 0;
			}
		}
		return result;
	}

	public bool IsUnseenProgress(int AchievementID)
	{
		// if achievement has yet to be seen, progress status is irrelevant, so return false
		if(IsUnseenAchievement(AchievementID))
		{
			return false;
		}
		ServiceAchievementData achievementData = GetAchievement(AchievementID);
		if(achievementData != null)
		{
			// True when progress moved either way since the last checkpoint.
			return GetAchievement(AchievementID).Progress != GetPreviousProgressForAchievement(AchievementID);
		}
		return false;
	}

	public int UnseenProgressCount()
	{
		int result = 0;
		foreach(ServiceAchievementData achievementData in achievements)
		{
			result += IsUnseenProgress(achievementData.AchievementID) ? 1 : 0;
		}
		return result;
	}

	// dialog and display
	public bool HasDisplayedDialog(int achievement_id, string trigger)
	{
		// Key format is questDialog.<id>.<trigger>, set to 1 once the dialog is shown.
		return PlayerPrefs.GetInt("questDialog." + achievement_id + "." + trigger, 0) > 0;
	}

	public bool HasDialog(int achievement_id, string trigger)
	{
		// Only checks that a speech exists for the trigger; whether it was already shown is
		// ignored.
		ServiceAchievementData achievementData = GetAchievement(achievement_id);

		if(achievementData == null || achievementData.SpeechList == null || achievementData.SpeechList.Count <= 0)
		{
			return false;
		}
		
		ServiceSpeechData speechData = achievementData.SpeechList.Find(x => x.Trigger == trigger);
		if(speechData == null)
		{
			return false;
		}

		return true;
	}

	void SetDisplayedDialog(int achievement_id, string trigger)
	{
		PlayerPrefs.SetInt("questDialog." + achievement_id + "." + trigger, 1);
	}

	public void HandleDialogTrigger(string trigger)
	{
		// At most one dialog per call: stops at the first achievement, in sorted order, whose
		// dialog gets shown or queued.
		foreach(ServiceAchievementData achievementData in achievements)
		{
			if(DisplayDialog(achievementData.AchievementID, trigger))
			{
				return;
			}
		}
	}

	/// <summary>
	/// Returns true only when a popup was shown or queued; a missing achievement, an empty speech
	/// list, an already shown trigger or no matching speech give false.
	/// </summary>
	public bool DisplayDialog(int achievement_id, string trigger, Action postDialogAction=null)
	{
		ServiceAchievementData achievementData = GetAchievement(achievement_id);

		if(achievementData == null || achievementData.SpeechList == null || achievementData.SpeechList.Count <= 0)
		{
			return false;
		}

		if(HasDisplayedDialog(achievement_id, trigger))
		{
			return false;
		}

		ServiceSpeechData speechData = achievementData.SpeechList.Find(x => x.Trigger == trigger);
		if(speechData == null)
		{
			return false;
		}
		
		CharacterSpeechPopup popup = Managers.Popup.Load<CharacterSpeechPopup>();
		popup.Init(speechData.Lines);

		// A positive DisplayQuest attaches the achievement's quest data to the speech popup.
		if(speechData.DisplayQuest > 0)
		{
			popup.SetQuestData(achievementData);
		}

		if(postDialogAction != null)
		{
			popup.setOnHide((x) => postDialogAction.Invoke());
		}

		// The shown flag is set when the popup actually appears, not when queued, so a queued
		// dialog that never appears can be offered again.
		popup.setOnShow((x) => SetDisplayedDialog(achievement_id, trigger));
		popup.ShowOrQueue();

		return true;
	}

	/// <summary>
	/// A questID of 0 is passed to Init unchanged.
	/// </summary>
	public void ShowQuestsPopup(int questID=0)
	{
		QuestsPopup popup = Managers.Popup.Load<QuestsPopup>();
		popup.Init(questID);
		popup.Show();
	}
	
	private void DisplayUnseenAchievements()
	{
		if(Status != TManagerStatus.Started)
		{
			return;
		}
	}

	public void CheckAchievementToShow()
	{
		if(achievementToDisplay > 0)
		{
			// Sent once; the reset stops a repeat on the next call.
			Messenger<int>.Broadcast("DISPLAY_ACHIEVEMENT_DETAILS", achievementToDisplay);
			achievementToDisplay = 0;
		}
	}

	void AutoShow()
	{
		if(_autoShowCompleted && !_showing)
		{
			_showRoutine = StartCoroutine(ShowCompletedAchievements());
		}
	}

	public IEnumerator ShowCompletedAchievements()
	{
		// In the BootLoader scene it exits without setting _showing, so a later AutoShow may try
		// again.
		if(SceneManager.GetActiveScene().name.CompareTo("BootLoader") == 0)
		{
			yield break;
		}
		if(_showing)
		{
			yield break;
		}
		
		_showing = true;
		while(_paused) yield return null;

		ServiceAchievementData completed = null;
		// Read once for the whole run and cleared to Int_False at the end.
		bool autoComplete = PlayerPrefs.GetInt("autoCompleteQuests", 0) > 0;
		do
		{
			// Re-reads the finished list on every pass, so the loop ends only once that list is
			// empty; this depends on the list being refreshed or entries changing status after
			// each popup.
			completed = Managers.Achievement.GetFinishedAchievements().ElementAtOrDefault(0);
			if(completed != null)
			{
				bool done = false;
				// The quest's end dialog, if any, is shown or queued before the completion popup.
				DisplayDialog(completed.AchievementID, "end");
				QuestCompletePopup popup = Managers.Popup.Load<QuestCompletePopup>().Init(completed, autoComplete);
				popup.setOnAfterRewards((view) => done = true);
				popup.ShowOrQueue();

				// Waits frame by frame until the popup reports its rewards done before taking the
				// next quest.
				while(!done)
				{
					yield return null;
				}
			}
		}
		while(completed != null);
		_showing = false;
		PlayerPrefs.SetInt("autoCompleteQuests", Constants.Int_False);
	}

    // Social auth related code

    public void recordChapterComplete(int numCompleted)
    {
        // Sends percentages, uncapped: 3 chapters give 300 for the first, 60 for chapter 5 and 30
        // for chapter 10.
        this.recordProgress(ACHIEVEMENT_CHAPTER_1, 100.0f * numCompleted);
        this.recordProgress(ACHIEVEMENT_CHAPTER_5, 100.0f * (numCompleted / 5.0f));
        this.recordProgress(ACHIEVEMENT_CHAPTER_10, 100.0f * (numCompleted / 10.0f));
        this.recordProgress(ACHIEVEMENT_CHAPTER_15, 100.0f * (numCompleted / 15.0f));
        this.recordProgress(ACHIEVEMENT_CHAPTER_20, 100.0f * (numCompleted / 20.0f));
        this.recordProgress(ACHIEVEMENT_CHAPTER_25, 100.0f * (numCompleted / 25.0f));
        this.recordStatProgress(STAT_CHAPTER, numCompleted);
    }

    public void recordPvPRank(int numCompleted)
    {
        // Same scaling by rank: rank 3 gives 300, 60, 30 and 20.
        this.recordProgress(ACHIEVEMENT_PVP_RANK_1, 100.0f * numCompleted);
        this.recordProgress(ACHIEVEMENT_PVP_RANK_5, 100.0f * (numCompleted / 5.0f));
        this.recordProgress(ACHIEVEMENT_PVP_RANK_10, 100.0f * (numCompleted / 10.0f));
        this.recordProgress(ACHIEVEMENT_PVP_RANK_15, 100.0f * (numCompleted / 15.0f));
        this.recordStatProgress(STAT_PVP_RANK, numCompleted);
    }

    public void recordComboResearch(int numCompleted)
    {
        this.recordProgress(ACHIEVEMENT_COMBO_RESEARCH_1, 100.0f * numCompleted);
        // Research count 50 gives 50 percent toward 100 and about 33.3 toward 150.
        this.recordProgress(ACHIEVEMENT_COMBO_RESEARCH_100, 100.0f * (numCompleted / 100.0f));
        this.recordProgress(ACHIEVEMENT_COMBO_RESEARCH_150, 100.0f * (numCompleted / 150.0f));
        this.recordStatProgress(STAT_COMBOS_RESEARCHED, numCompleted);
    }

    public void recordCardUpgrade(int level)
    {
        // Any upgrade counts in full; the level 5 achievement scales, so level 3 sends 60.
        this.recordProgress(ACHIEVEMENT_UPGRADE, 100.0f);
        this.recordProgress(ACHIEVEMENT_UPGRADE_LV5, 100.0f * (level / 5.0f));
    }

    public void recordFusion(int level)
    {
        // Levels other than 1 or 2 report no achievement, yet the stat call still runs.
        switch (level)
        {
            case 1:
                this.recordProgress(ACHIEVEMENT_FUSION_LV1, 100.0f);
                break;
            case 2:
                this.recordProgress(ACHIEVEMENT_FUSION_LV2, 100.0f);
                break;
        }
        this.recordStatProgress(STAT_FUSION_LEVEL, level);
    }

    public void recordLeaderChosen()
    {
        this.recordProgress(ACHIEVEMENT_LEADER_CHOSEN, 100.0f);
    }

    public void recordGuildJoined()
    {
        this.recordProgress(ACHIEVEMENT_GUILD_JOINED, 100.0f);
    }

    private void recordProgress(string id, float progress)
    {
        Debug.Log("Attempting to record progress id=" + id + " progress=" + progress);
        // Without an authenticated local user or a non-empty ID, only the log line runs.
        if (Social.localUser != null && Social.localUser.authenticated && !string.IsNullOrEmpty(id))
        {
            // The callback only logs success; a failed report is not retried.
            Social.ReportProgress(id, progress, (bool success) =>
            {
                Debug.Log("Record progress id=" + id + " progress=" + progress + " success=" + success);
            });
        }
    }

    private void recordStatProgress(string id, int statProgress)
    {
    }

    public void recordPveLeaderboard(int levelsCompleted)
    {
        this.recordScore(LEADERBOARD_PVE_LEVEL, levelsCompleted);
    }

    public void recordPvpLeaderboard(int wins)
    {
        this.recordScore(LEADERBOARD_PVP_WINS, wins);
    }

    public void recordPvPRankLeaderboard()
    {
        PlayerPvpData pvpData = Managers.Arena.PlayerPvPData;

        if (pvpData == null)
        {
            return;
        }

        int rank = pvpData.Level;
        // Float division gives the fraction toward the next rank. Example: Level 4, Points 250,
        // NextLevelPoints 1000 give 0.25 and a score of ceil(1000 * 4.25) = 4250.
        float percentToNextRank = (float)pvpData.Points / (float)pvpData.NextLevelPoints;

        this.recordScore(LEADERBOARD_PVP_SCORE, Mathf.CeilToInt(1000 * (rank + percentToNextRank)));
    }

    private void recordScore(string id, int score)
    {
        Debug.Log("Attempting to record score id=" + id + " score=" + score);
        // Same checks as recordProgress; the callback only logs the result.
        if (Social.localUser != null && Social.localUser.authenticated && !string.IsNullOrEmpty(id))
        {
            Social.ReportScore(score, id, (bool success) =>
            {
                Debug.Log("Record score id=" + id + " score=" + score + " success=" + success);
            });
        }
    }

    /// <summary>
    /// Runs on MANAGERS_BECAME_READY and resends chapter, rank and research progress from the
    /// totals held by other managers, not from events in this session.
    /// </summary>
    private void AwardPendingAchievements()
    {
        this.recordChapterComplete(Managers.Mission.CompleteCampaignCount);
        this.recordPvPRank(Managers.Player.ArenaLevel);
        this.recordComboResearch(Managers.Combo.ResearchedComboCount);
    }
}
