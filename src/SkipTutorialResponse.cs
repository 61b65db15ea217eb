/*
 * Response to skipping a tutorial; it adds nothing to base parsing.
 */
using DorvaDex.Data;
using LanviMex.Utils;

public class SkipTutorialResponse : GameServiceResponse
{
    public SkipTutorialResponse(DorvaDex.Data.JSONObject json) : base (json) { }
}
