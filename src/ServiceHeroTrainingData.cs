/*
 * Reads a hero's training record from JSON: Map takes the hero ID from "id" and turns the
 * "upgrade" array into boost-level entries.
 */
using System.Collections.Generic;
using DorvaDex.Data;

public class ServiceHeroTrainingData : ServiceData
{
	public ServiceHeroTrainingData() {}
	public ServiceHeroTrainingData(JSONObject json)
	{
		Map(json);
	}

	public int HeroID { get; set; }
	public List<ServiceHeroTrainingBoostLevelData> BoostLevels { get; set; }

	public override void Map(JSONObject json)
	{
		HeroID = json.ToJSONInt("id");
		BoostLevels = json.ToJSONList<ServiceHeroTrainingBoostLevelData>("upgrade");
	}
}
