/*
 * Response to unlocking a commander; it adds no fields of its own.
 */
using DorvaDex.Data;
using LanviMex.Utils;

public class UnlockCommanderResponse : GameServiceResponse
{
    public UnlockCommanderResponse(DorvaDex.Data.JSONObject json) : base (json) { }
}
