/*
 * Maps a store offer's purchase requirements. The event ID, minimum points and minimum level are
 * read only from a nested "event" object; otherwise they stay 0, or keep their earlier values when
 * mapped again.
 */
using DorvaDex.Data;

public class ServiceStoreItemReqData : ServiceData
{
	public int EventID { get; set; }

	public int EventMinPoints { get; set; }

	public int EventMinLevel { get; set; }

	public ServiceStoreItemReqData()
	{
	}

	public ServiceStoreItemReqData(JSONObject json)
	{
		Map(json);
	}

	public override void Map(JSONObject json)
	{
		base.Map(json);
		if (json.HasField("event"))
		{
			JSONObject field = json.GetField("event");
			EventID = JSONUtils.ToJSONInt(field, "event_id", 0);
			EventMinPoints = JSONUtils.ToJSONInt(field, "min_points", 0);
			EventMinLevel = JSONUtils.ToJSONInt(field, "min_level", 0);
		}
	}
}
