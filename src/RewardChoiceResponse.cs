/*
 * Wraps the "rewards" field of a reply in ServiceRewardData; rewards stays null when the field is
 * absent.
 */
using DorvaDex.Data;
using UnityEngine;

public class RewardChoiceResponse : GameServiceResponse
{
	public ServiceRewardData rewards;

	public RewardChoiceResponse(JSONObject json)
		: base(json)
	{
		if (json.HasField("rewards"))
		{
			rewards = new ServiceRewardData(json.GetField("rewards"));
		}
	}
}
