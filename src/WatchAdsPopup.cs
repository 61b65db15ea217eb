/*
 * Popup for watching rewarded video ads in exchange for boosts. Init sets up one reward tier per
 * configured boost, plus the daily gem text. OnShow shows a loading state until the player's boost
 * level arrives, then refreshes and starts a loop that recounts the remaining boost time every
 * second. ShowAdVideo turns VIP members away, plays a video and shows its rewards, or reports that
 * no video is available. A player-data message refreshes the display at any time.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using LanviMex.Utils;

public class WatchAdsPopup : Popup
{
	public Transform				MainPanel;
	public BoostReward[]			BoostTiers;
	public GameObject				TimerFrame;
	public TextMeshPro				TimerText;
	public GameObject				Content;
	public GameObject				Loading;
	public TextMeshPro				DescriptionText;

	private float					boostTimeRemaining;
	private string					_trackingContext;

	void Awake()
	{
		Messenger.AddListener("PLAYER_DATA_UPDATED", refreshDisplay);
	}

	void OnDestroy()
	{
		Messenger.RemoveListener("PLAYER_DATA_UPDATED", refreshDisplay);
	}

	override public void OnShow()
	{
		Loading.SetActive(true);
		Content.SetActive(false);

		Managers.Supersonic.CheckRewardedVideo();

		// The content appears only inside this callback, so the tiers are never shown before the
		// boost level has loaded.
		Managers.Player.GetBoostLevel( delegate(GetBoostLevelResponse a)
		{
			Loading.SetActive(false);
			Content.SetActive(true);

			refreshDisplay();
			StopCoroutine(TimerLoop());
			StartCoroutine(TimerLoop());
		} );
	}

	public WatchAdsPopup Init( string trackingContext )
	{
		base.Init();

		_trackingContext = trackingContext;

		for( int i = 0; i < BoostTiers.Length; ++i )
		{
			// A slot is shown only if the config has a reward at its index; with 3 slots and 2
			// rewards, slot 2 is hidden.
			if( Managers.Player.ConfigData.BoostRewards.Count > i )
			{
				BoostTiers[i].gameObject.SetActive( true );
				// The arena energy bonus goes only to the last slot, so it appears only when the
				// config fills every slot.
				bool adArenaBonusForTier = ( (Managers.Player.ConfigData.AdArenaEnergyBonusEnabled) && (i == (BoostTiers.Length - 1)) );
				BoostTiers[i].Init( Managers.Player.ConfigData.BoostRewards[i], false, false, adArenaBonusForTier );
			}
			else
			{
				BoostTiers[i].gameObject.SetActive( false );
			}
		}
		DescriptionText.gameObject.SetActive( Managers.Player.ConfigData.DailyAdGemRewardEnabled );
		string localizedMessage = LocalizationUtil.LocalizeMessage( "Instantly get {x} gems for the first ad watched each day!", "First Ad Reward Message" );
		// The {x} token is replaced with the configured daily gem count, for example 5.
		localizedMessage = localizedMessage.Replace( "{x}", Managers.Player.ConfigData.DailyAdGemReward.ToString() );
		DescriptionText.text = localizedMessage;
		return this;
	}

	public void ShowAdVideo()
	{
		if (Managers.Items.HasVIPPass)
		{
			// Vip members should not be able to access this.
			Managers.Popup.Message(
				LocalizationUtil.LocalizeMessage("Ad Bonuses automatically earned by VIP members.", "VIP Ad Message")); 
		}
		else if( Managers.Supersonic.rewardedVideoAvailability )
		{
			// Music is paused for the video and resumed in the completion callback.
			Managers.Audio.PauseMusic();
			Managers.Supersonic.StartRewardVideo(_trackingContext, "rewardedboost", delegate(RecordAdBoostResponse response)
			{
				Managers.Audio.ResumeMusic();
				refreshDisplay();
				// The broadcast also reaches this popup's own listener, so refreshDisplay runs
				// again, and other listeners pick up the new data.
				Messenger.Broadcast("PLAYER_DATA_UPDATED");
				if( response.rewards != null )
				{
					RewardPopup popup = Managers.Popup.Load<RewardPopup>().Init(response.rewards, null, true, null, LocalizationUtil.LocalizeMessage("Thanks for watching!"), true, true);
					popup.Show();
				}
			} );
		}
		else
		{
			Managers.Popup.Message( LocalizationUtil.getLocalizedString("Messages/No Video Ad Message") ); 
		}
	}

	IEnumerator TimerLoop()
	{
		while(true)
		{
			refreshDisplay();
			yield return new WaitForSeconds(1f);
		}
	}

	void refreshDisplay()
	{
		// Takes the later of the two boost end times and is never below 0. A boost ending in 100 s
		// and a loot boost ending in 30 s give 100.
		boostTimeRemaining = Mathf.Max( Mathf.Max(Managers.Player.BoostEndTime - DorvaDex.AbstractManagers.GameTime.seconds, 0) , Managers.Player.UserData.LootBoostEndTime - DorvaDex.AbstractManagers.GameTime.seconds );

		// A countdown is kept only while the loot boost is active or the boost level is above 0.
		if (!Managers.Player.UserData.LootBoostActive && Managers.Player.BoostLevel <= 0)
		{
			// Don't show a countdown if it is not an active boost.
			boostTimeRemaining = 0;
		}

		showTimeRemaining();

		foreach( BoostReward br in BoostTiers )
		{
			br.RefreshDisplay();
		}
	}

	void showTimeRemaining()
	{
		TimerFrame.SetActive( boostTimeRemaining > 0 );
		// The time is rounded to whole seconds; the frame shows only while time remains.
		ScreenUtil.ShowCountdown( TimerText, Mathf.RoundToInt( boostTimeRemaining ), LocalizationUtil.LocalizeUI( "Bonus Time Expired" ), LocalizationUtil.LocalizeUI( "Bonus Time:" ) );
	}
}
