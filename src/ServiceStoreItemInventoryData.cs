/*
 * Maps one inventory reward from a store offer's item list: the JSON id becomes InventoryId and
 * quantity becomes RewardQuantity, each with a fallback of 0.
 */
using DorvaDex.Data;

public class ServiceStoreItemInventoryData : ServiceData
{
	public int InventoryId { get; set; }

	public int RewardQuantity { get; set; }

	public ServiceStoreItemInventoryData()
	{
	}

	public ServiceStoreItemInventoryData(JSONObject json)
	{
		Map(json);
	}

	public override void Map(JSONObject json)
	{
		base.Map(json);
		InventoryId = JSONUtils.ToJSONInt(json, "id", 0);
		RewardQuantity = JSONUtils.ToJSONInt(json, "quantity", 0);
	}
}
