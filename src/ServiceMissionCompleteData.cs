/*
 * Parses a mission completion result from JSON: the base fields first, then the mission ID,
 * campaign ID and completion flag.
 */
using LanviMex.Utils;
using DorvaDex.Data;

public class ServiceMissionCompleteData : ServiceData
{
    public ServiceMissionCompleteData() : base()
    {

    }

    public ServiceMissionCompleteData(JSONObject json) : base()
    {
        Map(json);
    }

    public int MissionId { get; private set; }
    public int CampaignId { get; private set; }
    public bool IsComplete { get; private set; }

    public override void Map(JSONObject json)
    {
        // Runs the base mapping before reading this type's own keys.
        base.Map(json);

        MissionId = json.ToJSONInt("mission_id");
        CampaignId = json.ToJSONInt("campaign_id");
        IsComplete = json.ToJSONBool("complete");
    }
}
