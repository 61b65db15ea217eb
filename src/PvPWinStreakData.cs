/*
 * Win streak state read from JSON: current wins, streak end time and bonus.
 */
using Newtonsoft.Json;

public class PvpWinStreakData
{
    [JsonProperty("wins")]
    public int WinStreakWins
    {
        get; private set;
    }

    [JsonProperty("end_time")]
    public long WinStreakEndTime
    {
        get; private set;
    }

    [JsonProperty("bonus")]
    public float WinStreakBonus
    {
        get; private set;
    }

    [JsonProperty("max_wins")]
    public readonly int WinStreakMaxWins = 10;
}
