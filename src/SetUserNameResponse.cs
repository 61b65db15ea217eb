/*
 * Response to a user name change; it relies on the base constructor alone.
 */
using DorvaDex.Data;
using LanviMex.Utils;

public class SetUserNameResponse : GameServiceResponse
{
    public SetUserNameResponse(DorvaDex.Data.JSONObject json) : base (json) { }
}
