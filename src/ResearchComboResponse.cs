/*
 * Response to a combo research request; it uses base parsing only.
 */
using DorvaDex.Data;
using LanviMex.Utils;

public class ResearchComboResponse : GameServiceResponse
{
    public ResearchComboResponse(DorvaDex.Data.JSONObject json) : base (json) { }
}
