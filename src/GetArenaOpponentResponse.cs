/*
 * Response for fetching an arena opponent; it adds no fields to the base.
 */
using DorvaDex.Data;
using LanviMex.Utils;

public class GetArenaOpponentResponse : GameServiceResponse
{
    public GetArenaOpponentResponse(JSONObject json) : base (json) { }
}
