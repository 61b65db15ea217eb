/*
 * Reads the integer list under "new_cards"; cards stays null when the reply omits it.
 */
using System.Collections.Generic;
using DorvaDex.Data;

public class TutorialGiveUpgradeCardResponse : GameServiceResponse
{
	public List<int> cards { get; set; }

	public TutorialGiveUpgradeCardResponse(JSONObject json)
		: base(json)
	{
		if (json.HasField("new_cards"))
		{
			cards = json.ToJSONIntList("new_cards");
		}
	}
}
