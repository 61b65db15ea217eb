/*
 * Describes a call-to-action target as a type string and an ID.
 */
using DorvaDex.Data;

public class ServiceCallToActionData : ServiceData
{
	public ServiceCallToActionData() : base()
	{
	}

	public ServiceCallToActionData(JSONObject json)
	{
		Map(json);
	}

	public const string EVENT_TYPE = "event";
	public const string STORE_TYPE = "store";
	public const string MYSTERY_BOX_TYPE = "mystery_box";
	
	public string ActionType;
	public int ActionId;

	public override void Map(JSONObject json)
	{
		base.Map(json);
		// With no "type" field the action counts as an event.
		ActionType = json.ToJSONString("type", EVENT_TYPE);
		ActionId = json.ToJSONInt("id", 0);
	}
}
