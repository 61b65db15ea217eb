/*
 * Reads the pull's "rewards" field into ServiceRewardData; rewards stays null when the reply has
 * none.
 */
using DorvaDex.Data;
using UnityEngine;

public class SlotMachinePullResponse : GameServiceResponse
{
	public ServiceRewardData rewards;

	public SlotMachinePullResponse(JSONObject json)
		: base(json)
	{
		if (json.HasField("rewards"))
		{
			rewards = new ServiceRewardData(json.GetField("rewards"));
		}
	}
}
