/*
 * Describes a deck commander card: the ServiceCardData card fields plus experience, unlock state,
 * training level, and squad and user ids. An instance can be created empty, built from JSON
 * through Map, or copied from another commander through CopyData.
 */
using DorvaDex.Data;

public class ServiceDeckCommanderData : 
	ServiceCardData
{
	public ServiceDeckCommanderData ()
	{
	}
	
	public ServiceDeckCommanderData(JSONObject json)
	{
		base.Map(json);
		Map(json);
	}
	
	public ServiceDeckCommanderData(ServiceDeckCommanderData data)
	{
		CopyData(data);
	}

	public int XP
	{
		get;
		set;
	}
	public int BaseXP
	{
		get;
		set;
	}
	public int NextXP
	{
		get;
		set;
	}
	public bool IsUnlocked
	{
		get;
		set;
	}
	public int TrainingLevel
	{
		get;
		set;
	}
	public int SquadID
	{
		get;
		set;
	}
	public int UserID
	{
		get;
		set;
	}

	/// <summary>
	/// Copies the base card fields, then XP, BaseXP, NextXP and IsUnlocked. TrainingLevel, SquadID
	/// and UserID are not copied, so a copy made by the copy constructor leaves them at 0.
	/// </summary>
	protected void CopyData(ServiceDeckCommanderData data)
	{
		base.CopyData(data);
		
		XP				= data.XP;
		BaseXP			= data.BaseXP;
		NextXP 			= data.NextXP;
		IsUnlocked		= data.IsUnlocked;
	}

	public override void Map (JSONObject json)
	{
		base.Map(json);
		
		XP				= JSONUtils.ToJSONInt(json, "xp", 0);
		// NextXP defaults to 1, while XP and BaseXP default to 0.
		NextXP 			= JSONUtils.ToJSONInt(json, "next_level_xp", 1);
		BaseXP			= JSONUtils.ToJSONInt(json, "base_level_xp", 0);
		IsUnlocked		= JSONUtils.ToJSONBool(json, "unlocked", false);
		TrainingLevel	= JSONUtils.ToJSONInt(json, "training_level", 0);
		SquadID			= JSONUtils.ToJSONInt(json, "squad_id", 0);
		UserID			= JSONUtils.ToJSONInt(json, "user_id", 0);

		// When "hero_id" is present, it replaces the CardID that base.Map set. Otherwise CardID
		// keeps the base value.
		if (json.HasField("hero_id"))
		{
			CardID			= JSONUtils.ToJSONInt(json, "hero_id", 0);
		}
	}
}
