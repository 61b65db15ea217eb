// Stand-in for the game's server (not rebuilt): mission and campaign progress (keys from KEYS.md:
// user_missions, completed_missions, user_campaigns; mission_data and campaign_data are static).
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed partial class StandInServer
    {
        const int MaxMissionLevel = 3;

        /// <summary>The player's missions: unlocked ones (with their level), beaten ones, and campaigns with all missions beaten.</summary>
        void MissionBlocks(Call c)
        {
            JObject progress = (JObject)c.Player["missions"];
            var unlocked = new JArray();
            var completed = new JArray();
            foreach (JProperty p in progress.Properties())
            {
                JObject mission = (JObject)Static["mission_data"][p.Name].DeepClone();
                mission.Remove("deck");
                mission["level"] = p.Value["level"];
                unlocked.Add(mission);
                if ((int)p.Value["complete"] == 1)
                    completed.Add(new JObject { ["mission_id"] = mission["id"], ["campaign_id"] = mission["campaign_id"], ["complete"] = true });
            }
            c.Answer["user_missions"] = unlocked;
            c.Answer["completed_missions"] = completed;
            c.Answer["user_campaigns"] = new JArray(((JObject)Static["campaign_data"]).Properties().Select(p => new JObject
            {
                ["id"] = p.Value["id"], ["name"] = p.Value["name"], ["desc"] = p.Value["desc"] ?? "",
                ["completed"] = p.Value["missions"].All(m => (int?)progress[(string)m]?["complete"] == 1) ? 1 : 0
            }));
        }

        /// <summary>A won mission: beaten (the next mission unlocks) or one level higher; answers the reward.</summary>
        JObject MissionWon(Call c, int missionId)
        {
            JObject progress = (JObject)c.Player["missions"];
            JObject mine = (JObject)progress[missionId.ToString()];
            JObject mission = (JObject)Static["mission_data"][missionId.ToString()];
            var reward = new JObject { ["gold"] = mission["gold"], ["xp"] = mission["xp"], ["card"] = new JArray(), ["item"] = new JArray() };
            UserData(c)["num_missions_won"] = (int)UserData(c)["num_missions_won"] + 1;
            if ((int)mine["complete"] == 0)
            {
                mine["complete"] = 1;
                foreach (JToken card in mission["rewards"]?["card"] ?? new JArray())
                    ((JArray)reward["card"]).Add(new JObject { ["id"] = card["id"], ["num"] = card["number"] ?? 1 });
                foreach (JToken item in mission["rewards"]?["item"] ?? new JArray())
                    ((JArray)reward["item"]).Add(new JObject { ["id"] = item["id"], ["quantity"] = item["number"] ?? 1 });
                JObject campaign = (JObject)Static["campaign_data"][(string)mission["campaign_id"]];
                var order = campaign["missions"].Select(m => (int)m).ToList();
                int at = order.IndexOf(missionId);
                if (at + 1 < order.Count) Unlock(progress, order[at + 1]);
                else
                    foreach (JProperty next in ((JObject)Static["campaign_data"]).Properties())
                        if ((int)next.Value["campaign_req"] == (int)campaign["id"]) Unlock(progress, (int)next.Value["missions"][0]);
            }
            else if ((int)mine["level"] < MaxMissionLevel)
            {
                mine["level"] = (int)mine["level"] + 1;
                foreach (JToken card in mission["mastery_rewards"]?["card"] ?? new JArray())
                    if ((int)card["min_level"] == (int)mine["level"])
                        ((JArray)reward["card"]).Add(new JObject { ["id"] = card["id"], ["num"] = card["number"] ?? 1 });
            }
            return reward;
        }

        static void Unlock(JObject progress, int missionId)
        {
            if (progress[missionId.ToString()] == null)
                progress[missionId.ToString()] = new JObject { ["level"] = 1, ["complete"] = 0 };
        }
    }
}
