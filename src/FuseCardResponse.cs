/*
 * Stores the index read from "upgraded_unit_index" in FusedUnitIndex after the base parse.
 */
using DorvaDex.Data;
using LanviMex.Utils;

public class FuseCardResponse : GameServiceResponse
{
	public int FusedUnitIndex;

	public FuseCardResponse(JSONObject json) : base (json)
	{
		FusedUnitIndex = json.ToJSONInt("upgraded_unit_index");
	}
}
