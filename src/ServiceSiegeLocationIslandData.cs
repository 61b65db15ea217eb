/*
 * Holds one siege island location's ids, name and scene asset names, read from JSON. There is no
 * JSON constructor, so callers create it empty and then call Map.
 */
using DorvaDex.Data;

public class ServiceSiegeLocationIslandData : ServiceData
{
	public int LocationID { get; set; }

	public string Name { get; set; }

	public int BattlegroundID { get; set; }

	public int BundleID { get; set; }

	public string Terrain { get; set; }

	public string Island { get; set; }

	public string Background { get; set; }

	public string Sky { get; set; }

	public ServiceSiegeLocationIslandData()
	{
	}

	public override void Map(JSONObject json)
	{
		// Map does not call base.Map, so only the fields set below come from json.
		LocationID = json.ToJSONInt("id");
		Name = json.ToJSONString("name");
		BattlegroundID = json.ToJSONInt("battleground_id");
		BundleID = json.ToJSONInt("asset_bundle");
		Terrain = json.ToJSONString("terrain");
		// Island comes from the "location" key, not from a key named "island".
		Island = json.ToJSONString("location");
		Background = json.ToJSONString("background");
		Sky = json.ToJSONString("sky");
	}
}
