/*
 * A deck type entry with an id and a name, which Map reads from the "id" and "name" keys.
 * ServiceConfigData builds its DeckTypes list from these entries.
 */
using System;
using DorvaDex.Data;

[Serializable]
public class ServiceDeckTypeData : 
    ServiceData
{
  public const int SIEGE_DEFENSE_DECK_TYPE = 1;
  public const int RUMBLE_DEFENSE_DECK_TYPE = 2;

	public ServiceDeckTypeData()
	{
	}
	
	public ServiceDeckTypeData(JSONObject json)
	{
		Map(json);
	}
	
	public int DeckTypeID
	{
		get;
		set;
	}
	public string Name
	{
		get;
		set;
	}

	public override void Map (JSONObject json)
	{
		base.Map(json);
		DeckTypeID = JSONUtils.ToJSONInt(json, "id", 0);
		Name = JSONUtils.ToJSONString(json, "name", string.Empty);
	}
}
