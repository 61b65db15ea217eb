using DorvaDex.Data;


/// <summary>Data for a possible unlock state for a Commander.</summary>
public class ServiceCommanderUnlockData : ServiceData
{
    public ServiceCommanderUnlockData() { }

    public ServiceCommanderUnlockData(JSONObject json)
    {
        Map(json);
    }


    /// <summary>Gets or sets the unlock entry's ID.</summary>
    public int ID { get; set; }

    /// <summary>Gets or sets the Commander's card ID.</summary>
    public int CardID { get; set; }

    /// <summary>Gets or sets the PvP rank required to unlock the Commander.</summary>
    public int PVPLevelReq { get; set; }

    /// <summary>Gets or sets the Commander's regular cost.</summary>
    public int RegularCost { get; set; }

    /// <summary>Gets or sets a value indicating whether this is a reward Commander.</summary>
    public bool IsReward { get; set; }

    /// <summary>Gets or sets the sort order of the Commander.</summary>
    public int Order { get; set; }

    // JSON MAPPING

    public override void Map(JSONObject json)
    {
        ID = json.ToJSONInt("id");
        // When "card_id" is absent, the card ID falls back to the entry ID.
        CardID = json.ToJSONInt("card_id", ID);
        PVPLevelReq = json.ToJSONInt("rank_req");
        RegularCost = json.ToJSONInt("sc_cost");
        // Only exactly 1 marks a reward. Any other value, for example 2, counts as false.
        IsReward = json.ToJSONInt("reward") == 1;
        Order = json.ToJSONInt("order");
    }
}
