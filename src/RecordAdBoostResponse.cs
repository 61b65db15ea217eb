/*
 * Parses optional ad boost rewards; rewards stays null when the response has none.
 */
using DorvaDex.Data;

public class RecordAdBoostResponse : GameServiceResponse
{
	public RecordAdBoostResponse(JSONObject json) : base (json) 
	{
		if(json.HasField ("rewards"))
		{
			rewards = new ServiceRewardData (json.GetField("rewards"));
		}
	}

	public ServiceRewardData rewards;
}
