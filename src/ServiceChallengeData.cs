/*
 * Holds one challenge as read from the service. Map fills its identity, localized texts, speech,
 * energy settings, battle rewards and battleground effect IDs in a fixed order.
 * BattlegroundEffects turns those IDs into effect objects through the combat manager on each read.
 * The effect lists exist only after Map has run.
 */
using System;
using System.Collections.Generic;
using DorvaDex.Data;
using LanviMex.Data;
using LanviMex.Utils;

public class ServiceChallengeData : ServiceData
{
    public const int CHALLENGE_TYPE_PVP = 2;
    public const int CHALLENGE_TYPE_HERO_SQUAD = 3;
    public const int CHALLENGE_TYPE_BURGERBOSS = 4;

	public ServiceAssetPrefabData EnergyAsset;

	public List<ServiceRewardPackData> BattleRewardsItems;

	public ServiceChallengeData() : base()
	{
	}

	public ServiceChallengeData(JSONObject json)
	{
		Map(json);
	}

	public int ChallengeID
	{
		get;
		set;
	}

	public int Level
	{
		get;
		set;
	}

	public int Type
	{
		get;
		set;
	}

	public bool IsGuildChallenge
	{
		get;
		set;
	}

	public bool IsPvPChallenge
	{
		get
		{
			// Only type 2 counts as PvP; the hero squad constant is not checked by any property
			// here.
			return Type == CHALLENGE_TYPE_PVP;
		}
	}
	
	public bool IsBurgerBossChallenge
	{
		get
		{
			return Type == CHALLENGE_TYPE_BURGERBOSS;
		}
	}

	public string Name
	{
		get;
		set;
	}

	public string Description
	{
		get;
		set;
	}
	
	public string PromptText
	{
		get;
		set;
	}

	public ServiceSpeechData Speech
	{
		get;
		set;
	}

	public string EnergyName
	{
		get;
		set;
	}
	
	public int MaxEnergy
	{
		get;
		set;
	}

	public int Energy
	{
		get;
		set;
	}

	public long EnergyRechargeTime
	{
		get;
		set;
	}

	public long EnergyUpdateTime
	{
		get;
		set;
	}

	public int EnergyRefillCost
	{
		get;
		set;
	}

	public int BattleEnergyCost
	{
		get;
		set;
	}

	public int BattleRewardItemID
	{
		get;
		set;
	}

	public int BattleRewardItemAmount
	{
		get;
		set;
	}
	
	public int BattleRewardPoints
	{
		get;
		set;
	}
	
	public int BattleRewardMaxBonusPoints
	{
		get;
		set;
	}
	
	public List<ServiceChallengeRewardLevelData> BattleRewardLevels
	{
		get;
		set;
	}
	
	public List<ServiceCombatBattlegroundEffectData> BattlegroundEffects
	{
		get
		{
			// A new list is built on every read, in this order: general effects, then defender
			// effects, then attacker effects. An ID found in more than one list yields an entry
			// for each.
			List<ServiceCombatBattlegroundEffectData> result = new List<ServiceCombatBattlegroundEffectData>();
			foreach (int serviceEffectId in BattlegroundIDs)
			{
				result.Add(Managers.Combat.GetBattlegroundEffect(serviceEffectId));
			}
			
			foreach (int defEffectId in DefenderBattlegroundIDs)
			{
				result.Add(Managers.Combat.GetBattlegroundEffect(defEffectId));
			}
			
			foreach (int attEffectId in AttackerBattlegroundIDs)
			{
				result.Add(Managers.Combat.GetBattlegroundEffect(attEffectId));
			}
			
			return result;
		}
	}

    public List<int> BattlegroundIDs { get; private set; }
    public List<int> DefenderBattlegroundIDs { get; private set; }
    public List<int> AttackerBattlegroundIDs { get; private set; }

	public override void Map(JSONObject json)
	{
		base.Map(json);

		// ChallengeID is mapped first because all the localization keys below are formatted from
		// it.
		ChallengeID = json.ToJSONInt("id", 0);
		Level = json.ToJSONInt("level", 0);
		Type = json.ToJSONInt("type", 0);
		IsGuildChallenge = (json.ToJSONInt("guild_event", 0) == 1);
		
		// Each text is paired with a key such as "challenge_7_name" for ID 7.
		Name = LocalizationUtil.LocalizeString(json.ToJSONString("name", String.Empty), string.Format("challenge_{0}_name", ChallengeID));
		Description = LocalizationUtil.LocalizeString(json.ToJSONString ("desc", String.Empty), string.Format("challenge_{0}_desc", ChallengeID));

        if(json.HasField("speech"))
        {
            Speech = new ServiceSpeechData(json.GetField("speech"));
            // Lines are numbered from 1, so the first line of challenge 7 uses
            // "challenge_7_speech_1". Each line's Text is replaced with the localized result.
            int speechKey = 0;
            foreach(SpeechLine line  in Speech.Lines) {
                ++speechKey;
                line.Text = LocalizationUtil.LocalizeString(line.Text, string.Format("challenge_{0}_speech_{1}", ChallengeID, speechKey));
            }
        }

		// Energy
		json.DeserializeField<ServiceAssetPrefabData>("energy_prefab", ref EnergyAsset);
		// Without an "energy" object the energy properties keep their current values and are not
		// reset.
		if (json.HasField("energy"))
		{
			JSONObject energyData = json.GetField("energy");
			EnergyName = LocalizationUtil.LocalizeString(energyData.ToJSONString("display_name", String.Empty), string.Format("challenge_{0}_energy", ChallengeID));
			MaxEnergy = energyData.ToJSONInt("max_value", 0);
			Energy = energyData.ToJSONInt("current_value", 0);
			EnergyRechargeTime = energyData.ToJSONLong("recharge_time", 0);
			EnergyUpdateTime = energyData.ToJSONLong("last_recharge_time", 0);
			EnergyRefillCost = energyData.ToJSONInt("recharge_cost", 0);
			// A missing battle cost means one energy per battle.
			BattleEnergyCost = energyData.ToJSONInt("battle_cost", 1);
		}
		
		BattleRewardItemID = 0;
		BattleRewardItemAmount = 1;
		BattleRewardPoints = 1;
		// Win points default to 1 whether or not the object is present. The max bonus is set only
		// when "battle_reward" exists.
		if (json.HasField("battle_reward"))
		{
			BattleRewardPoints = json.GetField("battle_reward").ToJSONInt("win_points", 1);
			BattleRewardMaxBonusPoints = json.GetField("battle_reward").ToJSONInt("max_bonus_points", 0);
		}
		BattleRewardLevels = json.ToJSONList<ServiceChallengeRewardLevelData>("battle_reward_levels");
		
		// These lines set the item ID and amount again, so the defaults assigned above are always
		// replaced, with 0 and 1 when the fields are absent.
		BattleRewardItemID = json.ToJSONInt("reward_item_id", 0);
		BattleRewardItemAmount = json.ToJSONInt("reward_item_amount", 1);
		if (json.HasField("reward_items"))
		{
			json.DeserializeField<List<ServiceRewardPackData>>("reward_items", ref BattleRewardsItems);
		}
		else
		{
			// With no explicit reward list, one reward pack is built from the single item ID and
			// amount, so BattleRewardsItems always ends up with at least that entry.
			ServiceRewardPackData rewards = new ServiceRewardPackData(BattleRewardItemID, BattleRewardItemAmount, 999, false);
			BattleRewardsItems = new List<ServiceRewardPackData>();
			BattleRewardsItems.Add(rewards);
		}
		// Battlegrounds
		BattlegroundIDs = json.ToJSONIntList("battleground_id");
		DefenderBattlegroundIDs = json.ToJSONIntList("defender_battleground_id");
		AttackerBattlegroundIDs = json.ToJSONIntList("attacker_battleground_id");
	}
}
