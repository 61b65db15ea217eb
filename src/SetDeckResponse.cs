/*
 * Deck save response; when "name_message" exists, InvalidNameMessage is the base result message
 * and that text joined by one space.
 */
using DorvaDex.Data;
using LanviMex.Utils;

public class SetDeckResponse : GameServiceResponse
{
	public string InvalidNameMessage;
	
    public SetDeckResponse(DorvaDex.Data.JSONObject json) : base (json)
	{
		if(json.HasField("name_message"))
		{		
			InvalidNameMessage = Response.ResultMessage;
			InvalidNameMessage += " " + json.ToJSONString("name_message");
		}
	}
}
