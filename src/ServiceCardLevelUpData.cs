/*
 * Holds the result of leveling up a card, read from JSON: the unit index, the number of level-ups,
 * the new value read from "sp" and the next cost.
 */
using LanviMex.Data;
using DorvaDex.Data;

public class ServiceCardLevelUpData : ServiceData 
{
    public ServiceCardLevelUpData() : base() { }

    public ServiceCardLevelUpData(JSONObject json)
    {
        Map(json);
    }

	public int UnitIndex 
	{
		get;
		set;
	}

	public int NumLevelUps 
	{
		get;
		set;
	}

	public int NewSP
	{
		get;
		set;
	}

	public int NewCost
	{
		get;
		set;
	}

    public override void Map(JSONObject json)
    {
        base.Map(json);

        // -1 marks a reply that has no unit index.
        UnitIndex = json.ToJSONInt("unit_index", -1);

		NumLevelUps = json.ToJSONInt("level_ups", 0);

		NewSP = json.ToJSONInt("sp", 0);

		NewCost = json.ToJSONInt("next_cost", 0);
    }
}
