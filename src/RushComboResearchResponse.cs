/*
 * Adds no fields; all parsing is left to GameServiceResponse.
 */
using DorvaDex.Data;

public class RushComboResearchResponse : GameServiceResponse
{
	public RushComboResearchResponse(JSONObject json)
		: base(json)
	{
	}
}
