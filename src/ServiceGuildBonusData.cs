using DorvaDex.Data;

public class ServiceGuildBonusData : ServiceData
{
    public ServiceGuildBonusData() { }

    #region Properties
    // Level 1-3
    public int Level { get; set; }

    // The Bonus Type. For example: Gold
    public int Type { get; set; }

    // How many active members we need to reach level
    public int ActiveMembers { get; set; }

    // The modifier for this bonus. This will be a percent in the form of 0.05 for 5%.
    public float GoldBonus { get; set; }

    // Determines whether we've met the active member requirement to achieve this level
    public bool Active { get; set; }
    #endregion

    public override void Map(JSONObject json)
    {
        // Every field falls back to zero or false when absent.
        this.Level = json.ToJSONInt("level", 0);
        this.Type = json.ToJSONInt("type", 0);
        this.ActiveMembers = json.ToJSONInt("active_members", 0);
        this.GoldBonus = json.ToJSONFloat("gold_bonus", 0.0f);
        // Read from the server as-is, not derived here from ActiveMembers.
        this.Active = json.ToJSONBool("active", false);
    }
}
