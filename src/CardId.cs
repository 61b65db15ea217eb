/*
 * Unit id and level pair, set from JSON through private setters.
 */
using Newtonsoft.Json;

public class CardId
{
    [JsonProperty("unit_id")]
    public int UnitId
    {
        get; private set;
    }

    [JsonProperty("level")]
    public int Level
    {
        get; private set;
    }
}
