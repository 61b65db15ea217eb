/*
 * Store data response with no fields beyond those the base constructor parses.
 */
using DorvaDex.Data;
using LanviMex.Utils;

public class GetStoreDataResponse : GameServiceResponse
{
   public GetStoreDataResponse(DorvaDex.Data.JSONObject json) : base (json) { }
}
