/*
 * Parses an achievement completion: granted cards from "new_units" (an empty list if absent) and a
 * rewards object from "rewards", which stays null when absent.
 */
using System.Collections.Generic;
using DorvaDex.Data;
using LanviMex.Utils;

public class CompleteAchievementResponse : GameServiceResponse
{
	public List<ServiceCardData> NewCards;
	public ServiceRewardData Rewards;
	
	public CompleteAchievementResponse (JSONObject json) : base (json) 
	{ 
		if(json.HasField ("new_units")) 
		{ 
			NewCards = json.ToJSONList<ServiceCardData> ("new_units"); 
		} 
		else 
		{ 
			NewCards = new List<ServiceCardData>(); 
		}

		if(json.HasField ("rewards")) 
		{ 
			Rewards = new ServiceRewardData (json.GetField("rewards")); 
		}
	}
}
