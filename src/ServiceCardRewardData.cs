/*
 * Holds a card reward's id, read from the "id" key after the base ServiceData fields are mapped.
 */
using DorvaDex.Data;

public class ServiceCardRewardData : ServiceData
{
	public int ID { get; set; }

	public ServiceCardRewardData()
	{
	}

	public ServiceCardRewardData(JSONObject json)
	{
		Map(json);
	}

	public override void Map(JSONObject json)
	{
		base.Map(json);
		ID = json.ToJSONInt("id");
	}
}
