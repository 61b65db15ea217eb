/*
 * Response types for guild actions: creating, updating, joining and leaving guilds, setting the
 * message and settings, assigning a leader, promoting, demoting and kicking members, and sending,
 * revoking, accepting or rejecting invites. All fifteen classes declare no members of their own
 * and only forward the JSON to GameServiceResponse. Each one therefore carries the parsed basic
 * and request data and triggers the version check. To read a guild-specific field, add it in the
 * matching constructor after the base call, as the other response types in this program do.
 */
using DorvaDex.Data;
using LanviMex.Utils;

public class CreateGuildResponse : GameServiceResponse
{
	public CreateGuildResponse (JSONObject json) : base (json) { }
}

public class UpdateGuildResponse : GameServiceResponse
{
	public UpdateGuildResponse (JSONObject json) : base (json) { }
}

public class JoinGuildResponse : GameServiceResponse
{
	public JoinGuildResponse (JSONObject json) : base (json) { }
}

public class LeaveGuildResponse : GameServiceResponse
{
	public LeaveGuildResponse (JSONObject json) : base (json) { }
}

public class SetGuildMessageResponse : GameServiceResponse
{
	public SetGuildMessageResponse (JSONObject json) : base (json) { }
}

public class SetGuildSettingsResponse : GameServiceResponse
{
	public SetGuildSettingsResponse (JSONObject json) : base (json) { }
}

public class AssignGuildLeaderResponse : GameServiceResponse
{
	public AssignGuildLeaderResponse (JSONObject json) : base (json) { }
}

public class PromoteGuildMemberResponse : GameServiceResponse
{
	public PromoteGuildMemberResponse (JSONObject json) : base (json) { }
}

public class DemoteGuildMemberResponse : GameServiceResponse
{
	public DemoteGuildMemberResponse (JSONObject json) : base (json) { }
}

public class KickGuildMemberResponse : GameServiceResponse
{
	public KickGuildMemberResponse (JSONObject json) : base (json) { }
}

public class SendGuildInviteResponse : GameServiceResponse
{
	public SendGuildInviteResponse (JSONObject json) : base (json) { }
}

public class RevokeGuildInviteResponse : GameServiceResponse
{
	public RevokeGuildInviteResponse (JSONObject json) : base (json) { }
}

public class RevokeAllGuildInvitesResponse : GameServiceResponse
{
	public RevokeAllGuildInvitesResponse (JSONObject json) : base (json) { }
}

public class AcceptGuildInviteResponse : GameServiceResponse
{
	public AcceptGuildInviteResponse (JSONObject json) : base (json) { }
}

public class RejectGuildInviteResponse : GameServiceResponse
{
	public RejectGuildInviteResponse (JSONObject json) : base (json) { }
}
