/*
 * Builds one guild war's state from a server JSONObject through Map, which the JSON constructor
 * calls. Map localizes the war's texts with keys built from GuildWarID, then reads an optional
 * energy block, the list of matches and the current match. War-level values are pushed down into
 * the match objects: GuildRank goes into every match and MatchStartTime into the current one, so
 * both are read before the match sections that use them. CurrentMatch is never null after Map,
 * because a default-constructed match is used when the server sends none.
 */
using LanviMex.Utils;
using DorvaDex.Data;
using System.Collections.Generic;

public class ServiceGuildWarData : ServiceData
{
    public int GuildWarID { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public int GuildRank { get; set; }
    public int GuildMatchRank { get; set; }
    public int GuildPoints { get; set; }
    public int PersonalPoints { get; set; }
    public ServiceAssetPrefabData EnergyAsset;
    public string EnergyName { get; set; }
    public int MaxEnergy { get; set; }
    public int Energy { get; set; }
    public List<ServiceGuildWarMatchData> Matches { get; set; }
    public ServiceGuildWarMatchData CurrentMatch { get; set; }
    public long MatchStartTime { get; set; }
    /// <summary>
    /// Only Map assigns this, from match_duration.
    /// </summary>
    public long MatchDuration { get; private set; }
    public int MinimumGuildSizeReq { get; set; }
    public int VictoryPointFormat { get; set; }

    /// <summary>
    /// VictoryPointFormat values: guilds ranked by their points (the default), or by guild war
    /// victories.
    /// </summary>
    public enum Format { POINTS, GUILD_WARS }

    public ServiceGuildWarData() { }

    public ServiceGuildWarData(JSONObject json)
    {
        Map(json);
    }

    public override void Map(JSONObject json)
    {
        base.Map(json);

        GuildWarID = json.ToJSONInt("id");
        // For war 7 the key passed alongside the server text is guild_war_7_name; the same pattern
        // builds the _desc and _energy keys.
        Name = LocalizationUtil.LocalizeString(json.ToJSONString("name"), string.Format("guild_war_{0}_name", GuildWarID));
        Description = LocalizationUtil.LocalizeString(json.ToJSONString("desc"), string.Format("guild_war_{0}_desc", GuildWarID));
        GuildRank = json.ToJSONInt("guild_rank");
        GuildMatchRank = json.ToJSONInt("match_rank");
        GuildPoints = json.ToJSONInt("guild_points");
        PersonalPoints = json.ToJSONInt("personal_points");

        json.DeserializeField<ServiceAssetPrefabData>("energy_prefab", ref EnergyAsset);

        // Without an energy block, EnergyName, MaxEnergy and Energy keep whatever values they
        // already had.
        if (json.HasField("energy"))
        {
            JSONObject energyJSON = json.GetField("energy");
            EnergyName = LocalizationUtil.LocalizeString(energyJSON.ToJSONString("display_name"), string.Format("guild_war_{0}_energy", GuildWarID));
            MaxEnergy = energyJSON.ToJSONInt("max_value");
            Energy = energyJSON.ToJSONInt("current_value");
        }

        if (json.HasField("guild_war_matches"))
        {
            Matches = json.ToJSONList<ServiceGuildWarMatchData>("guild_war_matches");
            foreach (ServiceGuildWarMatchData match in Matches)
            {
                // Overwrites the rank each match read from its own guild_rank key with the
                // war-level GuildRank.
                match.PlayerGuildRank = GuildRank;
            }
        }

        MatchStartTime = json.ToJSONLong("match_start_time");
        MatchDuration = json.ToJSONLong("match_duration");

        if (json.HasField("guild_war_current_match"))
        {
            CurrentMatch = new ServiceGuildWarMatchData(json.GetField("guild_war_current_match"));
            CurrentMatch.PlayerGuildRank = GuildRank;
            // Replaces the match's own start_time with the war-level value read above.
            CurrentMatch.StartTime = MatchStartTime;
        }
        else
        {
            CurrentMatch = new ServiceGuildWarMatchData();
            CurrentMatch.PlayerGuildRank = GuildRank;
            CurrentMatch.StartTime = MatchStartTime;
        }
        MinimumGuildSizeReq = json.ToJSONInt("min_members");
        VictoryPointFormat = json.ToJSONInt("rumble_victory_point_format");
    }
}
