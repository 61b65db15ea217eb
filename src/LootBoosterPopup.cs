/*
 * Shows the loot boost offer and its remaining time, refreshing once a second while shown and
 * whenever player data is updated. The shop button appears once no boost is running.
 */
using UnityEngine;
using System.Collections;
using System;
using TMPro;

public class LootBoosterPopup : Popup 
{
	public BoostReward BoostTier;
	public TextMeshPro TimerText;
	public GameObject Content;
	public GameObject Loading;
	public GameObject GoToShopButton;

	private float boostTimeRemaining;

	private string _trackingContext;

	private void Awake()
	{
		Messenger.AddListener("PLAYER_DATA_UPDATED", refreshDisplay);
	}

	void OnDestroy()
	{
		Messenger.RemoveListener("PLAYER_DATA_UPDATED", refreshDisplay);
	}

	public override void OnShow()
	{
		Loading.SetActive(false);
		Content.SetActive(true);

		refreshDisplay();

		StopCoroutine(TimerLoop());
		StartCoroutine(TimerLoop());
	}

	public LootBoosterPopup Init(string trackingContext)
	{
		base.Init();
		
		_trackingContext = trackingContext;
		
		if(Managers.Player.ConfigData.BoostRewards.Count > 0)
		{
			// The last configured boost reward is the one displayed; with none configured,
			// BoostTier is left as it was.
			int currentBoostTier = Managers.Player.ConfigData.BoostRewards.Count - 1;
			
			BoostTier.gameObject.SetActive(true);
			BoostTier.Init(Managers.Player.ConfigData.BoostRewards[currentBoostTier], false, true, false);
		}
		
		return this;
	}
	
	public void ShowAdVideo()
	{
		// Tab 0 holds the featured items, where the loot boosters are sold.
		Managers.Popup.Shop(0, "loot_booster", _trackingContext).Show();
	}

	IEnumerator TimerLoop()
	{
		while(true)
		{
			refreshDisplay();

			yield return new WaitForSeconds(1);
		}
	}

	void refreshDisplay()
	{
		// Remaining time is the end time minus game time, clamped at 0, and forced to 0 when the
		// boost is inactive.
		boostTimeRemaining = Mathf.Max((float)(Managers.Player.UserData.LootBoostEndTime - DorvaDex.AbstractManagers.GameTime.seconds), 0f);

		if(!Managers.Player.UserData.LootBoostActive)
		{
			boostTimeRemaining = 0;
		}

		showTimeRemaining();
		BoostTier.RefreshDisplay();

		GoToShopButton.SetActive(boostTimeRemaining <= 0 || !Managers.Player.UserData.LootBoostActive);
	}

	void showTimeRemaining()
	{
		TimeSpan ts = TimeSpan.FromSeconds(boostTimeRemaining);
		
		TimerText.text = string.Format("{0:D2}:{1:D2}:{2:D2}", ts.Hours, ts.Minutes, ts.Seconds);

		// White from 4 hours up, yellow from 1 to under 4, and red under 1; e.g. 2:30:00 shows
		// yellow.
		TimerText.color = ts.Hours < 4 ? ts.Hours < 1 ? Color.red : Color.yellow : Color.white;
	}
}
