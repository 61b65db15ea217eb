/*
 * Holds the player's profile as sent by the server: currencies, energy and stamina timers, XP and
 * level, arena stats, boosts, ad state, and per-skill and per-rarity counts. Both constructors
 * create the nested flag and level-reward objects and both dictionaries before anything else, so
 * Map can fill them in place instead of replacing them. Map reads each key with its own fallback,
 * and it returns early on a null payload, leaving the current values untouched.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LanviMex.Utils;
using DorvaDex.Data;

public class ServiceUserData : ServiceData
{
    public int UserID { get; set; }

    public string Name { get; set; }

    public string UserKey { get; set; }

    public DateTime InstallDate { get; set; }

    public int Level { get; set; }

    public int ActiveDeckID { get; set; }

    public int DefenseDeckID { get; set; }

    public int LocationID { get; set; }

    public int LastUpdateTime { get; set; }

    public int HardCurrency { get; set; }

    public int SoftCurrency { get; set; }

    public int MaxSoftCurrency { get; set; }

    public int XP { get; set; }

    public int BaseXP { get; set; }

    public int NextXP { get; set; }

    public int Energy { get; set; }

    public int EnergyRechargeTime { get; set; }

    public int EnergyUpdateTime { get; set; }

    public int MaxEnergy { get; set; }

    public int Stamina { get; set; }

    public int MaxStamina { get; set; }

    public int StaminaRechargeTime { get; set; }

    public int LastStaminaTime { get; set; }

    public int SalvagePoints { get; set; }

    public int MaxSalvage { get; set; }

    public int MaxCards { get; set; }

    public int MaxResearchSlots { get; set; }

    public int ArenaRating { get; set; }

    public int ArenaLevel { get; set; }

    public int ArenaWins { get; set; }

    public int PvEWins { get; set; }

    public int DiscoveredCards { get; set; }

    public int DiscoveredCombos { get; set; }

    public bool UsingBattlefieldCombos { get; set; }

    public ServiceUserFlagData Flags { get; set; }
    
    public ServiceLevelRewardData LevelReward { get; set; }

    public Dictionary<string, int> TopDeckSkills { get; set; }

    public Dictionary<int, int> CardsByRarity { get; set; }

    public int BoostLevel { get; set; }

    public int BoostEndTime { get; set; }

    public bool LootBoostActive { get; set; }

    public int LootBoostEndTime { get; set; }

    public int ResearchAdAvailable { get; set; }

    public bool DailyAdViewed { get; set; }

    public int PromoIAPPurchased { get; set; }

    public ServiceUserData()
    {
        // A freshly built instance already holds empty nested objects and dictionaries, ready to
        // be read or mapped into.
        Flags = new ServiceUserFlagData();
        LevelReward = new ServiceLevelRewardData();
        TopDeckSkills = new Dictionary<string, int>();
        CardsByRarity = new Dictionary<int, int>();
    }

    public ServiceUserData(JSONObject json)
    {
        Flags = new ServiceUserFlagData();
        LevelReward = new ServiceLevelRewardData();
        TopDeckSkills = new Dictionary<string, int>();
        CardsByRarity = new Dictionary<int, int>();
        Map(json);
    }

    public override void Map(JSONObject json)
    {
        // A null payload leaves the object as it was rather than resetting it.
        if (json == null)
        {
            return;
        }
        base.Map(json);
        UserID = JSONUtils.ToJSONInt(json, "user_id", 0);
        Name = JSONUtils.ToJSONString(json, "name", string.Empty);
        // DateTime.Parse on the time-only fallback gives the current date at midnight. Any string
        // it cannot parse throws a FormatException.
        InstallDate = DateTime.Parse(JSONUtils.ToJSONString(json, "install_date", "00:00:00"));
        // Flags and LevelReward are mapped in place, so their earlier values survive when their
        // keys are absent.
        if (json.HasField("flags"))
        {
            Flags.Map(json.GetField("flags"));
        }
        if (json.HasField("level_rewards"))
        {
            LevelReward.Map(json.GetField("level_rewards"));
        }
        LocationID = JSONUtils.ToJSONInt(json, "location_id", 0);
        LastUpdateTime = JSONUtils.ToJSONInt(json, "last_update_time", 0);
        // Hard currency is read from "tokens" and soft currency from "money".
        HardCurrency = JSONUtils.ToJSONInt(json, "tokens", 0);
        SoftCurrency = JSONUtils.ToJSONInt(json, "money", 0);
        MaxSoftCurrency = JSONUtils.ToJSONInt(json, "money_cap", 0);
        Energy = JSONUtils.ToJSONInt(json, "energy", 0);
        Stamina = JSONUtils.ToJSONInt(json, "stamina", 0);
        MaxStamina = JSONUtils.ToJSONInt(json, "max_stamina", 0);
        MaxEnergy = JSONUtils.ToJSONInt(json, "max_energy", 0);
        // The two recharge times fall back to 60 and 300 rather than 0.
        EnergyRechargeTime = JSONUtils.ToJSONInt(json, "energy_recharge_time", 60);
        EnergyUpdateTime = JSONUtils.ToJSONInt(json, "last_energy_update_time", 0);
        StaminaRechargeTime = JSONUtils.ToJSONInt(json, "stamina_recharge_time", 300);
        LastStaminaTime = JSONUtils.ToJSONInt(json, "last_stam_update_time", 0);
        SalvagePoints = JSONUtils.ToJSONInt(json, "salvage", 0);
        ActiveDeckID = JSONUtils.ToJSONInt(json, "active_deck", 0);
        BaseXP = JSONUtils.ToJSONInt(json, "base_xp", 0);
        NextXP = JSONUtils.ToJSONInt(json, "next_xp", 0);
        XP = JSONUtils.ToJSONInt(json, "xp", 0);
        // Level and arena level fall back to 1, not 0.
        Level = JSONUtils.ToJSONInt(json, "level", 1);
        // The 150 and 50 fallbacks apply only when "caps" exists without those keys. With no
        // "caps" object, both caps keep their current values, which are 0 on a new instance.
        if (json.HasField("caps"))
        {
            JSONObject field = json.GetField("caps");
            MaxSalvage = JSONUtils.ToJSONInt(field, "max_salvage", 150);
            MaxCards = JSONUtils.ToJSONInt(field, "max_cards", 50);
        }
        MaxResearchSlots = JSONUtils.ToJSONInt(json, "max_research_slots", 0);
        ArenaRating = JSONUtils.ToJSONInt(json, "pvp_rating", 0);
        ArenaLevel = JSONUtils.ToJSONInt(json, "pvp_level", 1);
        ArenaWins = JSONUtils.ToJSONInt(json, "pvp_wins", 0);
        PvEWins = JSONUtils.ToJSONInt(json, "num_missions_won", 0);
        DiscoveredCards = JSONUtils.ToJSONInt(json, "discovered_cards", 0);
        DiscoveredCombos = JSONUtils.ToJSONInt(json, "discovered_combos", 0);
        // Any positive value counts as true.
        UsingBattlefieldCombos = JSONUtils.ToJSONInt(json, "battlefield_combos", 0) > 0;
        BoostLevel = JSONUtils.ToJSONInt(json, "boost_level", 0);
        BoostEndTime = JSONUtils.ToJSONInt(json, "boost_end_time", 0);
        LootBoostActive = JSONUtils.ToJSONBool(json, "loot_booster_active", false);
        LootBoostEndTime = JSONUtils.ToJSONInt(json, "loot_booster_end_time", 0);
        ResearchAdAvailable = JSONUtils.ToJSONInt(json, "research_ad_available", 0);
        DailyAdViewed = JSONUtils.ToJSONBool(json, "daily_ad_viewed", false);
        // Entries are written to dictionaries that Map never clears; a repeated key overwrites
        // its earlier value.
        if (json.HasField("top_deck_skills"))
        {
            foreach (JSONObject skillCount in json.GetField("top_deck_skills").list)
            {
                TopDeckSkills[skillCount.Key] = skillCount.OwnToJSONInt(0);
            }
        }
        if (json.HasField("cards_by_rarity"))
        {
            foreach (JSONObject rarityCount in json.GetField("cards_by_rarity").list)
            {
                int rarity = 0;
                // Keys that are not integers, such as "abc", are skipped rather than throwing.
                if (int.TryParse(rarityCount.Key, out rarity))
                {
                    CardsByRarity[rarity] = rarityCount.OwnToJSONInt(0);
                }
            }
        }
        PromoIAPPurchased = JSONUtils.ToJSONInt(json, "promo_iap_purchased", 0);
    }
}
