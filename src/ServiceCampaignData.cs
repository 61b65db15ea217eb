/*
 * Holds a campaign's ID, name, description and completion state. The name and description are
 * looked up through localization keys built from the ID.
 */
using System;
using DorvaDex.Data;
using LanviMex.Utils;

public class ServiceCampaignData : ServiceData
{
	public ServiceCampaignData() : base()
	{
	}
	
	public ServiceCampaignData(JSONObject json)
	{
		Map(json);
	}
	
	public int CampaignID;
	public string CampaignName;
	public string Description;
	public bool Completed;
	
	public override void Map(JSONObject json)
	{
		base.Map(json);
		CampaignID = json.ToJSONInt("id", 0);
		// Fetch from localization strings by ID
		CampaignName = LocalizationUtil.getLocalizedString("Strings/campaign_" + CampaignID + "_name", json.ToJSONString("name", String.Empty));
		Description = LocalizationUtil.getLocalizedString("Strings/campaign_" + CampaignID + "_desc", json.ToJSONString("desc", String.Empty));
		// Only the value 1 counts as completed, so 2 or -1 gives false.
		Completed = json.ToJSONInt("completed", 0) == 1;
	}
}
