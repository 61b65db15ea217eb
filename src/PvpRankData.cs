/*
 * Arena rank data read from JSON, where Points switches between the points and rating fields by
 * rank level.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

public class PvpRankData
{
    [JsonProperty("rank")]
    public int Rank
    {
        get; private set;
    }

    [JsonProperty("level")]
    public int Level
    {
        get; private set;
    }

    [JsonProperty("points")]
    public int PVPPoints
    {
        get; private set;
    }

    [JsonProperty("rating")]
    public int PlatinumPoints
    {
        get; private set;
    }

    [JsonProperty("trophy_data")]
    public readonly List<TrophyData> Trophies = new List<TrophyData>();

    public int Points
    {
        get
        {
            // Looks up the rank data for Level on every read; platinum levels report rating,
            // others report points.
            return Managers.Arena.GetRankData(Level).IsPlatinum ? PlatinumPoints : PVPPoints;
        }
    }
}
