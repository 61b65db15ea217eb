/*
 * Holds one mailbox message parsed from a JSON object. Map copies each field, picks up an optional
 * reward, icon and text link, and supplies a default icon when none arrives. IsClaimable and
 * IsLinked derive UI state from Status, Reward and DeepLink, so they only mean something after Map
 * runs or after those properties are set.
 */
using DorvaDex.Data;

public class ServiceMailData : ServiceData
{
    /// <summary>
    /// Values for Status; of these, only STATUS_CLAIMED is checked here, by IsClaimable.
    /// </summary>
    public const int STATUS_UNREAD = 0;
    public const int STATUS_READ = 1;
    public const int STATUS_CLAIMED = 2;

    /// <summary>
    /// Values for DeepLink; LINK_NONE makes IsLinked false.
    /// </summary>
    public const int LINK_NONE = 0;
    public const int LINK_ARENA = 1;
    public const int LINK_CHALLENGE = 2;
    public const int LINK_ADVENTURE = 3;
    public const int LINK_DECK = 4;
    public const int LINK_RESEARCH = 5;
    public const int LINK_SHOP = 6;
    public const int LINK_QUESTS = 7;
    public const int LINK_RUMBLE = 8;
    public const int LINK_ITEMS = 9;

    /// <summary>
    /// DeepLink values by the screen they open: Island the map, PvP the arena, Guild the guild
    /// war (rumble). SalvageCards and UnlockCards both open the item inventory; unlocking cards
    /// comes after LINK_ITEMS.
    /// </summary>
    public enum TLinkType
    {
        PvP = LINK_ARENA,
        Challenge = LINK_CHALLENGE,
        Island = LINK_ADVENTURE,
        EditTeam = LINK_DECK,
        Research = LINK_RESEARCH,
        Shop = LINK_SHOP,
        Guild = LINK_RUMBLE,
        SalvageCards = LINK_ITEMS,
        UnlockCards = LINK_ITEMS + 1,
    }

    public TextLink TextLink;
    public ServiceAssetPrefabData IconAsset;

    /// <summary>
    /// Fills every property from the JSON at construction.
    /// </summary>
    public ServiceMailData(JSONObject json) : base()
    {
        Map(json);
    }

    public ServiceMailData() : base() { }

    public int MailID { get; set; }
    public int Type { get; set; }
    public int UserID { get; set; }
    public long Time { get; set; }
    public int Status { get; set; }
    public string Subject { get; set; }
    public string Message { get; set; }
    public int IconType { get; set; }
    public int DeepLink { get; set; }
    public ServiceEventRewardData Reward { get; set; }

    /// <summary>
    /// True only when a non-empty reward is attached and the mail has not reached STATUS_CLAIMED,
    /// so a read mail that has a reward is still claimable.
    /// </summary>
    public bool IsClaimable
    {
        get
        {
            return (Reward != null && !Reward.IsEmpty && Status != STATUS_CLAIMED);
        }
    }

    public bool IsLinked
    {
        get { return (DeepLink != LINK_NONE); }
    }

    public override void Map(JSONObject json)
    {
        MailID = json.ToJSONInt("mail_id");
        Type = json.ToJSONInt("type");
        UserID = json.ToJSONInt("user_id");
        Time = json.ToJSONInt("timestamp");
        Status = json.ToJSONInt("status");
        Subject = json.ToJSONString("subject");
        Message = json.ToJSONString("message");
        IconType = json.ToJSONInt("icon_type");
        DeepLink = json.ToJSONInt("link");
        Reward = json.ToJSONValue<ServiceEventRewardData>("reward");
        json.DeserializeField("icon", ref IconAsset);
        json.DeserializeField("text_link", ref TextLink);

        // Fallback icon built from IconType when deserialization left IconAsset null, e.g.
        // IconType 3 gives the asset name MailboxIcon3.
        if (IconAsset == null)
        {
            IconAsset = new ServiceAssetPrefabData();
            IconAsset.assetName = "MailboxIcon" + IconType;
        }
    }
}
