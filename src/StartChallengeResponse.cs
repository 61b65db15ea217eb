/*
 * Response to starting a challenge; no extra fields are read.
 */
using DorvaDex.Data;
using LanviMex.Utils;

public class StartChallengeResponse : GameServiceResponse
{
    public StartChallengeResponse(JSONObject json) : base (json) { }
}
