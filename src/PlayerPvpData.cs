/*
 * PvP rank data extended with Json.NET-bound points, wins and a nested win-streak object whose
 * values are exposed through read-only pass-through properties.
 */
using Newtonsoft.Json;
using DorvaDex.Data;

public class PlayerPvpData : PvpRankData
{
	[JsonProperty("next_level_points")]
	public int NextLevelPoints { get; private set; }

	[JsonProperty("win_count")]
	public int WinCount { get; set; }

	/// <summary>
	/// Filled by Json.NET through the JsonProperty attribute even though it is private and
	/// readonly.
	/// </summary>
	[JsonProperty("winstreak_data")]
	private readonly PvpWinStreakData _winStreakData;

	public int WinStreakWins => _winStreakData.WinStreakWins;

	public int WinStreakMaxWins => _winStreakData.WinStreakMaxWins;

	public long WinStreakEndTime => _winStreakData.WinStreakEndTime;

	public float WinStreakBonus => _winStreakData.WinStreakBonus;

	public PlayerPvpData()
	{
	}
}
