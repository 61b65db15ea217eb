/*
 * Maps an achievement or quest record from JSON, looking up localized strings for its name,
 * description and speech lines and passing the JSON text as the fallback. Map runs the base
 * deep-link mapping first, then fills the fields, nesting sub-quests through this same class. A
 * record counts as daily exactly when it carries "end_time".
 */
using System.Collections.Generic;
using LanviMex.Data;
using LanviMex.Utils;
using DorvaDex.Data;

public class ServiceAchievementData : ServiceDeepLinkData
{
	/// <summary>
	/// Named codes for the raw integer stored in Status.
	/// </summary>
	public const int STATUS_OPEN = 0;

	public const int STATUS_READY = 1;

	public const int STATUS_COMPLETE = 2;

	public int AchievementID { get; set; }

	public string Name { get; set; }

	public string Desc { get; set; }

	public string StartFlavorText { get; set; }

	public string FinishFlavorText { get; set; }

	public string Icon { get; set; }

	public int BundleID { get; set; }

	public string Narrator { get; set; }

	public int Difficulty { get; set; }

	public int Order { get; set; }

	public int Progress { get; set; }

	public int MaxProgress { get; set; }

	public int Status { get; set; }

	public bool IsLocked { get; set; }

	public bool IsDaily { get; set; }

	public ServiceRewardData Reward { get; set; }

	public List<ServiceSpeechData> SpeechList { get; set; }

	public List<ServiceAchievementData> SubQuests { get; set; }

	public long EndTime { get; set; }

	public ServiceAchievementData()
	{
	}

	public ServiceAchievementData(JSONObject json)
	{
		Map(json);
	}

	public override void Map(JSONObject json)
	{
		base.Map(json);
		AchievementID = json.ToJSONInt("id");
		Status = json.ToJSONInt("status");
		Name = json.ToJSONString("name");
		// Keys are built from the id: achievement 7 looks up "Strings/achievement_7_name", with
		// the JSON "name" text as fallback.
		Name = LocalizationUtil.getLocalizedString("Strings/achievement_" + AchievementID + "_name", json.ToJSONString("name"));
		Desc = LocalizationUtil.getLocalizedString("Strings/achievement_" + AchievementID + "_desc", json.ToJSONString("desc"));
		Icon = json.ToJSONString("icon");
		BundleID = json.ToJSONInt("asset_bundle");
		// Narrator falls back to a fixed default name, Difficulty to 1 and Order to 0 when absent.
		Narrator = json.ToJSONString("narrator", "Peter");
		Difficulty = json.ToJSONInt("difficulty", 1);
		Order = json.ToJSONInt("order", 0);
		Progress = json.ToJSONInt("progress");
		MaxProgress = json.ToJSONInt("max_progress");
		IsLocked = json.ToJSONInt("locked") >= 1;
		// Reward is never left null: a missing "rewards" field yields a default-constructed
		// ServiceRewardData.
		if (json.HasField("rewards"))
		{
			Reward = new ServiceRewardData(json.GetField("rewards"));
		}
		else
		{
			Reward = new ServiceRewardData();
		}
		if (json.HasField("sub_quests"))
		{
			SubQuests = json.ToJSONList<ServiceAchievementData>("sub_quests");
		}
		if (json.HasField("speech"))
		{
			SpeechList = json.ToJSONList<ServiceSpeechData>("speech");
			// lineNumber counts across all speech entries, starting at 1. Two entries of two lines
			// each use speech_1 through speech_4.
			int lineNumber = 0;
			foreach (ServiceSpeechData speech in SpeechList)
			{
				foreach (SpeechLine line in speech.Lines)
				{
					lineNumber++;
					line.Text = LocalizationUtil.getLocalizedString("Strings/achievement_" + AchievementID + "_speech_" + lineNumber, line.Text);
				}
			}
		}
		// EndTime is read as an int and widened to long; without the field it takes the ToJSONInt
		// default.
		IsDaily = json.HasField("end_time");
		EndTime = json.ToJSONInt("end_time");
	}
}
