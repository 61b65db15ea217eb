/// <summary>
/// A member's guild role; the values are the ServiceGuildMemberData.ROLE_* values of Role.
/// </summary>
public enum TGuildRole
{
	Officer = ServiceGuildMemberData.ROLE_OFFICER,
	Leader = ServiceGuildMemberData.ROLE_LEADER,
}
