/*
 * Shows a leader's ongoing training: the current and next training bonus, a live countdown to the
 * task's end, the cost to finish now, and an ad-based speed-up button. Init fills the slot and
 * bonuses and seeds a local countdown from the task's end time. Update ticks that countdown down
 * each frame and calls Refresh whenever a whole second passes. Refresh resyncs the countdown with
 * game time, updates the buttons and cost texts, and hides the popup once time runs out. The
 * pop-in and pop-out animations fly the leader between this popup and the optional source slot's
 * island, while the details panel slides in from x 8 and back out to it.
 */
using UnityEngine;
using LanviMex.Data;
using TMPro;
using static DorvaDex.AbstractManagers;
using System;
using LanviMex.Utils;

public class LeaderTrainingProgressPopup : Popup
{
	public HeroSquadSlot Hero;
	public GameObject Details;
	public TextMeshPro TimeText;
	public HeroSquadBonus CurrentBonus;
	public HeroSquadBonus NextBonus;
	public GameObject FinishNowButton;
	public TextMeshPro[] CostTexts;
	public Transform[] CostIcons;
	public GameObject SpeedUpButton;
	/// <summary>
	/// Set by Refresh: 0 while the tutorial is active, otherwise the store's price for the
	/// remaining seconds; the same value is written to every CostTexts entry.
	/// </summary>
	public int FinishNowCost { get; private set; }
	
	/// <summary>
	/// Callback stored by setOnFinishNow; OnFinishNow passes it the held task's index.
	/// </summary>
	private Action<int> _onFinishNow;
	/// <summary>
	/// Local countdown in seconds, clamped at 0 whenever it is read from the task; Update subtracts
	/// frame time from it between resyncs in Refresh.
	/// </summary>
	private float _trainingTimeRemaining;

	private ServiceUserTaskData _task;

	/// <summary>
	/// Optional slot the leader flies from and back to; when null, the animations use the world
	/// origin at half scale instead.
	/// </summary>
	private HeroSquadSlot _sourceHero;
	
	public LeaderTrainingProgressPopup Init(ServiceDeckCommanderData commanderData, ServiceUserTaskData task, HeroSquadSlot SourceHero = null)
	{
		base.Init();
		_sourceHero = SourceHero;
		// The island value comes from the source slot's leader, or is 0 when there is no source.
		Hero.Init(commanderData, _sourceHero == null ? 0 : _sourceHero.Leader.island);
		Hero.InTraining = true;

		//Correction the height of Hero slot.
		float newYPosition = (Hero.SquadBonus.NumBonuses > 2)? 0.95f:0.5f;
		// Squads with more than two bonuses sit higher, at y 0.95 instead of 0.5, while x and z
		// keep their current values.
		Hero.transform.localPosition = new Vector3(Hero.transform.localPosition.x, newYPosition, Hero.transform.localPosition.z);

		ServiceHeroTrainingData boostDefinitions = Managers.HeroTraining.GetBoostLevels(commanderData.CardID);
		CurrentBonus.Init(commanderData, boostDefinitions, commanderData.TrainingLevel, false);
		// The current bonus shows the present training level and the next bonus shows the level
		// one above it.
		NextBonus.Init(commanderData, boostDefinitions, commanderData.TrainingLevel + 1, true);

		_task = task;

		// Seeds the countdown; for a task that has already ended, Mathf.Max keeps it at 0, so
		// Update never calls Refresh.
		_trainingTimeRemaining = Mathf.Max((float)(_task.EndTime - GameTime.seconds), 0f);

		PopAnimation = TPopAnimation.Custom;
		ShowSound = "UI/cardbabies_swipe";
		HideSound = "UI/cardbabies_swipe";

		Hero.Leader.transform.localPosition = Vector3.zero;
		Hero.Leader.transform.localScale = Vector3.one;
		// Details begin at x 8, the position that PopInAnimation slides them in from and
		// PopOutAnimation returns them to.
		Details.transform.localPosition = new Vector3(8, 0, 0);
		Details.transform.localScale = Vector3.one;
		transform.localScale = Vector3.one;

		// Without a source slot the leader stays hidden until PopInAnimation activates it.
		Hero.Leader.gameObject.SetActive(_sourceHero != null);

		return this;
	}

	/// <summary>
	/// Only stores the slot and does not run Hero.Init again, so it changes where the animations
	/// fly the leader, not the island chosen in Init.
	/// </summary>
	public void SetSourceHero(HeroSquadSlot SourceHero)
	{
		_sourceHero = SourceHero;
	}

	public override AbstractGoTween PopInAnimation()
	{
		StartCoroutine(Hero.Leader.ShowExpression(LeaderIsland.Expression.victory, 1.0f));

		GoTweenFlow sequence = new GoTweenFlow();
		sequence.autoRemoveOnComplete = true;

		Hero.TrainingLevel.gameObject.SetActive(false);
		Hero.SquadBonus.gameObject.SetActive(false);

		// Stopping earlier tweens on the leader keeps a still-running pop-out from fighting the
		// new flight.
		Go.killAllTweensWithTarget(Hero.Leader.transform);

		LeaderIsland leader = _sourceHero != null ? _sourceHero.Leader : null;
		if(leader != null)
		{
			// The source island is hidden and this popup's leader is placed over it, keeping its
			// own parent's z. Dividing the island's world scale by the parent's local scale on
			// each axis makes it start at the same apparent size, e.g. an island world scale of
			// 0.6 under a parent scaled 2 gives a local scale of 0.3.
			leader.gameObject.SetActive(false);
			Hero.Leader.transform.position = new Vector3(leader.transform.position.x, leader.transform.position.y, Hero.Leader.transform.parent.position.z);
			Hero.Leader.transform.localScale = new Vector3(leader.transform.lossyScale.x / Hero.Leader.transform.parent.localScale.x, leader.transform.lossyScale.y / Hero.Leader.transform.parent.localScale.y, leader.transform.lossyScale.z / Hero.Leader.transform.parent.localScale.z);
		}
		else
		{
			Hero.Leader.transform.position = Vector3.zero;
			Hero.Leader.transform.localScale = Vector3.one * 0.5f;
		}

		Hero.Leader.gameObject.SetActive(true);

		GoTweenChain heroIn = new GoTweenChain();
		heroIn.autoRemoveOnComplete = true;
		// Both steps target local position zero, so the leader travels from the island to its
		// slot, overshooting to scale 1.1 over 0.15 s and then settling at 1 in 0.1 s.
		heroIn.append(new GoTween(Hero.Leader.transform, 0.15f, new GoTweenConfig().scale(new Vector3(1.1f, 1.1f, 1.1f), false).localPosition(Vector3.zero, false).setEaseType(GoEaseType.BackOut)));
		heroIn.append(new GoTween(Hero.Leader.transform, 0.1f, new GoTweenConfig().scale(new Vector3(1, 1, 1), false).localPosition(Vector3.zero, false).setEaseType(GoEaseType.SineOut)));

		// Both chains are inserted at time 0 of the flow, so the leader and the details panel
		// animate together.
		sequence.insert(0, heroIn);

		// The level and bonus labels, hidden during the flight, reappear only after the leader
		// lands.
		heroIn.setOnCompleteHandler((a) =>
			{
				Hero.TrainingLevel.gameObject.SetActive(true);
				Hero.SquadBonus.gameObject.SetActive(true);
			});

		Go.killAllTweensWithTarget(Details.transform);

		GoTweenChain detailsIn = new GoTweenChain();
		detailsIn.autoRemoveOnComplete = true;
		// Details slide from x 8 past their rest position to -1, then back to 0.
		detailsIn.append(new GoTween(Details.transform, 0.15f, new GoTweenConfig().localPosition(new Vector3(-1, 0, 0), false).setEaseType(GoEaseType.BackOut)));
		detailsIn.append(new GoTween(Details.transform, 0.1f, new GoTweenConfig().localPosition(Vector3.zero, false).setEaseType(GoEaseType.SineOut)));

		sequence.insert(0, detailsIn);

		return sequence;
	}

	public override AbstractGoTween PopOutAnimation()
	{
		GoTweenFlow sequence = new GoTweenFlow();
		sequence.autoRemoveOnComplete = true;

		Hero.TrainingLevel.gameObject.SetActive(false);
		Hero.SquadBonus.gameObject.SetActive(false);

		Go.killAllTweensWithTarget(Hero.Leader.transform);

		GoTweenChain heroOut = new GoTweenChain();
		heroOut.autoRemoveOnComplete = true;

		// The flight target is captured now, before tweening: either the island's world position
		// with this parent's z and its scale converted to local, or, with no source, the world
		// origin at half scale.
		LeaderIsland sourceIsland = _sourceHero != null ? _sourceHero.Leader : null;
		bool islandSource = sourceIsland != null && sourceIsland.transform != null;
		Vector3 islandPos = islandSource ? new Vector3(sourceIsland.transform.position.x, sourceIsland.transform.position.y, Hero.Leader.transform.parent.position.z) : Vector3.zero;
		Vector3 islandScale = islandSource ? new Vector3(sourceIsland.transform.lossyScale.x / Hero.Leader.transform.parent.localScale.x, sourceIsland.transform.lossyScale.y / Hero.Leader.transform.parent.localScale.y, sourceIsland.transform.lossyScale.z / Hero.Leader.transform.parent.localScale.z) : Vector3.one * 0.5f;

		// On completion the source island is shown again and this popup's leader is hidden, so
		// only one copy is visible.
		heroOut.setOnCompleteHandler((a) =>
			{
				if (sourceIsland != null)
				{
					sourceIsland.gameObject.SetActive(true);
				}
				Hero.Leader.gameObject.SetActive(false);
			});

		heroOut.append(new GoTween(Hero.Leader.transform, 0.1f, new GoTweenConfig().scale(new Vector3(1.1f, 1.1f, 1.1f), false).setEaseType(GoEaseType.SineOut)));
		heroOut.append(new GoTween(Hero.Leader.transform, 0.15f, new GoTweenConfig().scale(islandScale, false).position(islandPos, false).setEaseType(GoEaseType.BackIn)));
			
		sequence.insert(0, heroOut);

		Go.killAllTweensWithTarget(Details.transform);

		GoTweenChain detailsOut = new GoTweenChain();
		detailsOut.autoRemoveOnComplete = true;
		detailsOut.append(new GoTween(Details.transform, 0.1f, new GoTweenConfig().localPosition(new Vector3(-1, 0, 0), false).setEaseType(GoEaseType.SineOut)));
		// Details return to x 8, the position Init starts them from.
		detailsOut.append(new GoTween(Details.transform, 0.15f, new GoTweenConfig().localPosition(new Vector3(8, 0, 0), false).setEaseType(GoEaseType.BackOut)));

		sequence.insert(0, detailsOut);

		return sequence;
	}

	void Update()
	{
		if(_trainingTimeRemaining > 0)
		{
			// Refreshes once each time the countdown crosses a whole second, e.g. 5.02 with a 0.03
			// s frame gives floor 4 < 5. Refresh reloads the remaining time from the task before
			// this frame's delta is subtracted.
			if(Mathf.Floor(_trainingTimeRemaining - Time.deltaTime) < Mathf.Floor(_trainingTimeRemaining))
			{
				Refresh();
			}

			_trainingTimeRemaining -= Time.deltaTime;
		}
	}
	
	public void Refresh()
	{
		if(_task == null)
		{
			return;
		}

		_trainingTimeRemaining = Mathf.Max((float)(_task.EndTime - GameTime.seconds), 0f);

		FinishNowButton.SetActive(_trainingTimeRemaining > 0);

		// Days count whole 86400-second periods of game time, and the speed-up ad is offered once
		// per such day based on the last successful speed-up time kept in PlayerPrefs. For
		// example, a stored 90000 and a current 170000 are both day 1, so the button hides.
		int lastSpeedupDay = new TimeSpan(0, 0, PlayerPrefs.GetInt("last_ad_speedup_training_time", 0)).Days;
		int currentDay = new TimeSpan(0, 0, (int)GameTime.seconds).Days;
		bool DailySpeedupCardAdCompleted = lastSpeedupDay == currentDay;

		SpeedUpButton.SetActive(_trainingTimeRemaining > 0 && Managers.Player.ConfigData.HeroTrainingAdSpeedUpEnabled && !DailySpeedupCardAdCompleted);
		
		// Because of the clamp above, exactly 0 means the end time has passed, which closes the
		// popup instead of updating the texts.
		if(_trainingTimeRemaining == 0)
		{
			Hide();
		}
		else
		{
			ScreenUtil.ShowCountdown(TimeText, (long)_trainingTimeRemaining, LocalizationUtil.LocalizeUI("Training Complete!", null), LocalizationUtil.LocalizeUI("Time Remaining:", null) + " ");

			FinishNowCost = Managers.Tutorial.IsActive ? 0 : Managers.Store.GetTrainingFinishNowCost(_trainingTimeRemaining);

			// update all of the texts
			foreach(TextMeshPro p in CostTexts)
			{
				p.text = FinishNowCost.ToString();
			}
			
			// Move the icons over for double digit amounts
			foreach(Transform t in CostIcons)
			{
				// Icons sit at x 1.31 for costs below 10 and at 1.15 from 10 upward, while y and z
				// are kept.
				t.localPosition = new Vector3(FinishNowCost < 10 ? 1.31f : 1.15f, t.localPosition.y, t.localPosition.z);
			}
		}
	}

	public void OnSpeedUp()
	{
		// Touch stays disabled from here until the server answers the speed-up or it turns out no
		// ad is available.
		IsTouchEnabled = false;
		if (Managers.Supersonic.rewardedVideoAvailability)
		{
			Managers.Audio.PauseMusic();
			Managers.Supersonic.StartRewardVideo("Training Popup", "trainingAd", (RecordAdBoostResponse response) =>
				{
					var loading = Managers.Popup.Loading(LocalizationUtil.LocalizeUI("Processing...", "Processing"));
					Managers.Audio.ResumeMusic();
					// After the ad finishes and music resumes, the server applies the speed-up to
					// this task's index.
					Managers.HeroTraining.SpeedUpHeroTrainingAd(_task.Index,(RecordAdBoostResponse response2) =>
						{
							loading.Hide();
							IsTouchEnabled = true;
							Messenger.Broadcast("HERO_TRAINING_UPDATED");
							long oldEndTime = _task.EndTime;
							var trainings = Managers.HeroTraining.GetCurrentTrainingTasks();
							// The first current training task replaces the held one so that
							// Refresh reads its new end time. The day is recorded only when that
							// end time actually changed, so a speed-up that had no effect leaves
							// the ad available.
							_task = trainings[0];
							if(oldEndTime != _task.EndTime)
							{
								PlayerPrefs.SetInt("last_ad_speedup_training_time", (int)GameTime.seconds);
							}
							Refresh();
						});
				});
		}
		else
		{
			IsTouchEnabled = true;
			Managers.Popup.Message(LocalizationUtil.getLocalizedString("Messages/No Video Ad Message", string.Empty), null, null, 4f, 0f, 600f, 208f);
		}
	}

	public void setOnFinishNow(Action<int> action)
	{
		_onFinishNow = action;
	}
	
	public void OnFinishNow()
	{
		// Does nothing unless setOnFinishNow was called; the callback decides what finishing
		// involves.
		if(_onFinishNow != null)
		{
			_onFinishNow(_task.Index);
		}
	}
}
