/*
 * Maps the server's battle record into one object used to set up, replay or resume a battle. Map
 * first reads decks, commanders, enemy info, scenery, turns, the card map, outcome, rewards,
 * combos and battleground effects. When "state_data" is present, it then overwrites decks, hands,
 * health and deck counts from the attacker and defender states. It also pushes saved statuses and
 * stats into matching CardMap entries and picks player and enemy values through PlayerIsAttacker.
 * That comparison uses HostID and the current player's UserID, so it depends on the player manager
 * being set up.
 */
using System;
using System.Collections.Generic;
using DorvaDex.Data;

public class ServiceCombatData : DorvaDex.Data.ServiceData {
    /*
         * 1	mission
         * 4	raid
         * 5	hunting
         * 6	revenge
         * 7	gauntlet
      * 	9   challenge
         */

    public const int BATTLE_MISSION = 1;
    public const int BATTLE_RAID = 4;
    public const int BATTLE_HUNTING = 5;
    public const int BATTLE_REVENGE = 6;
    public const int BATTLE_GAUNTLET = 7;
    public const int BATTLE_PRACTICE = 8;
    public const int BATTLE_CHALLENGE = 9;
    public const int BATTLE_GUILD_WAR = 10;
    public const int BATTLE_GUILD_SIEGE = 11;

    // {"battle_id":6000,"host_id":22375,"host_is_attacker":true,"attack_commander":61,"attack_deck":[],"defend_commander":61,"defend_deck":[],"enemy_size":0,"enemy_id":0,"turn":[],"winner":false,
    //"kv_store":{"extra_data":"{\"attacker\":{\"primary_attack\":310552956,\"post_boost_primary_attack\":310552956,\"rarity_total\":7013,\"stats_base_total\":754428},
    //\"defender\":{\"primary_attack\":387031485,\"post_boost_primary_attack\":387031485,\"rarity_total\":12690,\"stats_base_total\":1332342}}",
    //"extra_battle_id":50,"is_valid":true,"host_manual":false},"card_map":[]}

    public long BattleID;
    public int BoardID;
    public int HostID;
    public bool HostIsAttacker;
    public int AttackCommanderID;
    public int AttackCommanderLevel;
    public List<ServiceCombatCardMapData> AttackDeck;
    public int DefendCommanderID;
    public int DefendCommanderLevel;
    public List<ServiceCombatCardMapData> DefendDeck;
    /// <summary>
    /// Enemy remaining deck size.
    /// </summary>
    public int EnemySize;
    public int EnemyID;
    public string EnemyName;
    public string EnemyGuildName;
    public int EnemyGuildIcon;
    public int EnemyMaxHealth;
    public int PlayerMaxHealth;
    public int MissionID;
    public List<ServiceCombatTurnData> Turns;
    public List<ServiceCombatCardMapData> CardMap;
    public string EndTime;
    public bool IsWinner;
    public bool IsLoser;
    public bool HasOutcome;
    public bool HasRewards;
    public int TerrainBundleID;
    public string TerrainImage;
    public string BackgroundImage;
    public string SkyImage;
    public List<ServiceRewardData> Rewards;
    public List<ServiceComboCardData> AvailableCombos;
    public List<ServiceComboCardData> AvailableHandCombos;
    public int BattleType;
    public int ChallengeType;
    public List<TrophyData> PlayerTrophies = new List<TrophyData>();
    public List<TrophyData> EnemyTrophies = new List<TrophyData>();

    //Battle resume
    public List<int> AttackerFieldUIDs;
    public List<int> DefenderFieldUIDs;

    public Dictionary<string, string> AttackerFieldOrder;
    public Dictionary<string, string> DefenderFieldOrder;

    public List<int> AttackerHand;
    public List<int> DefenderHand;

    public int AttackerHealth;
    public int AttackerMaxHealth;
    public int AttackerDeckSize;

    public int DefenderHealth;
    public int DefenderMaxHealth;
    public int DefenderDeckSize;

    public List<List<ServiceCombatStatusData>> AttackerCardStatuses;
    public List<List<ServiceCombatStatusData>> DefenderCardStatuses;

    /// <summary>
    /// Index of the second-to-last turn after padding. For example, five server turns give 3, and a
    /// single turn is padded to two and gives 0.
    /// </summary>
    public int resumeTurn;

    public List<int> AutoplayCardIds;
    public List<ServiceCardLevelUpData> CardLevelUpData;

    public List<ServiceCombatBattlegroundEffectData> BattlegroundEffects;

    public bool HeroSquadBonusActive;

    /// <summary>
    /// Pre-creates the main lists. The JSON constructor skips this because Map assigns them.
    /// </summary>
    public ServiceCombatData() {
        Turns = new List<ServiceCombatTurnData>();
        AttackDeck = new List<ServiceCombatCardMapData>();
        DefendDeck = new List<ServiceCombatCardMapData>();
        CardMap = new List<ServiceCombatCardMapData>();
        Rewards = new List<ServiceRewardData>();
        BattlegroundEffects = new List<ServiceCombatBattlegroundEffectData>();
    }

    public ServiceCombatData(JSONObject json) {
        Map(json);
    }

    #region Derived props

    //if MissionID is 0 then we're in pvp
    public bool IsPVP {
        // MissionID comes from kv_store's extra_battle_id, so a battle without that key counts as
        // PvP.
        get { return MissionID == 0; }
    }

    //did the player initiate the battle?
    public bool PlayerIsAttacker {
        get {
            // True when the host attacked and is the local player, or when the host defended and
            // is someone else. For example, HostIsAttacker false, HostID 22375 and local UserID
            // 500 gives true.
            return (HostIsAttacker && HostID == Managers.Player.UserID)
                    || (!HostIsAttacker && HostID != Managers.Player.UserID);
        }
    }

    #endregion

    #region IClientable

    public override void Map(JSONObject json) {
        base.Map(json);

        BattleID = JSONUtils.ToJSONLong(json, "battle_id", 0);
        HostID = JSONUtils.ToJSONInt(json, "host_id", 0);
        HostIsAttacker = JSONUtils.ToJSONBool(json, "host_is_attacker", false);
        AttackCommanderID = JSONUtils.ToJSONInt(json, "attack_commander", 0);
        // Commander levels default to 1 when absent; deck counts default to 0.
        AttackCommanderLevel = JSONUtils.ToJSONInt(json, "attack_commander_level", 1);
        AttackerDeckSize = JSONUtils.ToJSONInt(json, "attacker_deck_count", 0);
        if (json.HasField("attack_deck")) {
            AttackDeck = json.ToJSONList<ServiceCombatCardMapData>("attack_deck");
            // An explicit nonzero count takes priority. The list length is used only when the
            // count is missing or zero.
            if (AttackerDeckSize == 0) AttackerDeckSize = AttackDeck.Count;
        } else {
             
            // Without the key, the deck is reset to empty, so mapping the object again clears an
            // old deck.
            AttackDeck = new List<ServiceCombatCardMapData>();
        }
        DefenderDeckSize = JSONUtils.ToJSONInt(json, "defender_deck_count", 0);
        if (json.HasField("defend_deck")) {
            DefendDeck = json.ToJSONList<ServiceCombatCardMapData>("defend_deck");
            if (DefenderDeckSize == 0) DefenderDeckSize = DefendDeck.Count;
        } else {
             
            DefendDeck = new List<ServiceCombatCardMapData>();
        }
        DefendCommanderID = JSONUtils.ToJSONInt(json, "defend_commander", 0);
        DefendCommanderLevel = JSONUtils.ToJSONInt(json, "defend_commander_level", 1);

        EnemySize = JSONUtils.ToJSONInt(json, "enemy_size", 0);
        EnemyName = JSONUtils.ToJSONString(json, "enemy_name", string.Empty);
        EnemyGuildName = JSONUtils.ToJSONString(json, "enemy_guild_name", string.Empty);
        EnemyGuildIcon = JSONUtils.ToJSONInt(json, "enemy_guild_icon", 0);
        EnemyID = JSONUtils.ToJSONInt(json, "enemy_id", 0);
        PlayerMaxHealth = JSONUtils.ToJSONInt(json, "player_maxhealth", 0);
        EnemyMaxHealth = JSONUtils.ToJSONInt(json, "enemy_maxhealth", 0);

        AutoplayCardIds = JSONUtils.ToJSONIntList(json, "auto_play");

        JSONObject kv_store = json.GetField("kv_store");
        if (kv_store != null) {
            TerrainImage = JSONUtils.ToJSONString(kv_store, "terrain", string.Empty);
            TerrainBundleID = JSONUtils.ToJSONInt(kv_store, "asset_bundle", 0);
            BackgroundImage = JSONUtils.ToJSONString(kv_store, "background", string.Empty);
            SkyImage = JSONUtils.ToJSONString(kv_store, "sky", string.Empty);
            HeroSquadBonusActive = JSONUtils.ToJSONBool(kv_store, "hero_squad_active", false);
        }

        Turns = json.ToJSONList<ServiceCombatTurnData>("turn");
        CardMap = json.ToJSONList<ServiceCombatCardMapData>("card_map");
        // HasOutcome reflects whether the key exists. IsWinner and IsLoser are always opposites,
        // and both are copied onto the last turn.
        if (json.HasField("winner")) {
            HasOutcome = true;
            IsWinner = JSONUtils.ToJSONBool(json, "winner", false);
            IsLoser = !IsWinner;

            if (Turns.Count > 0) {
                Turns[Turns.Count - 1].OutcomeWin = IsWinner;
                Turns[Turns.Count - 1].OutcomeLoss = IsLoser;
            }
        }

        // HasRewards follows key presence, so it is true even when the rewards list is empty.
        if (json.HasField("rewards")) {
            HasRewards = true;
            Rewards = json.ToJSONList<ServiceRewardData>("rewards");
        } else {
            HasRewards = false;
            Rewards = new List<ServiceRewardData>();
        }

        AvailableCombos = json.ToJSONList<ServiceComboCardData>("available_combo_data");
        AvailableHandCombos = json.ToJSONList<ServiceComboCardData>("available_hand_combo_data");

        // These four values come from kv_store and default to 0. A MissionID of 0 makes IsPVP true
        // and MissionExists false.
        BoardID = JSONUtils.ToJSONInt(json.GetField("kv_store"), "board_id", 0);
        MissionID = JSONUtils.ToJSONInt(json.GetField("kv_store"), "extra_battle_id", 0);
        BattleType = JSONUtils.ToJSONInt(json.GetField("kv_store"), "battle_type", 0);
        ChallengeType = JSONUtils.ToJSONInt(json.GetField("kv_store"), "challenge_type", 0);


        // Load the same effect from attacker or defender - they get merged visually into a combined list
        BattlegroundEffects = json.ToJSONList<ServiceCombatBattlegroundEffectData>("battleground_effects");
        // The result is the neutral list, then the defender's, then the attacker's. Duplicates are
        // kept.
        BattlegroundEffects.AddRange(json.ToJSONList<ServiceCombatBattlegroundEffectData>("defender_battleground_effects"));
        BattlegroundEffects.AddRange(json.ToJSONList<ServiceCombatBattlegroundEffectData>("attacker_battleground_effects"));

        // Passed by ref so deserialization can replace the lists set by the field initializers.
        json.DeserializeField<List<TrophyData>>("player_trophy_data", ref PlayerTrophies);
        json.DeserializeField<List<TrophyData>>("enemy_trophy_data", ref EnemyTrophies);

        //Battle resume
        if (json.HasField("state_data")) {
            // state_data is expected to hold both attacker_state and defender_state. The defender
            // block below repeats these attacker steps exactly.
            JSONObject attacker = json.GetField("state_data").GetField("attacker_state");
            AttackerFieldUIDs = JSONUtils.ToJSONIntList(attacker, "field");
            AttackerHealth = JSONUtils.ToJSONInt(attacker, "health", 0);
            AttackerMaxHealth = JSONUtils.ToJSONInt(attacker, "max_health", 0);

            AttackerFieldOrder = attacker.GetField("hidden_field_order").ToDictionary();

            // A deck under state_data replaces the top-level one. The count is still filled from
            // it only when it is zero.
            if (json.GetField("state_data").HasField("attacker_deck")) {
                AttackDeck = json.GetField("state_data").GetField("attacker_deck").ToJSONList<ServiceCombatCardMapData>("units");
                if (AttackerDeckSize == 0) AttackerDeckSize = AttackDeck.Count;
            }

            // HAND and DECK SIZE
            AttackerHand = JSONUtils.ToJSONIntList(attacker, "hand");
            // Hand and drawn are counted as dictionary entries, and a null dictionary counts as 0.
            int hand = attacker.GetField("hand").ToDictionary() != null ? attacker.GetField("hand").ToDictionary().Count : 0;
            int drawn = attacker.GetField("drawn").ToDictionary() != null ? attacker.GetField("drawn").ToDictionary().Count : 0;
            // The count is reduced by drawn minus hand. For example, 20 with 7 drawn and 3 in hand
            // becomes 16.
            AttackerDeckSize -= (drawn - hand);

            // Saved unit entries are keyed from 1. ServiceCombatPreviousCardData subtracts one to
            // get zero-based UIDs that match CardMap.
            List<ServiceCombatPreviousCardData> attack_deck = attacker.ToJSONList<ServiceCombatPreviousCardData>("units");
            // Holds one status list per saved unit, in the order the units are read.
            AttackerCardStatuses = new List<List<ServiceCombatStatusData>>();
            foreach (var d in attack_deck) {
                AttackerCardStatuses.Add(d.Status);
            }

            // Each saved unit is matched to CardMap entries by UID. Matches get their statuses
            // merged and their stats restored; units with no match are skipped. This only works
            // because CardMap was mapped earlier in Map.
            foreach (var d in attack_deck) {
                foreach (var a in CardMap) {
                    if (a.CardUID == d.CardUID) {
                        a.SetStatus(d.Status);
                        a.Stats.UpdateOnBattleResume(d.BaseAttack, d.BaseDefense, d.BaseRarity, d.Skills);
                    }
                }
            }

            JSONObject defender = json.GetField("state_data").GetField("defender_state");
            DefenderFieldUIDs = JSONUtils.ToJSONIntList(defender, "field");
            DefenderHealth = JSONUtils.ToJSONInt(defender, "health", 0);
            DefenderMaxHealth = JSONUtils.ToJSONInt(defender, "max_health", 0);

            DefenderFieldOrder = defender.GetField("hidden_field_order").ToDictionary();

            if (json.GetField("state_data").HasField("defender_deck")) {
                DefendDeck = json.GetField("state_data").GetField("defender_deck").ToJSONList<ServiceCombatCardMapData>("units");

                if (DefenderDeckSize == 0) DefenderDeckSize = DefendDeck.Count;
            }

            // HAND and DECK SIZE
            DefenderHand = JSONUtils.ToJSONIntList(defender, "hand");
            hand = defender.GetField("hand").ToDictionary() != null ? defender.GetField("hand").ToDictionary().Count : 0;
            drawn = defender.GetField("drawn").ToDictionary() != null ? defender.GetField("drawn").ToDictionary().Count : 0;
            DefenderDeckSize -= (drawn - hand);

            List<ServiceCombatPreviousCardData> defend_deck = defender.ToJSONList<ServiceCombatPreviousCardData>("units");
            DefenderCardStatuses = new List<List<ServiceCombatStatusData>>();
            foreach (var d in defend_deck) {
                DefenderCardStatuses.Add(d.Status);
            }

            // Update the card map with statuses for this resume session
            foreach (var d in defend_deck) {
                foreach (var a in CardMap) {
                    if (a.CardUID == d.CardUID) {
                        a.SetStatus(d.Status);
                        a.Stats.UpdateOnBattleResume(d.BaseAttack, d.BaseDefense, d.BaseRarity, d.Skills);
                    }
                }
            }


            // Chosen after both sides are read. These override the top-level player_maxhealth,
            // enemy_maxhealth and enemy_size for resumed battles.
            PlayerMaxHealth = PlayerIsAttacker ? AttackerMaxHealth : DefenderMaxHealth;
            EnemyMaxHealth = PlayerIsAttacker ? DefenderMaxHealth : AttackerMaxHealth;
            EnemySize = PlayerIsAttacker ? DefenderDeckSize : AttackerDeckSize;

//		Insert a dummy turn 0 whenever there are fewer than two turns. This is to ensure expected behaviour with the GUI
//		related functions
            if (Turns.Count < 2) {
                var dummyTurn = new ServiceCombatTurnData();
                dummyTurn.Turn = 0;
                Turns.Insert(0, dummyTurn);
            }

            // After padding there are at least two turns, so this index is never negative.
            resumeTurn = Turns.Count - 2;
        }
    }

    #endregion

    public bool IsArenaBattle {
        // EnemyID is positive only when enemy_id was present and above zero.
        get { return EnemyID > 0; }
    }

    public bool InLiveBattle {
        get { return false; }
    }

    public bool MissionExists {
        // True only when kv_store supplied a positive extra_battle_id.
        get { return MissionID > 0; }
    }

    public override string ToString() {
        return
						string.Format("[ServiceCombatData: BattleID={0}, HostID={1}, HostIsAttacker={2}, AttackCommanderID={3}, " +
                              "AttackDeck={4}, DefendCommanderID={5}, EnemySize={6}, MissionID={7}, Turns={8}, CardMap={9}, " +
                              "EndTime={10}, IsWinner={11}, IsLoser={12}, InLiveBattle={13}, MissionExists={14}]",
                              BattleID, HostID, HostIsAttacker, AttackCommanderID, AttackerDeckSize, DefendCommanderID, EnemySize,
                              MissionID, Turns, CardMap, EndTime, IsWinner, IsLoser, InLiveBattle, MissionExists);
    }
}
