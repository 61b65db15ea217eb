/*
 * Maps a reward choice offered to a user, with its user id, its type and a list of options that
 * ToJSONList parses from "options".
 */
using System.Collections.Generic;
using DorvaDex.Data;

public class ServiceRewardChoiceData : ServiceData
{
	public int UserID { get; set; }

	public int Type { get; set; }

	public List<ServiceRewardChoiceOptionData> Options { get; set; }

	public ServiceRewardChoiceData()
	{
		Options = new List<ServiceRewardChoiceOptionData>();
	}

	public ServiceRewardChoiceData(JSONObject json)
	{
		Map(json);
	}

	public override void Map(JSONObject json)
	{
		base.Map(json);
		UserID = json.ToJSONInt("user_id");
		Type = json.ToJSONInt("type");
		// This replaces Options with the parsed list rather than adding to the empty list the
		// parameterless constructor creates.
		Options = json.ToJSONList<ServiceRewardChoiceOptionData>("options");
	}
}
