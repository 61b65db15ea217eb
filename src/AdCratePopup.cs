/*
 * Offers an ad-locked crate and claims it after the player either watches a rewarded video or,
 * with the loot boost active, opens it directly. Init shows the item and labels every button
 * "Open" when the loot boost is active and "Watch!" otherwise. ShowAdVideo sets a flag and hides
 * the popup, and OnHide then runs the claim flow only when that flag is set. WaitForRewards lets a
 * caller's coroutine wait until the popup is hidden and a claim callback has cleared the flag.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using LanviMex.Utils;

public class AdCratePopup : Popup {

	public ItemView ItemView;
	public TextMeshPro[] ButtonTexts;

	private bool _showingAdRewards;

    public AdCratePopup Init(ServiceItemData item)
    {
		base.Init ();
		ItemView.initialize (item);
		foreach (var buttonText in ButtonTexts) {
			if (Managers.Player.UserData.LootBoostActive) {
				buttonText.text = LocalizationUtil.LocalizeUI ("Open");
			}
			else {
				buttonText.text = LocalizationUtil.LocalizeUI ("Watch!");
			}
		}			
		return this;
	}

	public override void OnShow() {
		base.OnShow ();

		// The availability check starts on show; OnHide later reads rewardedVideoAvailability to
		// pick its branch.
		Managers.Supersonic.CheckRewardedVideo ();
	}

	public IEnumerator WaitForRewards() {
		while (State != TState.Hidden || _showingAdRewards) {
			yield return null;
		}
	}

	private void ShowAdVideo() {
		// The flag must be set before Hide, because OnHide returns at once without it; closing the
		// popup any other way claims nothing.
		_showingAdRewards = true;
		Hide ();
	}

	public override void OnHide ()
    {
		base.OnHide ();

		// A plain close leaves the flag false, so WaitForRewards ends as soon as the state is
		// Hidden.
		if (!_showingAdRewards) {
			return;
		}

		// With the loot boost active, the item is claimed straight away without a video.
		if (Managers.Player.UserData.LootBoostActive) {
			LoadingPopup loading = Managers.Popup.Loading (LocalizationUtil.LocalizeUI("Processing...", "Processing"), null, null, false);
			Managers.Items.UseAdLockedItem (ItemView.model.ItemID, (a) => {
				loading.Hide ();
			}, (a) => {
				_showingAdRewards = false;
			});
		}
		else if (Managers.Supersonic.rewardedVideoAvailability) {
			Managers.Audio.PauseMusic ();
			// The claim waits until the video callback fires and the player dismisses the thanks
			// message.
			Managers.Supersonic.StartRewardVideo ("Ad Crate Popup", "AdRewardCrate", delegate(RecordAdBoostResponse obj) {
				Managers.Audio.ResumeMusic ();

				Managers.Popup.Message (LocalizationUtil.LocalizeMessage("Thanks for watching! Please wait a moment to claim your rewards!", "Ad Crate Claim Reward Message"), null, a => {
					LoadingPopup loading = Managers.Popup.Loading (LocalizationUtil.LocalizeUI("Processing...", "Processing"), null, null, false);
					Managers.Items.UseAdLockedItem (ItemView.model.ItemID, (b) => {
						loading.Hide ();
					}, (c) => {
						_showingAdRewards = false;
					});
				}, 0f);
			});
		}
		else {
			// The flag is cleared here because no claim follows, so a waiting WaitForRewards can
			// finish.
			_showingAdRewards = false;
			Managers.Popup.Message (LocalizationUtil.getLocalizedString ("Messages/No Video Ad Message", string.Empty));
		}
	}
}
