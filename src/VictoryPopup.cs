/*
 * Victory screen after a battle. Init shows the commander's portrait and picks at most one reward
 * widget, checking in order for arena points, a platinum rating gain, event points and guild war
 * points. For some of these it records the totals before and after the gain. Once the popup is
 * shown, ShowRoutine animates the reward and may fire a platinum tutorial event. When no tutorial
 * is active, it shows the continue button and closes the popup after two seconds; otherwise
 * tutorial messages lock touch and close it.
 */
using System.Collections;
using UnityEngine;
using TMPro;
using DorvaDex;
using LanviMex.Data;
using LanviMex.Utils;

public class VictoryPopup : Popup
{
	public GameObject ContinueButton;

	public tk2dSprite CommanderPortrait;
	public RatingReward RatingReward;
	public Transform EventPoints;
	public Transform PlatinumRatingReward;
	public GameObject[] IPFanfare;

	/// <summary>
	/// Totals before and after this battle's gain; they stay 0 when the chosen reward records none.
	/// </summary>
	private int _startValue;
	private int _endValue;
	private tk2dUIProgressBar _progress;
	private bool _isPlatinumBattle;

	private const int PVP_TUTORIAL_4_ID = 103;

	public VictoryPopup Init(ServiceRewardData rewardData)
	{
		base.Init();

		// Clears the show and hide sound names for this popup.
		ShowSound = string.Empty;
		HideSound = string.Empty;

		Card commander = Managers.Deck.CurrentDeckCommander.BaseCard;
		Managers.Sprite.LoadSprite<tk2dSprite>(CommanderPortrait, commander.LeaderPictureVictoryFull, commander.BundleID);

		// Every widget and total is reset before the else-if chain below chooses at most one
		// reward to show.
		RatingReward.gameObject.SetActive(false);
		EventPoints.gameObject.SetActive(false);
		PlatinumRatingReward.gameObject.SetActive(false);

		_progress = null;
		_startValue = 0;
		_endValue = 0;
		_isPlatinumBattle = false;

		if(rewardData != null)
		{
			// Nonzero arena points, positive or negative, take precedence over every other reward.
			if(rewardData.ArenaPoints != 0)
			{							
				RatingReward.gameObject.SetActive(true);
				RatingReward.init(rewardData.ArenaPoints, Managers.Arena.PlayerPvPData);
			}
			else if(rewardData.ArenaRating > 0)
			{
				PlatinumRatingReward.gameObject.SetActive(true);
				PlatinumRatingReward.Find("Text").GetComponent<TextMeshPro>().text = "+" + rewardData.ArenaRating;
			
				// With 1025 points after a +25 rating gain, start is 1000 and end is 1025.
				_startValue = Managers.Arena.PlayerPvPData.Points - rewardData.ArenaRating;
				_endValue = Managers.Arena.PlayerPvPData.Points;
			
				_isPlatinumBattle = true;
			}
			else if(rewardData.EventPoints != null && rewardData.EventPoints.Number > 0 && !Managers.Events.IsBrawlEvent(rewardData.EventPoints.ID))
			{
				// Brawl events are excluded by the condition above and show nothing.
				EventPoints.gameObject.SetActive(true);

				ServiceEventData eventData = Managers.Events.GetEvent(rewardData.EventPoints.ID);

				// Plain challenge events show a level gain and record no totals. Guild, PvP and
				// burger boss challenges, and all other events, show the points along with their
				// before and after totals.
				if(Managers.Events.IsChallengeEvent(rewardData.EventPoints.ID) && 
				   !Managers.Events.IsGuildChallengeEvent(rewardData.EventPoints.ID) && 
				   !Managers.Events.IsPvPChallengeEvent(rewardData.EventPoints.ID) &&
				   !Managers.Events.IsBurgerBossChallengeEvent(rewardData.EventPoints.ID))
				{
					EventPoints.Find("Text").GetComponent<TextMeshPro>().text = LocalizationUtil.LocalizeUI("Level") + "+" + rewardData.EventPoints.Number;
				}
				else
				{
					EventPoints.Find("Text").GetComponent<TextMeshPro>().text = "+" + rewardData.EventPoints.Number;
					_startValue = eventData.Points - rewardData.EventPoints.Number;
					_endValue = eventData.Points;
				}

				EventPoints.Find("Asset").GetComponent<AssetPrefab>().LoadAsset(eventData.PointsRewardAsset);
			}
			else if(rewardData.GuildWarPoints > 0)
			{
				ServiceEventData guildWarEvent = Managers.GuildWar.CurrentGuildWar;

				EventPoints.gameObject.SetActive(true);
				EventPoints.Find("Text").GetComponent<TextMeshPro>().text = "+" + rewardData.GuildWarPoints;
				EventPoints.Find("Asset").GetComponent<AssetPrefab>().LoadAsset(guildWarEvent.PointsRewardAsset);

				// Derived the same way, from the current guild war's total.
				_startValue = guildWarEvent.Points - rewardData.GuildWarPoints;
				_endValue = guildWarEvent.Points;
			}
		}

		for(int i = 0; i < IPFanfare.Length; i++)
		{
			if(IPFanfare[i] == null)
				continue;

			// Only the fanfare whose index equals the commander's Type is active; null slots are
			// skipped.
			IPFanfare[i].SetActive(i == commander.Type);
		}
			
		// These listeners are removed in OnDestroy.
		Messenger.AddListener("TUTORIAL_ACTIVATED", StartTutorial);
		Messenger.AddListener("TUTORIAL_DEACTIVATED", EndTutorial);
		Messenger<TutorialAction>.AddListener("TUTORIAL_ACTION", OnTutorialAction);

		return this;
	}

	void OnDestroy()
	{
		Messenger.RemoveListener("TUTORIAL_ACTIVATED", StartTutorial);
		Messenger.RemoveListener("TUTORIAL_DEACTIVATED", EndTutorial);
		Messenger<TutorialAction>.RemoveListener("TUTORIAL_ACTION", OnTutorialAction);
	}

	void StartTutorial()
	{
		IsTouchEnabled = false;
	}

	void EndTutorial()
	{
		// Ending a tutorial restores touch, shows the continue button and closes the popup.
		IsTouchEnabled = true;
		ContinueButton.SetActive(true);

		Hide();
	}

	void OnTutorialAction(TutorialAction action)
	{
		switch(action.Name)
		{
			case "tapVictory":
				Hide();
				break;
		}
	}

	public override void OnAfterShow()
	{
		base.OnAfterShow();
		// Stays hidden until ShowRoutine finds that no tutorial is running.
		ContinueButton.SetActive(false);

		StartCoroutine(ShowRoutine());
	}

	public IEnumerator ShowRoutine()
	{
		yield return new WaitForSeconds(0.5f);

		// The rating widget animates on its own; the progress path runs only when a progress bar
		// has been set.
		if (RatingReward.gameObject.activeSelf)
		{
			StartCoroutine(RatingReward.AnimateRoutine());
		}
		else if( _progress != null )
		{			
			// Pops the label to 1.2 times its size, sets the range from start to end, shrinks the
			// label back, then animates the value to the end total.
			Go.addTween( new GoTween( _progress.progressText.transform, 0.2f, new GoTweenConfig().scale(1.2f).setEaseType( GoEaseType.CircOut ) ) );
			yield return new WaitForSeconds( 0.2f );							
														
			_progress.enabled = true;
			_progress.MinValue = _startValue;
			_progress.MaxValue = _endValue;
			_progress.Value = _startValue;
										
			Go.addTween( new GoTween( _progress.progressText.transform, 0.1f, new GoTweenConfig().scale(1f).setEaseType( GoEaseType.CircIn ) ) );
			yield return new WaitForSeconds( 0.1f );							
			
			StartCoroutine( _progress.ValueTo( _endValue, 1f, 0.1f ) );
		}

		// After a platinum win, and only until tutorial 103 is complete, the tutorial receives its
		// event 1.5 s later.
		if(!Managers.Tutorial.IsTutorialComplete(PVP_TUTORIAL_4_ID) && _isPlatinumBattle)
		{
			yield return new WaitForSeconds(1.5f);
			Managers.Tutorial.EventTriggered("platinumBattleWon");
		}

		// While a tutorial is active the popup stays open; EndTutorial or the "tapVictory" action
		// closes it.
		if (!Managers.Tutorial.IsActive)
		{
			ContinueButton.SetActive(true);

			yield return new WaitForSeconds(2f);
			Hide();
		}
	}

	public override void OnHide()
	{
		// Stops ShowRoutine and the coroutines it started on this popup, including the rating
		// animation, so the two-second auto-hide cannot fire after hiding.
		StopAllCoroutines();
		base.OnHide();
	}
}
