/*
 * Holds one guild member's record as Json.NET maps it from snake_case keys, with member roles and
 * online states kept as plain integer codes in the constants above. IsLeader and IsOfficer each
 * test Role for one exact code.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

public class ServiceGuildMemberData
{
    public const int ROLE_NONE = 0;
    public const int ROLE_OFFICER = 5;
    public const int ROLE_LEADER = 10;
    public const int ONLINE_NO = 0;
    public const int ONLINE_RECENT = 1;
    public const int ONLINE_NOW = 2;

    [JsonProperty("user_id")]
    public int UserID { get; set; }
    [JsonProperty("name")]
    public string Name { get; set; }
    [JsonProperty("level")]
    public int Level { get; set; }
    [JsonProperty("pvp_rank")]
    public int PVPRank { get; set; }
    [JsonProperty("commander_id")]
    public int CommanderID { get; set; }
    [JsonProperty("last_update_time")]
    public long LastUpdateTime { get; set; }
    [JsonProperty("online")]
    public int Online { get; set; }
    [JsonProperty("member_role")]
    public int Role { get; set; }
    [JsonProperty("trophy_data")]
    public readonly List<TrophyData> Trophies = new List<TrophyData>();

    public bool IsLeader
    {
        get { return Role == ROLE_LEADER; }
    }

    /// <summary>
    /// Exact match only, so a leader (Role 10) reports false here.
    /// </summary>
    public bool IsOfficer
    {
        get { return Role == ROLE_OFFICER; }
    }
}
