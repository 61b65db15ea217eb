/*
 * Holds one play step from the server: card UIDs, field slot, cooldown and the statuses applied.
 * HasStatus and GetStatusValue scan Status in order by StatusFlag and treat a null list as empty.
 */
using UnityEngine;
using System.Collections.Generic;
using DorvaDex.Data;

public class ServiceCombatPlayData : DorvaDex.Data.ServiceData {
    // 		"field" :	{
    // 			"refresh_deck" : [],	// list of card_uids
    // 			"refresh_deck_id" : [],	// list of card ids
    // 			"end" :	{
    // 				"card_uid" : 0,
    // 				"field_order" : -1
    // 			},
    // 			"step2" :	{
    // 				"card_uid" : 0,
    // 				"status" : []
    // 			},
    // 			"step3" : {
    // 				"card_uid" : 0,
    // 				"card_uid2" : 0
    // 			},
    // 			"hand" : [],
    // 			"hand_id" : [],
    // 			"sync_id" : 6964796,
    // 			{"cooldown":5,"status":[]}
    // 		}

    public int CardUID { get; set; }
    public int Card1UID { get; set; }
    public int Card2UID { get; set; }
    public int FieldOrder { get; set; }
    public int Cooldown { get; set; }
    public List<ServiceCombatStatusData> Status { get; set; }

    public ServiceCombatPlayData() { }

    public ServiceCombatPlayData(JSONObject json) : base() {
        Map(json);
    }

    public override void Map(JSONObject json) {
        base.Map(json);

        CardUID = JSONUtils.ToJSONInt(json, "card_uid", 0);
        Card1UID = JSONUtils.ToJSONInt(json, "card1_uid", 0);
        Card2UID = JSONUtils.ToJSONInt(json, "card2_uid", 0);
        // FieldOrder and Cooldown default to -1 rather than 0, so a real slot 0 or a cooldown of 0
        // stays distinct from a missing key.
        FieldOrder = JSONUtils.ToJSONInt(json, "field_order", -1);
        Cooldown = JSONUtils.ToJSONInt(json, "cooldown", -1);
        // Statuses arrive as a list, not a dictionary, so repeated flags can appear.
        Status = json.ToJSONList<ServiceCombatStatusData>("status");
    }

    /// <summary>
    /// Stops at the first match. With a null or empty list, the loop bound is 0 and the result is
    /// false.
    /// </summary>
    public bool HasStatus(string status_id) {
        for (int i = 0, iLen = (Status == null) ? 0 : Status.Count; i < iLen; i++) {
            if (Status[i].StatusFlag == status_id) {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns the value of the first entry with the flag, so later duplicates are ignored. def is
    /// returned when nothing matches; for example, GetStatusValue("x", 5) on an empty list gives 5.
    /// </summary>
    public int GetStatusValue(string status_id, int def = 0) {
        for (int i = 0, iLen = (Status == null) ? 0 : Status.Count; i < iLen; i++) {
            if (Status[i].StatusFlag == status_id) {
                return Status[i].StatusValue;
            }
        }

        return def;
    }

    private string StatusText {
        get {
            string st = string.Empty;
            foreach (ServiceCombatStatusData status in Status) {
                st += status.ToString();
            }
            return st;
        }
    }

    public override string ToString() {
        return string.Format("[ServiceCombatPlayData: CardUID={0}]", CardUID);
    }
}
