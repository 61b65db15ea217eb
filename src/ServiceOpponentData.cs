/*
 * Builds an opponent entry from JSON: identity, level, commander card, rating, rewards and guild
 * details, plus two localized dialog lines and a list of prominent skills. Dialog text is looked
 * up by key under the Strings/ prefix, with the raw dialog text passed as the fallback. TopSkills
 * is rebuilt from scratch on every Map call, so remapping an instance does not add to skills from
 * earlier data.
 */
using System.Collections.Generic;
using LanviMex.Utils;
using DorvaDex.Data;

public class ServiceOpponentData : ServiceData
{
    /// <summary>
    /// A basic empty constructor class
    /// </summary>
    public ServiceOpponentData()
        : base()
    {
    }

    /// <summary>
    /// A basic constructor class
    /// </summary>
    /// <param name="json">The JSON object to map to a data object</param>
    public ServiceOpponentData(JSONObject json)
        : base()
    {
        Map(json);


    }

    public int UserID
    {
        get;
        set;
    }

    public int Location
    {
        get;
        set;
    }

    public string Name
    {
        get;
        set;
    }

    public int Level
    {
        get;
        set;
    }

    public ServiceCardData Commander
    {
        get;
        set;
    }

    public int PVPRating
    {
        get;
        set;
    }

    public int GoldReward
    {
        get;
        set;
    }

    public int PointsReward
    {
        get;
        set;
    }

    public int RefreshCost
    {
        get;
        set;
    }

    public List<ServiceSkillData> TopSkills
    {
        get;
        set;
    }

    public int LeaderTokenIDReward
    {
        get;
        set;
    }

    public string OpponentDialog
    {
        get;
        set;
    }

    public string PlayerDialog
    {
        get;
        set;
    }

    public List<int> ItemRewardIDs
    {
        get;
        set;
    }

    public string GuildName
    {
        get;
        set;
    }

    public int GuildIcon
    {
        get;
        set;
    }

    public override void Map(JSONObject json)
    {
        base.Map(json);

        UserID = json.ToJSONInt("user_id");

        Location = json.ToJSONInt("location");

        Name = json.ToJSONString("name");

        Level = json.ToJSONInt("level");

        // Commander is rebuilt from the commander field on every call.
        Commander = new ServiceCardData(json.GetField("commander"));

        PVPRating = json.ToJSONInt("pvp_rating");

        GoldReward = json.ToJSONInt("gold_reward");

        PointsReward = json.ToJSONInt("points_reward");

        RefreshCost = json.ToJSONInt("refresh_cost");

        // The leader token reward ID is read from the hero_xp_id key.
        LeaderTokenIDReward = json.ToJSONInt("hero_xp_id");

        ItemRewardIDs = json.ToJSONIntList("item_reward");

        GuildName = json.ToJSONString("guild_name");

        GuildIcon = json.ToJSONInt("guild_icon");

        // With no opponent_dialog_key the lookup key is just Strings/, leaving the result to the
        // localization call and its fallback.
        string opponent_dialog_key = string.Empty;
        if (json.HasField("opponent_dialog_key"))
        {
            opponent_dialog_key = json.ToJSONString("opponent_dialog_key");
        }

        OpponentDialog = LocalizationUtil.getLocalizedString("Strings/" + opponent_dialog_key, json.ToJSONString("opponent_dialog"));

        // The variable is reset before reuse so that a missing player_dialog_key never picks up
        // the opponent's key.
        opponent_dialog_key = string.Empty;
        if (json.HasField("player_dialog_key"))
        {
            opponent_dialog_key = json.ToJSONString("player_dialog_key");
        }

        PlayerDialog = LocalizationUtil.getLocalizedString("Strings/" + opponent_dialog_key, json.ToJSONString("player_dialog"));

        TopSkills = new List<ServiceSkillData>();
        if (json.HasField("prominent_skills"))
        {
            // Each key under prominent_skills becomes one skill whose SkillID is the key and whose
            // X is its integer value, e.g. key k with value 3 yields SkillID k and X 3.
            foreach (string key in json.GetField("prominent_skills").keys)
            {
                int skill_value = json.GetField("prominent_skills").ToJSONInt(key);
                ServiceSkillData topSkill = new ServiceSkillData();
                topSkill.SkillID = key;
                topSkill.X = skill_value;
                TopSkills.Add(topSkill);
            }
        }
    }
}
