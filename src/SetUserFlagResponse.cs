/*
 * Response to setting a user flag; it carries just the base data.
 */
using DorvaDex.Data;
using LanviMex.Utils;

public class SetUserFlagResponse : GameServiceResponse
{
    public SetUserFlagResponse(DorvaDex.Data.JSONObject json) : base (json) { }
}
