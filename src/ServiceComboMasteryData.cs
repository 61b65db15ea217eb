using DorvaDex.Data;


/// <summary>Data for a combo mastery level threshold.</summary>
public class ServiceComboMasteryData : ServiceData
{
    public ServiceComboMasteryData() { }

    public ServiceComboMasteryData(JSONObject json)
    {
        Map(json);
    }


    /// <summary>Gets or sets the mastery level associated with this threshold.</summary>
    public int Level { get; set; }

    /// <summary>Gets or sets the cost of SHARDs to purchase a Mastery minute.</summary>
    public int Cost { get; set; }

    /// <summary>Gets or sets the minutes per mastery level.</summary>
    public float Time { get; set; }

    /// <summary>Gets or sets how much the boost is to masteries when this level reached.</summary>
    public float Boost { get; set; }
    


    // JSON mapping
    public override void Map(JSONObject json)
    {
        base.Map(json);

        // "shard_cost" fills Cost. Time and Boost are read as floats, so fractional minutes and
        // boosts are kept.
        Level = json.ToJSONInt("level");
        Cost = json.ToJSONInt("shard_cost");
		Time = json.ToJSONFloat("time");
        Boost = json.ToJSONFloat("boost");
    }
}
