/*
 * Holds the record of one past siege for the player's guild and its opponent, filled in by Map
 * from a JSON object. Each property is read from a single JSON key, with 0, false or an empty
 * string passed as the fallback. Date is kept as the raw string and is not parsed here.
 */
using DorvaDex.Data;

public class ServiceSiegeHistoryData : ServiceData
{
    public ServiceSiegeHistoryData()
    {
    }

    public int EventID
    {
        get;
        set;
    }

    public int Points
    {
        get;
        set;
    }

    public int Rank
    {
        get;
        set;
    }

    public int OpponentGuildID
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

    public int OpponentPoints
    {
        get;
        set;
    }

    public int OpponentRank
    {
        get;
        set;
    }

    public bool IsWin
    {
        get;
        set;
    }

    public string Date
    {
        get;
        set;
    }

    public override void Map(JSONObject json)
    {
        this.EventID = JSONUtils.ToJSONInt(json, "event_id", 0);
        this.Points = JSONUtils.ToJSONInt(json, "points", 0);
        // Rank is taken from "end_rank", so it is the final standing for that event.
        this.Rank = JSONUtils.ToJSONInt(json, "end_rank", 0);
        // The payload's "enemy_faction" keys are what this class exposes as the opponent guild's
        // fields.
        this.OpponentGuildID = JSONUtils.ToJSONInt(json, "enemy_faction_id", 0);
        this.OpponentGuildName = JSONUtils.ToJSONString(json, "enemy_faction_name", string.Empty);
        this.OpponentGuildIcon = JSONUtils.ToJSONInt(json, "enemy_faction_icon", 0);
        this.OpponentPoints = JSONUtils.ToJSONInt(json, "enemy_points", 0);
        this.OpponentRank = JSONUtils.ToJSONInt(json, "enemy_end_rank", 0);
        this.IsWin = JSONUtils.ToJSONBool(json, "is_win", false);
        this.Date = JSONUtils.ToJSONString(json, "date", string.Empty);
    }
}
