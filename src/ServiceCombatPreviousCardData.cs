using System.Collections.Generic;
using DorvaDex.Data;

// Used to keep track of a card's status on a battle resume
public class ServiceCombatPreviousCardData : DorvaDex.Data.ServiceData {
    //		"1":{
    //			"a":0,
    //			"m":360,
    //			"r":0,
    //			"st":{
    //				"dazed":1,
    //				"skill_value":{"hungry":{"value":50}}
    //				},
    //			"sk":{
    //				"hungry":{"value":90,"expiration":0,"skill_id":"hungry"}
    //			}
    //		},
    //		"2":{
    //			"a":0,
    //			"m":370,
    //			"r":0,
    //			"st":{},
    //			"sk":{}
    //		}

    public int CardUID;
    public List<ServiceCombatStatusData> Status;
    public List<ServiceSkillData> Skills;
    public int BaseAttack;
    public int BaseDefense;
    public int BaseRarity;

    public ServiceCombatPreviousCardData() { }

    public ServiceCombatPreviousCardData(JSONObject json) : base() {
        Map(json);
    }

    public override void Map(JSONObject json) {
        // -1 because back when we didn't count CommanderID as UID 0, we started at 1, 
        // but we count at 0 now. This is only needed because we send cards uid indexed from 1 for a resume
        CardUID = int.Parse(json.Key) - 1;
        BaseAttack = JSONUtils.ToJSONInt(json, "a", 0);
        // Base defense is stored under "m".
        BaseDefense = JSONUtils.ToJSONInt(json, "m", 0);
        BaseRarity = JSONUtils.ToJSONInt(json, "r", 0);
        Dictionary<string, string> st_list = json.GetField("st").ToDictionary();

        Status = new List<ServiceCombatStatusData>();
        foreach (var st in st_list) {
            string status = st.Key;
            // "fast" is stored under the "wait" flag, so both read as one status.
            if (status == "fast") {
                status = "wait";
            }
            int n;
            // A numeric value is stored as the number with empty text. Otherwise n is 0 after the
            // failed TryParse, and the raw value becomes the text.
            if (int.TryParse(st.Value, out n)) {
                Status.Add(new ServiceCombatStatusData(CardUID, status, n, string.Empty));
            } else {
                Status.Add(new ServiceCombatStatusData(CardUID, status, n, st.Value));
            }
        }

        // Each entry under skill_value becomes a "skill_value" status, with the skill id as its
        // text. int.Parse throws if the value is not an integer.
        if (json.GetField("st").HasField("skill_value")) {
            JSONObject s = json.GetField("st").GetField("skill_value");
            Dictionary<string, string> dict = s.ToDictionary();
            foreach (var d in dict) {
                Status.Add(new ServiceCombatStatusData(CardUID, "skill_value", int.Parse(d.Value), d.Key));
            }
        }

        Skills = json.DeserializeList<ServiceSkillData>("sk");
    }
}
