/*
 * Shows one guild war match between the player's guild and its opponent: names, ranks, badges,
 * kill points, a tug-of-war bar pair, a red sky tint, blue and red highlights, leader islands and
 * a countdown. initialize must run first; it stores the match and event models and lays out the
 * match state. It shows point values reduced by the pending changes, so animatePointsChange can
 * then count up to the model's totals and move the bars. Update keeps the countdown current and
 * broadcasts a status-refresh message at intervals. The leader islands open a tooltip while
 * pressed.
 */
using LanviMex;
using LanviMex.Data;
using LanviMex.Utils;
using static DorvaDex.AbstractManagers;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class GuildWarMatchDisplay : MonoBehaviour 
{
	#region Inspector variables

	public GameObject ActiveContents;
	public GameObject InactiveContents;
	public TextMeshPro PlayerGuildNameText;
	public TextMeshPro PlayerGuildRankText;
	public Counter PlayerGuildPoints;
	public tk2dSprite PlayerGuildBadgeIcon;
	public tk2dUIProgressBar PlayerGuildBar;
	public TextMeshPro OpponentGuildNameText;
	public TextMeshPro OpponentGuildRankText;
	public Counter OpponentGuildPoints;
	public tk2dSprite OpponentGuildBadgeIcon;
	public tk2dUIProgressBar OpponentGuildBar;

	public Transform StatusBar;
	public TextMeshPro[] TimerTexts;

	public tk2dSlicedSprite SkyRedTint;

	public Fader[] BlueHighlights;
	public Fader[] RedHighlights;

	public LeaderIsland[] PlayerLeaders;
	public LeaderIsland[] OpponentLeaders;

	public GameObject Tooltip;
	public TextMeshPro TooltipNameText;
	public TextMeshPro TooltipPointsText;
	public AssetPrefab TooltipPointsIcon;
	#endregion

	#region Other variables
	/// <summary>
	/// Added to both sides' kills before computing bar shares, so small kill counts don't swing the
	/// bars to an extreme. With 0 kills each, the share is 1000/2000 = 0.5.
	/// </summary>
	private const int BASE_POINTS = 1000;
	#endregion

	#region Members
	public ServiceGuildWarMatchData model { get; private set; }
	public ServiceEventData eventModel { get; private set; }
	#endregion

	private bool eventInProgress;
	private bool matchStarted;
	/// <summary>
	/// Seconds until the match ends if it has started, otherwise until it starts. Zero or less
	/// stops the work in Update.
	/// </summary>
	private long timeRemaining;
	private long eventTimeRemaining;
	/// <summary>
	/// Game time of the last status broadcast. Update uses it to send the broadcast at most once
	/// per 300 seconds while both timers are running.
	/// </summary>
	private long lastUpdateTime;

	/// <summary>
	/// Copies of the models' leader lists, kept so showLeaderDetails can look up a leader by the
	/// index its island's callback captured.
	/// </summary>
	private List<ServiceRankLeaderboardData> playerLeadersData;
	private List<ServiceRankLeaderboardData> opponentLeadersData;

	private void Update()
	{
		if (model == null)
		{
			return;
		}

		if (eventInProgress == false)
		{
			return;
		}

		// The target time is chosen from matchStarted as set by initialize: the end time once the
		// match is running, otherwise the start time.
		long compTime = matchStarted ? model.EndTime : model.StartTime;
		// Skips the frame when the remaining seconds haven't changed since the last refresh, or
		// when either countdown has already run out.
		if (timeRemaining == (compTime - GameTime.seconds) || timeRemaining <= 0 || eventTimeRemaining <= 0)
		{
			return;
		}
		
		eventTimeRemaining = eventModel.EndTime - GameTime.seconds;
		eventInProgress = eventTimeRemaining > 0;

		timeRemaining = compTime - GameTime.seconds;
		RefreshCountdownDisplay();

		long timeSinceLastUpdate = GameTime.seconds - lastUpdateTime;
		// Broadcasts every 300 seconds, and also on the frame where the match countdown or the
		// event countdown reaches zero.
		if (timeSinceLastUpdate > 300 || timeRemaining <= 0 || eventTimeRemaining <= 0)
		{
			lastUpdateTime = GameTime.seconds;
			Messenger.Broadcast("UPDATE_GUILD_WAR_STATUS");
		}
	}

	private void RefreshCountdownDisplay()
	{
		foreach (TextMeshPro text in TimerTexts)
		{
			// A started match shows "Match ends in:" counting to the end time and "Match ended."
			// at zero. Otherwise it shows "Next match in:" and "Match starting...".
			ScreenUtil.ShowCountdown(text, timeRemaining,
			matchStarted ? LocalizationUtil.LocalizeUI("Match ended.") : LocalizationUtil.LocalizeUI("Match starting..."),
			matchStarted ? LocalizationUtil.LocalizeUI("Match ends in:") + " " : LocalizationUtil.LocalizeUI("Next match in:") + " ",
			false, matchStarted);
		}
	}

	/// <summary>
	/// The point-change arguments are subtracted from the model's kills. The counters and bars then
	/// show the values from before the latest changes, and animatePointsChange can animate the
	/// difference. updateLeaders decides whether the leader islands are rebuilt from the model.
	/// </summary>
	public void initialize(ServiceEventData eventData, ServiceGuildWarMatchData data, int playerPointsChange, int opponentPointsChange, bool updateLeaders)
	{
		model = data;
		eventModel = eventData;

		eventInProgress = eventModel.EndTime > GameTime.seconds;
		eventTimeRemaining = eventInProgress ? eventModel.EndTime - GameTime.seconds : 0;
		// The match counts as started only while the event is still running and the match start
		// time has passed.
		matchStarted = eventInProgress && model.StartTime < GameTime.seconds;

		lastUpdateTime = GameTime.seconds;

		// Example: model kills 250 with a change of 50 shows 200 points. The bar fill is then 200
		// + 1000 = 1200.
		int playerPoints = model.PlayerGuildKills - playerPointsChange;
		int opponentPoints = model.OpponentGuildKills - opponentPointsChange;
		float playerBarFill = playerPoints + BASE_POINTS;
		float opponentBarFill = opponentPoints + BASE_POINTS;

		PlayerGuildNameText.text = model.PlayerGuildName;
		// A rank of 0 is shown as N/A, otherwise as "#" followed by the rank.
		PlayerGuildRankText.text = eventData.GuildWarData.GuildMatchRank == 0 ? LocalizationUtil.LocalizeUI("N/A", "N/A") : "#" + eventData.GuildWarData.GuildMatchRank;

		PlayerGuildBadgeIcon.SetSprite(Managers.Guild.GetIcon(model.PlayerGuildIcon).Name);

		if (updateLeaders)
		{
			// Islands past the number of leaders are hidden. A list with fewer entries than there
			// are islands therefore leaves trailing islands inactive.
			playerLeadersData = new List<ServiceRankLeaderboardData>(data.PlayerLeaders);
			for (int i = 0; i < PlayerLeaders.Length; ++i)
			{
				if (i < playerLeadersData.Count)
				{
					LanviMex.Data.Card leaderCard = Managers.Card.GetCardByID(playerLeadersData[i].Commander.UnitId);
					PlayerLeaders[i].Init(leaderCard);

					// Copies the loop variable, so each island's press callback keeps its own
					// index rather than sharing the loop counter.
					int index = i;
					PlayerLeaders[i].SetOnDown(() => { showLeaderDetails(false, index); });
					PlayerLeaders[i].SetOnUp(() => { hideLeaderDetails(); });

					PlayerLeaders[i].gameObject.SetActive(true);
				}
				else
				{
					PlayerLeaders[i].gameObject.SetActive(false);
				}
			}
		}

		if (matchStarted) 
		{
			OpponentGuildNameText.text = model.OpponentGuildName;
			OpponentGuildRankText.text = model.OpponentGuildRank == 0 ? LocalizationUtil.LocalizeUI("N/A", "N/A") : "#" + model.OpponentGuildRank;

			OpponentGuildBadgeIcon.gameObject.SetActive(true);
			OpponentGuildBadgeIcon.SetSprite(Managers.Guild.GetIcon(model.OpponentGuildIcon).Name);

			PlayerGuildPoints.gameObject.SetActive(true);
			PlayerGuildPoints.count = playerPoints;

			OpponentGuildPoints.gameObject.SetActive(true);
			OpponentGuildPoints.count = opponentPoints;

			// The player's share of the combined fills. Example: 1200 against 1000 gives 1200/2200
			// ≈ 0.545, and the opponent bar gets the rest, ≈ 0.455.
			PlayerGuildBar.Percent = playerBarFill / (playerBarFill + opponentBarFill);
			OpponentGuildBar.Percent = 1 - PlayerGuildBar.Percent;

            ActiveContents.SetActive(true);
			InactiveContents.SetActive(false);

			// The tint widens as the opponent's share grows, with 400 as the minimum. With
			// ScreenWidth 10 and a player share of 0.545, the width is 10*100*0.455 + 400 = 855.
			float skyRedTintWidth = Managers.Screen.ScreenWidth * 100f * (1 - PlayerGuildBar.Percent) + 400f;
			SkyRedTint.dimensions = new Vector2(skyRedTintWidth, SkyRedTint.dimensions.y);

			foreach (Fader blueHighlight in BlueHighlights)
			{
				blueHighlight.alpha = PlayerGuildBar.Percent;
			}

			foreach (Fader redHighlight in RedHighlights)
			{
				redHighlight.alpha =  OpponentGuildBar.Percent;
			}


			if (updateLeaders)
			{
				opponentLeadersData = new List<ServiceRankLeaderboardData>(data.OpponentLeaders);
				for (int i = 0; i < OpponentLeaders.Length; ++i)
				{
					if (i < opponentLeadersData.Count)
					{
						LanviMex.Data.Card leaderCard = Managers.Card.GetCardByID(opponentLeadersData[i].Commander.UnitId);
						OpponentLeaders[i].Init(leaderCard);

						int index = i;
						OpponentLeaders[i].SetOnDown(() => { showLeaderDetails(true, index); });
						OpponentLeaders[i].SetOnUp(() => { hideLeaderDetails(); });

						OpponentLeaders[i].gameObject.SetActive(true);
					}
					else
					{
						OpponentLeaders[i].gameObject.SetActive(false);
					}
				}
			}
		}
		else 
		{
			// Before the match starts there is no opponent yet. Points are hidden and zeroed, the
			// bars are split evenly, the red highlights are off and the tint is at its minimum
			// width.
			OpponentGuildNameText.text = LocalizationUtil.LocalizeUI("Searching...", "Searching...");
			OpponentGuildRankText.text = string.Empty;
			OpponentGuildBadgeIcon.SetSprite("guildNone");

			PlayerGuildPoints.gameObject.SetActive(false);
			PlayerGuildPoints.count = 0;

			OpponentGuildPoints.gameObject.SetActive(false);
			OpponentGuildPoints.count = 0;

			PlayerGuildBar.Percent = 0.5f;
			OpponentGuildBar.Percent = 0.5f;

			ActiveContents.SetActive(false);
			InactiveContents.SetActive(true);

			SkyRedTint.dimensions = new Vector2(400f, SkyRedTint.dimensions.y);

			foreach (Fader blueHighlight in BlueHighlights)
			{
				blueHighlight.alpha = 0.5f;
			}

			foreach (Fader redHighlight in RedHighlights)
			{
				redHighlight.alpha =  0;
			}

			foreach (LeaderIsland leaderIsland in OpponentLeaders)
			{
				leaderIsland.gameObject.SetActive(false);
			}
		}

		// Sets timeRemaining directly and draws it at once, so the countdown is right before the
		// first Update.
		long maxTime = matchStarted ? model.EndTime : model.StartTime;
		timeRemaining = maxTime - GameTime.seconds;
		RefreshCountdownDisplay();

		Tooltip.SetActive(false);
		if (eventData.PointsAsset != null)
		{
			TooltipPointsIcon.LoadAsset(eventData.PointsAsset);
		}
	}

	/// <summary>
	/// Must run as a coroutine after initialize was given the same point changes. The counters
	/// count up from their displayed values by these changes while the status bar pulses to 1.1
	/// scale and back. The bars then overshoot past the target by twice the distance still to go,
	/// and then settle. Example: bar at 0.5, target 0.55, overshoot 0.65.
	/// </summary>
	public IEnumerator animatePointsChange(int playerPointsChange, int opponentPointsChange)
	{
		yield return new WaitForSeconds(0.5f);

		PlayerGuildPoints.AnimateCount(PlayerGuildPoints.count + playerPointsChange, 0.1f, 1.0f);
		OpponentGuildPoints.AnimateCount(OpponentGuildPoints.count + opponentPointsChange, 0.1f, 1.0f);

		Go.addTween(new GoTween(StatusBar, 0.1f, new GoTweenConfig().scale(1.1f, false).setEaseType(GoEaseType.QuadIn)));
		yield return new WaitForSeconds(0.1f);
		Go.addTween(new GoTween(StatusBar, 0.2f, new GoTweenConfig().scale(1.0f, false).setEaseType(GoEaseType.QuadOut)));

		int playerPoints   = model.PlayerGuildKills;
		int opponentPoints = model.OpponentGuildKills;
		float playerBarFill = playerPoints + BASE_POINTS;
		float opponentBarFill = opponentPoints + BASE_POINTS;

		// The target share comes from the model's full kill counts, which are the values
		// initialize reduced.
		float targetPercent = playerBarFill / (playerBarFill + opponentBarFill);
		float percentChange = targetPercent - PlayerGuildBar.Percent;

		float overshootPercent = targetPercent + percentChange * 2.0f;
		StartCoroutine(PlayerGuildBar.PercentTo(overshootPercent, 1.0f, 0.1f));
		// Only the opponent bar's coroutine is awaited. The player bar runs the same duration in
		// parallel, so both reach the overshoot together before settling begins.
		yield return StartCoroutine(OpponentGuildBar.PercentTo(1 - overshootPercent, 1.0f, 0.1f));

		StartCoroutine(PlayerGuildBar.PercentTo(targetPercent, 1.0f, 0.1f));
		StartCoroutine(OpponentGuildBar.PercentTo(1 - targetPercent, 1.0f, 0.1f));

		float skyRedTintWidth = Managers.Screen.ScreenWidth * 100f * (1 - targetPercent) + 400f;
		Vector2 skyRedTintTargetDim = new Vector2(skyRedTintWidth, SkyRedTint.dimensions.y);
		Go.addTween(new GoTween(SkyRedTint, 0.2f, new GoTweenConfig().vector2Prop("dimensions", skyRedTintTargetDim).setEaseType(GoEaseType.QuadInOut)));

		foreach (Fader blueHighlight in BlueHighlights)
		{
			Go.addTween(new GoTween(blueHighlight, 0.2f, new GoTweenConfig().floatProp("alpha", targetPercent).setEaseType(GoEaseType.QuadInOut)));
		}

		foreach (Fader redHighlight in RedHighlights)
		{
			Go.addTween(new GoTween(redHighlight, 0.2f, new GoTweenConfig().floatProp("alpha", 1 - targetPercent).setEaseType(GoEaseType.QuadInOut)));
		}
		
		// The final wait outlasts the 0.2-second tweens, so a caller that yields on this coroutine
		// resumes after the visuals finish.
		yield return new WaitForSeconds(0.5f);
	}

	private void showLeaderDetails(bool forOpponent, int index)
	{
		LeaderIsland islandActive = forOpponent ? OpponentLeaders[index] : PlayerLeaders[index];
		ServiceRankLeaderboardData leaderboardData = forOpponent ? opponentLeadersData[index] : playerLeadersData[index];

		TooltipNameText.text = leaderboardData.Name;

		// An empty stat string is shown as "0".
		TooltipPointsText.text = leaderboardData.Stat != string.Empty ? leaderboardData.Stat : "0";

		Vector3 tooltipPos = new Vector3(islandActive.transform.position.x, islandActive.transform.position.y, Tooltip.transform.position.z);
		
		// The tooltip sits to the side of the island: right for player leaders, left for opponent
		// leaders. It is offset by 1.15 plus half the portrait's scaled width, and raised by half
		// the portrait's bounds height times the island's horizontal lossy scale.
		float horizontalShift = 1.15f + islandActive.GetComponent<LeaderIsland>().Portrait.GetBounds().size.x * islandActive.transform.lossyScale.x * 0.5f;
		tooltipPos.x += forOpponent ? -horizontalShift : horizontalShift;

		float verticalShift = islandActive.GetComponent<LeaderIsland>().Portrait.GetBounds().size.y * islandActive.transform.lossyScale.x * 0.5f;
		tooltipPos.y += verticalShift;

		Tooltip.transform.position = tooltipPos;

		Tooltip.SetActive(true);
	}

	private void hideLeaderDetails()
	{
		Tooltip.SetActive(false);
	}
}
