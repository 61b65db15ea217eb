// ############################################################
// MOD SERVICE
// This file controls events and eventing, including all claim
// related requirements and mapping, for client - server
// communication. The align with the Web Service is CRITICAL!
// ############################################################

using System;
using System.Collections.Generic;
using System.Linq;

using LanviMex.Utils;
using DorvaDex.Data;

/// <summary>
/// Event service data.
/// </summary>
public class ServiceEventData : ServiceData
{
    /// <summary>
    /// Pvp
    /// </summary>
    public const int EVENT_ACTION_PVP = 1;

    /// <summary>
    /// Pve
    /// </summary>
    public const int EVENT_ACTION_PVE = 2;

    /// <summary>
    /// Guild War
    /// </summary>
    public const int EVENT_ACTION_GUILD_WAR = 3;

    /// <summary>
    /// Brawl
    /// </summary>
    public const int EVENT_TYPE_BRAWL = 2;

    /// <summary>
    /// Challenge event type id.
    /// </summary>
    public const int EVENT_TYPE_CHALLENGE = 6;
    
    /// <summary>
    /// Guild War.
    /// </summary>
    public const int EVENT_TYPE_GUILD_WAR = 8;

    /// <summary>
    /// Guild Siege.
    /// </summary>
    public const int EVENT_TYPE_GUILD_SIEGE = 9;

    /// <summary>
    /// Action values by what the event asks for: Quest events are played in the campaign (PvE).
    /// </summary>
    public enum ActionType { PVP = EVENT_ACTION_PVP, Quest = EVENT_ACTION_PVE }

    /// <summary>
    /// Type values of the guild events: a guild war ranks guilds.
    /// </summary>
    public enum EventType { GUILD_RANKING = EVENT_TYPE_GUILD_WAR, GUILD_SIEGE = EVENT_TYPE_GUILD_SIEGE }

    /// <summary>
    /// Initializes a new instance of the <see cref="ServiceEventData"/> class.
    /// </summary>
    public ServiceEventData()
    {
        // EMPTY
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ServiceEventData"/> class.
    /// </summary>
    /// <param name="json">Json.</param>
    public ServiceEventData(JSONObject json)
    {
        Map(json);
    }

    /// <summary>
    /// Gets or sets the event I.
    /// </summary>
    /// <value>The event I.</value>
    public int EventID { get; set; }

    /// <summary>
    /// Gets or sets the name.
    /// </summary>
    /// <value>The name.</value>
    private string _name;
    /// <summary>
    /// Returns the challenge name whenever ChallengeData has a non-empty one, so the value read
    /// back can differ from the value just set. The setter only stores the event's own name.
    /// </summary>
    public string Name
    {
        get
        {
            if (this.ChallengeData != null && string.IsNullOrEmpty(this.ChallengeData.Name) == false)
                return ChallengeData.Name;

            return _name;
        }
        set { _name = value; }
    }

    /// <summary>
    /// Gets or sets the desc.
    /// </summary>
    /// <value>The desc.</value>
    private string _desc;
    /// <summary>
    /// Like Name, the challenge description takes precedence over the stored value whenever it is
    /// non-empty.
    /// </summary>
    public string Desc
    {
        get
        {
            if (this.ChallengeData != null && string.IsNullOrEmpty(this.ChallengeData.Description) == false)
                return this.ChallengeData.Description;

            return _desc;
        }
        set { _desc = value; }
    }

    /// <summary>
    /// Gets or sets the desc2.
    /// </summary>
    /// <value>The desc2.</value>
    public string Desc2 { get; set; }

    /// <summary>
    /// Gets or sets the points desc.
    /// </summary>
    /// <value>The points desc.</value>
    public string PointsDesc { get; set; }

    /// <summary>
    /// Gets or sets the trait.
    /// </summary>
    /// <value>The trait.</value>
    public string Trait { get; set; }

    /// <summary>
    /// Gets or sets the portrait.
    /// </summary>
    /// <value>The portrait.</value>
    public string Portrait { get; set; }

    /// <summary>
    /// The points asset.
    /// </summary>
    public ServiceAssetPrefabData PointsAsset;
    
    /// <summary>
    /// The points rewards asset.
    /// </summary>
    public ServiceAssetPrefabData PointsRewardAsset;

    /// <summary>
    /// Gets or sets the campaigns.
    /// </summary>
    /// <value>The campaign.</value>
    public List<int> Campaigns { get; set; }

    /// <summary>
    /// Gets or sets the start time.
    /// </summary>
    /// <value>The start time.</value>
    public long StartTime { get; set; }

    /// <summary>
    /// Gets or sets the end time.
    /// </summary>
    /// <value>The end time.</value>
    public long EndTime { get; set; }

    /// <summary>
    /// Gets or sets the claim start time.
    /// </summary>
    /// <value>The claim start time.</value>
    public long ClaimStartTime { get; set; }

    /// <summary>
    /// Gets or sets the claim end time.
    /// </summary>
    /// <value>The claim end time.</value>
    public long ClaimEndTime { get; set; }

    /// <summary>
    /// Gets or sets the type.
    /// </summary>
    /// <value>The type.</value>
    public int Type { get; set; }

    /// <summary>
    /// Gets or sets the rewards.
    /// </summary>
    /// <value>The rewards.</value>
    public List<ServiceEventRewardData> EventRewards { get; set; }

    /// <summary>
    /// Gets or sets the milestone rewards.
    /// </summary>
    /// <value>The milestone rewards.</value>
    public List<ServiceEventRewardData> MilestoneRewards { get; set; }

    /// <summary>
    /// Gets or sets the points.
    /// </summary>
    /// <value>The points.</value>
    public int Points { get; set; }
    
    /// <summary>
    /// Gets or sets the guild points.
    /// </summary>
    /// <value>The guild points.</value>
    public int GuildPoints { get; set; }

    /// <summary>
    /// Gets or sets the player's match rank - note that this is NOT their event rank.
    /// </summary>
    /// <value>The match rank.</value>
    public int GuildMatchRank { get; set; }

    /// <summary>
    /// The rank asset.
    /// </summary>
    public ServiceAssetPrefabData RankAsset;

    /// <summary>
    /// Gets or sets the rank.
    /// </summary>
    /// <value>The rank.</value>
    public int Rank { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="ServiceEventData"/> has claimed.
    /// </summary>
    /// <value><c>true</c> if has claimed; otherwise, <c>false</c>.</value>
    public bool HasClaimed { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="ServiceEventData"/> is permanent.
    /// </summary>
    /// <value><c>true</c> if permanent; otherwise, <c>false</c>.</value>
    public bool Permanent { get; set; }

    /// <summary>
    /// Gets or sets the priority.
    /// </summary>
    /// <value>The priority.</value>
    public int Priority { get; set; }

    /// <summary>
    /// The asset.
    /// </summary>
    public ServiceAssetPrefabData ImagePrefab;

    /// <summary>
    /// Gets or sets the web picture.
    /// </summary>
    /// <value>The web picture.</value>
    public string WebPicture { get; set; }

    /// <summary>
    /// Gets or sets the large web picture.
    /// </summary>
    /// <value>The large web picture.</value>
    public string LargeWebPicture { get; set; }

    /// <summary>
    /// Gets the full web picture.
    /// This is intended as a fallback for image sizes.
    /// 
    /// Smaller images can request the smaller or large pictures and use this picture as a fallback.
    /// 
    /// </summary>
    /// <value>The full web picture.</value>
    public string FullWebPicture { get; private set; }

    /// <summary>
    /// The popup.
    /// </summary>
    public ServiceAssetPrefabData PopupPrefab;
    public ServiceAssetPrefabData BackgroundAsset1;
    public ServiceAssetPrefabData BackgroundAsset2;
    public ServiceAssetPrefabData BackgroundAsset3;
    public ServiceAssetPrefabData CharacterAsset;

    /// <summary>
    /// Gets or sets the store item.
    /// </summary>
    /// <value>The store item.</value>
    public int StoreItem { get; set; }
    public int Action { get; set; }

    /// <summary>
    /// Gets the hero requirement.
    /// </summary>
    /// <value>The hero requirement.</value>
    public int HeroRequirement { get; private set; }

    /// <summary>
    /// Gets the hero IP requirement.
    /// </summary>
    /// <value>The hero requirement.</value>
    public int HeroIPRequirement { get; private set; }

    /// <summary>
    /// Gets a value indicating whether this <see cref="ServiceEventData"/> has rankings.
    /// </summary>
    /// <value><c>true</c> if has reankings; otherwise, <c>false</c>.</value>
    public bool HasRankings { get; private set; }

    /// <summary>
    /// Gets a value indicating whether this <see cref="ServiceEventData"/> has banner.
    /// </summary>
    /// <value><c>true</c> if has banner; otherwise, <c>false</c>.</value>
    public bool HasBanner { get; set; }

    /// <summary>
    /// Gets a value indicating whether this <see cref="ServiceEventData"/> show thumbnail.
    /// </summary>
    /// <value><c>true</c> if show thumbnail; otherwise, <c>false</c>.</value>
    public bool ShowThumbnail { get; set; }

    /// <summary>
    /// Gets or sets the challenge data.
    /// </summary>
    /// <value>The challenge data.</value>
    public ServiceChallengeData ChallengeData { get; set; }

    /// <summary>
    /// Gets or sets the guild war data.
    /// </summary>
    /// <value>The guild war data.</value>
    public ServiceGuildWarData GuildWarData { get; set; }
    
    /// <summary>
    /// Gets or sets the BGE (if applicable)
    /// </summary>
    /// <value>The BGE</value>
    public ServiceCombatBattlegroundEffectData BGE { get; set; }
    
    /// <summary>
    /// Server datetimes for guild wars
    /// </summary>
    public long OptInEndTime { get; set; }
    public long MatchmakingEndTime { get; set; }
    public long PrepEndTime { get; set; }
    public long ScoringEndTime { get; set; }

    /// <summary>
    /// Gets a value indicating whether this <see cref="ServiceEventData"/> is cycling.
    /// </summary>
    /// <value><c>true</c> if is cycling; otherwise, <c>false</c>.</value>
    public bool IsCycling { get; private set; }

    /// <summary>
    /// Gets the cycle I.
    /// </summary>
    /// <value>The cycle I.</value>
    public int CycleID { get; private set; }

    /// <summary>
    /// Gets the previous cycle event.
    /// </summary>
    /// <value>The previous cycle.</value>
    public ServiceEventData PreviousCycle { get; private set; }

    /// <summary>
    /// Gets the config I.
    /// </summary>
    /// <value>The config I.</value>
    public int ConfigID { get; private set; }

    /// <summary>
    /// Gets a value indicating whether this <see cref="ServiceEventData"/> display popup.
    /// </summary>
    /// <value><c>true</c> if display popup; otherwise, <c>false</c>.</value>
    public bool DisplayPopup { get; private set; }

    /// <summary>
    /// Gets the display popup frequency hours.
    /// </summary>
    /// <value>The display popup frequency hours.</value>
    public int DisplayPopupFrequencyHours { get; private set; }

    /// <summary>
    /// Gets the display popup session count.
    /// </summary>
    /// <value>The display popup session count.</value>
    public int DisplayPopupSession { get; private set; }

    /// <summary>
    /// Map the specified json.
    /// </summary>
    /// <param name="json">Json.</param>
    public override void Map(JSONObject json)
    {
        // Base fields are mapped first, before any event-specific field.
        base.Map(json);

        // EventID must be read before the localization keys and the reward stamping below, because
        // both use it.
        this.EventID = json.ToJSONInt("id", 0);
        this.ConfigID = json.ToJSONInt("config_id", 0);
        // A positive config id selects config-scoped localization keys. For example, config 12
        // gives "event_config_12_name", and otherwise event 40 gives "event_40_name".
        if (this.ConfigID > 0)
        {
            this.Name = LocalizationUtil.LocalizeString(json.ToJSONString("name", string.Empty), string.Format("event_config_{0}_name", this.ConfigID));
            this.Desc = LocalizationUtil.LocalizeString(json.ToJSONString("desc", string.Empty), string.Format("event_config_{0}_desc", this.ConfigID));
        }
        else
        {
            this.Name = LocalizationUtil.LocalizeString(json.ToJSONString("name", string.Empty), string.Format("event_{0}_name", this.EventID));
            this.Desc = LocalizationUtil.LocalizeString(json.ToJSONString("desc", string.Empty), string.Format("event_{0}_desc", this.EventID));
        }
        // Desc2 and PointsDesc are always keyed by EventID, even when ConfigID is set.
        this.Desc2 = LocalizationUtil.LocalizeString(json.ToJSONString("desc2", string.Empty), string.Format("event_{0}_desc2", this.EventID));
        this.PointsDesc = LocalizationUtil.LocalizeString(json.ToJSONString("points_desc", string.Empty), string.Format("event_{0}_points_desc", this.EventID));
        this.Trait = json.ToJSONString("trait", string.Empty);
        this.Portrait = json.ToJSONString("portrait", string.Empty);
        Campaigns = json.ToJSONIntList("campaign");
        this.StartTime = json.ToJSONLong("start_time", 0);
        // The server's "end_time" is the claim end, not the tracking end. It has to be read before
        // EndTime, which falls back to it.
        this.ClaimEndTime = json.ToJSONLong("end_time", 0);

        // If "tracking_end_time" is absent, EndTime equals ClaimEndTime.
        this.EndTime = json.ToJSONLong("tracking_end_time", this.ClaimEndTime);
        // ClaimStartTime is measured from EndTime, so this line has to follow the one above. For
        // example, tracking end 1000 with claim_delay 60 gives a claim start of 1060. With no
        // delay, claiming starts at EndTime.
        this.ClaimStartTime = json.ToJSONLong("claim_delay", 0) + this.EndTime;
        this.Type = json.ToJSONInt("type", 0);
        this.EventRewards = json.ToJSONList<ServiceEventRewardData>("event_reward");
        // Every reward is stamped with its parent event id, so it can be identified without the
        // event.
        this.EventRewards.ForEach(x => x.EventID = this.EventID);
        // MaxRank holds the best (lowest) rank in the band and MinRank the worst. Walking up the
        // tiers, each band starts one below the previous tier's MinRank. For example, tiers 1, 2,
        // 3 with MinRank 1, 10, 50 get MaxRank 1, 2, 11, giving bands 1, 2-10 and 11-50.
        int prevEventMaxRank = 1;
        // OrderBy only sets the walk order. The list itself keeps the server's order.
        foreach (var reward in this.EventRewards.OrderBy(x => x.Tier))
        {
            reward.MaxRank = prevEventMaxRank;
            reward.PreviousTierMinRank = prevEventMaxRank - 1;
            prevEventMaxRank = reward.MinRank + 1;
        }

        this.MilestoneRewards = json.ToJSONList<ServiceEventRewardData>("milestone_reward");
        this.MilestoneRewards.ForEach(x => x.EventID = this.EventID);
        prevEventMaxRank = 1;
        // Milestones use the same scheme but walk from the highest tier down, so the highest tier
        // gets MaxRank 1.
        foreach (var reward in this.MilestoneRewards.OrderByDescending(x => x.Tier))
        {
            reward.MaxRank = prevEventMaxRank;
            reward.PreviousTierMinRank = prevEventMaxRank - 1;
            prevEventMaxRank = reward.MinRank + 1;
        }

        this.Points = json.ToJSONInt("points", 0);
        this.GuildPoints = json.ToJSONInt("guild_points", 0);
        this.GuildMatchRank = json.ToJSONInt("match_rank", 0);
        json.DeserializeField<ServiceAssetPrefabData>("points_prefab", ref this.PointsAsset);
        json.DeserializeField<ServiceAssetPrefabData>("points_reward_prefab", ref this.PointsRewardAsset);
        this.Rank = json.ToJSONInt("rank", 0);
        json.DeserializeField("rank_prefab", ref this.RankAsset);
        this.HasClaimed = json.ToJSONBool("has_claimed", false);
        this.Permanent = json.ToJSONBool("permanent", false);
        this.Priority = json.ToJSONInt("priority", 0);

        this.WebPicture = json.ToJSONString("web_picture", string.Empty);
        this.LargeWebPicture = json.ToJSONString("web_picture_large", string.Empty);
        this.FullWebPicture = json.ToJSONString("web_picture_full", string.Empty);

        // Each later key overrides the earlier ones, and an absent key keeps the current value.
        // Precedence is step_box, then store_item, then bundle_package, then event_box.
        this.StoreItem = json.ToJSONInt("event_box", 0);
        this.StoreItem = json.ToJSONInt("bundle_package", this.StoreItem);
        this.StoreItem = json.ToJSONInt("store_item", this.StoreItem);
        this.StoreItem = json.ToJSONInt("step_box", this.StoreItem);
        this.Action = json.ToJSONInt("view_action", 0);
        // Both flags default to 1, so an absent key means shown. Any positive value counts as
        // true.
        this.HasBanner = json.ToJSONInt("banner", 1) > 0;
        this.ShowThumbnail = json.ToJSONInt("thumbnail", 1) > 0;
        json.DeserializeField<ServiceAssetPrefabData>("prefab", ref this.ImagePrefab);
        // ChallengeData is only assigned when the field is present, and is otherwise left as it
        // was.
        if (json.HasField("challenge_data"))
            this.ChallengeData = new ServiceChallengeData(json.GetField("challenge_data"));

        this.HeroRequirement = json.ToJSONInt("hero_requirement", 0);
        this.HeroIPRequirement = json.ToJSONInt("hero_ip_requirement", 0);
        // The server sends the negation. An absent "no_ranks" means the event has rankings.
        this.HasRankings = !json.ToJSONBool("no_ranks", false);
        
        if(json.HasField("effect"))
            this.BGE = new ServiceCombatBattlegroundEffectData(json.GetField("effect"));
            
        // Guild war data is built from the whole event object, not a nested field, so it is always
        // non-null after Map.
        this.GuildWarData = new ServiceGuildWarData(json);

        this.IsCycling = json.ToJSONBool("is_cycling", false);
        this.CycleID = json.ToJSONInt("cycle", 0);

        // Cleared first so that mapping again without "previous_event" drops an earlier cycle.
        this.PreviousCycle = null;
        if (json.HasField("previous_event"))
            this.PreviousCycle = new ServiceEventData(json.GetField("previous_event"));
        
        this.OptInEndTime = json.ToJSONLong("opt_in_end_time", 0);
        this.MatchmakingEndTime = json.ToJSONLong("matchmaking_end_time", 0);
        this.PrepEndTime = json.ToJSONLong("prep_end_time", 0);
        this.ScoringEndTime = json.ToJSONLong("scoring_end_time", 0);

        // Only exactly 1 enables the popup. Unlike banner and thumbnail, an absent key or 2
        // disables it.
        this.DisplayPopup = json.ToJSONInt("display_popup", 0) == 1;
        this.DisplayPopupFrequencyHours = json.ToJSONInt("display_popup_delay", 0);
        json.DeserializeField<ServiceAssetPrefabData>("popup_prefab", ref this.PopupPrefab);

        this.DisplayPopupSession = json.ToJSONInt("display_popup_session", 0);

        json.DeserializeField<ServiceAssetPrefabData>("background_prefab_1", ref this.BackgroundAsset1);
        json.DeserializeField<ServiceAssetPrefabData>("background_prefab_2", ref this.BackgroundAsset2);
        json.DeserializeField<ServiceAssetPrefabData>("background_prefab_3", ref this.BackgroundAsset3);
        json.DeserializeField<ServiceAssetPrefabData>("character_prefab", ref this.CharacterAsset);
    }
}

/// <summary>
/// Event reward service data.
/// </summary>
public class ServiceEventRewardData : ServiceData
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ServiceEventRewardData"/> class.
    /// </summary>
    public ServiceEventRewardData()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ServiceEventRewardData"/> class.
    /// </summary>
    /// <param name="json">Json.</param>
    public ServiceEventRewardData(JSONObject json)
    {
        Map(json);
    }

    /// <summary>
    /// Gets or sets the event I.
    /// </summary>
    /// <value>The event I.</value>
    public int EventID { get; set; }

    /// <summary>
    /// Gets or sets the tier.
    /// </summary>
    /// <value>The tier.</value>
    public int Tier { get; set; }

    /// <summary>
    /// Gets or sets the min points needed to claim
    /// </summary>
    /// <value>The points.</value>
    public int MinPoints { get; set; }

    /// <summary>
    /// Gets or sets the min leaderboard rank needed to claim.
    /// </summary>
    /// <value>The points.</value>
    public int MinRank { get; set; }

    /// <summary>
    /// Gets or sets the soft currency.
    /// </summary>
    /// <value>The soft currency.</value>
    public int SoftCurrency { get; set; }

    /// <summary>
    /// Gets or sets the hard currency.
    /// </summary>
    /// <value>The hard currency.</value>
    public int HardCurrency { get; set; }

    /// <summary>
    /// The items.
    /// </summary>
    public List<ServiceUserItemData> Items = new List<ServiceUserItemData>();

    /// <summary>
    /// The packs.
    /// </summary>
    public List<ServiceRewardPackData> Packs;

    /// <summary>
    /// Gets or sets the cards.
    /// </summary>
    /// <value>The cards.</value>
    public List<ServiceRewardUnitData> Cards { get; set; }

    /// <summary>
    /// The ordered rewards.
    /// </summary>
    public List<RewardOrder> Ordered;

    /// <summary>
    /// Gets or sets the salvage points.
    /// </summary>
    /// <value>The salvage points.</value>
    public int SalvagePoints { get; set; }

    /// <summary>
    /// Gets or sets the leader token ID.
    /// </summary>
    /// <value>The leader token ID.</value>
    public int LeaderTokenID { get; set; }

    /// <summary>
    /// Gets or sets the experience points.
    /// </summary>
    /// <value>The experience points.</value>
    public int LeaderXP { get; set; }

    /// <summary>
    /// Gets or sets the mythic fragment ID.
    /// </summary>
    /// <value>The mythic fragment ID.</value>
    public int MythicFragmentID { get; set; }

    /// <summary>
    /// Gets or sets the mythic fragment quantity.
    /// </summary>
    /// <value>The mythic fragment quantity.</value>
    public int MythicFragmentQuantity { get; set; }

    /// <summary>
    /// Gets a value indicating whether this <see cref="ServiceEventRewardData"/> is empty.
    /// </summary>
    /// <value><c>true</c> if is empty; otherwise, <c>false</c>.</value>
    public bool IsEmpty
    {
        // Only meaningful after Map, which creates Ordered.
        get { return this.Ordered.Count == 0; }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="ServiceEventRewardData"/> is claimed.
    /// </summary>
    /// <value><c>true</c> if is claimed; otherwise, <c>false</c>.</value>
    public bool IsClaimed { get; set; }

    /// <summary>
    /// Gets or sets the item count.
    /// </summary>
    /// <value>The item count.</value>
    public int ItemCount { get; set; }

    /// <summary>
    /// Gets or sets the max rank.
    /// </summary>
    /// <value>The max rank.</value>
    public int MaxRank { get; set; }

    /// <summary>
    /// The MinRank of the tier walked just before this one when MaxRank is set; 0 for the first.
    /// </summary>
    public int PreviousTierMinRank { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="ServiceEventRewardData"/> is jackpot.
    /// </summary>
    /// <value><c>true</c> if jackpot; otherwise, <c>false</c>.</value>
    public bool IsJackpot { get; set; }

	/// <summary>
	/// Map the specified json.
	/// </summary>
	/// <param name="json">Json.</param>
	public override void Map(JSONObject json)
    {
        base.Map(json);

        // Rebuilt on every Map so that mapping again does not pile up entries.
        this.Ordered = new List<RewardOrder>();
        this.ItemCount = 0;

        this.Tier = json.ToJSONInt("tier", 0);
        this.MinPoints = json.GetField("req").ToJSONInt("min_points", 0);
        this.MinRank = json.GetField("req").ToJSONInt("min_rank", 0);
        // Rewards without an explicit order sort at 999, after any entry with a smaller order. The
        // variable is reused by each currency block below.
        int fallbackOrder = 999;

        ///////
        // PACKS
        this.Packs = new List<ServiceRewardPackData>();
        // "give_many_packs" seeds the list, and at most one more pack from "give_pack" or "pack"
        // is appended. "give_pack" wins when both are present.
        if (json.HasField("give_many_packs"))
            json.DeserializeField("give_many_packs", ref this.Packs);

        if (json.HasField("give_pack"))
        {
            // A missing quantity means 1 and a missing order means 999.
            ServiceRewardPackData packData = new ServiceRewardPackData(json["give_pack"].ToJSONInt("id", 0), json["give_pack"].ToJSONInt("quantity", 1), json["give_pack"].ToJSONInt("order", 999), false);
            this.Packs.Add(packData);
        }
        else if (json.HasField("pack"))
        {
            ServiceRewardPackData packData = new ServiceRewardPackData(json.ToJSONInt("pack", 0), 1, 999, false);
            this.Packs.Add(packData);
        }

        // Index points into Packs, so each ordered entry can be resolved back to its pack. Cards
        // and items use the same per-type indexing.
        for (int i = 0; i < this.Packs.Count; i++)
            this.Ordered.Add(new RewardOrder { Type = EventRewardView.RewardType.Pack, Order = this.Packs[i].Order, Index = i });

        ///////
        // CARD
        this.Cards = new List<ServiceRewardUnitData>();
        if (json.HasField("card"))
        {
            // The server sends either one card object or an array of them. Text starting with "["
            // is taken as the array.
            if (json.GetField("card").StringValue.StartsWith("["))
                this.Cards = json.ToJSONList<ServiceRewardUnitData>("card"); // an array of cards
            else
                this.Cards.Add(new ServiceRewardUnitData(json.GetField("card"))); // single card
                
            for (int i = 0; i < this.Cards.Count; i++)
                this.Ordered.Add(new RewardOrder { Type = EventRewardView.RewardType.Card, Order = this.Cards[i].Order, Index = i });
        }

        ////////
        // ITEMS
        if (json.DeserializeField("item", ref this.Items))
        {
            for (int i = 0; i < this.Items.Count; i++)
                this.Ordered.Add(new RewardOrder { Type = EventRewardView.RewardType.Item, Order = this.Items[i].Order, Index = i });
        }

        // HERO Tokens?
        this.LeaderTokenID = 0;
        this.LeaderXP = 0;
        if (json.HasField("hero_xp"))
        {
            ServiceRewardUnitData ldrTokenData = new ServiceRewardUnitData(json.GetField("hero_xp"));
            // A random token is stored as -1 instead of a specific id.
            this.LeaderTokenID = ldrTokenData.IsRandom ? -1 : ldrTokenData.ID;
            this.LeaderXP = ldrTokenData.Number;
            // The leader token entry carries no Index, because it is not backed by a list.
            this.Ordered.Add(new RewardOrder { Type = EventRewardView.RewardType.LeaderToken, Order = ldrTokenData.Order });
        }

        ////////
        // GEMS
        if (json.HasField("give_hc"))
        {
            // The nested "give_hc" object takes precedence over the flat "hc" value. Only the
            // nested form can carry an order.
            this.HardCurrency = json.GetField("give_hc").ToJSONInt("quantity", 0);
            fallbackOrder = json.GetField("give_hc").ToJSONInt("order", 999);
        }
        else
        {
            this.HardCurrency = json.ToJSONInt("hc", 0);
            fallbackOrder = 999;
        }

        // Currencies are only listed when positive, so a zero amount adds no entry.
        if (this.HardCurrency > 0)
            this.Ordered.Add(new RewardOrder { Type = EventRewardView.RewardType.Gems, Order = fallbackOrder });

        ////////
        // SALVAGE
        if (json.HasField("give_sp"))
        {
            // Same precedence as gems: nested "give_sp" over flat "sp".
            this.SalvagePoints = json["give_sp"].ToJSONInt("quantity", 0);
            fallbackOrder = json["give_sp"].ToJSONInt("order", 999);
        }
        else
        {
            this.SalvagePoints = json.ToJSONInt("sp", 0);
            fallbackOrder = 999;
        }

        if (this.SalvagePoints > 0)
            this.Ordered.Add(new RewardOrder { Type = EventRewardView.RewardType.Salvage, Order = fallbackOrder });

        ////////
        // COINS
        if (json.HasField("give_gold"))
        {
            // Coins are read from "give_gold", else "gold", else "sc". Only the first of these can
            // set an order.
            this.SoftCurrency = json.GetField("give_gold").ToJSONInt("quantity", 0);
            fallbackOrder = json.GetField("give_gold").ToJSONInt("order", 999);
        }
        else if (json.HasField("gold"))
        {
            this.SoftCurrency = json.ToJSONInt("gold", 0);
            fallbackOrder = 999;
        }
        else
        {
            this.SoftCurrency = json.ToJSONInt("sc", 0);
            fallbackOrder = 999;
        }

        if (this.SoftCurrency > 0)
            this.Ordered.Add(new RewardOrder { Type = EventRewardView.RewardType.Coins, Order = fallbackOrder });

        ////////
        // MYTHIC FRAGMENT

        this.MythicFragmentID = 0;
        this.MythicFragmentQuantity = 0;

        if(json.HasField("give_mythic_fragment"))
        {
            this.MythicFragmentID = json.GetField("give_mythic_fragment").ToJSONInt("fragment_id", 0);
            this.MythicFragmentQuantity = json.GetField("give_mythic_fragment").ToJSONInt("quantity", 0);

            int order = json.GetField("give_mythic_fragment").ToJSONInt("order", 999);

            // Added whenever the field is present, regardless of quantity. It is listed as an Item
            // type with Index left at 0.
            this.Ordered.Add(new RewardOrder { Type = EventRewardView.RewardType.Item, Order = order });
        }


        // LINQ OrderBy is a stable sort, so ties keep insertion order: packs, cards, items, leader
        // token, gems, salvage, coins, fragment. For example, a pack and gems that both default to
        // 999 keep the pack first.
        this.Ordered = this.Ordered.OrderBy(x => x.Order).ToList();
        // Counts every reward entry of any type, not just items.
        this.ItemCount = this.Ordered.Count;
        this.IsClaimed = json.ToJSONBool("is_claimed", false);
        this.IsJackpot = json.ToJSONBool("jackpot", false);
    }

    /// <summary>
    /// Reward order.
    /// </summary>
    public class RewardOrder
    {
        /// <summary>
        /// The type.
        /// </summary>
        public EventRewardView.RewardType Type;

        /// <summary>
        /// The index.
        /// </summary>
        public int Index;

        /// <summary>
        /// The order.
        /// </summary>
        public int Order;
    }
}
