/*
 * Maps a mythic fragment reward from JSON: the fragment id, the set name and the quantity, read
 * after the base ServiceData fields.
 */
using DorvaDex.Data;

public class ServiceMythicFragmentRewardData : ServiceData
{
	public int ID { get; set; }

	public string Set { get; set; }

	public int Quantity { get; set; }

	public ServiceMythicFragmentRewardData()
	{
	}

	public ServiceMythicFragmentRewardData(JSONObject json)
	{
		Map(json);
	}

	public override void Map(JSONObject json)
	{
		base.Map(json);
		string text = json.ToJSONString("fragment_id", "random");
		// The text "random" becomes ID 0; any other text must parse as an int, or int.Parse
		// throws.
		ID = ((text == "random") ? 0 : int.Parse(text));
		Set = json.ToJSONString("set");
		Quantity = json.ToJSONInt("quantity");
	}
}
