/*
 * A drop boost entry for one level. Map reads "level" as a number and keeps "gold", "card" and
 * "token" as text, each defaulting to an empty string.
 */
using System;
using DorvaDex.Data;

[Serializable]
public class ServiceDropBoostData : 
	ServiceData
{
	public ServiceDropBoostData()
	{
	}
	
	public ServiceDropBoostData(JSONObject json)
	{
		Map(json);
	}
	
	public int Level
	{
		get;
		set;
	}
	public string Gold
	{
		get;
		set;
	}
	public string Card
	{
		get;
		set;
	}
	public string Token
	{
		get;
		set;
	}
	
	public override void Map (JSONObject json)
	{
		base.Map(json);
		Level = JSONUtils.ToJSONInt(json, "level", 0);
		Gold = JSONUtils.ToJSONString(json, "gold", string.Empty);
		Card = JSONUtils.ToJSONString(json, "card", string.Empty);
		Token = JSONUtils.ToJSONString(json, "token", string.Empty);
	}
}
