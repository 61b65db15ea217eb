/*
 * Builds one battleground effect from server JSON. Map takes the effect ID from "id", or from
 * "bg_effect" when "id" is missing or zero. It uses that ID to look up a localized name and
 * description, with the raw JSON text as the fallback. It then reads the prefab asset, the
 * affected card IDs and one skill list from the nested "effect" object. After Map, Effects is
 * never null, so callers can loop over it without checking.
 */
using UnityEngine;
using System.Collections.Generic;
using LanviMex.Utils;
using DorvaDex.Data;

public class ServiceCombatBattlegroundEffectData : DorvaDex.Data.ServiceData {
    public int EffectID { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public string Icon { get; set; }
    public ServiceAssetPrefabData Asset;
    public List<ServiceSkillData> Effects { get; set; }
    public List<int> AffectedCards;

	public ServiceCombatBattlegroundEffectData() { }

	public ServiceCombatBattlegroundEffectData(JSONObject json) : base() {
		Map(json);
	}

	public override void Map(JSONObject json) {
        base.Map(json);
        EffectID = JSONUtils.ToJSONInt(json, "id", 0);
        // If neither key is present, EffectID stays 0. The localization keys then become
        // battleground_effect_0_name and battleground_effect_0_desc.
        if (EffectID == 0) {
            EffectID = JSONUtils.ToJSONInt(json, "bg_effect", 0);
        }

        Name = LocalizationUtil.getLocalizedString("Strings/battleground_effect_" + EffectID + "_name", JSONUtils.ToJSONString(json, "name", ""));
        Description = LocalizationUtil.getLocalizedString("Strings/battleground_effect_" + EffectID + "_desc", JSONUtils.ToJSONString(json, "desc", ""));
        Icon = JSONUtils.ToJSONString(json, "web_picture", "");

        json.DeserializeField<ServiceAssetPrefabData>("prefab", ref Asset);

        JSONObject effect_json = json.GetField("effect");
        if (effect_json != null) {
            effect_json.DeserializeField<List<int>>("card_ids", ref AffectedCards);

            // Only one skill key is used, checked in the order skill, add_skill, evolve_skill. An
            // empty add_skill or evolve_skill list does not assign Effects and does not fall
            // through to the next key.
            if (effect_json.HasField("skill")) {
                Effects = effect_json.DeserializeList<ServiceSkillData>("skill");
            } else if (effect_json.HasField("add_skill")) {
                List<ServiceSkillData> skills = effect_json.DeserializeList<ServiceSkillData>("add_skill");

                if (skills.Count > 0) {
                    Effects = skills;
                }
            } else if (effect_json.HasField("evolve_skill")) {
                List<ServiceSkillData> skills = effect_json.DeserializeList<ServiceSkillData>("evolve_skill");

                if (skills.Count > 0) {
                    Effects = skills;
                }
            }
        }

        // This covers a missing "effect" object, a missing skill key and empty add/evolve lists.
        if (Effects == null) {
            Effects = new List<ServiceSkillData>();
        }
	}

	public override string ToString() {
		return string.Empty;
	}
}
