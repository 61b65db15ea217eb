/*
 * Leaderboard row deserialized with Newtonsoft, mapping short JSON keys such as p, faction_id and
 * stat onto named members on top of the rank data.
 */
using Newtonsoft.Json;
using DorvaDex.Data;

public class ServiceRankLeaderboardData : PvpRankData
{
	public ServiceRankLeaderboardData() : base()
	{
	}

	[JsonProperty("user_id")]
	public readonly int UserId;

	[JsonProperty("p")]
	public readonly float Percentage;

	[JsonProperty("faction_id")]
	public int GuildID
	{
		get;
		set;
	}

	[JsonProperty("icon")]
	public int GuildIcon
	{
		get;
		set;
	}

	[JsonProperty("commander")]
	public readonly CardId Commander;

	/// <summary>
	/// Stat and Name start as empty strings, not null.
	/// </summary>
	[JsonProperty("stat")]
	public readonly string Stat = string.Empty;

	[JsonProperty("name")]
	public readonly string Name = string.Empty;
}
