/*
 * Response to starting a mission; it holds only the base request and result data.
 */
using DorvaDex.Data;
using LanviMex.Utils;

public class StartMissionResponse : GameServiceResponse
{
    public StartMissionResponse(DorvaDex.Data.JSONObject json) : base (json) { }
}
