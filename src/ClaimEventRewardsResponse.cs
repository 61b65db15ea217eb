/*
 * Reads the optional "rewards" object into rewards; when the field is missing, the property stays
 * null.
 */
using DorvaDex.Data;
using LanviMex.Utils;


public class ClaimEventRewardsResponse : GameServiceResponse
{
	public ClaimEventRewardsResponse (JSONObject json) : base (json)
	{
		if(json.HasField ("rewards"))
		{
			this.rewards = new ServiceRewardData (json.GetField("rewards"));
		}
	}
	
	public ServiceRewardData rewards { get; set; }
}
