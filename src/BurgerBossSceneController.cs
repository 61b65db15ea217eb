/*
 * Drives the burger boss event screen. It has an overview panel showing rank, time left, the
 * selectable level, energy and rewards, and a rankings panel that pages through a leaderboard. The
 * screen broadcasts registered in Start control setup: SCREEN_INITIALIZED runs InitRoutine, which
 * loads the current event into burgerBossEventData, fills the overview after a short wait and then
 * turns touch back on. Most handlers read burgerBossEventData, so they depend on InitRoutine
 * having run. Before StartChallenge asks the server for a battle at currentLevel, the fight
 * handler checks the event window, the hero requirements and energy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Newtonsoft.Json;
using LanviMex.Utils;

public class BurgerBossSceneController : MonoBehaviour
{
	private const int NUM_RANKINGS_PER_PAGE = 6;

	//////////////////////////////////////////////////////////
	// ACCESSORS
	//////////////////////////////////////////////////////////
	public bool touchEnabled
	{
		// Forwards to the screen manager's shared flag, so turning it off blocks input for the
		// whole screen until some path sets it true again.
		get { return Managers.Screen.TouchEnabled; }
		set { Managers.Screen.TouchEnabled = value; }
	}

	//////////////////////////////////////////////////////////
	// PRIVATE MEMBERS
	//////////////////////////////////////////////////////////
	#region Private Members
	[Header("Core Panels")]
	[SerializeField] private GameObject OverviewPanel;
	[SerializeField] private GameObject RankingsPanel;

	[Header("Core Prefabs")]
	[SerializeField] private GameObject EventRewardTiersPopupPrefab;

	[Header("Overview Section")]
	[SerializeField] private TextMeshPro RankLabel;
	[SerializeField] private GameObject RankLoading;
	[SerializeField] private TextMeshPro TimeLeftLabel;
	[SerializeField] private GameObject TimeLeftLoading;
	[SerializeField] private TextMeshPro LevelLabel;
	[SerializeField] private GameObject LevelLoading;
	[SerializeField] private ChallengeEnergyBar EnergyBar;
	[SerializeField] private GameObject EnergyLoading;
	[SerializeField] private tk2dSprite BossIcon;
	[SerializeField] private GameObject BossIconLoading;
	[SerializeField] private tk2dSprite RankIcon;
	[SerializeField] private BurgerBossRewardDisplay BattleRewards;
	[SerializeField] private GameObject BattleRewardsLoading;
	[SerializeField] private GameObject NextLevelButton;
	[SerializeField] private GameObject PreviousLevelButton;
	[SerializeField] private AssetPrefab[] EnergyIconAssets;

	[Header("Rankings Section")]
	[SerializeField] private GameObject RankEntryPrefab;
	[SerializeField] private tk2dUILayoutContainerSizer RankingsContainer;
	[SerializeField] private GameObject RankingsLoading;
	[SerializeField] private GameObject RankingsEmptyLabel;
	[SerializeField] private LeaderboardEntryView PlayerRankEntry;

	/// <summary>
	/// Replaced by the list in each rankings response; it starts empty, so paging before any
	/// response finds no entries.
	/// </summary>
	private List<ServiceRankLeaderboardData> rankings = new List<ServiceRankLeaderboardData>();

//variables
	private ServiceEventData burgerBossEventData;
	/// <summary>
	/// Level to fight at. It starts at the challenge's own level, and the previous and next buttons
	/// keep it between 1 and that level.
	/// </summary>
	private int currentLevel;
	/// <summary>
	/// Seconds until the event ends, counted down in Update; zero or less stops the countdown.
	/// </summary>
	private float timeLeft;
	/// <summary>
	/// Zero-based page index, kept across rankings refreshes so a new response redraws the same
	/// page.
	/// </summary>
	private int currentRankingsPage;
	/// <summary>
	/// Entries drawn on the current page; the down button uses it to decide whether a further page
	/// can exist.
	/// </summary>
	private int currentRankingsPageElementCount;

	#endregion
	//METHODS

	private void Start () {
		// Setup is driven by these broadcasts rather than by Start; SCREEN_INITIALIZED launches
		// InitRoutine.
		Messenger.AddListener("SCREEN_TRANSITION_IN", new Callback(ScreenTransitionIn));
		Messenger.AddListener("SCREEN_TRANSITION_OUT", new Callback(ScreenTransitionOut));
		Messenger.AddListener("SCREEN_INITIALIZED", new Callback(OnScreenInitialized));
		Messenger.AddListener("SCREEN_LOADED", new Callback(OnScreenLoaded));
		Messenger.AddListener("BACK_BUTTON_PRESSED", new Callback(GoBack));

		// Begins in the loading state: spinners are shown, and labels, rankings, the player entry
		// and energy icons stay hidden until data arrives.
		SetOverviewLoading(true);
		RankingsLoading.SetActive(true);
		RankingsContainer.gameObject.SetActive(false);
		PlayerRankEntry.gameObject.SetActive(false);
		for (int i = 0; i < EnergyIconAssets.Length; i++)
		{
			EnergyIconAssets[i].gameObject.SetActive(false);
		}
	}

	private void Update ()
	{
		// Nothing counts down until UpdateOverviewPanel sets timeLeft, and counting stops once it
		// reaches zero.
		if (timeLeft <= 0) {
			return;
		}
		
		timeLeft -= Time.deltaTime;

		// Redraws only when one more step of the same size would cross a whole second. For
		// example, timeLeft 10.02 with a 0.03 s frame gives floors 9 and 10, so the label updates.
		if (Mathf.Floor(timeLeft - Time.deltaTime) < Mathf.Floor(timeLeft))
		{
			UpdateTimeRemaining();
		}
	}

	private void OnDestroy ()
	{
		Messenger.RemoveListener("SCREEN_TRANSITION_IN", new Callback(ScreenTransitionIn));
		Messenger.RemoveListener("SCREEN_TRANSITION_OUT", new Callback(ScreenTransitionOut));
		Messenger.RemoveListener("SCREEN_INITIALIZED", new Callback(OnScreenInitialized));
		Messenger.RemoveListener("SCREEN_LOADED", new Callback(OnScreenLoaded));
		Messenger.RemoveListener("BACK_BUTTON_PRESSED", new Callback(GoBack));
	}

	/// <summary>
	/// Coroutine that fills the overview from burgerBossEventData, which must already be assigned.
	/// </summary>
	private IEnumerator UpdateOverviewPanel ()
	{
		// The challenge's own level is the default and also the maximum that NextLevel allows.
		currentLevel = burgerBossEventData.ChallengeData.Level;

		EnergyBar.initialize(burgerBossEventData.ChallengeData);
		BattleRewards.initialize(burgerBossEventData);
		Managers.Sprite.LoadSprite(BossIcon, burgerBossEventData.ImagePrefab.assetName, burgerBossEventData.ImagePrefab.assetBundleID);
		Managers.Sprite.LoadSprite(RankIcon, burgerBossEventData.RankAsset.assetName, burgerBossEventData.RankAsset.assetBundleID);

		// Components and sprites begin loading before this half-second wait, and the spinners stay
		// up during it.
		yield return new WaitForSeconds(0.5f);

		SetOverviewLoading(false);

		UpdateLevel();
		// Rank 0 shows a localized N/A; otherwise rank 12, for example, shows #12.
		RankLabel.text = burgerBossEventData.Rank == 0 ? LocalizationUtil.LocalizeUI("N/A", null) : "#" + burgerBossEventData.Rank;
		// Event end minus current game time. A past end time gives zero or less, so Update never
		// counts down.
		timeLeft = burgerBossEventData.EndTime - DorvaDex.AbstractManagers.GameTime.seconds;
		UpdateTimeRemaining();
		for (int i = 0; i < EnergyIconAssets.Length; i++)
		{
			EnergyIconAssets[i].LoadAsset(burgerBossEventData.ChallengeData.EnergyAsset, "Prefabs/", "Prefabs/LoadWheel");
		}
		for (int i = 0; i < EnergyIconAssets.Length; i++)
		{
			EnergyIconAssets[i].gameObject.SetActive(true);
		}
	}

	private void SetOverviewLoading (bool isLoading)
	{
		RankLoading.SetActive(isLoading);
		TimeLeftLoading.SetActive(isLoading);
		LevelLoading.SetActive(isLoading);
		EnergyLoading.SetActive(isLoading);
		BattleRewardsLoading.SetActive(isLoading);
		BossIconLoading.SetActive(isLoading);

		RankLabel.gameObject.SetActive(!isLoading);
		TimeLeftLabel.gameObject.SetActive(!isLoading);
		LevelLabel.gameObject.SetActive(!isLoading);
		EnergyBar.progressText.gameObject.SetActive(!isLoading);
		BattleRewards.gameObject.SetActive(!isLoading);
		BossIcon.gameObject.SetActive(!isLoading);
	}

	private void UpdateLevel ()
	{
		// Set Level related labels
		LevelLabel.SetText(LocalizationUtil.LocalizeUI("Level:", null) + " " + currentLevel);
		// Rewards receive the level minus one, so level 1 passes 0.
		BattleRewards.UpdateLevel(currentLevel - 1);
	}

	private void UpdateTimeRemaining ()
	{
		if (burgerBossEventData == null)
		{
			return;
		}
		// Remaining seconds are rounded to a whole number, so 9.6 becomes 10.
		ScreenUtil.ShowCountdown(TimeLeftLabel, Mathf.RoundToInt(timeLeft), LocalizationUtil.LocalizeUI("Ended", null), string.Empty, true, true);
	}

	private void StartChallenge ()
	{
		// Touch stays off while the request is pending; only the failure path below turns it back
		// on.
		touchEnabled = false;
		LoadingPopup loading = Managers.Popup.Loading(LocalizationUtil.LocalizeUI("Loading...", "Loading..."), null, null, false);
		loading.setOnHide((Popup a) => {
			Managers.Popup.HideAllPopups(true);
		});
		Managers.Challenge.StartChallenge(burgerBossEventData.ChallengeData.ChallengeID, currentLevel, delegate(StartChallengeResponse res)
		{
			loading.Hide();
			if (res.Response.Result)
			{
				Managers.Screen.NavigateTo(TScreen.Combat);
			}
			else
			{
				// Any failed start is reported as an invalid deck, with an action button that
				// leads to the deck editor.
				touchEnabled = true;
				CallToActionPopup popup = Managers.Popup.Load<CallToActionPopup>(null);
				popup.Init(LocalizationUtil.LocalizeUI("Invalid Deck", null), LocalizationUtil.LocalizeUI("Your active deck is not valid.", null), LocalizationUtil.LocalizeUI("Edit Deck", null), "icon_pack1", null, false, false, string.Empty);
				// The action only registers the navigation; the move to EditDeck happens when the
				// popup later hides.
				popup.setOnAction(delegate(CallToActionPopup y)
				{
					popup.setOnHide(delegate(Popup a)
					{
						Managers.Screen.NavigateTo(TScreen.EditDeck);
						return;
					});
				});
				popup.Show();
			}
		});
	}

	private void OnRewardsButtonPressed ()
	{
		EventInfoPopup popup = Managers.Popup.Load<EventInfoPopup>(EventRewardTiersPopupPrefab);
		popup.setOnHide((Popup a) =>
		{
			touchEnabled = true;
		});
		popup.InitRewardTiersOnly(burgerBossEventData).Show();
	}

	void PreviousLevel ()
	{
		// Going below 1 clamps back to 1 and returns without saving or redrawing.
		currentLevel--;
		if (currentLevel < 1)
		{
			currentLevel = 1;
			return;
		}
		// Saves the chosen level per event under a key built from the event id.
		PlayerPrefs.SetInt("ChallengeLevel_" + burgerBossEventData.EventID, currentLevel);
		UpdateLevel();
	}

	void NextLevel ()
	{
		currentLevel++;
		if (currentLevel > burgerBossEventData.ChallengeData.Level)
		{
			currentLevel = burgerBossEventData.ChallengeData.Level;
			return;
		}
		// Choosing the top level saves 0 instead. With top level 5, moving from 4 to 5 stores 0,
		// while moving to 3 stores 3.
		PlayerPrefs.SetInt("ChallengeLevel_" + burgerBossEventData.EventID, currentLevel == burgerBossEventData.ChallengeData.Level ? 0 : currentLevel);
		UpdateLevel();
	}

	private void OnRankingsButtonPressed ()
	{
		// The request is sent only when event data exists. The panel switch happens regardless, so
		// the rankings spinner stays up until a response arrives.
		if (burgerBossEventData != null)
		{
			Managers.Events.GetEventRankings(burgerBossEventData.EventID, OnRankingsUpdated);
		}

		OverviewPanel.SetActive(false);
		RankingsPanel.SetActive(true);
	}

	private void OnFightButtonPressed ()
	{
		// Check the beginning and end times of the event.
		if (burgerBossEventData.StartTime > DorvaDex.AbstractManagers.GameTime.seconds)
		{
			Managers.Popup.Message(LocalizationUtil.LocalizeMessage("Challenge starts soon!", null), null, null, 4f, 0f, 600f, 208f, false);
			return;
		}
		else if (burgerBossEventData.EndTime < DorvaDex.AbstractManagers.GameTime.seconds)
		{
			Managers.Popup.Message(LocalizationUtil.LocalizeMessage("Challenge has ended.", null), null, null, 4f, 0f, 600f, 208f, false);
			return;
		}

		// The bad flags are true when the event sets no hero or unit-type requirement; the wrong
		// flags are true when a requirement is set and the deck commander fails it.
		bool badCommander = (burgerBossEventData.HeroRequirement == 0) ? true : false;
		bool wrongCommander = (burgerBossEventData.HeroRequirement != 0) && (burgerBossEventData.HeroRequirement != Managers.Deck.CurrentDeckCommander.CardID) ? true : false;
		bool badUnitType = (burgerBossEventData.HeroIPRequirement == 0) ? true : false;
		bool wrongUnitType = (burgerBossEventData.HeroIPRequirement != 0) && (burgerBossEventData.HeroIPRequirement != Managers.Deck.CurrentDeckCommander.BaseCard.Type) ? true : false;

		// Blocks when a set requirement fails and the other is unset or also fails. With hero
		// requirement 0, unit type 3 and a type-2 commander, the unit-type message shows; if both
		// are set and only one fails, no popup appears.
		if ((wrongCommander && badUnitType) || (wrongUnitType && badCommander) || (wrongCommander &&  wrongUnitType))
		{
			// Hero or Unit Type Requirement
			string msg = string.Empty;
			int reqID = 0;
			bool unitType = false;
			// When both fail, the hero message is shown rather than the unit-type one.
			if (wrongCommander)
			{
				msg = LocalizationUtil.LocalizeMessage("You must set your hero to {x} for this challenge!", "Hero Req Message");
				msg = msg.Replace("{x}", Managers.Card.GetCardByID(burgerBossEventData.HeroRequirement).Name);
				reqID = burgerBossEventData.HeroRequirement;
				unitType = false;
			}
			else
			{
				msg = LocalizationUtil.LocalizeMessage("You must use a {x} hero for this challenge!", "Hero IP Req Message");
				msg = msg.Replace("{x}", Managers.Card.GetUnitTypeByID(burgerBossEventData.HeroIPRequirement).Name);
				reqID = burgerBossEventData.HeroIPRequirement;
				unitType = true;
			}
			EventRequirementPopup popup = Managers.Popup.Load<EventRequirementPopup>(null);
			popup.Init(msg, reqID, unitType, false).Show();
		}
		else if (burgerBossEventData.ChallengeData.Energy < burgerBossEventData.ChallengeData.BattleEnergyCost)
		{
			// Check if player has enough energy
			int refillCost = burgerBossEventData.ChallengeData.EnergyRefillCost;
			string energyName = burgerBossEventData.ChallengeData.EnergyName;
			// A positive refill cost offers a paid recharge; otherwise the player is told to wait.
			if (refillCost > 0)
			{
				Managers.Popup.Load<RechargePopup>(null).Init(refillCost, energyName, delegate
				{
					Managers.Store.RechargeChallengeEnergy(burgerBossEventData.ChallengeData.ChallengeID);
				}).Show();
			}
			else
			{
				string msg = LocalizationUtil.LocalizeMessage("Wait for {x} to refill!", "Challenge Wait Message");
				msg = msg.Replace("{x}", energyName);
				Managers.Popup.Message(msg, null, null, 4f, 0f, 600f, 208f, false);
			}
		}
		else
		{
			// Speech plays at most once per challenge id; it is marked displayed before showing,
			// and the challenge starts once it closes.
			if (!Managers.Challenge.HasDisplayedDialog(burgerBossEventData.ChallengeData.ChallengeID))
			{
				if (burgerBossEventData.ChallengeData.Speech != null)
				{
					Managers.Challenge.SetDisplayedDialog(burgerBossEventData.ChallengeData.ChallengeID);
					CharacterSpeechPopup popup = Managers.Popup.Load<CharacterSpeechPopup>(null)
						.Init(burgerBossEventData.ChallengeData.Speech.Lines, false);
					popup.setOnHide((Popup a) =>
					{
						StartChallenge();
					});
					popup.Show();
				}
				else
				{
					StartChallenge();
				}
			}
			else
			{
				StartChallenge();
			}
		}
	}

//RANKINGS
	private void OnRankingsUpdated (GetRankingsResponse response)
	{
		// A failed response leaves the rankings spinner visible.
		if (!response.Response.Result)
		{
			return;
		}
		else if ((this == null) || (gameObject == null))
		{
			// Unity reports a destroyed object as null, so a response arriving after the screen is
			// gone stops here.
			return;
		}

		RankingsLoading.SetActive(false);
		RankingsContainer.gameObject.SetActive(true);
		PlayerRankEntry.gameObject.SetActive(true);

		rankings.Clear();
		rankings = response.Rankings;

		if (rankings.Count == 0)
		{
			RankingsEmptyLabel.gameObject.SetActive(true);
		}
		else
		{
			RankingsEmptyLabel.gameObject.SetActive(false);
			// Redraws the page that was already open, not page 0.
			SetAndUpdateRankingsPage(currentRankingsPage);
		}
		// The player's own entry is filled even when the leaderboard is empty.
		PlayerRankEntry.initializeForPlayer(burgerBossEventData);
	}

	private void SetAndUpdateRankingsPage (int pageNumber)
	{
		RankingsContainer.Clear();
		if (pageNumber < 0)
		{
			pageNumber = 0;
		}
		// For example, 14 rankings on page 2 start at index 12 and draw indices 12 and 13, leaving
		// the count at 2.
		int startingRankingsIndex = pageNumber * NUM_RANKINGS_PER_PAGE;
		currentRankingsPageElementCount = 0;
		for (int i = startingRankingsIndex; i < startingRankingsIndex + NUM_RANKINGS_PER_PAGE; i++)
		{
			// Stops at the end of the list or at a null entry, so a page can hold fewer than six.
			if (i > rankings.Count - 1 || rankings[i] == null)
			{
				break;
			}
			LeaderboardEntryView rankEntry = ((GameObject)Instantiate(RankEntryPrefab)).GetComponent<LeaderboardEntryView>();
			rankEntry.initialize(rankings[i], burgerBossEventData, false, false, 0);
			rankEntry.IsPlayer = Managers.Player.UserID == rankings[i].UserId ? true : false;
			RankingsContainer.AddLayout(rankEntry.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
			rankEntry.transform.SetParent(RankingsContainer.transform, false);
			currentRankingsPageElementCount++;
		}
	}

	private void OnOverviewButtonPressed ()
	{
		OverviewPanel.SetActive(true);
		RankingsPanel.SetActive(false);
	}

	private void OnRankingsDownPressed ()
	{
		currentRankingsPage++;
		// Undoes the step when the new page would start exactly at the list's end or the current
		// page was not full. With 12 rankings, page 1 to 2 gives 12 == 2*6 and reverts; with 14,
		// page 2 is drawn.
		if (rankings.Count == currentRankingsPage * NUM_RANKINGS_PER_PAGE || currentRankingsPageElementCount < NUM_RANKINGS_PER_PAGE)
		{
			currentRankingsPage--;
			return;
		}
		
		SetAndUpdateRankingsPage(currentRankingsPage);
	}

	private void OnRankingsUpPressed ()
	{
		currentRankingsPage--;
		if (currentRankingsPage < 0)
		{
			currentRankingsPage = 0;
		}
		SetAndUpdateRankingsPage(currentRankingsPage);
	}

	//////////////////////////////////////////////////////////
	// CALLBACKS
	//////////////////////////////////////////////////////////

	private void OnScreenInitialized ()
	{
		StartCoroutine(InitRoutine());
	}

	private void ScreenTransitionIn ()
	{
		// Input is blocked for transitions in both directions; InitRoutine turns it back on.
		touchEnabled = false;
	}

	private void ScreenTransitionOut ()
	{
		touchEnabled = false;
	}

	private void OnScreenLoaded () {

	}

	//////////////////////////////////////////////////////////
	// COROUTINES
	//////////////////////////////////////////////////////////

	IEnumerator InitRoutine ()
	{
		// The only assignment of burgerBossEventData, which the handlers above depend on.
		burgerBossEventData = Managers.Events.CurrentBurgerBossEvent;

		// Yielding the enumerator runs UpdateOverviewPanel to completion, including its wait,
		// before continuing.
		yield return UpdateOverviewPanel();
		OnOverviewButtonPressed();

		// Achievements, then milestone rewards, each finish before touch is re-enabled.
		yield return StartCoroutine(Managers.Achievement.ShowCompletedAchievements());
		yield return StartCoroutine(Managers.Events.ShowCompleteMilestoneRewards(0));

		touchEnabled = true;
		Messenger.Broadcast("SCENE_READY");
	}

	//////////////////////////////////////////////////////////
	// ButtonHandlers
	//////////////////////////////////////////////////////////
	public void GoBack ()
	{
		Dictionary<string, string> d = new Dictionary<string, string>();
		d.Add("SHOW_CHALLENGES", string.Empty);
		Managers.Screen.NavigateTo(TScreen.Home, d, false, false);
	}
}
