/*
 * Describes a slot machine offer: its localized name and description, the gem cost of the next
 * pull, the pulls taken today, two reset times, a prize pool and an optional opening effect.
 * Objects are built either empty or straight from JSON through Map. Every setter is private, so
 * after construction only Map changes the values. Name and Desc are looked up by a localization
 * key prefix that the payload can override.
 */
using System;
using System.Collections.Generic;
using DorvaDex.Data;

public class ServiceSlotMachineData : ServiceData 
{
    #region Constructors
    public ServiceSlotMachineData()
    {
        
    }

    /// <summary>
    /// Fills every property at construction by running Map on the given JSON.
    /// </summary>
    public ServiceSlotMachineData(JSONObject json)
    {
        Map(json);
    }
    #endregion

    #region Properties
    public string Name
    {
        get;
        private set;
    }

    public string Desc
    {
        get;
        private set;
    }

    /// <summary>
    /// The cost in gems to do another pull
    /// </summary>
    /// <value>The next pull cost.</value>
    public int NextPullCost
    {
        get;
        private set;
    }

    public int PullsToday
    {
        get;
        private set;
    }

    public List<ServiceEventRewardData> SlotPrizePool
    {
        get;
        private set;
    }

    public long NextResetTime
    {
        get;
        private set;
    }

    public long NextJackpotResetTime
    {
        get;
        private set;
    }

    public ServiceAnimatedPrefabData OpenEffect
    {
        get;
        private set;
    }
    public string DropRateData
    {
        get;
        private set;
    }

    #endregion

    #region Overrides
    public override void Map(JSONObject json)
    {
        // Default key prefix. If the payload has "localization_key" set to "spring", the prefix
        // becomes "Strings/spring".
        string localizedKey = "Strings/slotmachine";
        if (json.HasField("localization_key")){
            localizedKey = "Strings/" + JSONUtils.ToJSONString(json, "localization_key", String.Empty);
        }
        // The lookup key is the prefix plus "_name", and the JSON "name" value is passed as the
        // second argument. For example, with the default prefix the key is
        // "Strings/slotmachine_name".
        this.Name = LanviMex.Utils.LocalizationUtil.getLocalizedString(localizedKey + "_name", JSONUtils.ToJSONString(json, "name", String.Empty));
        this.Desc = LanviMex.Utils.LocalizationUtil.getLocalizedString(localizedKey + "_desc", JSONUtils.ToJSONString(json, "desc", String.Empty));

        this.NextPullCost = JSONUtils.ToJSONInt(json, "cost", 0);
        this.PullsToday = JSONUtils.ToJSONInt(json, "pulls", 0);
        // Both reset times are read as long, unlike the int counters above.
        this.NextResetTime = JSONUtils.ToJSONLong(json, "reset_time", 0);
        this.NextJackpotResetTime = JSONUtils.ToJSONLong(json, "mythic_end_time", 0);
        this.SlotPrizePool = json.ToJSONList<ServiceEventRewardData>("rewards");

        // If "open_effect" is absent, OpenEffect is left untouched. It stays null on a new object,
        // but keeps its earlier value if Map runs again on an object that was already mapped.
        if (json.HasField("open_effect"))
        {
            this.OpenEffect = new ServiceAnimatedPrefabData(json.GetField("open_effect"));
        }

        // The drop rate data is stored as the raw string, with no parsing here.
        this.DropRateData = JSONUtils.ToJSONString(json, "drop_rate_data", String.Empty);
    }
    #endregion
}
