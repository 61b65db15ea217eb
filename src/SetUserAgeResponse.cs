/*
 * Response to setting the user's age; it uses only base parsing.
 */
using DorvaDex.Data;
using LanviMex.Utils;

public class SetUserAgeResponse : GameServiceResponse
{
    public SetUserAgeResponse(DorvaDex.Data.JSONObject json) : base (json) { }
}
