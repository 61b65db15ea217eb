/*
 * Parses a service reply into the list of hero training boost levels found under the
 * "challenge_hero_squad_bonuses" key.
 */
using System.Collections.Generic;
using DorvaDex.Data;
using UnityEngine;

public class ChallengeHeroSquadBonusesResponse : GameServiceResponse
{
	public List<ServiceHeroTrainingBoostLevelData> bonuses;

	public ChallengeHeroSquadBonusesResponse(JSONObject json)
		: base(json)
	{
		bonuses = json.ToJSONList<ServiceHeroTrainingBoostLevelData>("challenge_hero_squad_bonuses");
	}
}
