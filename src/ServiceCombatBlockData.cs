/*
 * Holds one combat block: which card blocked (CardUID), with which skill, and by what value. It
 * can be built from the three values or mapped from JSON. When mapped, missing keys give 0, an
 * empty skill ID and 0.
 */
using UnityEngine;
using DorvaDex.Data;

public class ServiceCombatBlockData : DorvaDex.Data.ServiceData {
	//	{
	//    "card_uid": 0,
	//    "skill": "",
	//    "value" : 0
	//}

	public const string SKILL_ARMORED = "armored";

	public int CardUID { get; set; }
	public string SkillID { get; set; }
	public int Value { get; set; }

	public ServiceCombatBlockData() { }

	public ServiceCombatBlockData(int CardUID, string SkillID, int Value) : base() {
		this.CardUID = CardUID;
		this.SkillID = SkillID;
		this.Value = Value;
	}

	public ServiceCombatBlockData(JSONObject json) : base() {
		Map(json);
	}

	public override void Map(JSONObject json) {
		base.Map(json);
		CardUID = JSONUtils.ToJSONInt(json, "card_uid", 0);
		SkillID = JSONUtils.ToJSONString(json, "skill", string.Empty);
		Value = JSONUtils.ToJSONInt(json, "value", 0);
	}

	public override string ToString() {
        return string.Format ("[ServiceCombatBlockData: CardUID={0}, SkillID={1}, Value={2}]", CardUID, SkillID, Value);
    }
}
