/*
 * One selectable reward option, holding an ID plus lists of cards, items and mythic fragments read
 * from JSON.
 */
using System.Collections.Generic;
using DorvaDex.Data;

public class ServiceRewardChoiceOptionData : ServiceData
{
    /// <summary>
    /// Starts with empty lists so that an option built without JSON can be read without null
    /// checks.
    /// </summary>
    public ServiceRewardChoiceOptionData()
    {
        ID = 0;
        CardIDs = new List<ServiceCardRewardData>();
        Items = new List<ServiceUserItemData>();
        MythicFragments = new List<ServiceMythicFragmentRewardData>();
    }

    public ServiceRewardChoiceOptionData(JSONObject json)
        : base()
    {
        Map(json);
    }

    public int ID
    {
        get;
        set;
    }

    public List<ServiceCardRewardData> CardIDs
    {
        get;
        set;
    }

    /// <summary>
    /// Items is filled by reference in Map, while CardIDs and MythicFragments are replaced by new
    /// lists on each call.
    /// </summary>
    public List<ServiceUserItemData> Items = new List<ServiceUserItemData>();

    public List<ServiceMythicFragmentRewardData> MythicFragments
    {
        get;
        set;
    }

    public override void Map(JSONObject json)
    {
        base.Map(json);

        ID = json.ToJSONInt("id");

        CardIDs = json.ToJSONList<ServiceCardRewardData>("give_card");

        json.DeserializeField("item", ref Items);

        MythicFragments = json.ToJSONList<ServiceMythicFragmentRewardData>("give_mythic_fragment");
    }

}
