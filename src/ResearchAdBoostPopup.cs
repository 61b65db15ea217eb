/*
 * Offers a rewarded video that shortens research in one slot. Init turns the configured speed-up
 * seconds into localized hour, minute and second text, used in both the offer and the thank-you
 * message. ShowAdVideo hides the popup and plays the video from the hide callback. After the video
 * comes a thank-you message; its callback shows a loading popup and requests the rush for the
 * slot's index, then refreshes the slot when answered. If no video is available, a no-video
 * message is shown instead.
 */
using UnityEngine;
using System;
using LanviMex.Utils;

public class ResearchAdBoostPopup : Popup
{
	#region Public Variables
	public Animator WatchAdsIcon;
	public TMPro.TextMeshPro MessageText;
	#endregion
	
	#region Private Variables
	private ResearchSlot researchSlot;
	/// <summary>
	/// Built once in Init and reused in the thank-you message.
	/// </summary>
	private string timeText;
	#endregion
	
	#region Popup Overrides
	public override void OnShow ()
	{
		WatchAdsIcon.SetBool("glow", true);
	}
	#endregion
	
	#region Init
	public ResearchAdBoostPopup Init(ResearchSlot slot)
	{
		base.Init ();
		researchSlot = slot;
		
		timeText = string.Empty;
		TimeSpan time = TimeSpan.FromSeconds(Managers.Player.ConfigData.ResearchAdSpeedUpTime);
	
		// Days are folded into hours. For example, 5400 s gives 1 hour and 30 minutes, so "1 hour
		// 30 minutes". A space is added only when an earlier part exists, and zero seconds give
		// empty text.
		int hours = time.Days*24 + time.Hours;
		if (hours > 0)
		{
			string str = LocalizationUtil.LocalizeUI(hours == 1 ? "{0} hour" : "{0} hours");
			timeText += string.Format(str, hours);
		}
		if (time.Minutes > 0)
		{
			string str = LocalizationUtil.LocalizeUI(time.Minutes == 1 ? "{0} minute" : "{0} minutes");
			if (hours > 0) { timeText += " "; }
			timeText += string.Format(str, time.Minutes);
		}
		if (time.Seconds > 0)
		{
			string str = LocalizationUtil.LocalizeUI(time.Seconds == 1 ? "{0} second" : "{0} seconds");
			if (hours > 0 || time.Minutes > 0) { timeText += " "; }
			timeText += string.Format(str, time.Seconds);
		}	
		
		string message = LocalizationUtil.LocalizeMessage("Watch an ad to speed up this research by {x}!", "Research Ad Speed Up Message");
		message = message.Replace ("{x}", timeText);
		MessageText.text = message;
		
		return this;
	}
	#endregion
	
	#region Public Callbacks
	public void ShowAdVideo()
	{
		if (Managers.Supersonic.rewardedVideoAvailability)
		{
			setOnHide(delegate(Popup a) { 
				// Clears the handler first so it is not kept for a later hide of this popup.
				setOnHide(null);
				// Music stays paused during the video and resumes in the completion callback.
				Managers.Audio.PauseMusic();
				
				Managers.Supersonic.StartRewardVideo("Research Screen", "researchAd", delegate(RecordAdBoostResponse c) 
				{
					Managers.Audio.ResumeMusic();
					
					string rewardMessage = LocalizationUtil.LocalizeMessage("Thanks for watching! Your research has speeded up by {x}!", "Research Watched Ad Message");
					rewardMessage = rewardMessage.Replace("{x}", timeText);
					
					Managers.Popup.Message(rewardMessage, null, 
					                       delegate(Popup d) {
						
						                       LoadingPopup loading = Managers.Popup.Loading(LocalizationUtil.LocalizeUI("Processing...", "Processing"));
					                           // The rush is requested by slot index. The loading
					                           // popup closes when the response arrives, without
					                           // the response being inspected.
					                           Managers.Combo.AdRushResearch(researchSlot.Index, 
					                                            delegate(AdRushResearchResponse b) 
					                                            {
						loading.Hide();
						researchSlot.Refresh(); // Update the slot, will clear the ad button if no more speed ups
					});
					}, 0f);
				});
			});
			
			Hide();
		}
		else
		{
			string message = LocalizationUtil.getLocalizedString("Messages/No Video Ad Message", string.Empty);
			Managers.Popup.Message(message, null, null, 4f);
		}	
	}
	#endregion
}
