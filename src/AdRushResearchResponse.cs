/*
 * Response to an ad rush research request; it adds nothing beyond the base parsing.
 */
using DorvaDex.Data;
using LanviMex.Utils;

public class AdRushResearchResponse : GameServiceResponse
{
    public AdRushResearchResponse(DorvaDex.Data.JSONObject json) : base (json) { }
}
