/*
 * Holds a combo card: the resulting card ID, the IDs and UIDs of the two cards combined, maximum
 * stats and an optional list of statuses. Instances are built from a Combo definition, from plain
 * IDs, by copying another instance, or from JSON through Map. The copy constructor rebuilds the
 * status list entry by entry, so the copy does not share it with the source.
 */
using LanviMex.Data;
using DorvaDex.Data;
using System.Collections.Generic;


public class ServiceComboCardData : ServiceCardData
{
    public ServiceComboCardData() : base() { }

    /// <summary>
    /// Level starts at 1 and is replaced by stats.Level only when stats are supplied.
    /// </summary>
    public ServiceComboCardData(Combo combo, ServiceCardStatsData stats = null)
    {
        CardID = combo.resultCardID;
        Level = 1;
        ComboCard1ID = combo.comboCard1ID;
        ComboCard2ID = combo.comboCard2ID;
        if (stats != null)
        {
            Stats = stats;
            Level = stats.Level;
        }
    }

    /// <summary>
    /// Level and Stats are not assigned here.
    /// </summary>
    public ServiceComboCardData(int resultCardID, int comboCard1ID, int comboCard2ID)
    {
        CardID = resultCardID;
        ComboCard1ID = comboCard1ID;
        ComboCard2ID = comboCard2ID;
    }

    public ServiceComboCardData(ServiceComboCardData data)
    {
        CopyData(data);

        ComboCard1UID = data.ComboCard1UID;
        ComboCard2UID = data.ComboCard2UID;
        ComboCard1ID = data.ComboCard1ID;
        ComboCard2ID = data.ComboCard2ID;
        MaxStats = data.MaxStats;
        NextMaxStats = data.NextMaxStats;

        // Each status is rebuilt through the four-argument constructor, which recomputes
        // OriginatingSkill from the flag instead of copying it.
        if(data.Status != null)
        {
            Status = new List<ServiceCombatStatusData>();
            foreach(ServiceCombatStatusData status in data.Status)
            {
                Status.Add(new ServiceCombatStatusData(status.CardUID, status.StatusFlag, status.StatusValue, status.StatusString));
            }
        }
    }

    public ServiceComboCardData(JSONObject json)
    {
        Map(json);
    }


    public int ComboCard1UID { get; private set; }
    public int ComboCard2UID { get; private set; }

    public int ComboCard1ID { get; private set; }
    public int ComboCard2ID { get; private set; }

    public ServiceCardStatsData MaxStats { get; private set; }
    public ServiceCardStatsData NextMaxStats { get; private set; }

    public List<ServiceCombatStatusData> Status { get; private set; }


    public override void Map(JSONObject json) 
    {
        base.Map(json);
        CardID = json.ToJSONInt("card_id");
        // The two source card IDs are nested under a "cards" object, unlike the UIDs, which sit at
        // the top level.
        ComboCard1ID = json.GetField("cards").ToJSONInt("card1");
        ComboCard2ID = json.GetField("cards").ToJSONInt("card2");

        ComboCard1UID = json.ToJSONInt("card_uid1");
        ComboCard2UID = json.ToJSONInt("card_uid2");

        MaxStats = json.ToJSONValue<ServiceCardStatsData>("max_stats");
        // A missing "next_level_stats" gives null, marking a card with no next level stats.
        NextMaxStats = json.ToJSONValue<ServiceCardStatsData>("next_level_stats", null);

        // Without a "status" field, Status stays null on a JSON-built instance; callers must tell
        // null apart from an empty list.
        if (json.HasField("status"))
        {
            JSONObject statusData = json.GetField("status");

            Status = new List<ServiceCombatStatusData>();

            // Each key becomes a flag and its value the integer, so {"poison":2} gives one status
            // with flag "poison" and value 2. The object initializer skips the constructor that
            // derives the skill, so OriginatingSkill stays null and CardUID stays 0.
            foreach (string statusId in statusData.keys)
            {
                Status.Add(new ServiceCombatStatusData()
                        {
                            StatusFlag = statusId,
                            StatusValue = statusData.ToJSONInt(statusId)
                        });
            }
        }
    }
}
