// Stand-in for the game's server (not rebuilt): guilds ("factions") with members, roles (0 member,
// 5 officer, 10 leader), invites and a feed; the guild war and the guild siege of the player's guild.
using System;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed partial class StandInServer
    {
        const int Member = 0, Officer = 5, Leader = 10;
        const int FeedJoin = 1, FeedKick = 2, FeedLeave = 3, FeedPromote = 4, FeedDemote = 5;

        JObject Guilds { get { return (JObject)_world["guilds"]; } }

        void RegisterGuilds()
        {
            _handlers["createGuild"] = c =>
            {
                if (Guild(c) != null) { c.Fail("You are already in a guild."); return; }
                if ((int)UserData(c)["level"] < (int)_game["guild_level_req"]) { c.Fail("Your level is too low."); return; }
                if (!Spend(c, "money", (int)_game["guild_cost"])) return;
                int id = Guilds.Properties().Select(p => (int)p.Value["faction_id"]).DefaultIfEmpty(0).Max() + 1;
                Guilds[id.ToString()] = new JObject
                {
                    ["faction_id"] = id, ["name"] = c.Str("guild_name"), ["message"] = "", ["leader_id"] = UserData(c)["user_id"],
                    ["recruitment_status"] = 0, ["min_rating"] = 0, ["icon_id"] = Static["guild_icons"][0]["id"], ["max_members"] = 50,
                    ["members"] = new JArray(), ["invites"] = new JArray(), ["feed"] = new JArray()
                };
                Join(c, (JObject)Guilds[id.ToString()], Leader);
                Send(c, "user_data");
            };
            _handlers["updateGuild"] = GuildBlocks;
            _handlers["joinGuild"] = c =>
            {
                JObject guild = Guilds[c.Str("faction_id")] as JObject;
                if (guild == null || Guild(c) != null || (int)guild["recruitment_status"] != 0) { c.Fail("You cannot join this guild."); return; }
                Join(c, guild, Member);
            };
            _handlers["acceptGuildInvite"] = c =>
            {
                JObject guild = Guilds[c.Str("faction_id")] as JObject;
                JToken invite = guild?["invites"].FirstOrDefault(i => (int)i["user_id"] == (int)UserData(c)["user_id"]);
                if (invite == null || Guild(c) != null) { c.Fail("You cannot join this guild."); return; }
                invite.Remove();
                Join(c, guild, Member);
            };
            _handlers["rejectGuildInvite"] = c =>
            {
                (Guilds[c.Str("faction_id")]?["invites"].FirstOrDefault(i => (int)i["user_id"] == (int)UserData(c)["user_id"]))?.Remove();
                GuildBlocks(c);
            };
            _handlers["leaveGuild"] = c =>
            {
                JObject guild = Guild(c);
                if (guild == null) { c.Fail("You are not in a guild."); return; }
                Me(c, guild).Remove();
                Feed(guild, FeedLeave, UserData(c), null);
                JToken heir = guild["members"].FirstOrDefault();
                if (heir == null) Guilds.Remove((string)guild["faction_id"]);
                else if ((int)guild["leader_id"] == (int)UserData(c)["user_id"]) { heir["member_role"] = Leader; guild["leader_id"] = heir["user_id"]; }
                c.Player["faction_id"] = 0;
                GuildBlocks(c);
            };
            _handlers["setGuildSettings"] = c => ByOfficer(c, (guild, target) =>
            {
                // The settings tab sends its name field, which the game leaves empty: an empty name keeps the stored one.
                if (c.Str("name") != "") guild["name"] = c.Str("name");
                guild["recruitment_status"] = c.Int("recruitment_status");
                guild["min_rating"] = c.Int("min_rating");
                guild["message"] = c.Str("text");
                guild["icon_id"] = c.Int("icon_id", (int)guild["icon_id"]);
            }, false);
            _handlers["assignGuildLeader"] = c => ByOfficer(c, (guild, target) =>
            {
                if (target == null || (int)guild["leader_id"] != (int)UserData(c)["user_id"]) { c.Fail("Only the leader can do this."); return; }
                target["member_role"] = Leader;
                Me(c, guild)["member_role"] = Officer;
                guild["leader_id"] = target["user_id"];
                Feed(guild, FeedPromote, UserData(c), target);
            }, true);
            _handlers["promoteMember"] = c => ByOfficer(c, (guild, target) => { target["member_role"] = Officer; Feed(guild, FeedPromote, UserData(c), target); }, true);
            _handlers["demoteMember"] = c => ByOfficer(c, (guild, target) => { target["member_role"] = Member; Feed(guild, FeedDemote, UserData(c), target); }, true);
            _handlers["kickGuildMember"] = c => ByOfficer(c, (guild, target) =>
            {
                target.Remove();
                if (Players[(string)target["user_id"]] is JObject kicked) kicked["faction_id"] = 0;
                Feed(guild, FeedKick, UserData(c), target);
            }, true);
            _handlers["sendGuildInvite"] = c => ByOfficer(c, (guild, target) =>
            {
                JObject user = (JObject)(Players[c.Str("target_user_id")]?["user_data"] ?? Rival(c.Int("target_user_id")));
                if (user == null) { c.Fail("Unknown player."); return; }
                if (!guild["invites"].Any(i => (int)i["user_id"] == (int)user["user_id"]))
                    ((JArray)guild["invites"]).Add(MemberOf(user, Member, (string)UserData(c)["name"]));
            }, false);
            _handlers["revokeGuildInvite"] = c => ByOfficer(c, (guild, target) =>
                guild["invites"].FirstOrDefault(i => (string)i["user_id"] == c.Str("target_user_id"))?.Remove(), false);
            _handlers["revokeAllGuildInvites"] = c => ByOfficer(c, (guild, target) => guild["invites"] = new JArray(), false);
            _handlers["getGuildFeed"] = c => c.Answer["guild_feed"] = Guild(c)?["feed"].DeepClone() ?? new JArray();
            _handlers["getRecruitingGuilds"] = c => c.Answer["recruiting_guilds"] = GuildList(g => (int)g["recruitment_status"] == 0);
            _handlers["searchGuildName"] = c =>
                c.Answer["guilds"] = GuildList(g => ((string)g["name"]).IndexOf(c.Str("name"), StringComparison.OrdinalIgnoreCase) >= 0);
            _handlers["getTopGuilds"] = c => c.Answer["guilds"] = GuildList(g => true);
            _handlers["getGuildInfo"] = c =>
            {
                if (!(Guilds[c.Str("faction_id")] is JObject guild)) { c.Fail("Unknown guild."); return; }
                c.Answer["guild_info"] = GuildView(guild);
            };
            _handlers["getNewCharacterToken"] = c => c.Answer["character_token"] = Guid.NewGuid().ToString("N");
            _handlers["getGuildWarStatus"] = GuildBlocks;
            _handlers["joinGuildSiege"] = c =>
            {
                if (Guild(c) == null || (int)Me(c, Guild(c))["member_role"] < Officer) { c.Fail("Only officers can do this."); return; }
                Guild(c)["siege_joined"] = 1;
                GuildBlocks(c);
            };
            _handlers["getGuildSiegeStatus"] = GuildBlocks;
            _handlers["selectUserGuildSiegeLocation"] = c => { c.Player["siege_slot"] = c.Int("slot_id"); GuildBlocks(c); };
            _handlers["selectGuildSiegeLocation"] = c =>
            {
                if (Guild(c) == null || (int)Me(c, Guild(c))["member_role"] < Officer) { c.Fail("Only officers can do this."); return; }
                var slots = c.Ints("slot_id");
                var locations = c.Ints("location_id");
                var chosen = (JObject)(Guild(c)["siege_locations"] ?? (Guild(c)["siege_locations"] = new JObject()));
                for (int i = 0; i < Math.Min(slots.Count, locations.Count); i++) chosen[slots[i].ToString()] = locations[i];
                Guild(c)["siege_battle_time"] = Now + SiegePrepSeconds;
                GuildBlocks(c);
            };
            _handlers["setGuildSiegeDefenseDeck"] = c =>
            {
                c.Player["user_deck_types"]["1"] = c.Int("deck_id");
                Send(c, "user_deck_types");
                GuildBlocks(c);
            };
            _handlers["getGuildSiegeHistory"] = c => c.Answer["guild_siege_history"] = SiegeHistory(Guild(c));
        }

        /// <summary>How long the siege's preparation goes on once an officer has picked the islands.</summary>
        const int SiegePrepSeconds = 10;

        /// <summary>
        /// The siege event's phase times for the player's guild: opt-in until the guild joins; then (matchmaking at
        /// once) preparation until SiegePrepSeconds after the islands are picked; then the battle for an hour,
        /// scoring for an hour and the claim for a day.
        /// </summary>
        void SiegeTimes(Call c, JObject e)
        {
            JObject guild = Guild(c);
            long battle = guild == null || (int?)guild["siege_joined"] != 1 ? Now + 7200 : (long?)guild["siege_battle_time"] ?? Now + 3600;
            e["opt_in_end_time"] = guild == null || (int?)guild["siege_joined"] != 1 ? Now + 3600 : Now - 2;
            e["matchmaking_end_time"] = (long)e["opt_in_end_time"] + 1;
            e["prep_end_time"] = battle;
            e["tracking_end_time"] = battle + 3600;
            e["scoring_end_time"] = battle + 7200;
            e["end_time"] = battle + 86400;
        }

        /// <summary>Rumble energy: full at each new match (hourly), one spent per fight.</summary>
        int RumbleEnergy(Call c, int spend)
        {
            JToken war = _game["events"].First(e => (int)e["type"] == 8);
            JObject mine = EventProgress(c, (int)war["id"]);
            if ((long?)mine["energy_match"] != Now / 3600)
            {
                mine["energy_match"] = Now / 3600;
                mine["energy"] = war["energy"]["max_value"];
            }
            mine["energy"] = (int)mine["energy"] - spend;
            return (int)mine["energy"];
        }

        /// <summary>Checks a rumble fight (a guild, energy left) and spends its energy.</summary>
        bool StartRumbleFight(Call c)
        {
            if (Guild(c) == null) { c.Fail("You are not in a guild."); return false; }
            if (RumbleEnergy(c, 0) <= 0) { c.Fail("Energy refreshes with each match."); return false; }
            RumbleEnergy(c, 1);
            return true;
        }

        /// <summary>Checks a siege attack: the guild in the siege, its battle phase, attacks left.</summary>
        bool StartSiegeFight(Call c)
        {
            JObject guild = Guild(c);
            if (guild == null || (int?)guild["siege_joined"] != 1) { c.Fail("Your guild is not in the siege."); return false; }
            if (((long?)guild["siege_battle_time"] ?? long.MaxValue) > Now) { c.Fail("The siege battle has not begun."); return false; }
            if (((int?)guild["siege_attacks"] ?? 0) >= (int)_game["guild_siege_status"]["max_attacks"]) { c.Fail("No attacks left."); return false; }
            return true;
        }

        /// <summary>A current match's rankings: the members of the player's guild, or of the opponent (Storm Riders), each with the points of its won fights of that kind ("war" or "siege").</summary>
        JArray MemberRanks(Call c, bool opponent, string kind)
        {
            JObject guild = opponent ? (JObject)Guilds["2"] : Guild(c);
            return new JArray((guild?["members"] ?? new JArray()).Select(m =>
                RankRow((JObject)m, new JObject { ["hero_id"] = m["commander_id"], ["level"] = 1 },
                    (guild["fights"] ?? new JArray()).Where(f => (string)f["kind"] == kind && (int)f["user_id"] == (int)m["user_id"]).Sum(f => (int)f["points"]))));
        }

        /// <summary>Keeps a won rumble ("war") or siege fight with the player's guild: who won it and its points.</summary>
        void GuildFight(Call c, string kind, int points)
        {
            if (Guild(c) == null) return;
            JArray fights = (JArray)(Guild(c)["fights"] ?? (Guild(c)["fights"] = new JArray()));
            fights.Add(new JObject { ["user_id"] = UserData(c)["user_id"], ["kind"] = kind, ["points"] = points, ["time"] = Now });
        }

        /// <summary>
        /// The guild's finished sieges, newest first: its own siege once the battle phase is over (its points from the
        /// siege fights, against the opponent's), then the older ones stored with the guild.
        /// </summary>
        JArray SiegeHistory(JObject guild)
        {
            var history = new JArray();
            long? battle = (long?)guild?["siege_battle_time"];
            if (battle != null && (int?)guild["siege_joined"] == 1 && Now >= battle + 3600)
            {
                JToken status = _game["guild_siege_status"];
                int points = (guild["fights"] ?? new JArray()).Where(f => (string)f["kind"] == "siege").Sum(f => (int)f["points"]);
                bool won = points > (int)status["enemy_points"];
                history.Add(new JObject
                {
                    ["event_id"] = _game["events"].First(e => (int)e["type"] == 9)["id"],
                    ["date"] = DateTimeOffset.FromUnixTimeSeconds((long)battle).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                    ["is_win"] = won ? 1 : 0, ["points"] = points, ["end_rank"] = won ? 1 : 2,
                    ["enemy_faction_id"] = status["enemy_faction_id"], ["enemy_faction_name"] = status["enemy_faction_name"],
                    ["enemy_faction_icon"] = status["enemy_faction_icon"], ["enemy_points"] = status["enemy_points"], ["enemy_end_rank"] = won ? 2 : 1
                });
            }
            foreach (JToken past in guild?["siege_history"] ?? new JArray()) history.Add(past.DeepClone());
            return history;
        }

        JObject Guild(Call c) { return Guilds[(string)c.Player["faction_id"] ?? "0"] as JObject; }

        static JToken Me(Call c, JObject guild)
        {
            return guild["members"].First(m => (int)m["user_id"] == (int)UserData(c)["user_id"]);
        }

        static JObject MemberOf(JObject user, int role, string inviter = null)
        {
            var member = new JObject
            {
                ["user_id"] = user["user_id"], ["name"] = user["name"], ["level"] = user["level"], ["member_role"] = role,
                ["commander_id"] = user["commander_id"] ?? user["starter_hero_id"] ?? user["commander"]?["unit_id"] ?? 0,
                ["online"] = 1, ["pvp_rank"] = 1, ["last_update_time"] = Now
            };
            if (inviter != null) member["inviter_name"] = inviter;
            return member;
        }

        void Join(Call c, JObject guild, int role)
        {
            ((JArray)guild["members"]).Add(MemberOf(UserData(c), role));
            c.Player["faction_id"] = guild["faction_id"];
            Feed(guild, FeedJoin, UserData(c), null);
            GuildBlocks(c);
        }

        /// <summary>Runs a change for a leader or officer, on the member named by target_user_id when one is needed.</summary>
        void ByOfficer(Call c, Action<JObject, JToken> change, bool needsTarget)
        {
            JObject guild = Guild(c);
            if (guild == null || (int)Me(c, guild)["member_role"] < Officer) { c.Fail("Only officers can do this."); return; }
            JToken target = guild["members"].FirstOrDefault(m => (string)m["user_id"] == c.Str("target_user_id"));
            if (needsTarget && target == null) { c.Fail("Unknown member."); return; }
            change(guild, target);
            GuildBlocks(c);
        }

        void Feed(JObject guild, int type, JObject user, JToken target)
        {
            JArray feed = (JArray)guild["feed"];
            feed.Add(new JObject
            {
                ["faction_id"] = guild["faction_id"], ["activity_id"] = feed.Count + 1, ["time"] = Now, ["type"] = type,
                ["user_id"] = user["user_id"], ["user_name"] = user["name"],
                ["target_user_id"] = target?["user_id"] ?? 0, ["target_user_name"] = target?["name"] ?? "", ["member_role"] = target?["member_role"] ?? 0
            });
        }

        /// <summary>A guild as the client reads it (ServiceGuildData), without the server's own fields.</summary>
        static JObject GuildView(JObject guild)
        {
            JObject view = (JObject)guild.DeepClone();
            foreach (string key in new[] { "feed", "siege_joined", "siege_locations", "siege_points", "siege_attacks", "siege_battle_time", "war_kills", "fights", "siege_history" }) view.Remove(key);
            view["num_members"] = ((JArray)guild["members"]).Count;
            view["active_members"] = view["online_members"] = view["num_members"];
            view["total_rating"] = guild["members"].Sum(m => (int?)m["level"] ?? 0) * 10;
            return view;
        }

        JArray GuildList(Func<JObject, bool> which)
        {
            return new JArray(Guilds.Properties().Select(p => (JObject)p.Value).Where(which).Select(GuildView)
                .OrderByDescending(g => (int)g["total_rating"]));
        }

        /// <summary>The player's guild, invites, guild war and siege.</summary>
        void GuildBlocks(Call c)
        {
            JObject guild = Guild(c);
            int me = (int)UserData(c)["user_id"];
            c.Answer["guild_bonus"] = Static["guild_bonus"].DeepClone();
            c.Answer["guild_level_req"] = _game["guild_level_req"];
            c.Answer["guild_cost"] = _game["guild_cost"];
            c.Answer["faction"] = guild == null ? new JObject { ["faction_id"] = 0 } : GuildView(guild);
            c.Answer["faction_invites"] = new JArray(Guilds.Properties().Select(p => (JObject)p.Value)
                .Where(g => g["invites"].Any(i => (int)i["user_id"] == me)).Select(g =>
                {
                    JObject invite = GuildView(g);
                    invite["leader_name"] = g["members"].FirstOrDefault(m => (int)m["member_role"] == Leader)?["name"] ?? "";
                    invite["inviter_name"] = g["invites"].First(i => (int)i["user_id"] == me)["inviter_name"] ?? "";
                    return invite;
                }));

            JToken war = _game["events"].First(e => (int)e["type"] == 8);
            c.Answer["guild_war_active"] = guild != null;
            c.Answer["guild_war_next_start"] = Now + 86400;
            if (guild != null)
            {
                JObject warData = (JObject)ActiveEvents(c).First(e => (int)e["id"] == (int)war["id"]);
                warData["energy"]["current_value"] = RumbleEnergy(c, 0);
                c.Answer["guild_war_event_data"] = warData;
                c.Answer["guild_war_matches"] = _game["guild_war_matches"].DeepClone();
                JObject match = (JObject)_game["guild_war_matches"][0].DeepClone();
                match["us_name"] = guild["name"];
                match["us_icon"] = guild["icon_id"];
                match["us_kills"] = guild["war_kills"] ?? 0;
                c.Answer["guild_war_current_match"] = match;
            }

            JObject siege = (JObject)_game["guild_siege_status"].DeepClone();
            if (guild != null && (int?)guild["siege_joined"] == 1)
            {
                siege["points"] = guild["siege_points"] ?? 0;
                siege["num_attacks"] = guild["siege_attacks"] ?? 0;
                siege["defense_deck_id"] = c.Player["user_deck_types"]["1"] ?? 0;
                foreach (JToken location in siege["locations"])
                {
                    location["faction_id"] = guild["faction_id"];
                    location["location_id"] = guild["siege_locations"]?[(string)location["slot_id"]] ?? location["location_id"];
                    location["data"] = siege["available_locations"].First(a => (int)a["id"] == (int)location["location_id"]).DeepClone();
                    if ((int?)c.Player["siege_slot"] == (int)location["slot_id"]) ((JArray)location["users"]).Add(MemberOf(UserData(c), Member));
                }
            }
            else siege["locations"] = new JArray();
            c.Answer["guild_siege_status"] = siege;
            c.Answer["active_events"] = ActiveEvents(c);
            c.Answer["guild_siege_history"] = SiegeHistory(guild);
        }
    }
}
