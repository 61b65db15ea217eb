/*
 * Three response types for combo mastery calls, each handing its JSON object to the
 * GameServiceResponse base and adding no fields.
 */
using DorvaDex.Data;
using Newtonsoft.Json;

public class MasterComboResponse : GameServiceResponse
{
    public MasterComboResponse(JSONObject json) : base(json) { }
}

public class UpdateComboMasteryResponse : GameServiceResponse
{
    public UpdateComboMasteryResponse(JSONObject json) : base(json) { }
}

public class SpeedUpComboMasteryResponse : GameServiceResponse
{
    public SpeedUpComboMasteryResponse(JSONObject json) : base(json) { }
}
