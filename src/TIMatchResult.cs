/// <summary>
/// GuildWarMatchResults as plain ints, to set ServiceGuildWarMatchData.Result directly. Unknown,
/// for a match that cannot be found, is the same as None, so no result is shown for it.
/// </summary>
public static class TIMatchResult
{
	public const int Unknown = (int)GuildWarMatchResults.None;
}
