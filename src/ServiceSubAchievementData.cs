/*
 * Maps one sub-achievement entry: its name, description and integer status, with empty-string and
 * 0 fallbacks.
 */
using DorvaDex.Data;

public class ServiceSubAchievementData : ServiceData
{
	public int ID { get; set; }

	public int AchievementID { get; set; }

	public string Name { get; set; }

	public string Desc { get; set; }

	public int Status { get; set; }

	public ServiceSubAchievementData()
	{
	}

	public ServiceSubAchievementData(JSONObject json)
	{
		Map(json);
	}

	public override void Map(JSONObject json)
	{
		base.Map(json);
		AchievementID = JSONUtils.ToJSONInt(json, "id", 0);
		// ID and AchievementID both hold the JSON id, so they are equal after Map.
		ID = AchievementID;
		Name = JSONUtils.ToJSONString(json, "name", string.Empty);
		Desc = JSONUtils.ToJSONString(json, "desc", string.Empty);
		Status = JSONUtils.ToJSONInt(json, "status", 0);
	}
}
