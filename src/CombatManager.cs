using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Newtonsoft.Json.Serialization;
using Newtonsoft.Json;

using DorvaDex.Data;

/// <summary>
/// Manages the combat data when in combat.
/// </summary>
public class CombatManager : GameManager
{
	// Public Members
	public TCombatType CombatType;

	// Properties
    public ServiceCombatData CombatData { get; private set; }
    public string PrevBattleJSON { get; private set; }
    public ServiceCombatData PrevBattleData { get; private set; }
    public List<ServiceCombatBattlegroundEffectData> BattlegroundEffects { get; private set; }

    // Cache the animation data, so we don't have to do Linq statements every time
    // NOTE: We are using the Skill UID for the Key.
    public Dictionary<string, ServiceCombatAnimationData> AnimationConfigs { get; private set; }

    #region Startup / Shutdown

    public override void Startup()
    {
        // This data is passed in through the Initialization endpoint so we don't duplicate the data in multiple places
        // Also it cannot be static, because we only want the one that was passed in that specific time.
        PrevBattleJSON = Managers.Initialization.LastResponse.PrevBattleData;
        BattlegroundEffects = Managers.Initialization.LastResponse.BattlegroundEffects;

        _status = TManagerStatus.Started;
    }

    public override void Shutdown()
    {
        _status = TManagerStatus.Shutdown;
    }

    #endregion

    #region API Response

    public override void OnAPIResponse(JSONObject json)
    {

        if (json.HasField("battle_data"))
        {
            // Compare the combat ID to we can alert if we are starting or resuming a battle.
            long oldID = CombatData == null ? 0 : CombatData.BattleID;

            CombatData = json.ToJSONValue<ServiceCombatData>("battle_data", null);
            // Any fresh battle data clears the parsed earlier battle, so ResumePreviousBattle
            // cannot later overwrite the live battle with stale data.
            PrevBattleData = null;

            // Alert that we are updated the combat data.
            if (CombatData.BattleID == oldID)
            {
                Messenger<ServiceCombatData>.Broadcast("COMBAT_UPDATED", CombatData);
            }
            else
            {
                Messenger<ServiceCombatData>.Broadcast("COMBAT_STARTED", CombatData);
            }
        }

        //--------------------------------------------------
        // Battleground Effects
        //--------------------------------------------------
        if (json.HasField("battleground_effect_data"))
        {
            // Replaces the whole list that Startup took from the initialization response.
            BattlegroundEffects = json.ToJSONList<ServiceCombatBattlegroundEffectData>("battleground_effect_data");
        }

        //--------------------------------------------------
        // Skill Animation Data
        //--------------------------------------------------
        if (json.HasField("skill_animation_data"))
        {
            // We need to use JSONConvert to deserialize the data because we have very specific JSON Property names and
            // they don't match the variable names
            string jsonStr = json.GetField("skill_animation_data").baseString;
            List<ServiceCombatAnimationData> configs = JsonConvert.DeserializeObject<List<ServiceCombatAnimationData>>(jsonStr);
            // The cache is rebuilt from scratch on every response rather than merged.
            // Dictionary.Add throws if two configs list the same skill UID.
            AnimationConfigs = new Dictionary<string, ServiceCombatAnimationData>();
            foreach (ServiceCombatAnimationData data in configs)
            {
                foreach (string skill in data.Skills)
                {
                    AnimationConfigs.Add(skill, data);
                }
            }
        }
    }

    #endregion

    #region Battle Control

    public void ParsePreviousBattleData()
    {
        // PrevBattleJSON is set only in Startup, so this must run after Startup.
        JSONObject json = new JSONObject(PrevBattleJSON, true);
        PrevBattleData = json.ToJSONValue<ServiceCombatData>(null, null);
    }

    // Helper method to get Battleground Effect by ID
    public ServiceCombatBattlegroundEffectData GetBattlegroundEffect(int EffectID)
    {
        // Returns null when no effect has this ID.
        return BattlegroundEffects.FirstOrDefault(x => x.EffectID == EffectID);
    }

    public ServiceCombatCardMapData GetCombatCardData(int cardUID)
    {
        foreach (ServiceCombatCardMapData cd in CombatData.CardMap)
        {
            if (cd.CardUID == cardUID)
                return cd;
        }
        return null;
    }

    public void ResumePreviousBattle()
    {
        // ParsePreviousBattleData must run first, or CombatData becomes null. No COMBAT_STARTED or
        // COMBAT_UPDATED is broadcast here.
        CombatData = PrevBattleData;
        PrevBattleData = null;
    }

    public ServiceComboCardData GetComboResult(int Card1UID, int Card2UID)
    {
        foreach (ServiceComboCardData cardCombo in CombatData.AvailableCombos)
        {
            // The match ignores card order, so (5, 9) finds a combo stored as (9, 5). Battlefield
            // combos are checked before hand combos, and the first match wins.
            if (cardCombo.ComboCard1UID == Card1UID && cardCombo.ComboCard2UID == Card2UID || cardCombo.ComboCard1UID == Card2UID && cardCombo.ComboCard2UID == Card1UID)
            {
                return cardCombo;
            }
        }

        foreach (ServiceComboCardData cardCombo in CombatData.AvailableHandCombos)
        {
            if (cardCombo.ComboCard1UID == Card1UID && cardCombo.ComboCard2UID == Card2UID || cardCombo.ComboCard1UID == Card2UID && cardCombo.ComboCard2UID == Card1UID)
            {
                return cardCombo;
            }
        }

        return null;
    }

    public ServiceComboCardData GetBestComboResultForCard(int cardUID)
    {
        ServiceComboCardData result = null;

        int bestCombo = 0;

        foreach (ServiceComboCardData comboCard in CombatData.AvailableCombos)
        {
            if (comboCard.ComboCard1UID != cardUID && comboCard.ComboCard2UID != cardUID)
                continue;
            // Only a strictly greater Power replaces the current best, so on a tie the earlier
            // combo stays. A combo with Power 0 or less is never picked, so null means none
            // qualified. Hand combos are not searched.
            if (comboCard.Stats.Power > bestCombo)
            {
                result = comboCard;
                bestCombo = comboCard.Stats.Power;
            }
        }

        return result;
    }

    #endregion

    #region API Calls

    // Plays an individual card
    public void PlayCard(int cardUID, int cardUID2, Action<PlayCardResponse> callback = null)
    {
        // use cardUID2 to round out the case where we want to play a combo with just ONE Card, so simply put the cardUID2 into the cardUID field so it plays as if it's a single card.
        if (cardUID == 0)
        {
            // A first UID of 0 means the slot is empty, so PlayCard(0, 42) sends 42 as a single
            // card with 0 as the second.
            cardUID = cardUID2;
            cardUID2 = 0;
        }

        // Determines what service call to use based on whether we are playing with Battlefield combos or not
        if (Managers.Player.UsingBattlefieldCombos)
            StartCoroutine(Service.PlayCard_BattlefieldCombos(CombatData.HostID, CombatData.BattleID, cardUID, cardUID2, callback));
        else
            StartCoroutine(Service.PlayCard(CombatData.HostID, CombatData.BattleID, cardUID, cardUID2, callback));
    }

    // Skips the play for the current turn
    public void SkipPlayCard(Action<PlayCardResponse> callback = null)
    {
        // Player wants to skip playing a card this turn
        StartCoroutine(Service.SkipPlayCard(CombatData.HostID, CombatData.BattleID, callback));
    }

    public void ForfeitBattle(Action<PlayCardResponse> callback)
    {
        // Player wants to forfeit the battle altogether
        StartCoroutine(Service.ForfeitBattle(callback));
    }

    #endregion
}
