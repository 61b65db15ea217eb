using DorvaDex.Data;
using DorvaDex.Infrastructure;
using LanviMex.Utils;
using MysticDuels.VO.Services;
using CardBabies.Services.Data;
using CardBabies.Services;
using GameService = DorvaDex.Infrastructure.GameService;

public class FuseCardResponse : GameServiceResponse
{
	public int FusedUnitIndex;

	public FuseCardResponse(JSONObject json) : base (json)
	{
		// Reads the "upgraded_unit_index" key; the key name differs from the field name.
		FusedUnitIndex = json.ToJSONInt("upgraded_unit_index");
	}
}
