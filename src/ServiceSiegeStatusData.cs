/*
 * Holds the current siege state for the player's guild and its matched opponent, filled in by Map
 * from one JSON object. Scalar fields are read with 0 or an empty string as the fallback. The
 * three location lists are read as typed lists. IsParticipating and IsMatched are not read from
 * JSON; Map derives them from whether the own and enemy location lists have any entries. The
 * parameterless constructor sets nothing, so Map must run before any property is read.
 */
using System.Collections.Generic;
using DorvaDex.Data;

public class ServiceSiegeStatusData : ServiceData 
{
    public ServiceSiegeStatusData()
    {}

    public int NumAttacks
    {
        get;
        set;
    }

    public int MaxAttacks
    {
        get;
        set;
    }

    public int Points
    {
        get;
        set;
    }
    
    public int EndRank
    {
        get;
        set;
    }

    public int OpponentEndRank
    {
        get;
        set;
    }

    public int PlayerGuildRank
    {
        get;
        set;
    }

    public int OpponentGuildID
    {
        get;
        set;
    }

    public int OpponentPoints
    {
        get;
        set;
    }

    public string OpponentGuildName
    {
        get;
        set;
    }
    
    public int OpponentGuildIcon 
    {
        get;
        set;
    }
    
    public int OpponentGuildRank
    {
        get;
        set;
    }

    public bool IsParticipating
    {
        get;
        set;
    }

    public bool IsMatched
    {
        get;
        set;
    }

    public int DefenseDeckID
    {
        get;
        set;
    }

    public int MinimumMemberReq
    {
        get;
        set;
    }

    public int LastUpdateTime 
    {
        get;
        set;
    }

    public int LastEnemyUpdateTime
    {
        get;
        set;
    }

    public List<ServiceSiegeLocationData> Locations
    {
        get;
        set;
    }
    
    public List<ServiceSiegeLocationData> EnemyLocations
    {
        get;
        set;
    }

    public List<ServiceSiegeLocationIslandData> AvailableLocations
    {
        get;
        set;
    }

    public override void Map(JSONObject json)
    {
        this.NumAttacks = JSONUtils.ToJSONInt(json, "num_attacks", 0);
        this.MaxAttacks = JSONUtils.ToJSONInt(json, "max_attacks", 0);
        this.Points = JSONUtils.ToJSONInt(json, "points", 0);
        this.EndRank = JSONUtils.ToJSONInt(json, "end_rank", 0);
        this.OpponentEndRank = JSONUtils.ToJSONInt(json,"enemy_end_rank",0);
        // PlayerGuildRank comes from "rank" while EndRank comes from "end_rank", so the two can
        // hold different values.
        this.PlayerGuildRank = JSONUtils.ToJSONInt(json, "rank", 0);
        this.OpponentGuildID = JSONUtils.ToJSONInt(json, "enemy_faction_id", 0);
        this.OpponentPoints = JSONUtils.ToJSONInt(json, "enemy_points", 0);
        this.OpponentGuildIcon = JSONUtils.ToJSONInt(json, "enemy_faction_icon", 0);
        this.OpponentGuildName = JSONUtils.ToJSONString(json, "enemy_faction_name", string.Empty);
        // The opponent also has two ranks: this one from "enemy_rank", and OpponentEndRank from
        // "enemy_end_rank".
        this.OpponentGuildRank = JSONUtils.ToJSONInt(json, "enemy_rank", 0);
        this.DefenseDeckID = JSONUtils.ToJSONInt(json, "defense_deck_id", 0);
        
        // The Count checks further down read these lists, so these assignments must come before
        // them.
        this.Locations = json.ToJSONList<ServiceSiegeLocationData>("locations");
        this.EnemyLocations = json.ToJSONList<ServiceSiegeLocationData>("enemy_locations");
        this.AvailableLocations = json.ToJSONList<ServiceSiegeLocationIslandData>("available_locations");
        // For example, two own locations and no enemy locations give IsParticipating true and
        // IsMatched false.
        this.IsParticipating = this.Locations.Count > 0;
        this.IsMatched = this.EnemyLocations.Count > 0;
        // MinimumMemberReq is read from "min_members", with 0 as the fallback.
        this.MinimumMemberReq = JSONUtils.ToJSONInt(json, "min_members", 0);

        // Both update times are stored as int. The slot machine's reset times are read as long.
        this.LastUpdateTime = JSONUtils.ToJSONInt(json, "last_update_time", 0);
        this.LastEnemyUpdateTime = JSONUtils.ToJSONInt(json, "enemy_last_update_time", 0);
    }
}
