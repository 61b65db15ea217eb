/*
 * Describes one combat action: the acting card, a skill, its targets, a value, and the block and
 * status entries it causes. Map handles two shapes of entry, quest progress and skill use. The
 * lookup methods scan the block and status lists by card UID, and ToString joins them into one
 * debug line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorvaDex.Data;
using LanviMex.Utils;

public class ServiceCombatActionData : ServiceData
{
	public int QuestID;

	public ServiceCombatActionData() : base()
	{
		// Only this constructor creates empty lists; the JSON constructor relies on Map to set
		// Targets, Block and Status.
		Targets = new List<int>();
		Status = new List<ServiceCombatStatusData>();
		Block = new List<ServiceCombatBlockData>();
	}

	public ServiceCombatActionData(JSONObject json)
	{
		Map(json);
	}

	public int CardUID
	{
		get;
		set;
	}

	public string SkillID
	{
		get;
		set;
	}

	public List<int> Targets
	{
		get;
		set;
	}

	public int Value
	{
		get;
		set;
	}
	
	public List<ServiceCombatStatusData> Status
	{
		get;
		set;
	}

	public List<ServiceCombatBlockData> Block
	{
		get;
		set;
	}
	
	public bool Instant
	{
		get;
		set;
	}
	
	public int Trample
	{
		get;
		set;
	}
	
	public int TrampleCardUID
	{
		get;
		set;
	}
	
	public string Message
	{
		get;
		set;
	}

	public override void Map(JSONObject json)
	{
		base.Map(json);
		CardUID = json.ToJSONInt("card_uid", 0);
		
		QuestID = json.ToJSONInt("quest_id", 0);
		// A positive quest ID turns the entry into quest progress: SkillID becomes "quest", Value
		// holds the progress, and the only target is the user ID.
		if (QuestID > 0)
		{
			SkillID = "quest";
			Value = json.ToJSONInt("progress", 0);
			Targets = new List<int>();
			Targets.Add(json.ToJSONInt("user_id", 0));
		}
		else
		{
			// Skill IDs are strings, and a missing one becomes "0".
			SkillID = json.ToJSONString("skill_id", "0");
			Targets = json.ToJSONIntList("targets");
			Value = json.ToJSONInt("value", 0);
		}
		
		// Any positive value, not just 1, marks the action as instant.
		Instant = (json.ToJSONInt("instant", 0) > 0);
		Block = json.ToJSONList<ServiceCombatBlockData>("block");
		Status = json.ToJSONList<ServiceCombatStatusData>("status");
		
		Trample = json.ToJSONInt("trample", 0);
		// The trample target depends on the acting UID: -1 for UIDs of 100 or more, -2 below that.
		TrampleCardUID = (CardUID >= 100) ? -1 : -2;
		
		// Message is set only when the field exists. The key is "Strings/" plus
		// "localization_key", with the raw message passed as the fallback argument.
		if (json.HasField("message"))
		{
			string key = json.ToJSONString("localization_key", String.Empty);
			Message = LocalizationUtil.getLocalizedString("Strings/" + key, json.ToJSONString("message", String.Empty));
		}
	}

	public bool HasCardStatus(int CardUID)
	{
		return Status.Any(status => status.CardUID == CardUID);
	}

	public ServiceCombatStatusData CardStatus(int CardUID, string StatusFlag)
	{
		// This returns the first status that matches both the UID and the flag, or null if none
		// does.
		foreach (ServiceCombatStatusData status in Status)
		{
			if (status.CardUID == CardUID && status.StatusFlag == StatusFlag)
			{
				return status;
			}
		}

		return null;
	}
	
	public bool HasCardBlock(int cardUid) {
            return Block.Any(block => block.CardUID == cardUid);
	}

	public ServiceCombatBlockData CardBlock(int CardUID, string SkillID)
	{
		// This returns the first block that matches both the UID and the skill ID, or null if none
		// does.
		foreach (ServiceCombatBlockData block in Block)
		{
			if (block.CardUID == CardUID && block.SkillID == SkillID)
			{
				return block;
			}
		}

		return null;
	}

	private string StatusText
	{
		get
		{
			string result = string.Empty;
			foreach (ServiceCombatStatusData status in Status)
			{
				result += status.ToString();
			}
			return result;
		}
	}

	private string BlockText
	{
		get
		{
			string result = string.Empty;
			foreach (ServiceCombatBlockData block in Block)
			{
				result += block.ToString();
			}
			return result;
		}
	}

	private string TargetText
	{
		get
		{
			string result = string.Empty;
			foreach (int target in Targets)
			{
				// Targets are joined with no separator, so [3, 12] prints as "312".
				result += target.ToString();
			}
			return result;
		}
	}

	public override string ToString()
	{
		return string.Format("[ServiceCombatActionData: CardUID={0}, SkillID={1}, Targets={2}, Value={3}, Block={4}, Status={5}]", CardUID, SkillID, TargetText, Value, BlockText, StatusText);
	}
}
