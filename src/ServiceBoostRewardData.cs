/*
 * Holds one boost reward tier read from JSON: a level, the gold, card, token and stone amounts,
 * and a duration. Any field that is absent maps to zero.
 */
using DorvaDex.Data;
using Newtonsoft.Json;

/// <summary>
/// Programmer friendly version of the JSONObject
/// </summary>

public class ServiceBoostRewardData : ServiceData
{
	public ServiceBoostRewardData() : base()
	{
	}

	public ServiceBoostRewardData(JSONObject json)
	{
		Map(json);
	}

	public int Level { get; set; }

	public float Gold { get; set; }

	public float Card { get; set; }

	public float Token { get; set; }
    
	public float Stones { get; set; }
    
	public int Duration { get; set; }

	public override void Map(JSONObject json)
	{
		base.Map(json);

		Level = json.ToJSONInt("level", 0);

		Gold = json.ToJSONFloat("gold", 0);

		Card = json.ToJSONFloat("card", 0);

        Token = json.ToJSONFloat("token", 0);

        Stones = json.ToJSONFloat("stones", 0);

		Duration = json.ToJSONInt("duration", 0);
    }
    
}
