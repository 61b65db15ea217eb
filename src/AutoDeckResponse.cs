/*
 * Parses a suggested deck from the "auto_deck" object: its unit IDs, plus the commander index and
 * deck ID when they are present.
 */
using System.Collections.Generic;
using DorvaDex.Data;
 
public class AutoDeckResponse : GameServiceResponse
{
	public List<int> AutoCards;
	public int AutoCommanderId;
	public int AutoDeckId;

	/// <summary>
	/// Without "auto_deck.units", AutoCards becomes an empty list and both ints stay 0. A missing
	/// commander index or deck ID also leaves that value at 0.
	/// </summary>
	public AutoDeckResponse (JSONObject json) : base (json) 
	{ 
		if (json.HasField ("auto_deck") && json.GetField ("auto_deck").HasField ("units"))
		{
			AutoCards = json.GetField("auto_deck").ToJSONIntList("units");
			
			if(json.GetField("auto_deck").HasField("commander_index"))
			{
				AutoCommanderId = json.GetField ("auto_deck").ToJSONInt ("commander_index");
			}
			
			if(json.GetField("auto_deck").HasField("deck_id"))
			{
				AutoDeckId = json.GetField ("auto_deck").ToJSONInt ("deck_id");
			}
		}
		else
		{
			AutoCards = new List<int>();
		}
	}
}
