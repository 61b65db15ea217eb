/*
 * Holds the player's account state taken from server responses and exposes it to the rest of the
 * game, together with derived energy and stamina and the user's settings. OnAPIResponse picks user
 * data, tasks, config, offerwall rewards and guide data out of each JSON response, and
 * UpdateUserData copies user data into the public properties and broadcasts update messages.
 * Setting changes are checked for equality, stored locally, then either sent to the server as user
 * flags or saved in PlayerPrefs. The XP level table and task list come from the initialization
 * response each time INITIAL_DATA_UPDATED fires, and Startup must run before session events are
 * used.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using DorvaDex.Data;

[AddComponentMenu("Tyrant/Managers/Player Manager")]
public class PlayerManager : GameManager {
    /// <summary>
    /// Per-session key/value store created in Startup; the SessionEvent methods below read and
    /// write it.
    /// </summary>
    public Dictionary<string, object> SessionData { get; private set; }

    /// <summary>
    /// Maps a level number to the XP at which that level starts; null until OnInitialDataUpdated
    /// receives a level table.
    /// </summary>
    private Dictionary<int, int> _XPLevels;
    public ServiceUserData UserData { get; private set; }

    public ServiceLevelRewardData LevelRewardData { get; private set; }
    public ServiceConfigData ConfigData { get; private set; }

    public ServicePostBattleGuideData PostBattleGuide;

    public List<ServiceUserTaskData> taskData { get; private set; }
    /// <summary>
    /// Starts at zero, so Update calls updateTasks on the first frame and then about once per
    /// second.
    /// </summary>
    protected float taskTimer = 0;
    /// <summary>
    /// Countdown that throttles forced refreshes in Update to at most one every five seconds.
    /// </summary>
    protected float refreshTimer = 0;
    protected bool needRefresh = false;

    /// <summary>
    /// Local Unix seconds at the last UpdateUserData call, paired with the server's own timestamp
    /// from the same data.
    /// </summary>
    public int LastLocalUpdateTime { get; private set; }
    public int LastServerUpdateTime { get; private set; }

    // from ServiceUserData
    public int UserID { get; private set; }
    public System.DateTime InstallDate { get; private set; }
    public int SoftCurrency { get; private set; }
    public int HardCurrency { get; private set; }
    public int SalvagePoints { get; private set; }
    public int MaxSalvage { get; private set; }
    public int MaxCards { get; private set; }
    public int ActiveDeckID { get; private set; }
    public int CommanderUnlockRarity { get; private set; }
    public int BaseXP { get; private set; }
    public int XP { get; private set; }
    public int NextXP { get; private set; }
    public int Level { get; private set; }
    public int MaxResearchSlots { get; private set; }
    public int EnergyRechargeTime { get; private set; }
    public int MaxEnergy { get; private set; }
    public int StaminaRechargeTime { get; private set; }
    public int MaxStamina { get; private set; }

    /// <summary>
    /// Falls back to 999 while config has not arrived.
    /// </summary>
    public int EnergyRefillCost { get { return ConfigData == null ? (int)999 : ConfigData.EnergyRechargeCost; } }//loaded in ServiceGameData Config     
    public int StaminaRefillCost { get { return ConfigData == null ? (int)999 : ConfigData.StaminaRechargeCost; } }//loaded in ServiceGameData Config        

    public int BoostLevel { get; set; }
    public int BoostEndTime { get; set; }

    public bool CombatAutoShift { get { return ConfigData == null ? false : ConfigData.CombatAutoShift; } }		// loaded in ServiceGameData Config     
    public bool CombatTrample { get { return ConfigData == null ? false : ConfigData.CombatTrample; } }			// loaded in ServiceGameData Config     
    public float CombatHealthMod { get { return ConfigData == null ? (float)1.0 : ConfigData.CombatHealthMod; } }	// loaded in ServiceGameData Config 

    /// <summary>
    /// True only when config is loaded, the config flag is on and the "autobattle" feature lock is
    /// satisfied.
    /// </summary>
    public bool AutoBattleEnabled { get { return ConfigData != null && ConfigData.AutoBattleEnabled && IsFeatureUnlocked("autobattle"); } }

    /// <summary>
    /// These read UserData directly, so they expect user data to have been loaded, unlike
    /// UsingBattlefieldCombos below, which returns false without it.
    /// </summary>
    public int ArenaRating { get { return UserData.ArenaRating; } }
    public int ArenaLevel { get { return UserData.ArenaLevel; } }
    public int ArenaWins { get { return UserData.ArenaWins; } }

    public bool UsingBattlefieldCombos { get { return (UserData != null ? UserData.UsingBattlefieldCombos : false); } }

    // derived
    private int SecondsSinceStaminaUpdate { get { return (int)(DorvaDex.AbstractManagers.GameTime.seconds - UserData.LastStaminaTime); } }
    /// <summary>
    /// Adds one point per full recharge period since the last server stamina time, capped at
    /// MaxStamina; a stored value already at or over the cap is returned unchanged. Example: stored
    /// 3, max 5, recharge 600, 1500 seconds elapsed gives 3 + 2 = 5.
    /// </summary>
    public int Stamina { get { return UserData.Stamina >= MaxStamina ? UserData.Stamina : Math.Min(UserData.Stamina + (SecondsSinceStaminaUpdate / UserData.StaminaRechargeTime), MaxStamina); } }

    /// <summary>
    /// Seconds until the next point: with recharge 600 and 700 seconds elapsed, 600 - 100 = 500;
    /// zero once stamina is full.
    /// </summary>
    public int StaminaRechargeTimeLeft { get { return Stamina < MaxStamina ? StaminaRechargeTime - (SecondsSinceStaminaUpdate % StaminaRechargeTime) : 0; } }

    // derived
    public int EnergyNotificationTime { get; private set; }

    private int SecondsSinceEnergyUpdate { get { return (int)(DorvaDex.AbstractManagers.GameTime.seconds - UserData.EnergyUpdateTime); } }
    /// <summary>
    /// Same regen rule as Stamina, but only a stored value strictly above UserData.MaxEnergy skips
    /// the calculation. Example: stored 10, max 20, recharge 300, 950 seconds elapsed gives 10 + 3
    /// = 13.
    /// </summary>
    public int Energy { get { return UserData.Energy > UserData.MaxEnergy ? UserData.Energy : Math.Min(UserData.Energy + (SecondsSinceEnergyUpdate / EnergyRechargeTime), MaxEnergy); } }

    /// <summary>
    /// With recharge 300 and 950 seconds elapsed, 300 - 50 = 250 seconds remain; zero once energy
    /// is full.
    /// </summary>
    public int EnergyRechargeTimeLeft { get { return Energy < MaxEnergy ? EnergyRechargeTime - (SecondsSinceEnergyUpdate % EnergyRechargeTime) : 0; } }

    // updates
    protected bool _gainedLevel = false;
    /// <summary>
    /// Set by UpdateUserData when the server reports a higher level than the one already held.
    /// </summary>
    public bool GainedLevel { get { return _gainedLevel; } }

    public string PlayerName {
        get { return UserData.Name; }
        // Updates the local name first and sends it to the server without a callback; an unchanged
        // name sends nothing.
        set {
            if (UserData.Name == value) {
                return;
            }

            UserData.Name = value;
            StartCoroutine(Service.SetUserName(value, null));
        }
    }

    // level up stats
    public int LevelBaseXP(int Level) {
        // Unknown levels give 0; expects _XPLevels to have been set by OnInitialDataUpdated.
        if (!_XPLevels.ContainsKey(Level)) {
            return 0;
        }

        return _XPLevels[Level];
    }
    public int LevelMaxXP(int Level) {
        // XP needed to leave this level, read as the next level's base. With levels {1:0, 2:100,
        // 3:250}, LevelMaxXP(2) is 250, and for the top level 3, which has no successor, it
        // returns level 3's own base of 250.
        if (!_XPLevels.ContainsKey(Level + 1)) {
            return LevelBaseXP(Level);
        }

        return _XPLevels[Level + 1];
    }

    // settings
    private bool _musicSetting = true;
    public bool MusicSetting {
        get { return _musicSetting; }
        set {
            // The equality check keeps repeated assignments from sending server requests and
            // broadcasts.
            if (_musicSetting == value) {
                return;
            }

            _musicSetting = value;
            StartCoroutine(Service.SetUserFlag("music", (value ? 1 : 0), OnUserFlagSet));
            // Broadcasts immediately, and OnUserFlagSet broadcasts again once the server replies.
            Messenger.Broadcast("PLAYER_SETTING_UPDATED");
        }
    }

    private bool _soundSetting = true;
    public bool SoundSetting {
        get { return _soundSetting; }
        set {
            if (_soundSetting == value) {
                return;
            }

            _soundSetting = value;
            StartCoroutine(Service.SetUserFlag("sound", (value ? 1 : 0), OnUserFlagSet));
            Messenger.Broadcast("PLAYER_SETTING_UPDATED");
        }
    }

    private bool _vfxSetting = true;
    public bool VfxSetting {
        get { return _vfxSetting; }
        set {
            if (_vfxSetting == value) {
                return;
            }

            _vfxSetting = value;
            StartCoroutine(Service.SetUserFlag("high_quality_vfx", (value ? 1 : 0), OnUserFlagSet));
            Messenger.Broadcast("PLAYER_SETTING_UPDATED");
        }
    }

    private bool _energyNotifSetting = true;
    public bool EnergyNotifSetting {
        get { return _energyNotifSetting; }
        set {
            if (_energyNotifSetting == value) {
                return;
            }

            _energyNotifSetting = value;
            // Notification settings are kept only in PlayerPrefs and are never sent to the server;
            // UpdateUserData reloads them with a default of on.
            PlayerPrefs.SetInt("energy_notifications", (value ? 1 : 0));
            Messenger.Broadcast("PLAYER_SETTING_UPDATED");
        }
    }

    private bool _researchNotifSetting = true;
    public bool ResearchNotifSetting {
        get { return _researchNotifSetting; }
        set {
            if (_researchNotifSetting == value) {
                return;
            }

            _researchNotifSetting = value;
            PlayerPrefs.SetInt("research_notifications", (value ? 1 : 0));
            Messenger.Broadcast("PLAYER_SETTING_UPDATED");
        }
    }

    private bool _guildWarMatchNotifSetting = true;
    public bool GuildWarMatchNotifSetting {
        get { return _guildWarMatchNotifSetting; }
        set {
            if (_guildWarMatchNotifSetting == value) {
                return;
            }
            _guildWarMatchNotifSetting = value;
            PlayerPrefs.SetInt("guild_war_match_notifications", (value ? 1 : 0));
            Messenger.Broadcast("PLAYER_SETTING_UPDATED");
        }
    }

    private bool _autoPilotSetting = false;
    public bool AutoPilotSetting {
        get { return _autoPilotSetting;  }
        set {
            if (_autoPilotSetting == value) {
                return;
            }

            _autoPilotSetting = value;
            // This and the flags below broadcast only through OnUserFlagSet after the server
            // replies.
            StartCoroutine(Service.SetUserFlag("autopilot", (value ? 1 : 0), OnUserFlagSet));
        }
    }

    private int _combatSpeedSetting = 0;
    public int CombatSpeedSetting {
        get
        {
            // Skipping combat actions forces ULTRA regardless of the stored value; a stored value
            // of zero or less reads as NORMAL.
            if (SkipCombatActions)
                return (int)TyrantNetworkClient.Speed.ULTRA;
            else
                return _combatSpeedSetting > 0 ? _combatSpeedSetting : (int)TyrantNetworkClient.Speed.NORMAL;
        }
        set {
            if (_combatSpeedSetting == value) {
                return;
            }

            // The equality test uses the unclamped value, while the clamped value is what gets
            // stored and sent.
            _combatSpeedSetting = Mathf.Clamp(value, (int)TyrantNetworkClient.Speed.NORMAL, (int)TyrantNetworkClient.Speed.ULTRA);
            StartCoroutine(Service.SetUserFlag("speed", _combatSpeedSetting, OnUserFlagSet));
        }
    }

    public bool SkipCombatActions { get; set; }

    private int _tutorialSetting = 0;
    public int TutorialSetting {
        get { return _tutorialSetting; }
        set { 
            if (_tutorialSetting == value) {
                return;
            }

            _tutorialSetting = value;
            StartCoroutine(Service.SetUserFlag("tutorial", _tutorialSetting, OnUserFlagSet));
        }
    }

    private bool _autoComboSetting = false;
    public bool AutoComboSetting {
        get { return _autoComboSetting; }
        set { 
            if (_autoComboSetting == value) {
                return;
            }

            _autoComboSetting = value;
            StartCoroutine(Service.SetUserFlag("autocombo", (_autoComboSetting ? 1 : 0), OnUserFlagSet));
        }
    }

    private bool _autoDeckSetting = false;
    public bool AutoDeckSetting {
        get { return _autoDeckSetting; }
        set { 
            if (_autoDeckSetting == value) {
                return;
            }

            _autoDeckSetting = value;
            StartCoroutine(Service.SetUserFlag("autodeck", (_autoDeckSetting ? 1 : 0), OnUserFlagSet));
        }
    }

    private int _numDecksEnabled = 0;
    public int NumDecksEnabled {
        get { return _numDecksEnabled; }
    }

    /// <summary>
    /// Unlike the other config-backed properties, this one has no fallback and expects ConfigData
    /// to be loaded. Example: with a threshold level of 10, a level 12 player gets the configured
    /// multiplier and a level 9 player gets 1.0.
    /// </summary>
    public float RewardPopupSpeed
    {
        get
        {
            return Level >= ConfigData.RewardPopupSpeedLevel ? ConfigData.RewardPopupSpeedMultiplier : 1.0f;
        }
    }
    
    void Update() {
        taskTimer -= Time.deltaTime;
        if (taskTimer <= 0) {
            updateTasks();
            taskTimer = 1.0f;
        }

        // A pending refresh waits until the countdown runs out; after forcing one, the countdown
        // restarts at five seconds.
        if (refreshTimer > 0) {
            refreshTimer -= Time.deltaTime;
        }
        else if (needRefresh) {
            needRefresh = false;

            StartCoroutine(Managers.Initialization.ForceRefresh());
            refreshTimer = 5.0f;
        }
    }

    public override void Startup() {
        SessionData = new Dictionary<string, object>();

        // Subscribes first, then applies the data already loaded so an initialization response
        // that arrived earlier is not missed; expects LastResponse to be non-null.
        Messenger.AddListener("INITIAL_DATA_UPDATED", OnInitialDataUpdated);
        OnInitialDataUpdated();

        _status = TManagerStatus.Started;
    }

    public override void Shutdown() {
        Messenger.RemoveListener("INITIAL_DATA_UPDATED", OnInitialDataUpdated);
        _status = TManagerStatus.Shutdown;
    }

    private void OnInitialDataUpdated() {
        InitResponse data = Managers.Initialization.LastResponse;
        // Task data is always replaced, but a response without a level table keeps the previous
        // one.
        taskData = data.UserTaskData;
        if (data.UserLevels != null) {
            _XPLevels = data.UserLevels;
        }
    }

    // networking stuff
    public override void OnAPIResponse(JSONObject json) {
        if (json.HasField("user_data")) {
            UpdateUserData(new ServiceUserData(json.GetField("user_data")));
            // The starting commander is passed on to the deck manager only when the response names
            // one.
            if (json.GetField("user_data").HasField("starter_hero_id")) {
                Managers.Deck.SetStartingCommander(json.GetField("user_data").ToJSONInt("starter_hero_id"));
            }
        }
        if (json.HasField("user_tasks")) {
            taskData = json.ToJSONList<ServiceUserTaskData>("user_tasks");
        }
        if (json.HasField("config_data")) {
            ConfigData = new ServiceConfigData(json.GetField("config_data"));
        }
        if (json.HasField("offerwall_rewards")) {
            ServiceRewardData rewards = new ServiceRewardData(json.GetField("offerwall_rewards"));
            
            // Offerwall hard currency accumulates in PlayerPrefs across responses: a stored 5 plus
            // a new 10 writes back 15.
            if (PlayerPrefs.HasKey("offerwall_rewards"))
            {
                int offerwall_reward = PlayerPrefs.GetInt("offerwall_rewards");
                rewards.HardCurrency += offerwall_reward;
            }
            PlayerPrefs.SetInt("offerwall_rewards", rewards.HardCurrency);
        }

        if (json.HasField("show_guide"))
        {
            // null is passed as the fallback value for the guide data.
            PostBattleGuide = json.ToJSONValue<ServicePostBattleGuideData>("show_guide", null);  
        }
    }

    public void UpdateUserData(ServiceUserData data) {
        // UserData is replaced even with null, and the early return then leaves every copied
        // property at its previous value.
        UserData = data;
        Debug.Log("user data updated");

        // work with local copies of server values if we have already loaded user data
        if (data == null) {
            return;
        }
        // Must run before Level is overwritten below, since it compares the new level with the old
        // one; the Level > 0 test keeps the first load from counting as a level gain.
        _gainedLevel = Level > 0 && data.Level > Level ? true : false;

        LevelRewardData = data.LevelReward;
        if (_gainedLevel) {
            switch (data.Level) {
                case 2:
                    Managers.Analytics.SendAdjustEvent("adjust.b6vgwo"); break;
                case 3:
                    Managers.Analytics.SendAdjustEvent("adjust.qoxlei"); break;
                case 4:
                    Managers.Analytics.SendAdjustEvent("adjust.y0t86o"); break;
                case 5:
                    Managers.Analytics.SendAdjustEvent("adjust.jyrpm9");
                    KongregateAPI.GetAPI().Analytics.AddEvent("adjust.5dz5wo", new Dictionary<string, object>()); break;
                case 6:
                    KongregateAPI.GetAPI().Analytics.AddEvent("adjust.hpgaqf", new Dictionary<string, object>()); break;
                case 7:
                    KongregateAPI.GetAPI().Analytics.AddEvent("adjust.2wd0u1", new Dictionary<string, object>()); break;
                default:
                    break;
            }
        }
        MaxEnergy = data.MaxEnergy;
        UserID = data.UserID;
        EnergyRechargeTime = data.EnergyRechargeTime;
        SalvagePoints = data.SalvagePoints;
        MaxSalvage = data.MaxSalvage;
        MaxCards = data.MaxCards;
        BaseXP = data.BaseXP;
        NextXP = data.NextXP;
        XP = data.XP;
        Level = data.Level;
        SoftCurrency = data.SoftCurrency;
        HardCurrency = data.HardCurrency;
        MaxResearchSlots = data.MaxResearchSlots;

        MaxStamina = data.MaxStamina;
        StaminaRechargeTime = data.StaminaRechargeTime;

        BoostLevel = data.BoostLevel;
        BoostEndTime = data.BoostEndTime;

        ActiveDeckID = data.ActiveDeckID;

        // The notification settings come from PlayerPrefs, defaulting to on, while the flags below
        // come from the server data.
        _energyNotifSetting = PlayerPrefs.GetInt("energy_notifications", 1) > 0;
        _researchNotifSetting = PlayerPrefs.GetInt("research_notifications", 1) > 0;
        _guildWarMatchNotifSetting = PlayerPrefs.GetInt("guild_war_match_notifications", 1) > 0;

        // Writing backing fields directly bypasses the setters, so loading server data triggers no
        // flag requests.
        _autoPilotSetting = data.Flags.AutoPilotOn;
        _soundSetting = data.Flags.SoundOn;
        _musicSetting = data.Flags.MusicOn;
        _combatSpeedSetting = data.Flags.Speed;
        _tutorialSetting = data.Flags.Tutorial;
        _autoComboSetting = data.Flags.AutoComboOn;
        _autoDeckSetting = data.Flags.AutoDeckOn;
        // Compared before assignment; because the field starts at 0, the first load with any decks
        // enabled also broadcasts.
        if (_numDecksEnabled != data.Flags.NumDecksEnabled) {
            Messenger.Broadcast("NEW_DECK_ADDED");
        }
        _numDecksEnabled = data.Flags.NumDecksEnabled;

        InstallDate = data.InstallDate;
        // Whole days since install, rounded with Math.Round's default to-even rule: 2.6 days gives
        // 3, and 2.5 gives 2.
        double days = Math.Round(System.DateTime.Now.Subtract(InstallDate).TotalDays,0);
        if (days == 3) {
                Managers.Analytics.SendAdjustEvent("adjust.hwro9j");
            } else if (days == 2) {
                Managers.Analytics.SendAdjustEvent("adjust.iwdbm6");
            }

        // Local wall-clock Unix seconds, kept beside the server's LastUpdateTime from the same
        // data.
        LastLocalUpdateTime = (int)DateTimeOffset.Now.ToUnixTimeSeconds();
        LastServerUpdateTime = data.LastUpdateTime;
        
		Messenger.Broadcast("PLAYER_DATA_UPDATED");
        Messenger.Broadcast("PLAYER_CURRENCY_UPDATED");
		Messenger.Broadcast("PLAYER_SETTING_UPDATED");
    }

    private void OnUserFlagSet(SetUserFlagResponse response) {
        Messenger.Broadcast("PLAYER_SETTING_UPDATED");
    }
	
    public void Refresh() {
        // Requests fresh user data without a callback; the result reaches UpdateUserData through
        // the response handling.
        StartCoroutine(Service.GetUserData(null));
    }

    private void updateTasks()
    {
        // Called once per second from Update; returns at once while no task data is loaded.
        if (taskData == null)
            return;
        
    }

    public void RecordAdBoost(System.Action<RecordAdBoostResponse> callback = null)
    {
        StartCoroutine(Service.RecordAdBoost(callback));
    }

    public bool IsFeatureUnlocked(string feature) {
        // A feature with no config, no lock list or no matching entry counts as unlocked; the
        // first matching entry decides.
        if (ConfigData != null && ConfigData.FeatureLevelLocks != null) {
            ServiceFeatureLevelLockingData lockingData = ConfigData.FeatureLevelLocks.Find(featureLock => featureLock.Feature == feature);
            if (lockingData != null) {
                // Compares against the level held by Managers.Player rather than this instance's
                // Level.
                return Managers.Player.Level >= lockingData.Level;
            }
        }
        return true;
    }

    public void GetBoostLevel(System.Action<GetBoostLevelResponse> callback = null)
    {
        // Boost is cleared locally and listeners are told before the server request is sent; the
        // new values are not written back here.
        BoostLevel = 0;
        BoostEndTime = 0;
        Messenger.Broadcast("PLAYER_DATA_UPDATED");
        
        StartCoroutine(Service.GetBoostLevel(callback));
    }

    public void SetPlayerAge(int age, System.Action<SetUserAgeResponse> callback = null) {
        StartCoroutine(Service.SetUserAge(age, callback));
    }

    public void SetTutorialStarterPack(int packID, System.Action<SetTutorialPackResponse> callback = null) {
        StartCoroutine(Service.SetTutorialPackSelected(packID, callback));
    }
    
    public void GetPlayerProfile(int UserID, System.Action<GetUserProfileResponse> callback = null)
    {
        StartCoroutine(Service.GetUserProfile(UserID, callback));
    }
    
    public void SkipTutorial(System.Action<SkipTutorialResponse> callback = null)
    {
        StartCoroutine(Service.SkipTutorial(callback));
    }
    
    public bool SessionEventExists(string name)
    {
        return SessionData.ContainsKey(name);
    }
    
    public void SessionEventAdd(string name, object data = null)
    {
        // Adding an existing name overwrites its data, and null data is allowed.
        SessionData[name] = data;
    }
    
    public object SessionEventGet(string name)
    {
        // Returns null both for a missing name and for one stored with null data;
        // SessionEventExists tells these two cases apart.
        if (SessionData.ContainsKey(name))
            return SessionData[name];
        else
            return null;
    }
}
