// Stand-in for the game's server (not rebuilt): events and their claims, rankings, achievements and
// the arena (rivals and PvP standing).
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed partial class StandInServer
    {
        void RegisterEvents()
        {
            _handlers["claimMilestoneRewards"] = c => ClaimEvent(c, "milestone_reward");
            _handlers["claimEventRewards"] = c => ClaimEvent(c, "event_reward");
            _handlers["getRankings"] = GetRankings;
            _handlers["completeAchievement"] = c =>
            {
                JToken done = AchievementBlocks(c)["user_achievements"].FirstOrDefault(a => (int)a["id"] == c.Int("achievement_id"));
                if (done == null || (int)done["status"] != 1) { c.Fail("This quest is not finished."); return; }
                ((JArray)c.Player["claimed_achievements"]).Add(c.Int("achievement_id"));
                c.Answer["rewards"] = Grant(c, (JObject)done["rewards"]);
                c.Answer["new_units"] = new JArray();
                AchievementBlocks(c);
                Send(c, "user_data", "user_units", "user_items");
            };
            _handlers["getHuntingTargets"] = ArenaBlocks;
            _handlers["refreshHuntingTargets"] = c =>
            {
                if (!Spend(c, "money", (int)Rival((int)c.Player["rival"])["refresh_cost"])) return;
                var rivals = _game["rivals"].Select(r => (int)r["user_id"]).ToList();
                c.Player["rival"] = rivals[(rivals.IndexOf((int)c.Player["rival"]) + 1) % rivals.Count];
                c.Answer["new_rival"] = c.Player["rival"];
                ArenaBlocks(c);
                Send(c, "user_data");
            };
        }

        /// <summary>For tests: changes an event as sent from now on (game.json "events").</summary>
        public void EditEvent(int eventId, Action<JObject> edit)
        {
            lock (_lock) edit((JObject)_game["events"].First(e => (int)e["id"] == eventId));
        }

        /// <summary>The player's place among the rivals by event points; 0 (unranked) without points.</summary>
        int EventRank(int points)
        {
            return points > 0 ? 1 + _game["rivals"].Count(r => (int)r["event_points"] > points) : 0;
        }

        /// <summary>The player's standing in an event: points, claims and challenge energy.</summary>
        JObject EventProgress(Call c, int eventId)
        {
            JObject events = (JObject)c.Player["events"];
            if (events[eventId.ToString()] == null)
            {
                JToken data = _game["events"].First(e => (int)e["id"] == eventId);
                events[eventId.ToString()] = new JObject
                {
                    ["points"] = 0, ["has_claimed"] = 0, ["milestones"] = new JArray(),
                    ["energy"] = (int?)data["challenge_data"]?["energy"]?["max_value"] ?? 0
                };
            }
            return (JObject)events[eventId.ToString()];
        }

        /// <summary>The events with the player's standing; events without times run from yesterday for a week.</summary>
        JArray ActiveEvents(Call c)
        {
            var list = new JArray();
            foreach (JToken data in _game["events"])
            {
                JObject e = (JObject)data.DeepClone();
                JObject mine = EventProgress(c, (int)e["id"]);
                if ((long?)e["start_time"] == null) e["start_time"] = Now / 86400 * 86400 - 86400;
                if ((long?)e["end_time"] == null) e["end_time"] = (long)e["start_time"] + 8 * 86400;
                if ((int)e["type"] == 8) e["match_start_time"] = Now / 3600 * 3600;
                if ((int)e["type"] == 9) SiegeTimes(c, e);
                e["points"] = mine["points"];
                e["rank"] = EventRank((int)mine["points"]);
                e["has_claimed"] = mine["has_claimed"];
                foreach (JToken m in e["milestone_reward"] ?? new JArray())
                    m["is_claimed"] = mine["milestones"].Any(t => (int)t == (int)m["tier"]);
                if (e["challenge_data"] is JObject challenge)
                {
                    challenge.Remove("deck");
                    if (challenge["energy"] is JObject energy)
                    {
                        energy["current_value"] = mine["energy"];
                        energy["last_recharge_time"] = Now;
                    }
                }
                list.Add(e);
            }
            return list;
        }

        void EventBlocks(Call c)
        {
            c.Answer["active_events"] = ActiveEvents(c);
            AchievementBlocks(c);
        }

        /// <summary>Milestones: every reached, unclaimed tier. Event rewards: the tier whose ranks hold the player's rank, once.</summary>
        void ClaimEvent(Call c, string kind)
        {
            JToken e = _game["events"].FirstOrDefault(ev => (int)ev["id"] == c.Int("event_id"));
            if (e == null) { c.Fail("Unknown event."); return; }
            JObject mine = EventProgress(c, (int)e["id"]);
            var rewards = new JObject { ["gold"] = 0, ["hc"] = 0, ["sp"] = 0, ["card"] = new JArray(), ["item"] = new JArray() };
            var tiers = (e[kind] ?? new JArray()).ToList();
            if (kind == "milestone_reward")
                tiers = tiers.Where(t => (int)t["req"]["min_points"] <= (int)mine["points"] && !mine["milestones"].Any(m => (int)m == (int)t["tier"])).ToList();
            else if ((int)mine["has_claimed"] == 1) tiers.Clear();
            else
            {
                int rank = EventRank((int)mine["points"]);
                tiers = tiers.OrderBy(t => (int)t["tier"]).Where(t => rank > 0 && rank <= (int)t["req"]["min_rank"]).Take(1).ToList();
            }
            if (tiers.Count == 0) { c.Fail("Nothing to claim."); return; }
            foreach (JToken tier in tiers)
            {
                if (kind == "milestone_reward") ((JArray)mine["milestones"]).Add(tier["tier"]);
                foreach (string key in new[] { "gold", "hc", "sp" }) rewards[key] = (int)rewards[key] + ((int?)tier[key] ?? 0);
                foreach (JToken card in tier["card"] ?? new JArray()) ((JArray)rewards["card"]).Add(card.DeepClone());
                foreach (JToken item in tier["item"] ?? new JArray()) ((JArray)rewards["item"]).Add(item.DeepClone());
            }
            if (kind == "event_reward") mine["has_claimed"] = 1;
            c.Answer["rewards"] = Grant(c, rewards);
            c.Answer["active_events"] = ActiveEvents(c);
            Send(c, "user_data", "user_units", "user_items");
        }

        /// <summary>Rankings of the rivals and the player (guild rankings: of the guilds; a current rumble or siege match: of a guild's members), best first.</summary>
        void GetRankings(Call c)
        {
            string id = c.Str("ranking_id");
            // Named by the event (the rumble's or the siege's for theirs); a current match's by the ranked guild.
            JToken named = _game["events"].FirstOrDefault(e => id == "event_guild_war" ? (int)e["type"] == 8
                : id == "event_guild_siege" ? (int)e["type"] == 9 : (int)e["id"] == c.Int("ranking_index"));
            var rows = new JArray();
            if ((id == "event_guild_war" || id == "event_guild_siege") && c.Int("ranking_index") < 2)
            {
                named = c.Int("ranking_index") == 1 ? Guilds["2"] : Guild(c);
                rows = MemberRanks(c, c.Int("ranking_index") == 1, id == "event_guild_war" ? "war" : "siege");
            }
            else if (id.StartsWith("event_guild"))
            {
                foreach (JToken g in GuildList(g => true))
                    rows.Add(new JObject
                    {
                        ["user_id"] = 0, ["faction_id"] = g["faction_id"], ["icon"] = g["icon_id"], ["name"] = g["name"],
                        ["points"] = g["total_rating"], ["stat"] = (string)g["total_rating"]
                    });
            }
            else
            {
                bool pvp = id == "pvpGlobal";
                int myPoints = pvp ? (int)c.Player["pvp_data"]["rating"] : (int?)EventProgressOrNull(c, c.Int("ranking_index"))?["points"] ?? 0;
                rows.Add(RankRow(UserData(c), (JObject)ActiveDeck(c)["commander"], myPoints));
                foreach (JToken r in _game["rivals"])
                    rows.Add(RankRow((JObject)r, new JObject { ["hero_id"] = r["commander"]["unit_id"], ["level"] = r["commander"]["level"] },
                        pvp ? (int)r["pvp_rating"] : (int)r["event_points"]));
            }
            var sorted = rows.OrderByDescending(r => (int)r["points"]).ToList();
            for (int i = 0; i < sorted.Count; i++) sorted[i]["rank"] = i + 1;
            c.Answer["rankings"] = new JObject
            {
                ["next_update_time"] = Now + 3600, ["name"] = (string)named?["name"] ?? id, ["note"] = "", ["data"] = new JArray(sorted)
            };
        }

        JObject EventProgressOrNull(Call c, int eventId)
        {
            return _game["events"].Any(e => (int)e["id"] == eventId) ? EventProgress(c, eventId) : null;
        }

        static JObject RankRow(JObject user, JObject commander, int points)
        {
            return new JObject
            {
                ["user_id"] = user["user_id"], ["name"] = user["name"], ["level"] = user["level"], ["faction_id"] = 0, ["icon"] = 0, ["p"] = 0,
                ["commander"] = new JObject { ["unit_id"] = commander["hero_id"], ["level"] = commander["level"] },
                ["points"] = points, ["rating"] = points, ["stat"] = points.ToString()
            };
        }

        /// <summary>Quests: progress is the user_data counter named by "track"; a finished quest is ready (1), a claimed one complete (2).</summary>
        JObject AchievementBlocks(Call c)
        {
            var open = new JArray();
            var completed = new JArray();
            foreach (JToken data in _game["achievements"])
            {
                JObject a = (JObject)data.DeepClone();
                int max = (int)a["max_progress"];
                a["progress"] = Math.Min(max, (int?)UserData(c)[(string)a["track"]] ?? 0);
                bool claimed = c.Player["claimed_achievements"].Any(id => (int)id == (int)a["id"]);
                a["status"] = claimed ? 2 : (int)a["progress"] >= max ? 1 : 0;
                (claimed ? completed : open).Add(a);
            }
            c.Answer["user_achievements"] = open;
            c.Answer["completed_achievements"] = completed;
            return c.Answer;
        }

        /// <summary>The current rival (hunting_targets keyed by user id), the player's PvP standing and the ranks.</summary>
        void ArenaBlocks(Call c)
        {
            JObject rival = (JObject)Rival((int)c.Player["rival"]).DeepClone();
            rival.Remove("deck");
            rival.Remove("event_points");
            c.Answer["hunting_targets"] = new JObject { [(string)rival["user_id"]] = rival };
            c.Answer["pvp_data"] = c.Player["pvp_data"].DeepClone();
            c.Answer["pvp_ranks"] = Static["pvp_ranks"].DeepClone();
        }
    }
}
