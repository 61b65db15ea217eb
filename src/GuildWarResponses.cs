/*
 * Responses for fighting a guild war battle and for reading war status; both use base parsing
 * only.
 */
using DorvaDex.Data;
using LanviMex.Utils;

public class FightGuildWarResponse : GameServiceResponse
{
	public FightGuildWarResponse (JSONObject json) : base (json) { }
}

public class GetGuildWarStatusResponse : GameServiceResponse
{
	public GetGuildWarStatusResponse (JSONObject json) : base (json) { }
}
