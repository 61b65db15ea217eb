/*
 * Response type that adds a serverTime value and a commonFields object, whose setter is private,
 * to GameServiceResponse.
 */
using DorvaDex.Data;
using LanviMex.Utils;

using Newtonsoft.Json;

public class APIResponse : GameServiceResponse
{
	public APIResponse () { }
	public APIResponse (JSONObject json) : base (json) { }

    public int serverTime { get; set; }
    public JSONObject commonFields { get; private set; }
}
