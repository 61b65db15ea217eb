/*
 * Reads combat state from "battle_data"; CardUID and Card2UID are not assigned here and stay 0.
 */
using DorvaDex.Data;

public class PlayCardResponse : GameServiceResponse
{
	public ServiceCombatData BattleData { get; private set; }

	public int CardUID { get; private set; }

	public int Card2UID { get; private set; }

	public PlayCardResponse(JSONObject json)
		: base(json)
	{
		if (json.HasField("battle_data"))
		{
			BattleData = new ServiceCombatData(json.GetField("battle_data"));
		}
	}
}
