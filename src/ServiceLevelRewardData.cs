/*
 * Reads a level-up reward, after the base mapping: max_energy into EnergyIncrease and the
 * energy_refill flag into EnergyRefill.
 */
using DorvaDex.Data;

public class ServiceLevelRewardData : ServiceData
{
    public int EnergyIncrease { get; set; }
    public bool EnergyRefill { get; set; }

    public ServiceLevelRewardData() { }

    public ServiceLevelRewardData(JSONObject json)
    {
        Map(json);
    }

    public override void Map(JSONObject json)
    {
        base.Map(json);
        EnergyIncrease = json.ToJSONInt("max_energy");
        EnergyRefill = json.ToJSONBool("energy_refill");
    }
}
