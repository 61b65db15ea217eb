/*
 * Pulls the "character_token" string out of a reply; CharacterToken stays null when the key is
 * missing.
 */
using DorvaDex.Data;

public class GetNewCharacterTokenResponse : GameServiceResponse
{
	public string CharacterToken { get; private set; }

	public GetNewCharacterTokenResponse(JSONObject json)
		: base(json)
	{
		if (json.HasField("character_token"))
		{
			CharacterToken = json.ToJSONString("character_token");
		}
	}
}
