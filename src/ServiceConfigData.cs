/*
 * Holds the game-wide settings read from one server JSON object: combat tuning, costs, unlock
 * levels, feature switches, review and ad options, prefab asset references, and lists of menu
 * characters, boost rewards, mastery rewards, deck types and feature locks. The JSON constructor
 * hands the object to Map, which reads each key through JSONUtils or
 * JSONObjectExtension_ServiceData and passes a default for most keys. Most properties have private
 * setters, so after Map only GuildUpdateMinutes and WinStreaksEnabled can be changed from outside
 * the class. FeatureLockLevel is the one query: it looks up the lock level of a named feature in
 * the list that Map built.
 */
using System;
using System.Collections.Generic;
using DorvaDex.Data;

public class ServiceConfigData : 
    ServiceData
{
    /// <summary>
    /// The prefab references are public fields rather than properties because Map passes them by
    /// ref to DeserializeField, and C# does not accept a property as a ref argument.
    /// </summary>
    public ServiceAssetPrefabData ChallengeOverlayAsset;
    public ServiceAssetPrefabData HomeChallengesAsset;
    public ServiceAssetPrefabData HomeResearchsAsset;
    public ServiceAssetPrefabData HomeEditDeckAsset;
    public ServiceAssetPrefabData HomeAdventureAsset;
    public ServiceAssetPrefabData HomeShopAsset;
    public ServiceAssetPrefabData HomeArenaAsset;
    public ServiceAssetPrefabData HomeGuildWarAsset;
    public ServiceAssetPrefabData HomeGuildSiegeAsset;
    public ServiceAssetPrefabData HomeHeroSquadAsset;
    public ServiceAssetPrefabData HomeGuildAsset;
    public ServiceAssetPrefabData InlineTextIconsAsset;

	public ServiceConfigData()
	{
	}
	
	/// <summary>
	/// Fills the object straight away, but Map is public and can be called again on an existing
	/// instance, which reassigns the properties it reads.
	/// </summary>
	public ServiceConfigData(JSONObject json)
	{
		Map(json);
	}
	
	public bool CombatAutoShift { get; private set; }
	public bool CombatTrample { get; private set; }
	public float CombatHealthMod { get; private set; }
	public int GuildLevelReq { get; private set; }
	public int GuildCost { get; private set; }
	public int EnergyRechargeCost { get; private set; }
	public int StaminaRechargeCost { get; private set; }
	
	public int StartingCardSalvageLevel { get; private set; }
	public int MinimumDeckSizeRequirement { get; private set; }
	public int MaximumDeckSizeRequirement { get; private set; }
	
	public List<ServiceMenuCharacterData> MenuCharacters { get; private set; }
	
	public int SpeedUpCostBase { get; private set; }
	/// <summary>
	/// Filled from the key "speed_up_coefficient"; the training pair below reads the matching
	/// "hero_squad_" keys the same way.
	/// </summary>
	public float SpeedUpCostExponent { get; private set; }
	
	public int TrainingSpeedUpCostBase { get; private set; }
	public float TrainingSpeedUpCostExponent { get; private set; }
	
	public bool DisplayEventPopup { get; private set; }
	public bool ShowIntro { get; private set; }
	public bool PracticeModeEnabled { get; private set; }
	public bool InventoryEnabled { get; private set; }
	public bool ShowDownloadPrompt { get; private set; }
	public bool GuildChatRequiresCoppa { get; private set; }
	public int ReviewMaxCount { get; private set; }
	public int ReviewTriggerThreshold { get; private set; }
	public int ReviewMinLevel { get; private set; }
	public bool ReviewResearchRequired { get; private set; }
	public bool ReviewEnabled { get; private set; }
	public string ReviewFeedbackLink { get; private set; }
	public bool ReviewFeedbackToForum { get; private set; }
	
	public List<ServiceBoostRewardData> BoostRewards { get; private set; }
	
	public string COPPAMessage { get; private set; }
	public float SlowNetworkTime { get; private set; }
	public int TimeHackThreshold { get; private set; }
	public bool LeaderboardEnabled { get; private set; }
	public bool GoogleLeaderboardEnabled { get; private set; }
	public bool MythicRarityTutorialEnabled { get; private set; }
	public int ResearchAdSpeedUpTime { get; private set; }
	public int LocalizationVersion { get; private set; }
	public int LocalizationBundleID { get; private set; }
	public int SpecialEventsPopupThreshold { get; private set; }
	public bool AllowGuildLeaveDuringRumble { get; private set; }
	/// <summary>
	/// This property and WinStreaksEnabled have public setters, unlike their neighbours, so other
	/// code can change them after Map. A later Map call overwrites such changes. This one is read
	/// from "ranking_update_minutes".
	/// </summary>
	public int GuildUpdateMinutes { get; set; }
	public bool WinStreaksEnabled { get; set; }
	
	public float InstantUpgradeHCPerWatt { get; private set; }
	public float InstantUpgradeSCPerWatt { get; private set; }
	public float InstantUpgradeHCPerHeroToken { get; private set; }
	public int ChallengeUnlockLevel { get; private set; }

	public bool MailboxDisabled { get; private set; }
	public bool MailClaimEnabled { get; private set; }

	public bool MasteryRewardsEnabled { get; private set; }
	/// <summary>
	/// After Map this list is never null; it is empty when the JSON has no "mastery_rewards" entry.
	/// </summary>
	public List<ServiceMissionRewardData> MasteryRewards { get; private set; }

	public bool OnyxMasteryEnabled { get; private set; }

	public int MetaCurrencyID { get; private set; }
	public int MasteryCurrencyID { get; private set; }

	public bool SiegeEnabled { get; private set; }

	public int MailboxRewardDelay { get; private set; }

	public int BattleSpeedUnlockLevel { get; private set; }

	public int GuildUnlockLevel { get; private set; }

	public int SquadUnlockRank { get; private set; }
	public bool RecycleAutoDeckCardsEnabled { get; private set; }

	public int MaximumNumDecks { get; private set; }

	public bool SlotMachineEnabled { get; private set; }
    public int SlotCostBase { get; private set; }
    public int SlotCostIncrement { get; private set; }

	public bool DailyAdGemRewardEnabled { get; private set; }
	public int DailyAdGemReward { get; private set; }

	public bool AdResearchEnabled { get; private set; }

	public int HeroTrainingAdSpeedUpTime { get; private set; }
	public bool HeroTrainingAdSpeedUpEnabled { get; private set; }
	public List<ServiceDeckTypeData> DeckTypes { get; private set; }

	public int RewardPopupSpeedLevel { get; private set; }
	public float RewardPopupSpeedMultiplier { get; private set; }

	/// <summary>
	/// Unlike the other lists, this one is null when the JSON has no "feature_lock" entry.
	/// FeatureLockLevel handles that case.
	/// </summary>
	public List<ServiceFeatureLevelLockingData> FeatureLevelLocks { get; private set; }

	public int MysteryBoxDisplayCount { get; private set; }
	public bool GuildIslandEnabled { get; private set; }
	public string GuildWarForumPostURL { get; private set; }
	public string ComboMasteryForumPostURL { get; private set; }
	public bool ComboMasteryEnabled { get; private set; }
	public float ComboBaseMultiplier { get; private set; }
	public int ComboPreviewPoints { get; private set; }
    public bool AdButtonSizeTest { get; private set; }
    public bool AmplitudeEnabled { get; private set; }
	public List<string> AmplitudeExcludedEvents { get; private set; }
	public bool AdArenaEnergyBonusEnabled { get; private set; }
    public bool AutoBattleEnabled { get; private set; }

	/// <summary>
	/// Each statement reads one key and assigns one member, and no statement reads a value set by
	/// another. The order only matters inside the mastery reward and feature lock blocks, which
	/// reset their list before filling it.
	/// </summary>
	public override void Map (JSONObject json)
	{
		CombatAutoShift = JSONUtils.ToJSONBool(json, "combat_autoshift", false);
		CombatTrample = JSONUtils.ToJSONBool(json, "combat_trample", false);
		// The health modifier gets 1.0 as its default, and the two combat flags get false.
		CombatHealthMod = JSONUtils.ToJSONFloat(json, "combat_health_mod", 1.0f);
		
		GuildLevelReq = JSONUtils.ToJSONInt(json, "guild_level_req", 0);
		GuildCost = JSONUtils.ToJSONInt(json, "guild_cost", 0);
		// Both recharge costs and, below, the maximum deck size are passed 999 as their default.
		EnergyRechargeCost = JSONUtils.ToJSONInt(json, "energy_recharge_cost", 999);
		StaminaRechargeCost = JSONUtils.ToJSONInt(json, "stamina_recharge_cost", 999);
        // Filled from the key "restrict_salvaging_starting_cards_level", with 10 as the default.
        StartingCardSalvageLevel = JSONUtils.ToJSONInt(json, "restrict_salvaging_starting_cards_level", 10);
		
		// Map does not check the two deck sizes against each other. A config with a minimum of 30
		// and a maximum of 20 is stored as given.
		MinimumDeckSizeRequirement = JSONUtils.ToJSONInt(json, "min_deck_size", 25);
		MaximumDeckSizeRequirement = JSONUtils.ToJSONInt(json, "max_deck_size", 999);
		
		SpeedUpCostBase = JSONUtils.ToJSONInt(json, "speed_up_base", 0);
		SpeedUpCostExponent = JSONUtils.ToJSONFloat(json, "speed_up_coefficient", 1.0f);
		
		TrainingSpeedUpCostBase = JSONUtils.ToJSONInt(json, "hero_squad_speed_up_base", 0);
		TrainingSpeedUpCostExponent = JSONUtils.ToJSONFloat(json, "hero_squad_speed_up_coefficient", 1.0f);
		
		// These four flags arrive as numbers, and any value above zero counts as true: 2 gives
		// true, while 0 or -1 gives false. With the default of 1, DisplayEventPopup and
		// ShowDownloadPrompt come out true.
		DisplayEventPopup = JSONUtils.ToJSONInt(json, "display_event_popup", 1) > 0;
		PracticeModeEnabled = JSONUtils.ToJSONInt(json, "pvp_practice_enabled", 0) > 0;
        InventoryEnabled = JSONUtils.ToJSONInt(json, "inventory_enabled", 0) > 0;
        ShowDownloadPrompt = JSONUtils.ToJSONInt(json, "show_download_prompt", 1) > 0;
        JSONObjectExtension_ServiceData.DeserializeField(json, "challenge_island_overlay", ref ChallengeOverlayAsset);
        // This one, like LeaderboardEnabled below, is given true as its default. Most other flags
        // default to false.
        GuildChatRequiresCoppa = JSONUtils.ToJSONBool(json, "guild_chat_coppa_required", true);
		
		ShowIntro = JSONUtils.ToJSONBool(json, "show_intro", false);
		// The menu characters come from the "intro_characters" list.
		MenuCharacters = JSONObjectExtension_ServiceData.ToJSONList<ServiceMenuCharacterData>(json, "intro_characters");

		ReviewMaxCount = JSONUtils.ToJSONInt(json, "review_max_count", 0);
		ReviewTriggerThreshold = JSONUtils.ToJSONInt(json, "review_trigger_threshold", 0);
		ReviewMinLevel = JSONUtils.ToJSONInt(json, "review_min_level", 4);
		ReviewResearchRequired = JSONUtils.ToJSONBool(json, "review_research_req", false);
		// ReviewEnabled is filled from the "review_popup" key.
		ReviewEnabled = JSONUtils.ToJSONBool(json, "review_popup", false);
		ReviewFeedbackLink = JSONUtils.ToJSONString(json, "review_feedback_link", string.Empty);
		ReviewFeedbackToForum = JSONUtils.ToJSONBool(json, "review_feedback_forum", false);
		
		BoostRewards = JSONObjectExtension_ServiceData.ToJSONList<ServiceBoostRewardData>(json, "boost_reward");
		
		COPPAMessage = JSONUtils.ToJSONString(json, "coppa_message", string.Empty);
		
        SlowNetworkTime = JSONUtils.ToJSONFloat(json, "slow_network_time", 0.0f);
        // Defaults to 60 when passed through JSONUtils.
        TimeHackThreshold = JSONUtils.ToJSONInt(json, "time_hack_threshold", 60);
        LeaderboardEnabled = JSONUtils.ToJSONBool(json, "leaderboard_enabled", true);
        LocalizationVersion = JSONUtils.ToJSONInt(json, "localization_version", 1);
        LocalizationBundleID = JSONUtils.ToJSONInt(json, "localization_bundle_id", 0);
        ResearchAdSpeedUpTime = JSONUtils.ToJSONInt(json, "research_ad_speedup_time", 0);
        // Every home screen prefab goes through the same by-ref DeserializeField call, keyed by
        // its "home_..._prefab" name.
        JSONObjectExtension_ServiceData.DeserializeField(json, "home_challenges_prefab", ref HomeChallengesAsset);
        JSONObjectExtension_ServiceData.DeserializeField(json, "home_research_prefab", ref HomeResearchsAsset);
        JSONObjectExtension_ServiceData.DeserializeField(json, "home_editdeck_prefab", ref HomeEditDeckAsset);
        JSONObjectExtension_ServiceData.DeserializeField(json, "home_adventure_prefab", ref HomeAdventureAsset);
        JSONObjectExtension_ServiceData.DeserializeField(json, "home_shop_prefab", ref HomeShopAsset);
        JSONObjectExtension_ServiceData.DeserializeField(json, "home_arena_prefab", ref HomeArenaAsset);
        JSONObjectExtension_ServiceData.DeserializeField(json, "home_guildwar_prefab", ref HomeGuildWarAsset);
        JSONObjectExtension_ServiceData.DeserializeField(json, "home_guildsiege_prefab", ref HomeGuildSiegeAsset);
        JSONObjectExtension_ServiceData.DeserializeField(json, "home_squad_prefab", ref HomeHeroSquadAsset);
        JSONObjectExtension_ServiceData.DeserializeField(json, "home_guild_prefab", ref HomeGuildAsset);
        GoogleLeaderboardEnabled = JSONUtils.ToJSONBool(json, "google_leaderboard_enabled", false);

        MythicRarityTutorialEnabled = JSONUtils.ToJSONBool(json, "mythic_rarity_tutorial_enabled", false);
		JSONObjectExtension_ServiceData.DeserializeField(json, "inline_text_icons_prefab", ref InlineTextIconsAsset);

		// The default is the product 6 * 60 * 60, which is 21600.
		SpecialEventsPopupThreshold = JSONUtils.ToJSONInt(json, "special_events_popup_time_threshold", 6 * 60 * 60);

		AllowGuildLeaveDuringRumble = JSONUtils.ToJSONBool(json, "guild_leave_during_rumble", false);

		GuildUpdateMinutes = JSONUtils.ToJSONInt(json, "ranking_update_minutes", 0);

		WinStreaksEnabled = JSONUtils.ToJSONBool(json, "winstreaks_enabled", false);

		InstantUpgradeHCPerWatt = JSONUtils.ToJSONFloat(json, "instant_upgrade_hc_per_watt", 1.0f);
		// The soft-currency rate defaults to 500.0, while the two hard-currency rates default to
		// 1.0.
		InstantUpgradeSCPerWatt = JSONUtils.ToJSONFloat(json, "instant_upgrade_sc_per_watt", 500.0f);
		InstantUpgradeHCPerHeroToken = JSONUtils.ToJSONFloat(json, "instant_upgrade_hc_per_hero_token", 1.0f);

		ChallengeUnlockLevel = JSONUtils.ToJSONInt(json, "challenge_unlock_level", 3);

		MailboxDisabled = JSONUtils.ToJSONBool(json, "mailbox_disabled", false);
		MailClaimEnabled = JSONUtils.ToJSONBool(json, "mailclaim_enabled", false);

		MasteryRewardsEnabled = JSONUtils.ToJSONBool(json, "mastery_rewards_enabled", false);
		// A fresh list is created on every Map call, so mapping twice replaces the rewards rather
		// than appending to them.
		MasteryRewards = new List<ServiceMissionRewardData>();
		if (json.HasField("mastery_rewards"))
		{
			// The rewards sit in a nested object, with the list stored under its "item" key. An
			// example shape is {"mastery_rewards": {"item": [...]}}.
			List<ServiceMissionRewardData> rewards = JSONObjectExtension_ServiceData.ToJSONList<ServiceMissionRewardData>(json.GetField("mastery_rewards"), "item");
			// Every reward's Type is overwritten with "item", whatever the JSON entries said.
			rewards.ForEach(x => x.Type = "item");
			MasteryRewards.AddRange(rewards);
		}

		OnyxMasteryEnabled = JSONUtils.ToJSONBool(json, "onyx_mastery_enabled", false);

        MetaCurrencyID = JSONUtils.ToJSONInt(json, "metacurrency_id", 0);
        MasteryCurrencyID = JSONUtils.ToJSONInt(json, "masterycurrency_id", 0);

		SiegeEnabled = JSONUtils.ToJSONBool(json, "guild_siege_enabled", false);

        MailboxRewardDelay = JSONUtils.ToJSONInt(json, "mailbox_delay", 0);

		// The battle speed, guild and squad gates default to 2, 3 and 50.
		BattleSpeedUnlockLevel = JSONUtils.ToJSONInt(json, "battle_speed_unlock_level", 2);

		GuildUnlockLevel = JSONUtils.ToJSONInt(json, "guild_unlock_level", 3);

		SquadUnlockRank = JSONUtils.ToJSONInt(json, "squad_unlock_rank", 50);
        RecycleAutoDeckCardsEnabled = JSONUtils.ToJSONBool(json, "salvaging_autodeck_cards_enabled", false);

		MaximumNumDecks = JSONUtils.ToJSONInt(json, "max_decks", 3);

		SlotMachineEnabled = JSONUtils.ToJSONBool(json, "slot_machine_enabled", false);
        // The slot machine base cost and increment both default to 25.
        SlotCostBase = JSONUtils.ToJSONInt(json, "slot_cost_base", 25);
        SlotCostIncrement = JSONUtils.ToJSONInt(json, "slot_cost_increment", 25);

		DailyAdGemRewardEnabled = JSONUtils.ToJSONBool(json, "daily_ad_hc_enabled", false);
		DailyAdGemReward = JSONUtils.ToJSONInt(json, "daily_ad_hc_amount", 0);

		AdResearchEnabled = JSONUtils.ToJSONBool(json, "ad_research_tube_enabled", false);

		HeroTrainingAdSpeedUpTime = JSONUtils.ToJSONInt(json, "hero_training_ad_speedup_time", 0);
		HeroTrainingAdSpeedUpEnabled = JSONUtils.ToJSONBool(json, "hero_training_ad_speedup_enabled", false);

		DeckTypes = JSONObjectExtension_ServiceData.ToJSONList<ServiceDeckTypeData>(json, "deck_type");

		// The default is the largest int value, Int32.MaxValue.
		RewardPopupSpeedLevel = JSONUtils.ToJSONInt(json, "reward_popup_speed_level", Int32.MaxValue);
		RewardPopupSpeedMultiplier = JSONUtils.ToJSONFloat(json, "reward_popup_speed_multiplier", 1.0f);

		// The list is reset to null first, so a repeated Map on JSON without "feature_lock" does
		// not keep the old locks.
		FeatureLevelLocks = null;
		if (json.HasField("feature_lock"))
		{
			FeatureLevelLocks = JSONObjectExtension_ServiceData.ToJSONList<ServiceFeatureLevelLockingData>(json, "feature_lock");
		}

		MysteryBoxDisplayCount = JSONUtils.ToJSONInt(json, "mystery_box_display", 0);

		GuildIslandEnabled = JSONUtils.ToJSONBool(json, "guild_island_enabled", false);
		GuildWarForumPostURL = JSONUtils.ToJSONString(json, "guild_war_forum_post_url", string.Empty);

		ComboMasteryForumPostURL = JSONUtils.ToJSONString(json, "combo_mastery_forum_post_url", string.Empty);
		ComboMasteryEnabled = JSONUtils.ToJSONBool(json, "combo_mastery_enabled", false);
		ComboBaseMultiplier = JSONUtils.ToJSONFloat(json, "combo_power_multiplier", 1.0f);
		ComboPreviewPoints = JSONUtils.ToJSONInt(json, "combo_mastery_combo_points_preview", 120);

		AdButtonSizeTest = JSONUtils.ToJSONBool(json, "ad_button_size", false);
		AmplitudeEnabled = JSONUtils.ToJSONBool(json, "amplitude_enabled", false);
		// The event names come from the "item" list inside the "amplitude_excluded" object, the
		// same nesting used for the mastery rewards.
		AmplitudeExcludedEvents = JSONUtils.ToJSONStringList(json.GetField("amplitude_excluded"), "item");

		AdArenaEnergyBonusEnabled = JSONUtils.ToJSONBool(json, "ad_arena_energy_bonus_enabled", false);

        AutoBattleEnabled = JSONUtils.ToJSONBool(json, "auto_battle_enabled", false);
    }

	/// <summary>
	/// Returns the level stored for the named feature. It returns 0 when no lock list was loaded or
	/// no entry matches. For example, with locks [{Feature "guild", Level 5}], the call
	/// FeatureLockLevel("guild") gives 5 and FeatureLockLevel("shop") gives 0.
	/// </summary>
	public int FeatureLockLevel(string feature)
	{
		if (FeatureLevelLocks == null)
		{
			return 0;
		}

		// List.Find returns the first entry whose Feature equals the name, using case-sensitive
		// string comparison, so with duplicate entries the earlier one wins. Find returns null
		// when nothing matches.
		ServiceFeatureLevelLockingData featureLock = FeatureLevelLocks.Find(delegate(ServiceFeatureLevelLockingData featureLockingData) { return featureLockingData.Feature == feature; });
		if (featureLock == null)
		{
			return 0;
		}
		return featureLock.Level;
	}
}
