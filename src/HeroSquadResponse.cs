/*
 * Reads the hero squad list, the maximum slot count and the squad bonus totals, each taken from
 * its field without a presence check.
 */
using System.Collections.Generic;
using DorvaDex.Data;

public class HeroSquadResponse : GameServiceResponse
{
	public List<ServiceDeckCommanderData> squad;
	public int numSlots;
	public List<ServiceHeroTrainingBoostLevelData> boostTotals;

	public HeroSquadResponse (JSONObject json) : base (json) 
	{ 
		squad = json.ToJSONList<ServiceDeckCommanderData> ("user_hero_squad");
		numSlots = json.ToJSONInt ("max_hero_squad_slots");
		boostTotals = json.ToJSONList<ServiceHeroTrainingBoostLevelData> ("user_hero_squad_bonuses");
	}
}
