/*
 * Collects the integer IDs under "discovered_cards", and uses an empty list when the response
 * omits that field.
 */
using System.Collections.Generic;
using DorvaDex.Data;
 
public class DiscoveredCardsResponse : GameServiceResponse
{
	public List<int> DiscoveredCards;

	public DiscoveredCardsResponse (JSONObject json) : base (json) 
	{ 
		if(json.HasField("discovered_cards"))
		{
			DiscoveredCards = json.ToJSONIntList ("discovered_cards");
		}
		else
		{
			DiscoveredCards = new List<int>();
		}
	}
}
