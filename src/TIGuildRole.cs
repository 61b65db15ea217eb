/// <summary>
/// TGuildRole as plain ints, to compare with ServiceGuildMemberData.Role directly.
/// </summary>
public static class TIGuildRole
{
	public const int Officer = (int)TGuildRole.Officer;
	public const int Leader = (int)TGuildRole.Leader;
}
