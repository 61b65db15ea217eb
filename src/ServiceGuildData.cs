/*
 * Maps guild records from JSON: a full guild with optional members, invites and bonuses, a single
 * icon entry, and an invitation summary. ServiceGuildData.Map checks its icon against
 * Managers.Guild.GuildIcons, so that list must be loaded and hold at least one entry before any
 * guild is mapped.
 */
using System.Collections.Generic;

using DorvaDex.Data;


public class ServiceGuildData : ServiceData
{
    // Recruitment Statuses
    public const int RECRUITMENT_OPEN = 0;
    public const int RECRUITMENT_INVITE = 1;
    public const int RECRUITMENT_CLOSED = 2;

    public ServiceGuildData() {}
    public ServiceGuildData(JSONObject json) { this.Map(json); }

    #region Properties
    public int GuildID { get; set; }
    public int LeaderID { get; set; }
    public string Name { get; set; }
    public bool Inactive { get; set; }
    public string Message { get; set; }
    public int RecruitmentStatus { get; set; }
    public int TotalMemberRank { get; set; }
    public int MinMemberRank { get; set; }
    public int MaxMembers { get; set; }
    public int MemberCount { get; set; }
    public int ActiveMemberCount { get; set; }
    public int OnlineMemberCount { get; set; }
    public int Rank { get; set; }
    public List<ServiceGuildMemberData> Members { get; set; }
    public List<ServiceGuildMemberData> Invites { get; set; }
    public int Icon { get; set; }
    public List<ServiceGuildBonusData> Bonuses { get; set; }
    #endregion

    public override void Map(JSONObject json)
    {
        // The id falls back through three keys in turn: faction_id, then guild_id, then id, then
        // 0; JSON carrying only id 42 gives GuildID 42.
        this.GuildID = json.ToJSONInt("faction_id", json.ToJSONInt("guild_id", json.ToJSONInt("id", 0)));
        this.LeaderID = json.ToJSONInt("leader_id", 0);
        this.Name = json.ToJSONString("name", string.Empty);
        this.Inactive = json.ToJSONBool("inactive", false);
        // Without a message key, Message becomes an empty string rather than null.
        if(json.HasField("message"))
        {
            this.Message = json.GetField("message").OwnToJSONString(string.Empty);
        }
        else
        {
            this.Message = string.Empty;
        }
        // A missing recruitment_status means RECRUITMENT_OPEN (0).
        this.RecruitmentStatus = json.ToJSONInt("recruitment_status", RECRUITMENT_OPEN);
        this.TotalMemberRank = json.ToJSONInt("total_rating", 0);
        this.MinMemberRank = json.ToJSONInt("min_rating", 0);
        // A missing max_members means a cap of 50.
        this.MaxMembers = json.ToJSONInt("max_members", 50);
        this.MemberCount = json.ToJSONInt("num_members", 0);
        this.ActiveMemberCount = json.ToJSONInt("active_members", 0);    
        this.OnlineMemberCount = json.ToJSONInt("online_members", 0);
        this.Rank = json.ToJSONInt("rank", 0);
        // guild_icon is preferred, icon_id is the fallback, and 0 is used if neither exists.
        this.Icon = json.ToJSONInt("guild_icon", json.ToJSONInt("icon_id", 0));
        // An id not found in the icon list, including the default 0 when no icon has that id, is
        // replaced by the first listed icon; Icon 7 against list ids 1, 2, 3 becomes 1.
        if(!Managers.Guild.GuildIcons.Exists(x => x.IconId == this.Icon))
        {
            this.Icon = Managers.Guild.GuildIcons[0].IconId;
        }
        // Members, Invites and Bonuses are assigned only when their keys exist; otherwise each
        // keeps its earlier value, which is null on a new object.
        if(json.HasField("members"))
        {
            this.Members = json.DeserializeList<ServiceGuildMemberData>("members");
        }
        if(json.HasField("invites"))
        {
            this.Invites = json.DeserializeList<ServiceGuildMemberData>("invites");
        }
        if(json.HasField("guild_bonuses"))
        {
            this.Bonuses = json.ToJSONList<ServiceGuildBonusData>("guild_bonuses");
        }
    }
}

public class ServiceGuildIconData : ServiceData
{
    public ServiceGuildIconData() { }

    #region Properties
    public int IconId { get; set; }
    public string Name { get; set; }
    #endregion

    public override void Map(JSONObject json)
    {
        // Missing keys give IconId 0 and an empty name.
        this.IconId = json.ToJSONInt("id", 0);
        this.Name = json.ToJSONString("name", string.Empty);
    }
}

public class ServiceGuildInviteData : ServiceData
{
    public ServiceGuildInviteData() { }

    #region Properties
    public int GuildID { get; set; }
    public string GuildName { get; set; }
    public int MemberCount { get; set; }
    public int TotalMemberRank { get; set; }
    public string LeaderName { get; set; }
    public string InviterName { get; set; }
    public int MaxMembers { get; set; }
    #endregion

    public override void Map(JSONObject json)
    {
        this.GuildID = json.ToJSONInt("faction_id", 0);
        this.GuildName = json.ToJSONString("name", string.Empty);
        this.MemberCount = json.ToJSONInt("num_members", 0);
        this.TotalMemberRank = json.ToJSONInt("total_rating", 0);
        this.LeaderName = json.ToJSONString("leader_name", string.Empty);
        this.InviterName = json.ToJSONString("inviter_name", string.Empty);
        // As in ServiceGuildData, a missing max_members means 50.
        this.MaxMembers = json.ToJSONInt("max_members", 50);
    }
}
