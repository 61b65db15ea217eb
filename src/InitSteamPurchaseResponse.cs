/*
 * Reply to starting a Steam purchase; all parsing happens in the base response.
 */
using DorvaDex.Data;

public class InitSteamPurchaseResponse : GameServiceResponse
{
	public InitSteamPurchaseResponse(JSONObject json)
	: base(json)
	{
	}
}
