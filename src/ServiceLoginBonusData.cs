/*
 * Maps a login bonus calendar, monthly or weekly per the type constants, and its daily rewards;
 * Map sorts the rewards by Day and flags each as claimed from the claimed count.
 */
using DorvaDex.Data;
using System;
using System.Collections.Generic;
using System.Linq;

public class ServiceLoginBonusData : ServiceData
{
    public const int CALENDAR_TYPE_MONTHLY = 1;
    public const int CALENDAR_TYPE_WEEKLY = 2;
    public int CalendarID { get; set; }
    public int Type { get; set; }
    public int NumBonuses { get; set; }
    public int NumBonusesClaimed { get; set; }
    public int CycleID { get; set; }
    public int LastDay { get; set; }
    public List<ServiceLoginBonusRewardData> Bonuses { get; set; }

    public ServiceLoginBonusData() { }

    public ServiceLoginBonusData(JSONObject json)
    {
        Map(json);
    }

    public override void Map(JSONObject json)
    {
        base.Map(json);
        CalendarID = json.ToJSONInt("id");
        Type = json.ToJSONInt("type");
        NumBonuses = json.ToJSONInt("num_bonuses");
        NumBonusesClaimed = json.ToJSONInt("num_bonuses_claimed");
        CycleID = json.ToJSONInt("cycle_id");
        LastDay = json.ToJSONInt("last_day");
        Bonuses = json.ToJSONList<ServiceLoginBonusRewardData>("bonus");
        Bonuses = Bonuses.OrderBy(x => x.Day).ToList();
        foreach (ServiceLoginBonusRewardData bonus in Bonuses)
        {
            // Claimed means Day is at most the count: with 3 claimed and days 1 to 7, days 1, 2
            // and 3 are flagged and the rest cleared.
            bonus.IsClaimed = bonus.Day <= NumBonusesClaimed;
        }
    }
}
