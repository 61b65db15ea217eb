using DorvaDex.Data;
using DorvaDex.Infrastructure;
using LanviMex.Utils;
using GameService = DorvaDex.Infrastructure.GameService;

public class AdRushResearchResponse : GameServiceResponse
{
    /// <summary>
    /// Adds no fields; the base constructor parses the reply and checks the version.
    /// </summary>
    public AdRushResearchResponse(DorvaDex.Data.JSONObject json) : base (json) { }
}
