/*
 * Holds one entry of a box pool read from JSON: an ID, a level and a count. Map fills these after
 * the base mapping and leaves IsItem at its current value.
 */
using DorvaDex.Data;
using Newtonsoft.Json;

/// <summary>
/// Programmer friendly version of the JSONObject
/// </summary>

public class ServiceBoxPoolData : ServiceData
{
    public ServiceBoxPoolData() : base()
    {
    }

    public ServiceBoxPoolData(JSONObject json)
    {
        Map(json);
    }

    public int ID { get; set; }

    public int Level { get; set; }

    public int Count { get; set; }

    public bool IsItem { get; set; }

    public override void Map(JSONObject json)
    {
        base.Map(json);

        ID = json.ToJSONInt("id", 0);

        // A missing level means level 1, not 0.
        Level = json.ToJSONInt("level", 1);

        Count = json.ToJSONInt("count", 0);
    }

}
