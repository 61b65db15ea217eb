using System.Collections.Generic;
using LanviMex.Utils;
using DorvaDex.Data;

/// <summary>
/// One campaign mission: its enemy, energy cost, level, and the rewards it gives.
/// </summary>
public class ServiceMissionData : ServiceData
{
    /// <summary>
    /// A basic empty constructor class
    /// </summary>
    public ServiceMissionData() : base()
    {
        // Only this constructor creates an empty Rewards list; the JSON constructor gets its list
        // from Map.
        Rewards = new List<ServiceMissionRewardData>();
    }

    /// <summary>
    /// A basic constructor class
    /// </summary>
    /// <param name="json">The JSON to parse</param>
    public ServiceMissionData(JSONObject json) : base()
    {
        Map(json);
    }

    public int MissionID
    {
        get;
        set;
    }

    public int CampaignID
    {
        get;
        set;
    }

    public int CommanderID
    {
        get;
        set;
    }

    public int CommanderLevel
    {
        get;
        set;
    }

    /// <summary>
    /// The name of the mission
    /// </summary>
    public string Name
    {
        get;
        set;
    }

    /// <summary>
    /// The description of the mission
    /// </summary>
    public string Description
    {
        get;
        set;
    }

    /// <summary>
    /// A name of who is the primary enemy involved for showing on a panel
    /// </summary>
    public string EnemyName
    {
        get;
        set;
    }

    /// <summary>
    /// Retrieves the energy requirement for this mission
    /// </summary>
    public int EnergyReq
    {
        get;
        set;
    }

    /// <summary>
    /// Retrieves the level for this mission
    /// </summary>
    public int Level
    {
        get;
        set;
    }

    /// <summary>
    /// The mission's recommended difficulty level
    /// </summary>
    public float DifficultyLevel
    {
        get;
        set;
    }

    /// <summary>
    /// The mission's power level
    /// </summary>
    public int PowerLevel
    {
        get;
        set;
    }

    /// <summary>
    /// The amount of gold to reward the end user for completing this mission
    /// </summary>
    public int GoldReward
    {
        get;
        set;
    }

    /// <summary>
    /// The amount of XP to reward the end user for completing this mission
    /// </summary>
    public int XPReward
    {
        get;
        set;
    }

    /// <summary>
    /// A list of rewards to provide to the user
    /// </summary>
    public List<ServiceMissionRewardData> Rewards
    {
        get;
        set;
    }

    /// <summary>
    /// A list of rewards to present to the user if they master the mission
    /// </summary>
    public List<ServiceMissionRewardData> MasteryRewards
    {
        get;
        set;
    }

    /// <summary>
    /// Maps the JSON to a typed object
    /// </summary>
    /// <param name="json">The JSON object</param>
    public override void Map(JSONObject json)
    {
        base.Map(json);

        CampaignID = json.ToJSONInt("campaign_id");
        MissionID = json.ToJSONInt("id");
        CommanderID = json.ToJSONInt("commander");
        CommanderLevel = json.ToJSONInt("commander_level");

        Name = json.ToJSONString("name");
        Description = json.ToJSONString("desc");

        EnemyName = json.ToJSONString("enemy_name");
        EnergyReq = json.ToJSONInt("energy");
        // Level is 1 when "level" is absent.
        Level = json.ToJSONInt("level", 1);
        DifficultyLevel = json.ToJSONFloat("difficulty_level");
        PowerLevel = json.ToJSONInt("power_level");

        // Create our reward object
        Rewards = new List<ServiceMissionRewardData>();
        // Gold and XP are flat amounts kept apart from the Rewards list.
        GoldReward = json.ToJSONInt("gold");
        XPReward = json.ToJSONInt("xp");

        // Map over the reward data
        if (json.HasField("rewards"))
        {
            // This replaces the empty list. Card rewards come first and gold rewards are appended
            // after them, so the list keeps that order.
            Rewards = json.GetField("rewards").ToJSONList<ServiceMissionRewardData>("card");
            Rewards.AddRange(json.GetField("rewards").ToJSONList<ServiceMissionRewardData>("gold"));
        }

        // Map over the mastery data
        if (json.HasField("mastery_rewards"))
        {
            // Mastery rewards read only the "card" list, and MasteryRewards stays null when
            // "mastery_rewards" is absent.
            MasteryRewards = json.GetField("mastery_rewards").ToJSONList<ServiceMissionRewardData>("card");
        }
    }
}
