/*
 * Shows an event's title, points and rank, and claims its rewards. OnAction hides this popup,
 * shows a loading popup, and sends the cycling or standard claim request. When the reply arrives,
 * it either opens a RewardPopup whose hide fires the claimed callback, or fires that callback at
 * once.
 */
using System;
using TMPro;
using UnityEngine;

public class EventClaimRewardsPopup : Popup
{
	public TextMeshPro TitleText;
	public EventPointsDisplay PointsDisplay;
	public EventRankDisplay RankDisplay;

	/// <summary>
	/// Must be set through setOnClaimed before OnAction, because every reply path invokes it.
	/// </summary>
	private System.Action _OnClaimed;
	private ServiceEventData _event;

	public EventClaimRewardsPopup Init(int eventID, int cycleID = 0)
	{
		base.Init();

		_event = Managers.Events.GetEvent(eventID, cycleID);

		TitleText.text = _event.Name;
		PointsDisplay.initialize(_event);
		RankDisplay.initialize(_event);
		return this;
	}

	public void setOnClaimed(System.Action callback)
	{
		_OnClaimed = callback;
	}

	public void OnAction()
	{
		Hide();

		LoadingPopup loading = Managers.Popup.Loading(LanviMex.Utils.LocalizationUtil.getLocalizedString("UI Text/Processing", "Processing..."), null, null, false);
		// Cycling events are claimed by event ID and cycle ID; other events by event ID only.
		if(_event.IsCycling)
		{
			StartCoroutine(Managers.Events.ClaimCyclingEventRewards(_event.EventID, _event.CycleID, delegate(ClaimEventRewardsResponse response)
				{
					loading.Hide();

					// A reward popup opens only when the claim succeeded and returned rewards;
					// otherwise the callback runs at once.
					if(response.Response.Result && response.rewards != null)
					{
						RewardPopup rewardPopup = Managers.Popup.Load<RewardPopup>(null).Init(response.rewards, null, true, "UI/cardbabies_crate_open", LanviMex.Utils.LocalizationUtil.LocalizeUI("Event Rewards", null), true, true);
						rewardPopup.setOnHide(delegate(Popup a)
						{
							_OnClaimed();
						});
						rewardPopup.Show();
					}
					else
					{
						_OnClaimed();
					}

				}));
		}
		else
		{
			StartCoroutine(Managers.Events.ClaimEventRewards(_event.EventID, delegate(ClaimEventRewardsResponse response)
				{
					loading.Hide();

					// Same handling as the cycling branch.
					if(response.Response.Result && response.rewards != null)
					{
						RewardPopup rewardPopup = Managers.Popup.Load<RewardPopup>(null).Init(response.rewards, null, true, "UI/cardbabies_crate_open", LanviMex.Utils.LocalizationUtil.LocalizeUI("Event Rewards", null), true, true);
						rewardPopup.setOnHide(delegate(Popup a)
						{
							_OnClaimed();
						});
						rewardPopup.Show();
					}
					else
					{
						_OnClaimed();
					}
				}));
		}
	}
}
