/*
 * Holds one player's PVP arena data, filled from a JSON object. Points chooses between the
 * platinum rating and ordinary points, based on the rank data for the player's level.
 */
using DorvaDex.Data;

public class ServicePVPPlayerData : ServiceData
{
    public ServicePVPPlayerData()
    {
        
    }

    public ServicePVPPlayerData(JSONObject json)
    {
        Map(json);
    }

    public int Rank { get; set; }

    public int Level { get; set; }

    public int PVPPoints { get; set; }

    public int PlatinumPoints { get; set; }

    /// <summary>
    /// Looked up through Managers.Arena on each read, so the result follows the current Level.
    /// </summary>
    public int Points
    {
        // test that we are platinum or not
        get { return Managers.Arena.GetRankData(Level).IsPlatinum ? PlatinumPoints : PVPPoints; }
    }

    public int NextLevelPoints { get; set; }

    public int WinCount { get; set; }

    public int WinStreakWins { get; set; }

    public int WinStreakMaxWins { get; set; }

    public long WinStreakEndTime { get; set; }

    public float WinStreakBonus { get; set; }

    public override void Map(JSONObject json)
    {
        base.Map(json);

        Rank = json.ToJSONInt("rank", 0);
        Level = json.ToJSONInt("level", 0);
        // The JSON rating field feeds PlatinumPoints, and the points field feeds PVPPoints.
        PlatinumPoints = json.ToJSONInt("rating", 0);
        PVPPoints = json.ToJSONInt("points", 0);
        NextLevelPoints = json.ToJSONInt("next_level_points", 0);
        WinCount = json.ToJSONInt("win_count", 0);

        // Without winstreak_data the streak fields keep their prior values, which are zero on a
        // new object. Inside it, a missing max_wins becomes 10.
        if (json.HasField("winstreak_data"))
        {
            JSONObject winstreakDat = json.GetField("winstreak_data");

            WinStreakWins = winstreakDat.ToJSONInt("wins", 0);
            WinStreakMaxWins = winstreakDat.ToJSONInt("max_wins", 10);
            WinStreakEndTime = winstreakDat.ToJSONLong("end_time", 0L);
            WinStreakBonus = winstreakDat.ToJSONFloat("bonus", 0f);
        }
    }
}
