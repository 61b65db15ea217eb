/*
 * Describes one mission reward, typed as gold or card depending on which JSON keys are present.
 */
using LanviMex.Utils;
using DorvaDex.Data;

public class ServiceMissionRewardData : ServiceData
{
    public const string TYPE_CARD = "card";
    public const string TYPE_GOLD = "gold";
    public const string TYPE_ITEM = "item";

    public ServiceMissionRewardData() : base()
    {
    }

    public string Type
    {
        get;
        set;
    }

    public int MinLevel
    {
        get;
        set;
    }

    public int Value
    {
        get;
        set;
    }

    public int Quantity
    {
        get;
        set;
    }

    /// <summary>
    /// Maps the JSON over to a typed object
    /// </summary>
    /// <param name="json">The JSON object</param>
    public override void Map(JSONObject json)
    {
        // A gold key makes this a gold reward whose Value and Quantity are both the amount;
        // anything else is treated as a card, with Quantity taken from base, else number, else 1,
        // e.g. id 7 with number 2 gives card 7 with Quantity 2.
        if (json.HasField(TYPE_GOLD))
        {
            Type = TYPE_GOLD;
            Value = json.ToJSONInt(TYPE_GOLD);
            Quantity = Value;
        }
        else
        {
            Type = TYPE_CARD;
            Value = json.ToJSONInt("id");
            Quantity = json.ToJSONInt("base", json.ToJSONInt("number", 1));
        }

        MinLevel = json.ToJSONInt("min_level");
    }
}
