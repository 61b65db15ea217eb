/*
 * Drives a tabbed settings popup. Start wires each toggle and group to its handler once, and
 * OnShow copies the player's saved settings into the controls every time the popup opens. Each
 * handler writes the user's change back to Managers.Player, and also to the audio manager for
 * music and sound. Init picks which tabs exist and shows the current one, and ShowTab switches
 * among four panels by hiding them all first. Auto-play and battle speed stay locked during the
 * tutorial, and a language change restarts the game.
 */
using UnityEngine;
using LanviMex.Utils;

public class OptionsPopup : Popup
{
	public tk2dUIToggleButtonGroup BattleSpeedGroup;
	/// <summary>
	/// Indexed like BattleSpeedGroup's selection; the button for the chosen speed is disabled so it
	/// cannot be pressed again.
	/// </summary>
	public tk2dUIItem[] BattleSpeedButtons;
	public tk2dUIToggleButton ResearchNotif;
	public tk2dUIToggleButton EnergyNotif;
	public tk2dUIToggleButton RumbleNotif;
	public tk2dUIToggleButton MusicButton;
	public tk2dUIToggleButton SoundButton;
	public tk2dUIToggleButton AutoPlayButton;
	public TMPro.TextMeshPro VersionText;

	public GameObject DebugTab;
	/// <summary>
	/// Recomputed on every OnShow; gates both the auto-play toggle and the battle speed group.
	/// </summary>
	bool _unlockAutoPlay;
	public GameObject ResetAccountButton;
	public tk2dUIToggleButtonGroup Tabs;
	public tk2dUIToggleButtonGroup LanguageGroup;
	public tk2dUIItem[] LanguageButtons;
	public GameObject OptionsPanel;
	public GameObject CommunityPanel;
	public GameObject LanguagePanel;
	public GameObject DebugPanel;
	public GameObject GooglePlayPanel;
	public tk2dUIToggleButton GooglePlayButton;
	public TMPro.TextMeshPro GooglePlayText;
	public TMPro.TextMeshPro GooglePlayUserText;
	public tk2dUIToggleButton DebugTextureInfoButton;
	public GameObject NotificationSection;

	public TMPro.TextMeshPro PlayerIdText;

	/// <summary>
	/// Index in LanguageGroup of the last accepted language, restored when an unavailable language
	/// is picked.
	/// </summary>
	int lastLanguage;

	/// <summary>
	/// Handlers are subscribed here rather than in OnShow because Unity calls Start once per
	/// object, so reopening the popup does not subscribe them again.
	/// </summary>
	protected override void Start()
	{
		base.Start();

		MusicButton.OnToggle += OnMusicChange;
		SoundButton.OnToggle += OnSoundChange;
		AutoPlayButton.OnToggle += OnAutoPlayChange;
		BattleSpeedGroup.OnChange += OnBattleSpeedChange;
		ResearchNotif.OnToggle += OnResearchNotifToggle;
		EnergyNotif.OnToggle += OnEnergyNotifToggle;
		RumbleNotif.OnToggle += OnGuildWarMatchNotifToggle;
		GooglePlayButton.OnToggle += OnGooglePlayToggle;
		DebugTextureInfoButton.OnToggle += OnTextureInfoToggle;

		VersionText.text = "ver." + AppInfo.CLIENT_VERSION;
		PlayerIdText.text = LocalizationUtil.getLocalizedString ("UI Text/Player ID:", string.Empty) + " " + Managers.Player.UserData.UserID;
	}

	public override void OnShow()
	{
		// Saved settings are loaded into the controls before base.OnShow raises the show event.
		MusicButton.IsOn = Managers.Player.MusicSetting;
		SoundButton.IsOn = Managers.Player.SoundSetting;
		AutoPlayButton.IsOn = Managers.Player.AutoPilotSetting;
		// The stored speed is 1, 2 or 4; subtracting one and capping at 2 maps 1 to 0, 2 to 1 and
		// 4 to 2 (4 minus 1 is 3, capped to 2). This reverses the power of two used in
		// OnBattleSpeedChange.
		BattleSpeedGroup.SelectedIndex = Mathf.Min(Managers.Player.CombatSpeedSetting - 1, 2);
		BattleSpeedButtons[BattleSpeedGroup.SelectedIndex].enabled = false;
		ResearchNotif.IsOn = Managers.Player.ResearchNotifSetting;
		EnergyNotif.IsOn = Managers.Player.EnergyNotifSetting;
		RumbleNotif.IsOn = Managers.Player.GuildWarMatchNotifSetting;
		OnGooglePlayAuth(GooglePlayGames.PlayGamesPlatform.Instance.IsAuthenticated());
		DebugTextureInfoButton.IsOn = PlayerPrefs.HasKey("debug_textureinfo");
		
		// Unlocked only when no tutorial is active and tutorial missions are not running below
		// BattleSpeedUnlockLevel. For example, at level 3 with unlock level 5 and tutorial
		// missions on, it stays locked.
		_unlockAutoPlay = !Managers.Tutorial.IsActive
			&& !(Managers.Mission.TutorialMissionsActive
			     && Managers.Player.Level < Managers.Player.ConfigData.BattleSpeedUnlockLevel);
		
		// When locked, the buttons only get the disabled sprite; they still receive presses, and
		// the handlers below reject them.
		if (!_unlockAutoPlay)
		{
			AutoPlayButton.transform.Find("UpGraphics").GetComponent<tk2dSlicedSprite>().SetSprite("btn_blue_dis");
			for(int i=0;i<BattleSpeedButtons.Length;i++)
				BattleSpeedButtons[i].transform.Find("UpGraphics").GetComponent<tk2dSlicedSprite>().SetSprite("btn_blue_dis");
		}
		
		base.OnShow();
	}
	public OptionsPopup Init(bool isBattleOptions)
	{
		base.Init();
		// The debug tab appears only in dev mode, and the Google Play panel only when that service
		// is in use. OnTabChange then shows the panel for the tab group's current selection.
		DebugTab.SetActive(AppInfo.DevMode);
		GooglePlayPanel.SetActive(AppInfo.IsUsingGooglePlayGames);
		
		ResetAccountButton.SetActive(false);
		OnTabChange();
		return this;
	}
	
	public void OnMusicChange(tk2dUIToggleButton button)
	{
		Managers.Audio.MusicMuted = !button.IsOn;
		Managers.Player.MusicSetting = button.IsOn;
	}
	
	public void OnSoundChange(tk2dUIToggleButton button)
	{
		Managers.Audio.SoundMuted = !button.IsOn;
		Managers.Player.SoundSetting = button.IsOn;
	}
	
	public void OnVFXChange(tk2dUIToggleButton button)
	{
		Managers.Player.VfxSetting = button.IsOn;
	}
	
	public void OnAutoPlayChange(tk2dUIToggleButton button)
	{
		// Turning auto-play on while locked shows the unlock message and switches the toggle back
		// off without saving. Turning it off, or any change while unlocked, is saved.
		if (!_unlockAutoPlay && button.IsOn)
		{
			var msg = LocalizationUtil.getLocalizedString("Messages/Keep playing Adventure", "Keep playing Adventure mode to unlock this feature!");
			Managers.Popup.Message(msg, null, null, 4f);
			button.IsOn = false;
		}
		else
		{
			Managers.Player.AutoPilotSetting = button.IsOn;
		}
	}
	
	public void OnAutoDeckChange(tk2dUIToggleButton button)
	{
		Managers.Player.AutoDeckSetting = button.IsOn;
	}
	
	public void OnAutoComboChange(tk2dUIToggleButton button)
	{
		Managers.Player.AutoComboSetting = button.IsOn;
	}
	
	public void OnBattleSpeedChange(tk2dUIToggleButtonGroup group)
	{
		// Locked players may only keep index 0. Otherwise the saved speed is 2 raised to the
		// index, so indices 0, 1 and 2 store 1, 2 and 4.
		if (!_unlockAutoPlay && group.SelectedIndex != 0)
		{
			var msg = LocalizationUtil.getLocalizedString("Messages/Keep playing Adventure", "Keep playing Adventure mode to unlock this feature!");
			Managers.Popup.Message(msg, null, null, 4f);
			group.SelectedIndex = 0;
		}
		else
		{
			Managers.Player.CombatSpeedSetting = Mathf.RoundToInt(Mathf.Pow(2, group.SelectedIndex));
		}
		
		// Re-enables every speed button except the one now selected, in both branches.
		for (int i = 0; i < BattleSpeedButtons.Length; i++)
			BattleSpeedButtons[i].enabled = i != group.SelectedIndex;
	}
	
	public void OnResearchNotifToggle(tk2dUIToggleButton button)
	{
		Managers.Player.ResearchNotifSetting = button.IsOn;
		Debug.Log("Research Notif:"+button.IsOn);
	}
	
	public void OnEnergyNotifToggle(tk2dUIToggleButton button)
	{
		Managers.Player.EnergyNotifSetting = button.IsOn;
		Debug.Log("Energy Notif:"+button.IsOn);
	}

	public void OnGuildWarMatchNotifToggle(tk2dUIToggleButton button)
	{
		Managers.Player.GuildWarMatchNotifSetting = button.IsOn;
		Debug.Log("Rumble Notif:" + button.IsOn);
	}

	public void OnGooglePlayToggle(tk2dUIToggleButton button)
	{
		// Switching on while signed out starts authentication, and its callback sets the toggle to
		// the real result. Switching off while signed in signs out and clears the display; other
		// combinations need no action.
		if (button.IsOn && !GooglePlayGames.PlayGamesPlatform.Instance.IsAuthenticated())
		{
			GooglePlayGames.PlayGamesPlatform.Instance.Authenticate(OnGooglePlayAuth);
		}
		else if (!button.IsOn && GooglePlayGames.PlayGamesPlatform.Instance.IsAuthenticated())
		{
			GooglePlayGames.PlayGamesPlatform.Instance.SignOut();
			OnGooglePlayAuth(false);
		}
	}

	private void OnGooglePlayAuth(bool success)
	{
		// Keeps the toggle matching the actual sign-in state, so a failed authentication flips it
		// back off. The user name is read only after success.
		GooglePlayButton.IsOn = success;
		GooglePlayText.gameObject.SetActive(success);
		GooglePlayUserText.gameObject.SetActive(success);
		if (success)
		{
			GooglePlayUserText.text = GooglePlayGames.PlayGamesPlatform.Instance.GetUserDisplayName();
		}
	}

	public void OnTabChange()
	{
		ShowTab(Tabs.SelectedIndex);
	}
	
	public void ShowTab(int tabIndex)
	{
		// Writes the tab group only when the index differs, so calls from OnTabChange keep the
		// existing selection. Indices outside 0 to 3 leave the panels as they are.
		if (tabIndex != Tabs.SelectedIndex)
		{
			Tabs.SelectedIndex = tabIndex;
		}
		switch (tabIndex)
		{
		    case 0:
			{
				ShowOptions();
			}
			break;
		    case 1:
			{
				ShowCommunity();
			}
			break;
		    case 2:
			{
				ShowLanguage();
			}
			break;
		    case 3:
			{
				ShowDebug();
			}
			break;
		}
	}
	
	/// <summary>
	/// Each Show method calls this first, so exactly one of the four panels ends up active.
	/// </summary>
	private void HideAllPanels()
	{
		OptionsPanel.SetActive(false);
		CommunityPanel.SetActive(false);
		LanguagePanel.SetActive(false);
		DebugPanel.SetActive(false);
	}
	
	private void ShowOptions()
	{
		HideAllPanels();
		OptionsPanel.SetActive(true);
	}
	
	private void ShowCommunity()
	{
		HideAllPanels();
		CommunityPanel.SetActive(true);
	}
	
	private void ShowLanguage()
	{
		int count = 0;
		// Each language button's GameObject name is a language name. The button matching the
		// current language becomes the selection and lastLanguage, and buttons for languages with
		// no data get the disabled sprite.
		foreach (tk2dUIToggleButton button in LanguageGroup.ToggleBtns)
		{
			string label = button.name;
			if(label == I2.Loc.LocalizationManager.CurrentLanguage)
			{
				LanguageGroup.SelectedToggleButton = button;
				LanguageGroup.SelectedIndex = count;
				lastLanguage = count;
			}
			bool available = I2.Loc.LocalizationManager.HasLanguage(label);
			button.offStateGO.transform.GetComponent<tk2dSlicedSprite>().SetSprite(available ? "btn_blue" : "btn_blue_dis");
			count++;
		}
		HideAllPanels();
		LanguagePanel.SetActive(true);
		// LanguageButtons is indexed by the group's selection, so its order follows
		// LanguageGroup.ToggleBtns.
		LanguageButtons[LanguageGroup.SelectedIndex].enabled = false;
	}
	
	private void ShowDebug()
	{
		HideAllPanels();
		DebugPanel.SetActive(true);
	}
	
	public void OnLanguageChange()
	{
		tk2dUIToggleButton selectedButton = LanguageGroup.SelectedToggleButton;
		string label = selectedButton.name;
		// Only languages with data are applied, and picking the current one again does nothing.
		if(I2.Loc.LocalizationManager.HasLanguage(label))
		{
			if(I2.Loc.LocalizationManager.CurrentLanguage != label)
			{
				I2.Loc.LocalizationManager.CurrentLanguage = label;
				// Remembered on a successful switch and when the language tab is shown, so a
				// rejected choice reverts to it.
				lastLanguage = LanguageGroup.SelectedIndex;

                // The game restarts only when the managers report ready; otherwise just the
                // current language changes.
                if (DorvaDex.AbstractManagers.IsReady)
                {
                    Startup.RestartGame();
                }

			}
		}
		else
		{
			// An unavailable language shows a message and puts the selection back on the last
			// accepted language.
			Managers.Popup.Message(LocalizationUtil.LocalizeMessage("Support for this language coming soon","Language Coming Soon"), null, null, 4f);
			LanguageGroup.SelectedIndex = lastLanguage;
		}
		return;
	}
	
	public void OnTextureInfoToggle(tk2dUIToggleButton button)
	{
		// The key's presence is the flag: OnShow checks HasKey, so the stored value itself is
		// never read.
		if (button.IsOn)
			PlayerPrefs.SetInt("debug_textureinfo",1);
		else
			PlayerPrefs.DeleteKey("debug_textureinfo");
	}
	
	public void OnPlayerReset()
	{
		// Asks for confirmation first. Only the action callback acts, resetting credentials and
		// stopping sync before the restart.
		CallToActionPopup popup = Managers.Popup.Load<CallToActionPopup>();
		string title = LocalizationUtil.getLocalizedString("Messages/Are You Sure?", string.Empty);
		string desc = LocalizationUtil.getLocalizedString("Messages/Reset Account Message", string.Empty);
		string btnStr = LocalizationUtil.getLocalizedString("UI Text/Delete", string.Empty);
		popup.Init(title, desc, btnStr, null, null, true, false, string.Empty);
		popup.KongButton.SetActive(true);
		popup.setOnAction(delegate(CallToActionPopup x)
		{
			Managers.Authentication.ResetCredentials();
			Managers.Authentication.StopSync();
			Startup.RestartGame();
		});
		popup.Show();
	}
	
	public void OnHelpClick()
	{
		KongregateAPI.GetAPI().Mobile.OpenKongregateWindow("support");
	}
	
	public void OnFacebookClick()
	{
		PlatformUtil.OpenWebLinkInBrowser("https://social.example/facebook/cardgame");
	}
	
	public void OnTwitterClick()
	{
		PlatformUtil.OpenWebLinkInBrowser("https://social.example/twitter/cardgame");
	}
	
	public void OnInstagramClick()
	{
		PlatformUtil.OpenWebLinkInBrowser("https://social.example/instagram/cardgame");
	}
	
	public void OnRedditClick()
	{
		PlatformUtil.OpenWebLinkInBrowser("https://social.example/reddit/cardgame");
	}
	
	public void OnForumsClick()
	{
		PlatformUtil.OpenWebLinkInBrowser("https://forums.example/cardgame");
	}
}
