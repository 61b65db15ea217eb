/*
 * Describes one item definition mapped from server JSON, plus flags derived from it. Name,
 * NamePlural and Description are localized on every read from the raw server texts and keys built
 * from ItemID. Map gathers the item's consumed components from consume_item and, when the item
 * consumes itself, adds a self-entry; it also picks prefabs, with a separate one for standalone
 * platforms. Several flags are pure ItemID range tests. ConvertFromUserItem combines the stored
 * item from Managers.Items.GetUserItem, copied through the copy constructor, with the quantity
 * from a reward package.
 */
using LanviMex.Utils;
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;
using DorvaDex.Data;
using System.Linq;

public class ServiceItemData : ServiceData
{
    public int ItemID { get; set; }
    public int LevelReq { get; set; }
    public int Rarity { get; set; }
    private string _name;
    public string Name
    {
        get
        {
            // For ItemID 12 the key is item_12_name.
            return LocalizationUtil.LocalizeString(_name, "item_" + ItemID + "_name");
        }
    }

    public string NamePlural
    {
        get
        {
            // The raw name with an s appended, such as Potion becoming Potions, is passed with key
            // item_12_name_plural for ItemID 12.
            return LocalizationUtil.LocalizeString(_name + "s", "item_" + ItemID + "_name_plural");
        }
    }

    private string _description;
    public string Description
    {
        get
        {
            return LocalizationUtil.LocalizeString(_description, "item_" + ItemID + "_desc");
        }
    }

    public string Icon { get; set; }
    public int IconBundleID { get; set; }
    public int Order { get; set; }
    public bool IsUsable { get; set; }
    public int StaminaRefill { get; set; }
    public int RaidRefill { get; set; }
    public int Quantity { get; set; }
    public int QuantityCap { get; set; }
    public int ConsumeQuantity { get; set; }
    public long DecayTime { get; set; }
    public int BattlegroundEffect { get; set; }
    public List<ServiceItemData> Components;
    public int UseAction { get; set; }
    public string ActivatedDate { get; set; }
    public bool DoesGiveCard
    {
        get
        {
            // True as soon as the list holds one entry; the same pattern drives DoesGiveFragment
            // and DoesGiveChoices.
            return GiveCard.Count > 0;
        }
    }

    public List<GiveCardData> GiveCard = new List<GiveCardData>();

    public bool DoesGiveFragment
    {
        get
        {
            return GiveFragment.Count > 0;
        }
    }

    public List<GiveFragmentData> GiveFragment = new List<GiveFragmentData>();

    public bool DoesGiveChoices
    {
        get
        {
            return GiveChoices.Count > 0;
        }
    }

    public List<ItemChoiceData> GiveChoices = new List<ItemChoiceData>();
    public int ResearchSpeedUpTime { get; set; }
    public int MasterySpeedUpTime { get; set; }
    public ServiceAnimatedPrefabData OpenEffect { get; set; }
    public ServiceAssetPrefabData AssetPrefab;
    public ServiceAssetPrefabData AssetPrefabSmall;
    public ServiceAssetPrefabData AssetPrefabLarge;

    public ServiceItemData() { }

    /// <summary>
    /// Fields are copied by assignment, so Components is shared with the original. GiveCard,
    /// GiveFragment, GiveChoices and ActivatedDate are left at their defaults.
    /// </summary>
    public ServiceItemData(ServiceItemData original)
    {

        ItemID = original.ItemID;
        LevelReq = original.LevelReq;
        Rarity = original.Rarity;
        _name = original._name;
        _description = original._description;
        Icon = original.Icon;
        IconBundleID = original.IconBundleID;
        Order = original.Order;
        IsUsable = original.IsUsable;
        Quantity = original.Quantity;
        QuantityCap = original.QuantityCap;
        StaminaRefill = original.StaminaRefill;
        RaidRefill = original.RaidRefill;
        DecayTime = original.DecayTime;
        BattlegroundEffect = original.BattlegroundEffect;
        Components = original.Components;
        UseAction = original.UseAction;
        ConsumeQuantity = original.ConsumeQuantity;
        IsMythicFragment = original.IsMythicFragment;
        IsDeckSlot = original.IsDeckSlot;
        IsMasteryShard = original.IsMasteryShard;
        ResearchSpeedUpTime = original.ResearchSpeedUpTime;
        MasterySpeedUpTime = original.MasterySpeedUpTime;
        OpenEffect = original.OpenEffect;
        AssetPrefab = original.AssetPrefab;
        AssetPrefabSmall = original.AssetPrefabSmall;
        AssetPrefabLarge = original.AssetPrefabLarge;
        // WhereToFind is a List, so the copy shares it with the original too.
        WhereToFind = original.WhereToFind;
    }

    public ServiceItemData(JSONObject json)
    {
        Map(json);
    }

    public override void Map(JSONObject json)
    {
        base.Map(json);

        ItemID = json.ToJSONInt("id");
        LevelReq = json.ToJSONInt("level_req");
        Rarity = json.ToJSONInt("rarity");
        _name = json.ToJSONString("name");
        _description = json.ToJSONString("desc");
        ActivatedDate = json.ToJSONString("activated_date");
        Icon = json.ToJSONString("icon");
        IconBundleID = json.ToJSONInt("bundle_id");
        // 10000 here and the 1s below are passed as the value to use when the key is absent, so an
        // item with no usable key counts as usable and one with no number key has Quantity 1.
        Order = json.ToJSONInt("order", 10000);
        IsUsable = json.ToJSONInt("usable", 1) > 0;
        Quantity = json.ToJSONInt("number", 1);
        QuantityCap = json.ToJSONInt("quantity_cap");
        StaminaRefill = json.ToJSONInt("stamina_refill");
        RaidRefill = json.ToJSONInt("raid_refill");
        DecayTime = json.ToJSONLong("decay_time");
        BattlegroundEffect = json.ToJSONInt("bg_effect");
        UseAction = json.ToJSONInt("use_action");
        json.DeserializeField<List<GiveCardData>>("give_card", ref GiveCard);
        json.DeserializeField<List<GiveFragmentData>>("give_mythic_fragment", ref GiveFragment);
        json.DeserializeField<List<ItemChoiceData>>("choice", ref GiveChoices);

        // consume_item lists other items used up; a positive consume adds an entry for this item
        // itself, e.g. item 500 with consume 3 gets component ItemID 500, Quantity 3, while
        // consume 0 adds nothing.
        Components = json.ToJSONList<ServiceItemData>("consume_item");
        if (json.HasField("consume"))
        {
            ServiceItemData component = new ServiceItemData();
            component.ItemID = ItemID;
            component.Quantity = json.ToJSONInt("consume");
            if (component.Quantity > 0)
            {
                Components.Add(component);
            }
        }
        OpenEffect = json.ToJSONValue<ServiceAnimatedPrefabData>("open_effect");
        json.DeserializeField<ServiceAssetPrefabData>("prefab", ref AssetPrefab);
        // prefab_steam is read after prefab into the same field, so on standalone platforms it can
        // replace the generic prefab.
        if (PlatformUtil.IsStandalone(Application.platform))
        {
            json.DeserializeField<ServiceAssetPrefabData>("prefab_steam", ref AssetPrefab);
        }
        json.DeserializeField<ServiceAssetPrefabData>("prefab_small", ref AssetPrefabSmall);
        json.DeserializeField<ServiceAssetPrefabData>("prefab_large", ref AssetPrefabLarge);
        // Same consume key as the self-component above, kept here as a plain number.
        ConsumeQuantity = json.ToJSONInt("consume");
        IsMythicFragment = json.ToJSONBool("mythic");
        IsDeckSlot = json.ToJSONInt("max_decks") > 0;
        IsMasteryShard = json.ToJSONInt("mastery") > 0;
        // When the key is missing WhereToFind is left as it was, which is null on a freshly built
        // item.
        if (json.HasField("where_to_get"))
        {
            WhereToFind = json.ToJSONList<ServiceCallToActionData>("where_to_get");
        }
        ResearchSpeedUpTime = json.ToJSONInt("research_speed_up_time");
        MasterySpeedUpTime = json.ToJSONInt("mastery_speed_up_time");
    }

    /// <summary>
    /// Bounds are exclusive, so IDs 2001 through 2199 qualify.
    /// </summary>
    public bool IsLeaderComponent
    {
        get
        {
            // This is a bit of a hack, but its probably more efficient than querying the user's items
            return ItemID > 2000 && ItemID < 2200;
        }
    }

    public bool IsAdCrate
    {
        get
        {
            // Exclusive bounds: IDs 30001 through 30199 count as ad crates.
            return ItemID > 30000 && ItemID < 30200;
        }
    }

    public bool IsStone
    {
        get
        {
            // Only IDs 200001 to 200004; 200005, just past this range, is the meta currency below.
            return ItemID > 200000 && ItemID < 200005;
        }
    }

    public bool IsMythicFragment { get; set; }
    public bool IsDeckSlot { get; set; }
    public bool IsResearchBoost
    {
        get
        {
            return ResearchSpeedUpTime > 0;
        }
    }
    public bool IsMasteryBoost
    {
        get
        {
            return MasterySpeedUpTime > 0;
        }
    }
    public bool IsMetaCurrency
    {
        get
        {
            return ItemID == 200005;
        }
    }
    public bool IsMasteryShard { get; set; }

    public List<ServiceCallToActionData> WhereToFind { get; set; }

    /// <summary>
    /// The result carries only what the copy constructor copies from the stored item with the same
    /// ItemID, so GiveCard, GiveFragment, GiveChoices and ActivatedDate are not carried over, while
    /// Quantity comes from the passed item.
    /// </summary>
    public static ServiceItemData ConvertFromUserItem(ServiceItemData userItem)
    {
        // Need a clean copy of this item to bring in the image, where-to-acquire info, etc
        return new ServiceItemData(Managers.Items.GetUserItem(userItem.ItemID))
        {
            // Need the amount from the item package, since they're sorted by miniumum level required
            Quantity = userItem.Quantity
        };
    }
}

/// <summary>
/// Card grant rule for an item: a rarity and a list of integers, filled by Json.NET from the rarity
/// and sets keys.
/// </summary>
public class GiveCardData
{
    [JsonProperty("rarity")]
    public readonly int Rarity;

    [JsonProperty("sets")]
    public readonly List<int> Sets = new List<int>();
}
