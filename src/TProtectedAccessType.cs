/// <summary>
/// Who may join a guild: anyone, only the invited, or nobody. The values are the
/// ServiceGuildData.RECRUITMENT_* values of RecruitmentStatus.
/// </summary>
public enum TProtectedAccessType
{
	Public = ServiceGuildData.RECRUITMENT_OPEN,
	Private = ServiceGuildData.RECRUITMENT_INVITE,
	Private_Closed = ServiceGuildData.RECRUITMENT_CLOSED,
}
