/*
 * Response to a boost level query; it relies wholly on base parsing.
 */
using DorvaDex.Data;

public class GetBoostLevelResponse : GameServiceResponse
{
	public GetBoostLevelResponse(JSONObject json) : base (json) {}
}
