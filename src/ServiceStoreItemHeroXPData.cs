/*
 * Maps one hero XP token from a store offer. The commander ID stays a string because store offers
 * may carry an empty or "random" value there, and a name and reward count are read alongside it.
 */
using LanviMex.Utils;
using DorvaDex.Data;

public class ServiceStoreItemHeroXPData : ServiceData
{
	public string CommanderID { get; set; }

	public string Name { get; set; }

	public int RewardQuantity { get; set; }

	public ServiceStoreItemHeroXPData()
	{
	}

	public ServiceStoreItemHeroXPData(JSONObject json)
	{
		Map(json);
	}

	public override void Map(JSONObject json)
	{
		base.Map(json);
		CommanderID = JSONUtils.ToJSONString(json, "id", string.Empty);
		Name = JSONUtils.ToJSONString(json, "name", string.Empty);
		RewardQuantity = JSONUtils.ToJSONInt(json, "num", 0);
	}
}
