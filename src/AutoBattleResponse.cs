/*
 * Builds an auto-battle reply, parsing combat data only when the JSON carries battle_data.
 */
using DorvaDex.Data;

public class AutoBattleResponse : GameServiceResponse
{
	public AutoBattleResponse(JSONObject json)
	: base(json)
	{
		if (json.HasField("battle_data"))
		{
		    this.BattleData = new ServiceCombatData(json.GetField("battle_data"));
		}
	}

    /// <summary>
    /// Stays null when battle_data is absent.
    /// </summary>
    public ServiceCombatData BattleData { get; private set; }
}
