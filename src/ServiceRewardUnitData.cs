using DorvaDex.Data;

/// <summary>
/// A class to house reward unit data
/// </summary>
public class ServiceRewardUnitData : ServiceData
{
    /// <summary>
    /// A basic constructor
    /// </summary>
	public ServiceRewardUnitData()
        : base()
    {
    }

    /// <summary>
    /// A basic contructor
    /// </summary>
    /// <param name="json">The JSON to parse</param>
    public ServiceRewardUnitData(JSONObject json)
        : base()
    {
        Map(json);
    }

    /// <summary>
    /// The id of the item given
    /// </summary>
    public int ID
    {
        get;
        set;
    }

    /// <summary>
    /// The level to give the item at
    /// </summary>
    public int Level
    {
        get;
        set;
    }

    /// <summary>
    /// The number to give the user
    /// </summary>
    public int Number
    {
        get;
        set;
    }

    /// <summary>
    /// Should a card be chosen randomly based on probability
    /// </summary>
    public bool IsRandom
    {
        get;
        set;
    }

    /// <summary>
    /// The order in which the card should be given
    /// </summary>
    public int Order
    {
        get;
        set;
    }

    /// <summary>
    /// Maps the data over to a typed object
    /// </summary>
    /// <param name="json">The JSON to parse</param>
    public override void Map(JSONObject json)
    {
        base.Map(json);

        // Reset first so an earlier mapping of this object cannot leave IsRandom set.
        IsRandom = false;
        // The ID comes from the first nonzero field among "unit_id", "card_id", "hero_id",
        // "event_id" and "id".
        ID = json.ToJSONInt("unit_id");
        if(ID == 0)
        {
            ID = json.ToJSONInt("card_id");
        }
        if(ID == 0)
        {
            ID = json.ToJSONInt("hero_id");
        }
        if(ID == 0)
        {
            ID = json.ToJSONInt("event_id");
        }
        if (ID == 0)
        {
            // When "id" is "random", ID stays 0 and IsRandom marks the entry.
            if (json.ToJSONString("id") == "random")
            {
                IsRandom = true;
            }
            else
            {
                ID = json.ToJSONInt("id");
            }
        }
        Level = json.ToJSONInt("level");
        // The count comes from "num", then "xp", then "points", and otherwise 1. An explicit 0
        // also becomes 1, e.g. {"xp":50} gives 50 and {} gives 1.
        Number = json.ToJSONInt("num");
        if (Number == 0)
        {
            Number = json.ToJSONInt("xp");
        }
        if (Number == 0)
        {
            Number = json.ToJSONInt("points");
        }
        if (Number == 0)
        {
            Number = 1;
        }
        // Entries with no "order" are placed at 999.
        Order = json.ToJSONInt("order",999);
    }
}
