/// <summary>
/// A guild war match's result; the values are the ServiceGuildWarMatchData.MATCH_RESULT_* values
/// of Result. None, a match not played, has no result to show.
/// </summary>
public enum GuildWarMatchResults
{
	None = ServiceGuildWarMatchData.MATCH_RESULT_MISSED,
}
