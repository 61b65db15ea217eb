/*
 * Records one guild activity-log entry read from JSON: which guild, who acted, on whom, when, and
 * a raw Type number that the TYPE_ constants name from 1 to 5.
 */
using DorvaDex.Data;

public class ServiceGuildActivityData : ServiceData
{
    // Activity Type
    public const int TYPE_JOIN = 1;
    public const int TYPE_KICK = 2;
    public const int TYPE_LEAVE = 3;
    public const int TYPE_PROMOTE = 4;
    public const int TYPE_DEMOTE = 5;

    public ServiceGuildActivityData() {}

    #region Properties
    public int GuildID { get; set; }
    public int ActivityID { get; set; }
    public long Timestamp { get; set; }
    public int Type { get; set; }
    public int UserID { get; set; }
    public string UserName { get; set; }
    public int TargetUserID { get; set; }
    public string TargetUserName { get; set; }
    public int TargetRole { get; set; }
    #endregion

    /// <summary>
    /// Only the parameterless constructor exists, so callers create the object and then call Map;
    /// missing keys leave numbers at 0 and strings empty, and TargetRole is read from member_role.
    /// </summary>
    public override void Map(JSONObject json)
    {
        this.GuildID = json.ToJSONInt("faction_id", 0);
        this.ActivityID = json.ToJSONInt("activity_id", 0);
        this.Timestamp = json.ToJSONLong("time", 0);
        this.Type = json.ToJSONInt("type", 0);
        this.UserID = json.ToJSONInt("user_id", 0);
        this.UserName = json.ToJSONString("user_name", string.Empty);
        this.TargetUserID = json.ToJSONInt("target_user_id", 0);
        this.TargetUserName = json.ToJSONString("target_user_name", string.Empty);
        this.TargetRole = json.ToJSONInt("member_role", 0);
    }
}
