using System.Collections.Generic;
using DorvaDex.Data;

/// <summary>
/// A reward bundle covering currency, cards, items, packs, XP, PVP points and leader tokens.
/// </summary>
public class ServiceRewardData : ServiceData
{
    public ServiceAssetPrefabData BannerPrefab;
    public List<ServiceUserItemData> Items = new List<ServiceUserItemData>();

    /// <summary>
    /// A basic constructor
    /// </summary>
    public ServiceRewardData()
        : base()
    {
        Cards = new List<ServiceRewardUnitData>();
        LeaderTokens = new List<ServiceRewardUnitData>();
        Items = new List<ServiceUserItemData>();
    }

    /// <summary>
    /// A basic contructor
    /// </summary>
    /// <param name="json">The JSON to parse</param>
    public ServiceRewardData(JSONObject json)
        : base()
    {
        Map(json);
    }

    /// <summary>
    /// Retrieves the amount of SC (gold) awarded to the player
    /// </summary>
    public int SoftCurrency
    {
        get;
        set;
    }

    /// <summary>
    /// Retrieves the amount of HC (cash) awarded to the player
    /// </summary>
    public int HardCurrency
    {
        get;
        set;
    }

    /// <summary>
    /// A set of cards that the player is awarding
    /// </summary>
    public List<ServiceRewardUnitData> Cards
    {
        get;
        set;
    }

    public int Pack
    {
        get;
        set;
    }

    /// <summary>
    /// The number of Starter Packs that the player is awarded
    /// </summary>
    public int StarterPack
    {
        get;
        set;
    }

    /// <summary>
    /// The total amount of experience given to the player
    /// </summary>
    public int XP
    {
        get;
        set;
    }

    /// <summary>
    /// The total amount of salvage points given to the player
    /// </summary>
    public int SalvagePoints
    {
        get;
        set;
    }

    /// <summary>
    /// The total amount of rating points given to the player
    /// </summary>
    public int ArenaRating
    {
        get;
        set;
    }

    /// <summary>
    /// The total amount of PVP Arena points given to the player
    /// </summary>
    public int ArenaPoints
    {
        get;
        set;
    }

    /// <summary>
    /// The total amount of Guild War Result points given to the player
    /// </summary>
    public int GuildWarPoints
    {
        get;
        set;
    }

    /// <summary>
    /// The amount of event points the player was given
    /// </summary>
    public ServiceRewardUnitData EventPoints
    {
        get;
        set;
    }

    /// <summary>
    /// The list of leadertokens the player was awarded
    /// </summary>
    public List<ServiceRewardUnitData> LeaderTokens
    {
        get;
        set;
    }

    public ServiceAnimatedPrefabData OpenEffect
    {
        get;
        set;
    }

    public string Title
    {
        get;
        set;
    }

    /// <summary>
    /// Factory used through ServiceData, returning a new reward mapped from the JSON.
    /// </summary>
    public override ServiceData Create(JSONObject json)
    {
        return new ServiceRewardData(json);
    }

    public override void Map(JSONObject json)
    {
        base.Map(json);

        // "gold" wins over "sc" when both are present.
        if (json.HasField("gold"))
        {
            SoftCurrency = json.ToJSONInt("gold");
        }
        else
        {
            SoftCurrency = json.ToJSONInt("sc");
        }

        HardCurrency = json.ToJSONInt("hc");
        Cards = json.ToJSONList<ServiceRewardUnitData>("card");
        
        // The server may send "card" as a plain list of IDs. When the first parsed entry has ID 0
        // and is not random, the list is read again as integers, and each ID becomes a level 1
        // card, e.g. [12,34] gives cards 12 and 34 at level 1.
        bool dynamic_card_format = Cards.Count > 0 && Cards[0].ID == 0 && !Cards[0].IsRandom;
        if(dynamic_card_format)
        {
            Cards = new List<ServiceRewardUnitData>();
            List<int> monsterids = json.ToJSONIntList("card");
            foreach(int mid in monsterids)
            {
                ServiceRewardUnitData card_data = new ServiceRewardUnitData();
                card_data.ID = mid;
                card_data.Level = 1;
                Cards.Add(card_data);
            }
        }
        // "items" is tried only when "item" could not be deserialized.
        if (!json.DeserializeField("item", ref Items))
        {
            json.DeserializeField("items", ref Items);
        }
        XP = json.ToJSONInt("xp");
        SalvagePoints = json.ToJSONInt("sp");
        ArenaRating = json.ToJSONInt("rating_change");
        ArenaPoints = json.ToJSONInt("points");
        GuildWarPoints = json.ToJSONInt("guild_war_points");
        Pack = json.ToJSONInt("pack");
        StarterPack = json.ToJSONInt("starterPack");
        EventPoints = json.ToJSONValue<ServiceRewardUnitData>("event");

        json.DeserializeField("banner_prefab", ref BannerPrefab);

        LeaderTokens = json.ToJSONList<ServiceRewardUnitData>("hero_xp");

        // The alternate form is a single "hero_xp" object with "hero_id" and "xp". It gives at
        // most one token, and none when hero_id is 0.
        bool dynamic_leadertoken_format = LeaderTokens.Count > 0 && LeaderTokens[0].ID == 0;
        if(json.HasField("hero_xp") && dynamic_leadertoken_format)
        {
            LeaderTokens = new List<ServiceRewardUnitData>();
            int leader_id = json.GetField("hero_xp").ToJSONInt("hero_id");
            int leadertoken_amount = json.GetField("hero_xp").ToJSONInt("xp");
            if(leader_id != 0)
            {
                ServiceRewardUnitData lt_data = new ServiceRewardUnitData();
                lt_data.ID = leader_id;
                lt_data.Number = leadertoken_amount;
                LeaderTokens.Add(lt_data);
            }
        }


        if (json.HasField("open_effect"))
        {
            OpenEffect = new ServiceAnimatedPrefabData(json.GetField("open_effect"));
        }

        Title = json.ToJSONString("title");
    }

    /// <summary>
    /// Only the fields checked below count toward emptiness; GuildWarPoints, Title, BannerPrefab
    /// and OpenEffect do not. With excludePVP, ArenaRating and ArenaPoints are ignored as well.
    /// </summary>
    public bool IsEmpty(bool excludePVP = false)
    {
        if (SoftCurrency != 0 || HardCurrency != 0 )
        {
            return false;
        }

        if( (Cards != null && Cards.Count > 0))
        {
            return false;
        }

        if ((Items != null && Items.Count > 0))
        {
            return false;
        }

        // An EventPoints object counts as non-empty even if its Number is 0.
        if (XP != 0 || SalvagePoints != 0 || ((!excludePVP) && (ArenaRating != 0 || ArenaPoints != 0)) || EventPoints != null || Pack != 0 || StarterPack != 0)
        {
            return false;
        }

        if((LeaderTokens != null && LeaderTokens.Count > 0))
        {
            return false;
        }

        return true;
    }
}
