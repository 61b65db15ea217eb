/*
 * Response to starting an arena battle; only the base data is parsed.
 */
using DorvaDex.Data;
using LanviMex.Utils;

public class StartArenaBattleResponse : GameServiceResponse
{
	public StartArenaBattleResponse(JSONObject json) : base (json) { }
}
