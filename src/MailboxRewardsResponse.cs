/*
 * Reads granted cards from "new_units" and rewards from "rewards" through the generic helpers,
 * without first checking whether either field exists.
 */
using System.Collections.Generic;
using DorvaDex.Data;
using LanviMex.Utils;

public class MailboxRewardsResponse : GameServiceResponse
{
	public List<ServiceCardData> NewCards;
	public ServiceRewardData Rewards;

	public MailboxRewardsResponse(JSONObject json) : base (json) 
	{
		NewCards = json.ToJSONList<ServiceCardData> ("new_units");
		Rewards = json.ToJSONValue<ServiceRewardData> ("rewards");
	}
}
