/*
 * Reads two menu character names and their bundle IDs from JSON, using a fixed fallback name for
 * each character when the c1 or c2 value is absent.
 */
using DorvaDex.Data;

public class ServiceMenuCharacterData : ServiceData
{
    public ServiceMenuCharacterData() : base()
    {
    }

    public ServiceMenuCharacterData(JSONObject json) : base()
    {
        Map(json);
    }

    public string Character1 { get; private set; }
    public int Character1_BundleID { get; private set; }

    public string Character2 { get; private set; }
    public int Character2_BundleID { get; private set; }
    
    /// <summary>
    /// Setters are private, so Map is the only way these values change.
    /// </summary>
    public override void Map(JSONObject json)
    {
        Character1 = json.ToJSONString("c1", "bender");
        Character1_BundleID = json.ToJSONInt("c1_bundle");

        Character2 = json.ToJSONString("c2", "fry");
        Character2_BundleID = json.ToJSONInt("c2_bundle");
    }

}
