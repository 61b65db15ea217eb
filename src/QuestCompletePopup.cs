/*
 * Shows a quest-completion popup that, once its pop-in ends, asks the achievement manager to
 * complete the quest and then either closes at once (auto-complete) or plays a reward crate until
 * the popup is closed. The server response decides which rewards go to a follow-up reward popup.
 * That popup is wired in through before-hide and hide callbacks. On each of the three paths the
 * setOnAfterRewards callback runs once the relevant popup hides. Init must run before showing,
 * because OnAfterShow reads the quest data it stores.
 */
using System;
using System.Collections;
using UnityEngine;
using Spine.Unity;
using LanviMex.Data;
using LanviMex.Utils;

public class QuestCompletePopup : Popup
{
	#region Public Variables
	public QuestView Quest;
	public Transform Contents;
	public GameObject Loading;
	public SkeletonAnimation RewardBox;
	#endregion
	
	#region Private Variables
	/// <summary>
	/// Stored by Init and read by OnAfterShow and the completion callback.
	/// </summary>
	private ServiceAchievementData questData;
	/// <summary>
	/// Optional; every call site checks it for null before invoking it.
	/// </summary>
	private Action<QuestCompletePopup> _onAfterRewards;
	/// <summary>
	/// Loop flag for SpawnRewardBox. Only ShowRewards sets it, which ends the crate loop after its
	/// current pass.
	/// </summary>
	private bool _hasClickedBox = false;
	private bool _autoComplete = false;
	#endregion
	
	#region Init
	public QuestCompletePopup Init(ServiceAchievementData questData, bool autoComplete = false)
	{
		base.Init();
		
		PopAnimation = TPopAnimation.Custom;
		
		ShowSound = "UI/cardbabies_quest_complete";
		HideSound = string.Empty;
		
		// The spinner and the crate stay hidden until the server call starts and returns.
		Loading.SetActive(false);
		RewardBox.gameObject.SetActive(false);
		
		Quest.initialize(questData, true);
		this.questData = questData;
		
		this._autoComplete = autoComplete;
		
		return this;
	}
	#endregion
	
	#region Popup Overrides
	public override AbstractGoTween PopOutAnimation()
	{
		GoTweenChain chain = new GoTweenChain();
		// Scales Contents, not the root transform, up to 1.1 over 0.075 s and then down to 0.5
		// over 0.1 s, so closing takes 0.175 s.
		GoTween tweenIn = new GoTween(Contents, 0.075f, new GoTweenConfig().scale(new Vector3 (1.1f, 1.1f, 1.1f)).setEaseType (GoEaseType.QuadOut));
		GoTween tweenOut = new GoTween(Contents, 0.1f, new GoTweenConfig().scale(new Vector3(0.5f, 0.5f, 0.5f)).setEaseType(GoEaseType.QuadIn));
		chain.append(tweenIn).append(tweenOut);
		return chain;
	}
	
	public override AbstractGoTween PopInAnimation()
	{
		// Starts at half scale so the chain grows 0.5 to 1.1 and settles at 1.0, 0.175 s in all.
		transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
		GoTween tweenIn = new GoTween(transform, 0.1f, new GoTweenConfig().scale(new Vector3(1.1f, 1.1f, 1.1f)).setEaseType(GoEaseType.QuadIn));
		GoTween settle = new GoTween(transform, 0.075f, new GoTweenConfig().scale(new Vector3(1f, 1f, 1f)).setEaseType(GoEaseType.QuadOut));
		GoTweenChain chain = new GoTweenChain();
		chain.append(tweenIn).append(settle);
		return chain;
	}
	
	public override void OnAfterShow ()
	{
		base.OnAfterShow ();
		// Input stays off while the completion request is pending; OnCompleteAchievement turns it
		// back on.
		IsTouchEnabled = false;
		
		Loading.SetActive(true);
		
		Managers.Achievement.CompleteAchievement(questData.AchievementID, OnCompleteAchievement);
	}
	
	private void OnCompleteAchievement(CompleteAchievementResponse response)
	{
		IsTouchEnabled = true;
		
		// Marks the quest completed locally whether or not the server reported success.
		Managers.Achievement.MarkAchievementCompleted(questData.AchievementID);
		Loading.SetActive(false);
		
		// Auto-complete skips the crate and rewards. On hide it broadcasts the update, pushes
		// progress for the next quest, then runs the after-rewards callback.
		if (_autoComplete)
		{
			setOnHide(delegate(Popup a) { 
				Messenger.Broadcast("ACHIEVEMENTS_UPDATED");
				
				int next = Managers.Achievement.GetNextAchievementID();
				if (next > 0) // Ensure there is a next quest to check
					Messenger<int>.Broadcast("ACHIEVEMENT_PROGRESS_UPDATED", next);
				
				if (_onAfterRewards != null)
					_onAfterRewards(this); 
			});
			
			Hide();
			return;
		}
		
		// The crate starts on both the success and the failure paths.
		StartCoroutine(SpawnRewardBox());
		
		// On failure only the after-rewards callback is wired, and CanClose is left unchanged.
		if (!response.Response.Result)
		{
			setOnBeforeHide(delegate(Popup x) { 
				if (_onAfterRewards != null)
					_onAfterRewards(this); 
			});
		
			return;
		}
		
		// Get the rewards
		ServiceRewardData reward = questData.Reward; 
		
		// Server-sent rewards win. Otherwise the quest's own reward data is used, with each new
		// card appended as a level-1 card unit.
		if (response.Rewards != null)
		{
			reward = response.Rewards;
		}
		else // We need to support the rewards that are outside the rewards node (plus add the new cards)
		{
			foreach (ServiceCardData card in response.NewCards)
			{
				ServiceRewardUnitData rewardUnit = new ServiceRewardUnitData(); 
				rewardUnit.ID = card.CardID;
				rewardUnit.Level = 1;
				reward.Cards.Add(rewardUnit);
			}
		}
		
		// Rewards are shown only once this popup begins hiding.
		setOnBeforeHide(delegate(Popup x) { ShowRewards(reward); });
		CanClose = true;
		
		Debug.Log(response.Response.Result ? "Quest Complete Success:" + questData.Name : "Quest Complete Fail:" + questData.Name);
	}
	
	private IEnumerator SpawnRewardBox()
	{
		RewardBox.gameObject.SetActive(true);
		// Waits for the spawn animation on track 0 to finish before looping.
		yield return StartCoroutine(LanviMex.Utils.ScreenUtil.Play(RewardBox, "Crate_V2_Spawn", 0));
		
		// Each pass sets the loop animation, then waits 0.35 s, plays a sound, waits 1.5 s, plays
		// the sound again and waits 2.2 s, so 4.05 s per pass. The flag is checked only between
		// passes.
		while (!_hasClickedBox)
		{
			RewardBox.state.SetAnimation(0, "Crate_V2_Loop", false);
			yield return new WaitForSeconds(0.35f);
			
			Managers.Audio.PlaySound("UI/cardbabies_crate_open_intro");
			yield return new WaitForSeconds(1.5f);
			
			Managers.Audio.PlaySound("UI/cardbabies_crate_open_intro");
			yield return new WaitForSeconds(2.2f);
		}
	}
	
	private void ShowRewards(ServiceRewardData reward)
	{
		// Ends the crate loop in SpawnRewardBox.
		_hasClickedBox = true;
		
		// The reward popup is queued next, and its hide handler repeats the broadcasts used by the
		// auto-complete path.
		RewardPopup nextPopup = Managers.Popup.Load<RewardPopup>().Init(reward, null, false, "UI/cardbabies_crate_open", LocalizationUtil.LocalizeUI("Quest Rewards"));
		nextPopup.setOnHide(delegate(Popup a) { 
			Messenger.Broadcast("ACHIEVEMENTS_UPDATED");
			
			int next = Managers.Achievement.GetNextAchievementID();
			if (next > 0) // Ensure there is a next quest to check
				Messenger<int>.Broadcast("ACHIEVEMENT_PROGRESS_UPDATED", next);
			
			if (_onAfterRewards != null)
				_onAfterRewards(this); 
		});
		nextPopup.ShowNext();
	}
	#endregion
	
	#region Public Methods
	/// <summary>
	/// Replaces any earlier callback; only one is held.
	/// </summary>
	public void setOnAfterRewards(Action<QuestCompletePopup> action)
	{
		this._onAfterRewards = action;
	}
	#endregion
}
