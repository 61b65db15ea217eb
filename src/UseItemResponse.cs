/*
 * Reads the used item's id from the echoed "request" object and the optional rewards, which
 * default to null.
 */
using DorvaDex.Data;
using UnityEngine;

public class UseItemResponse : GameServiceResponse
{
	public int itemID { get; set; }

	public ServiceRewardData rewards { get; set; }

	public UseItemResponse(JSONObject json)
		: base(json)
	{
		itemID = json.GetField("request").ToJSONInt("item_id");
		rewards = json.ToJSONValue("rewards", (ServiceRewardData)null);
	}
}
