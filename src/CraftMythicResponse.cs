/*
 * Response to crafting a mythic card; it carries only the base parsed data.
 */
using DorvaDex.Data;
using LanviMex.Utils;

public class CraftMythicResponse : GameServiceResponse
{
    public CraftMythicResponse(DorvaDex.Data.JSONObject json) : base (json) { }
}
