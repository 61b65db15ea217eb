using DorvaDex;
using static DorvaDex.SLog;
using DorvaDex.Data;
using LanviMex.Data;


/// <summary>Data for a set of combat action statuses by a card over the course of a turn.</summary>
public class ServiceCombatUpkeepData : ServiceCombatActionData
{
    public ServiceCombatUpkeepData() { }

    public ServiceCombatUpkeepData(JSONObject json) : base(json) { }


    // JSON mapping
    public override void Map(JSONObject json)
    {
        // Adds nothing, so upkeep entries parse exactly like combat actions.
        base.Map(json);
    }
}
