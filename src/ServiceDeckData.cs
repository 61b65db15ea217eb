/*
 * Represents one deck as the server sends it: its id, name, autodeck flag, repair window times,
 * power level, damage and repair figures, its cards and an optional commander. Map reads the
 * scalar fields, fills cards from the "units" entry through a by-ref DeserializeField call, and
 * builds a ServiceDeckCommanderData from the nested "commander" object when that object is
 * present.
 */
using System;
using System.Collections.Generic;
using DorvaDex.Data;

[Serializable]
public class ServiceDeckData : 
	ServiceData
{
	public int DeckID
	{
		get;
		set;
	}
	public bool AutoDeck
	{
		get;
		set;
	}
	public string Name
	{
		get;
		set;
	}
    public long RepairStartTime
    {
        get;
        set;
    }
    public long RepairEndTime
    {
        get;
        set;
    }
	public float PowerLevel
	{
		get;
		set;
	}
    public int SquadDamage
    {
        get;
        set;
    }
    public int MaxDamage
    {
        get;
        set;
    }
    public int RepairSpeed
    {
        get;
        set;
    }
    public int RetreatDamage
    {
        get;
        set;
    }
	/// <summary>
	/// The field initializer runs before either constructor body, so the JSON constructor also
	/// starts Map with an empty list.
	/// </summary>
	public List<InventoryCard> cards = new List<InventoryCard>();
	public ServiceDeckCommanderData commander
	{
		get;
		set;
	}

	public ServiceDeckData()
    {
		cards = new List<InventoryCard>();
    }
	
	public ServiceDeckData(JSONObject json)
	{
		Map(json);
	}

	public override void Map (JSONObject json)
	{
		base.Map(json);
		DeckID = JSONUtils.ToJSONInt(json, "deck_id", 0);
		// Only the exact value 1 counts as true here: 2 or 0 both give false.
		AutoDeck = JSONUtils.ToJSONInt(json, "autodeck", 0) == 1;
		Name = JSONUtils.ToJSONString(json, "name", string.Empty);
        RepairStartTime = JSONUtils.ToJSONLong(json, "repair_start_time", 0L);
        RepairEndTime = JSONUtils.ToJSONLong(json, "repair_end_time", 0L);
		// The power level arrives as text with a dot for decimals, whatever the device's locale.
		// Single.Parse throws FormatException on text that is not a number.
		PowerLevel = Single.Parse(JSONUtils.ToJSONString(json, "power_level", "1"), System.Globalization.CultureInfo.InvariantCulture);
        SquadDamage = JSONUtils.ToJSONInt(json, "squad_damage", 0);
        MaxDamage = JSONUtils.ToJSONInt(json, "max_damage", 0);
        RepairSpeed = JSONUtils.ToJSONInt(json, "repair_speed", 0);
        RetreatDamage = JSONUtils.ToJSONInt(json, "retreat_damage", 0);
		JSONObjectExtension_ServiceData.DeserializeField(json, "units", ref cards);
		// When "commander" is absent, the property keeps its previous value, which is null on a
		// new instance.
		if (json.HasField("commander"))
		{
			commander = new ServiceDeckCommanderData(json.GetField("commander"));
		}
	}

	/// <summary>
	/// Reports RepairEndTime under the label RepairTime. For example, it prints "[ServiceDeckData:
	/// DeckID=4, Name=Main, RepairTime=0]".
	/// </summary>
	public override string ToString()
	{
		return string.Format("[ServiceDeckData: DeckID={0}, Name={1}, RepairTime={2}]", 
		                     DeckID, Name, RepairEndTime);
	}
}
