/*
 * Reads one level of a hero training boost, accepting the boost's type, id, multiplier, y modifier
 * and hero id either nested under a boost object or directly on the level object.
 */
using DorvaDex.Data;

public class ServiceHeroTrainingBoostLevelData : ServiceData
{
    public const string STAT_BOOST = "stat";
    public const string SKILL_BOOST = "skill";
    public const string DROP_BOOST = "drop";
    public int Level { get; set; }
    public string BoostType { get; set; }
    public string BoostID { get; set; }
    public float Multiplier { get; set; }
    public int IPModifier { get; set; }
    public int HeroID { get; set; }

    public ServiceHeroTrainingBoostLevelData() { }

    public ServiceHeroTrainingBoostLevelData(JSONObject json)
    {
        Map(json);
    }

    public override void Map(JSONObject json)
    {
        Level = json.ToJSONInt("level");

        // Both branches read the same five keys, so either server shape yields the same fields;
        // Level is always taken from the outer object.
        if (json.HasField("boost"))
        {
            JSONObject boostJSON = json.GetField("boost");

            BoostType = boostJSON.ToJSONString("type");
            BoostID = boostJSON.ToJSONString("id");
            Multiplier = boostJSON.ToJSONFloat("mult");
            IPModifier = boostJSON.ToJSONInt("y");
            HeroID = boostJSON.ToJSONInt("hero_id");
        }
        else
        {
            BoostType = json.ToJSONString("type");
            BoostID = json.ToJSONString("id");
            Multiplier = json.ToJSONFloat("mult");
            IPModifier = json.ToJSONInt("y");
            HeroID = json.ToJSONInt("hero_id");
        }
    }
}
