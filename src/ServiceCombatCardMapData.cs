/*
 * Extends card data with a combat-only unique ID, an optional display name, optional base stats
 * and a dictionary of statuses keyed by status flag. When mapped from JSON, the UID comes from the
 * key the object sits under, not from a field, and Stats is rebuilt from the same object. Name and
 * BaseStats fall back to the card manager's name and the current Stats when no value was set.
 * Status creates its dictionary on first read, so it never returns null.
 */
using UnityEngine;
using System.Collections.Generic;
using LanviMex.Utils;
using DorvaDex.Data;

public class ServiceCombatCardMapData : ServiceCardData {
    string _Name;
    ServiceCardStatsData _BaseStats;
    Dictionary<string, ServiceCombatStatusData> _Status;

	public ServiceCombatCardMapData() {}

    /// <summary>
    /// Base stats are cloned into a new object. The status dictionary is copied shallowly: the copy
    /// gets its own dictionary, so adding or replacing entries on one copy does not change the
    /// other.
    /// </summary>
    public ServiceCombatCardMapData(ServiceCombatCardMapData data) : base(data) {
        CardUID = data.CardUID;
        _Name = data._Name;
        if (data._BaseStats != null) {
            _BaseStats = new ServiceCardStatsData(data._BaseStats);
        }
        if (data._Status != null) {
            _Status = new Dictionary<string, ServiceCombatStatusData>(data._Status);
        }
    }

    public ServiceCombatCardMapData(int CardUID, int CardID, int Level) : base(CardID, Level) {
        this.CardUID = CardUID;
    }

    /// <summary>
    /// Health is written into the Stats set up by the base constructor. A null Name leaves the name
    /// to the card-manager fallback.
    /// </summary>
    public ServiceCombatCardMapData(int CardUID, int CardID, int Level, int Health, string Name = null) : base(CardID, Level) {
        this.CardUID = CardUID;
        this.Name = Name;
        Stats.Health = Health;
    }
	
	public ServiceCombatCardMapData(JSONObject json) : base() {
		Map(json);
	}
	
	/*
	 {
			"id":28693,
			"level":1,
			"full_info":{"attack":400,"defense":400,"rarity":0,"level":1,"id":28693,"skill":[{"skill_id":"evolve","value":0,"value_level":0,"expiration":0}]},
			"indexes":{
				"2":{"type":"flat","index":0,"duration":1,"value":30,"expiration_time":0},
				"3":{"type":"flat","index":5,"duration":3,"value":10,"expiration_time":0},
				"4":{"type":"flat","index":6,"duration":1,"value":30,"expiration_time":1360708770},
				"6":{"type":"flat","index":4,"duration":1,"value":0,"expiration_time":0}
			},
			"skills":{
				"hungry":{"value":90,"expiration":0,"skill_id":"hungry"},
				"evolve":{"value":0,"value_level":0,"expiration":0,"skill_id":"evolve"}
			},
			"health":0,
			"health_left":0,
			"health_base":0
			,"stats":{
				"attackbase":100,
				"defensebase":400,
				"rarity":0,
				"attacks":[0,16,0,0,0,2180,0],
				"defenses":[0,0,0,0,0,1220,1510],
				"durations":[0,23400,1600,0,0,1220,0],
				"enhancements":[0,0,0,0,0,0,0]
			},
			"status":{"hungry":50},
			"network_total":1220,
			"network_reduction":912,
			"network_additions":0,
			"network_last_update":0,
			"skill_points":"Vestigial,Evolve,Hungry",
		}
	 */
	public override void Map(JSONObject json) {
		base.Map(json);
		
		// For an entry keyed "12" inside its parent object, CardUID becomes 12.
		CardUID = DataExtensions.ToInt(json.Key);
		Stats = new ServiceCardStatsData(json);
		
	}

    public string Name{
        get {
            return _Name ?? Managers.Card.getCardName(CardID);
        }

        set {
            _Name = value;
        }
    }

    public ServiceCardStatsData BaseStats {
        get {
            return _BaseStats ?? Stats;
        }

        set {
            _BaseStats = value;
        }
    }

    public Dictionary<string, ServiceCombatStatusData> Status {
        get {
            if (_Status == null) {
                _Status = new Dictionary<string, ServiceCombatStatusData>();
            }
            return _Status;
        }
    }

    /// <summary>
    /// Merges rather than replaces. Each incoming status overwrites the entry with the same
    /// StatusFlag, and entries not in the list are kept. If the list repeats a flag, the last one
    /// wins. A null list changes nothing.
    /// </summary>
    public void SetStatus(List<ServiceCombatStatusData> status) {
        if (status == null) {
            return;
        }
        if (_Status == null) {
            _Status = new Dictionary<string, ServiceCombatStatusData>();
        }
        foreach (var s in status) {
            _Status[s.StatusFlag] = s;
        }
    }
	
	public override string ToString() {
        return string.Format("[ServiceCombatCardMapData: CardUID={0}, CardID={1}]", CardUID, CardID);
    }
}
