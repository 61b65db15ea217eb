/*
 * Reads a hero training cost record from a JSON object. The JSON constructor calls Map, which
 * fills the record ID, the training time, the ingredient item and count, and the instant premium
 * cost.
 */
using DorvaDex.Data;

public class ServiceHeroTrainingCostData : ServiceData
{
	public ServiceHeroTrainingCostData() {}
	public ServiceHeroTrainingCostData(JSONObject json)
	{
		Map(json);
	}

	public int ID { get; set; }
	public int TimeRequired { get; set; }
	public int IngredientID { get; set; }
	public int IngredientQuantity { get; set; }
	public int PremiumInstantTrainingCost { get; set; }

	public override void Map(JSONObject json)
	{
		ID = json.ToJSONInt("id");
		TimeRequired = json.ToJSONInt("time_required");
		// Both the item and its count come from the nested "cost" object.
		IngredientID = json.GetField("cost").ToJSONInt("item");
		IngredientQuantity = json.GetField("cost").ToJSONInt("num");
		PremiumInstantTrainingCost = json.ToJSONInt("instant_hc_cost");
	}
}
