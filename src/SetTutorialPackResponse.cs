/*
 * Response to setting a tutorial pack; it has no fields beyond the base.
 */
using DorvaDex.Data;
using LanviMex.Utils;

public class SetTutorialPackResponse : GameServiceResponse
{
    public SetTutorialPackResponse(DorvaDex.Data.JSONObject json) : base (json) { }
}
