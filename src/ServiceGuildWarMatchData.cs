/*
 * Holds one guild war match as seen from the player's guild, read from us_ and them_ keys into
 * paired name, kill, icon and leader-list fields for each side. ServiceGuildWarData overwrites
 * PlayerGuildRank, and StartTime for its current match, after this mapping runs.
 */
using DorvaDex.Data;
using System.Collections.Generic;

public class ServiceGuildWarMatchData : ServiceData
{
    public const int MATCH_RESULT_MISSED = 0;
    public const int MATCH_RESULT_WIN = 1;
    public const int MATCH_RESULT_LOSS = 2;
    public int MatchID { get; set; }
    public string PlayerGuildName { get; set; }
    public int PlayerGuildRank { get; set; }
    public int PlayerGuildKills { get; set; }
    public int PlayerGuildIcon { get; set; }
    public List<ServiceRankLeaderboardData> PlayerLeaders = new List<ServiceRankLeaderboardData>();
    public string OpponentGuildName { get; set; }
    public int OpponentGuildRank { get; set; }
    public int OpponentGuildKills { get; set; }
    public int OpponentGuildIcon { get; set; }
    public List<ServiceRankLeaderboardData> OpponentLeaders = new List<ServiceRankLeaderboardData>();
    /// <summary>
    /// Holds one of the MATCH_RESULT codes: 0 missed, 1 win, 2 loss.
    /// </summary>
    public int Result { get; set; }
    public long StartTime { get; set; }
    public long EndTime { get; set; }

    /// <summary>
    /// Both leader lists are empty for a match built this way.
    /// </summary>
    public ServiceGuildWarMatchData()
    {
        PlayerLeaders = new List<ServiceRankLeaderboardData>();
        OpponentLeaders = new List<ServiceRankLeaderboardData>();
    }

    public ServiceGuildWarMatchData(JSONObject json)
    {
        Map(json);
    }

    public override void Map(JSONObject json)
    {
        base.Map(json);

        MatchID = json.ToJSONInt("id");
        PlayerGuildName = json.ToJSONString("us_name");
        PlayerGuildRank = json.ToJSONInt("guild_rank");
        PlayerGuildKills = json.ToJSONInt("us_kills");
        PlayerGuildIcon = json.ToJSONInt("us_icon");
        json.DeserializeField<List<ServiceRankLeaderboardData>>("us_leaders", ref PlayerLeaders);
        OpponentGuildName = json.ToJSONString("them_name");
        // The opponent's rank comes from enemy_guild_rank, not from a them_ key like the other
        // opponent fields.
        OpponentGuildRank = json.ToJSONInt("enemy_guild_rank");
        OpponentGuildKills = json.ToJSONInt("them_kills");
        OpponentGuildIcon = json.ToJSONInt("them_icon");
        json.DeserializeField<List<ServiceRankLeaderboardData>>("them_leaders", ref OpponentLeaders);
        Result = json.ToJSONInt("result");
        StartTime = json.ToJSONLong("start_time");
        EndTime = json.ToJSONLong("end_time");
    }
}
