/*
 * Builds one guild record from the "guild_info" field of a reply, leaving Guild null without it.
 */
using DorvaDex.Data;

public class GetGuildInfoResponse : GameServiceResponse
{
	public ServiceGuildData Guild { get; private set; }

	public GetGuildInfoResponse(JSONObject json)
		: base(json)
	{
		if (json.HasField("guild_info"))
		{
			Guild = new ServiceGuildData(json.GetField("guild_info"));
		}
	}
}
