/*
 * A quest deep link with an id, a quest type code and an optional requirement. Map reads "id" and
 * "type", then reads the "req" object only for the mission type, where a nested "campaign" object
 * supplies the campaign and mission ids.
 */
using System;
using DorvaDex.Data;

public class ServiceDeepLinkData : 
	ServiceData
{
	/// <summary>
	/// These are the quest type codes compared against Type in Map. The values 7, 9 and 14 have no
	/// constant.
	/// </summary>
	public const int QUEST_TYPE_MISSION = 1;
	public const int QUEST_TYPE_PVP = 2;
	public const int QUEST_TYPE_UPGRADE = 3;
	public const int QUEST_TYPE_RESEARCH = 4;
	public const int QUEST_TYPE_FUSION = 5;
	public const int QUEST_TYPE_RECYCLE = 6;
	public const int QUEST_TYPE_COMBO = 8;
	public const int QUEST_TYPE_KONG = 10;
	public const int QUEST_TYPE_STORE = 11;
	public const int QUEST_TYPE_COMBAT = 12;
	public const int QUEST_TYPE_MULTIQUEST = 13;
	public const int QUEST_TYPE_UPGRADE_HERO = 15;
	public const int QUEST_TYPE_GUILD = 16;
	public const int QUEST_TYPE_INVENTORY = 17;
	public const int QUEST_TYPE_CHALLENGE = 18;
	public const int QUEST_TYPE_GUILD_WARS = 19;

	/// <summary>
	/// This class has no Map override of its own. It is filled only by the outer Map, and only for
	/// mission links.
	/// </summary>
	public class ServiceAchievementRequirementData : 
		ServiceData
	{
        public ServiceAchievementRequirementData ()
		{
		}
		
		public int CampaignID
		{
			get;
			set;
		}
		public int MissionID
		{
			get;
			set;
		}
	}
	
	public ServiceDeepLinkData ()
	{
	}
	
	public ServiceDeepLinkData(JSONObject json)
	{
		Map(json);
	}
	
	public int ID
	{
		get;
		set;
	}
	public int Type
	{
		get;
		set;
	}
    public ServiceDeepLinkData.ServiceAchievementRequirementData Requirement
	{
		get;
		set;
	}
	
	public override void Map (JSONObject json)
	{
		base.Map(json);
		
		ID = JSONUtils.ToJSONInt(json, "id", 0);
		Type = JSONUtils.ToJSONInt(json, "type", 0);
		
		if (json.HasField("req"))
		{
			JSONObject reqJson = json.GetField("req");
			// For example, type 1 with {"req": {"campaign": {"id": 3, "mission_id": 7}}} gives
			// CampaignID 3 and MissionID 7. Every other type leaves Requirement unchanged, which
			// is null on a new object.
			switch (Type)
			{
			case ServiceDeepLinkData.QUEST_TYPE_MISSION:
				if (reqJson.HasField("campaign"))
				{
					JSONObject campJson = reqJson.GetField("campaign");
					Requirement = new ServiceDeepLinkData.ServiceAchievementRequirementData();
					Requirement.CampaignID = JSONUtils.ToJSONInt(campJson, "id", 0);
					Requirement.MissionID = JSONUtils.ToJSONInt(campJson, "mission_id", 0);
				}
				break;
            default:
                break;
            }
        }
    }
} 
