/*
 * Holds one feature name paired with a level, set either through the two-argument constructor or
 * by Map from JSON, where missing keys give an empty name and level 0.
 */
using DorvaDex.Data;

public class ServiceFeatureLevelLockingData : ServiceData
{
    public ServiceFeatureLevelLockingData() { }
    public ServiceFeatureLevelLockingData(string feature, int level)
    {
        this.Feature = feature;
        this.Level = level;
    }
    public ServiceFeatureLevelLockingData(JSONObject json) { this.Map(json); }

    public string Feature { get; private set; }
    public int Level { get; private set; }

    public override void Map(JSONObject json)
    {
        this.Feature = json.ToJSONString("feature", string.Empty);
        this.Level = json.ToJSONInt("level", 0);
    }
}
