/*
 * Reads a leaderboard reply: the "rankings" object supplies the update time, name, note and
 * leaderboard rows, and the echoed "request" object supplies which ranking index was asked for.
 */
using System.Collections.Generic;
using DorvaDex.Data;

public class GetRankingsResponse : GameServiceResponse
{
	/// <summary>
	/// Starts as an empty list, so it is non-null when "rankings" is absent; DeserializeField
	/// writes into it by reference.
	/// </summary>
	public readonly List<ServiceRankLeaderboardData> Rankings = new List<ServiceRankLeaderboardData>();

	public int NextUpdateTime { get; set; }

	public string Name { get; set; }

	public string Note { get; set; }

	public int RankingIndex { get; set; }

	public GetRankingsResponse(JSONObject json)
		: base(json)
	{
		if (json.HasField("rankings"))
		{
			JSONObject field = json.GetField("rankings");
			NextUpdateTime = field.ToJSONInt("next_update_time");
			Name = field.ToJSONString("name");
			Note = field.ToJSONString("note");
			field.DeserializeField<List<ServiceRankLeaderboardData>>("data", ref Rankings);
		}
		if (json.HasField("request"))
		{
			RankingIndex = json.GetField("request").ToJSONInt("ranking_index");
		}
	}
}
