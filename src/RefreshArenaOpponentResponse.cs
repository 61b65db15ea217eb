/*
 * Reads a replacement opponent: with "hunting_targets" present it stores the "new_rival" id and
 * the first target, or null if the list is empty; otherwise both stay unset.
 */
using System.Collections.Generic;
using DorvaDex.Data;

public class RefreshArenaOpponentResponse : GameServiceResponse
{
	public int OpponentID { get; private set; }

	public ServiceOpponentData Opponent { get; private set; }

	public RefreshArenaOpponentResponse(JSONObject json)
		: base(json)
	{
		if (json.HasField("hunting_targets"))
		{
			OpponentID = json.ToJSONInt("new_rival");
			List<ServiceOpponentData> list = json.ToJSONList<ServiceOpponentData>("hunting_targets");
			if (list.Count > 0)
			{
				Opponent = list[0];
			}
			else
			{
				Opponent = null;
			}
		}
	}
}
