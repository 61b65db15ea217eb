// Stand-in for the game's server (not rebuilt): game data, stored accounts and the player's own
// messages (account, init/update, flags, name, boosts, profile, login bonus, mail).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed partial class StandInServer
    {
        /// <summary>Player keys the server keeps to itself; every other key of a stored player is a client block.</summary>
        static readonly string[] PrivateKeys =
            { "password", "battle", "missions", "events", "rival", "claimed_achievements", "faction_id", "siege_slot", "last_bonus_day", "next_unit_index", "step_boxes", "discovered_card_ids" };

        JObject _game;      // data/game.json: "static" blocks sent as they are, plus the server's own tables
        JObject _newPlayer; // data/player.json: the starting player
        JObject _world;     // what is stored: { next_user_id, players{id: player}, guilds{id: guild} }
        string _worldFile;

        JObject Static { get { return (JObject)_game["static"]; } }
        JObject Players { get { return (JObject)_world["players"]; } }

        void LoadData()
        {
            string dir = Path.Combine(Path.GetDirectoryName(typeof(StandInServer).Assembly.Location), "GameServerData");
            if (!Directory.Exists(dir)) dir = Path.Combine(Path.GetDirectoryName(dir), "data");
            _game = JObject.Parse(File.ReadAllText(Path.Combine(dir, "game.json")));
            _newPlayer = JObject.Parse(File.ReadAllText(Path.Combine(dir, "player.json")));

            string folder = Environment.GetEnvironmentVariable("HAVOC_SERVER_DATA");
            if (string.IsNullOrEmpty(folder)) folder = Path.Combine(Path.GetTempPath(), "havoc-server");
            Directory.CreateDirectory(folder);
            _worldFile = Path.Combine(folder, "accounts.json");
            _world = File.Exists(_worldFile) ? JObject.Parse(File.ReadAllText(_worldFile))
                : new JObject { ["next_user_id"] = 1001, ["players"] = new JObject(), ["guilds"] = _game["guilds"].DeepClone() };
        }

        void SaveWorld()
        {
            string temp = _worldFile + ".tmp";
            File.WriteAllText(temp, _world.ToString(Formatting.None));
            File.Move(temp, _worldFile, true);
        }

        void RegisterAccounts()
        {
            _handlers["getUserAccount"] = GetUserAccount;
            _handlers["init"] = c => { ClaimLoginBonus(c); AllBlocks(c); ResumeBlock(c); };
            _handlers["update"] = AllBlocks;
            _handlers["getUserData"] = c =>
            {
                // Gems the offerwall's ad network credited (held as offerwall_credit) are handed out once.
                if (c.Player["offerwall_credit"] is JObject credit) { c.Answer["offerwall_rewards"] = Grant(c, credit); c.Player.Remove("offerwall_credit"); }
                Send(c, "user_data", "user_tasks");
            };
            _handlers["setUserFlag"] = c => { UserData(c)["flags"][c.Str("flag")] = c.Int("value"); Send(c, "user_data"); };
            _handlers["setUserName"] = c => { UserData(c)["name"] = c.Str("name"); Send(c, "user_data"); };
            _handlers["setAge"] = c => { UserData(c)["age"] = c.Int("age"); CommonFields(c); Send(c, "user_data"); };
            _handlers["skipTutorial"] = SkipTutorial;
            _handlers["selectStarterPack"] = SelectStarterPack;
            _handlers["recordAdBoost"] = c =>
            {
                // Each ad watched raises the running boost a tier (config_data boost_reward; an ended boost starts
                // again at the first) for that tier's duration; the day's first ad also gives daily_ad_hc_amount gems.
                JObject user = UserData(c), config = (JObject)Static["config_data"];
                JArray tiers = (JArray)config["boost_reward"];
                int level = (long)user["boost_end_time"] > Now ? (int)user["boost_level"] : 0;
                user["boost_level"] = Math.Min(level + 1, tiers.Count);
                user["boost_end_time"] = Now + (int)tiers[(int)user["boost_level"] - 1]["duration"];
                if ((int?)config["daily_ad_hc_enabled"] == 1 && (long?)user["daily_ad_day"] != Now / 86400)
                {
                    user["daily_ad_day"] = Now / 86400;
                    user["daily_ad_viewed"] = true;
                    c.Answer["rewards"] = Grant(c, new JObject { ["hc"] = config["daily_ad_hc_amount"] });
                }
                Send(c, "user_data");
            };
            _handlers["getBoostLevel"] = c => Send(c, "user_data");
            _handlers["getUserProfile"] = GetUserProfile;
            _handlers["getVersionNumber"] = c => { };
            _handlers["recordEvent"] = c => { };
            _handlers["recordPerformanceData"] = c => _performanceReports.Add(c.Str("performance_data"));
            _handlers["getMailMessages"] = c => Send(c, "mail_messages");
            _handlers["markMessageAsRead"] = c => { SetMailStatus(c, 1); Send(c, "mail_messages"); };
            _handlers["claimMessageRewards"] = c =>
            {
                JObject mail = SetMailStatus(c, 2);
                if (mail != null) c.Answer["rewards"] = Grant(c, (JObject)mail["reward"]);
                c.Answer["new_units"] = new JArray();
                Send(c, "mail_messages", "user_data", "user_units", "user_items");
            };
            _handlers["deleteMessage"] = c =>
            {
                JArray mails = (JArray)c.Player["mail_messages"];
                mails.Where(m => (string)m["mail_id"] == c.Str("mail_id")).ToList().ForEach(m => m.Remove());
                Send(c, "mail_messages");
            };
        }

        /// <summary>
        /// The account: the stored one, or the one the signed-in Kongregate player (kong_id, sent for a player who is
        /// not a guest) is linked to, offered in its place unless the player declined (no_sync); else a new account.
        /// A Kongregate player is linked to the first account it signs in with. Credentials the server does not
        /// know are invalid.
        /// </summary>
        void GetUserAccount(Call c)
        {
            JObject links = (JObject)(_world["kong_links"] ?? (_world["kong_links"] = new JObject()));
            string kong = c.Str("kong_id");
            JObject linked = kong == "" ? null : Players[(string)links[kong] ?? ""] as JObject;
            if (c.Player == null && c.Str("user_id") != "")
            {
                c.Fail("Invalid credentials");
                c.Answer["invalid_credentials"] = 1;
                return;
            }
            if (linked != null && linked != c.Player && c.Str("no_sync") == "")
            {
                c.Answer["new_user"] = (string)linked["user_data"]["user_id"];
                c.Answer["new_password"] = linked["password"];
                c.Answer["new_user_data"] = linked["user_data"].DeepClone();
                if (c.Player == null) c.Player = linked;
                Send(c, "user_data");
                return;
            }
            if (c.Player != null)
            {
                if (kong != "" && linked == null) links[kong] = (string)UserData(c)["user_id"];
                c.Answer["new_user"] = "";
                Send(c, "user_data");
                return;
            }
            string id = ((int)_world["next_user_id"]).ToString();
            _world["next_user_id"] = (int)_world["next_user_id"] + 1;
            JObject player = (JObject)_newPlayer.DeepClone();
            player.Remove("_about");
            player["password"] = Guid.NewGuid().ToString("N").Substring(0, 16);
            JObject user = (JObject)player["user_data"];
            user["user_id"] = int.Parse(id);
            user["install_date"] = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            user["last_energy_update_time"] = Now;
            user["last_stam_update_time"] = Now;
            foreach (JToken hero in player["user_heroes"]) hero["user_id"] = user["user_id"];
            foreach (JObject item in player["user_items"]) item.Merge(Static["item_data"].FirstOrDefault(i => (int)i["id"] == (int)item["id"]));
            if ((int)Static["config_data"]["show_intro"] == 1)
            {
                // With the intro on, a new account starts before the tutorial: no leader chosen, only
                // the first mission open (skipTutorial gives the rest).
                user["flags"]["tutorial"] = 0;
                user["starter_hero_id"] = 0;
                user["num_missions_won"] = 0;
                player["missions"] = new JObject { ["1"] = new JObject { ["level"] = 1, ["complete"] = 0 } };
            }
            Players[id] = player;
            if (kong != "" && linked == null) links[kong] = id;
            // A new player finds an invite from the first guild.
            ((JArray)Guilds.Properties().First().Value["invites"]).Add(MemberOf(user, Member, "Guild Leader"));
            c.Player = player;
            c.Answer["new_user"] = id;
            c.Answer["new_password"] = player["password"];
            c.Answer["new_install"] = 1;
            c.Answer["new_user_data"] = user.DeepClone();
            Send(c, "user_data");
        }

        /// <summary>The offerwall's ad network credits gems for an offer the player completed; getUserData hands them out.</summary>
        public void CreditOfferwall(string userId, int gems)
        {
            lock (_lock)
            {
                if (!(Players[userId ?? ""] is JObject player)) return;
                JObject credit = (JObject)(player["offerwall_credit"] ?? (player["offerwall_credit"] = new JObject()));
                credit["hc"] = ((int?)credit["hc"] ?? 0) + gems;
                SaveWorld();
            }
        }

        /// <summary>Everything the managers read: the static blocks, the player's blocks and the computed ones.</summary>
        void AllBlocks(Call c)
        {
            // The day's first ad is viewed only on the day of daily_ad_day (days as in recordAdBoost and the login bonus).
            UserData(c)["daily_ad_viewed"] = (long?)UserData(c)["daily_ad_day"] == Now / 86400;
            foreach (var block in Static) c.Answer[block.Key] = block.Value.DeepClone();
            foreach (var block in c.Player)
                if (!PrivateKeys.Contains(block.Key)) c.Answer[block.Key] = block.Value.DeepClone();
            c.Answer["user_hero_squad"] = Squad(c.Player);
            c.Answer["max_energy"] = UserData(c)["max_energy"];
            c.Answer["max_stamina"] = UserData(c)["max_stamina"];
            c.Answer["daily_bonus_reset_time"] = (Now / 86400 + 1) * 86400;
            c.Answer["store_items"] = StoreItems(c);
            c.Answer["character_token"] = "";
            CommonFields(c);
            MissionBlocks(c);
            EventBlocks(c);
            GuildBlocks(c);
            ArenaBlocks(c);
        }

        /// <summary>The analytics fields the server keeps for the player: the age given to the age question (0: not asked).</summary>
        static void CommonFields(Call c)
        {
            c.Answer["common_fields"] = new JObject { ["player_age"] = (int?)UserData(c)["age"] ?? 0 };
        }

        /// <summary>Copies the named player blocks into the answer.</summary>
        static void Send(Call c, params string[] keys)
        {
            foreach (string key in keys) c.Answer[key] = c.Player[key].DeepClone();
        }

        static JObject UserData(Call c) { return (JObject)c.Player["user_data"]; }

        /// <summary>Adds a reward ({gold|sc, hc, sp, xp, card:[{id, level, num}], item:[{id, quantity}]}) to the player and returns it.</summary>
        JObject Grant(Call c, JObject reward)
        {
            if (reward == null) return new JObject();
            JObject user = UserData(c);
            user["money"] = (int)user["money"] + ((int?)(reward["gold"] ?? reward["sc"]) ?? 0);
            user["tokens"] = (int)user["tokens"] + ((int?)reward["hc"] ?? 0);
            user["salvage"] = (int)user["salvage"] + ((int?)reward["sp"] ?? 0);
            AddXP(c, (int?)reward["xp"] ?? 0);
            foreach (JToken card in reward["card"] as JArray ?? new JArray())
            {
                if (card is JValue) { AddUnit(c, (int)card, 1); continue; }
                for (int i = 0; i < ((int?)card["num"] ?? 1); i++)
                    AddUnit(c, (int)(card["id"] ?? card["unit_id"] ?? card["card_id"]), (int?)card["level"] ?? 1);
            }
            foreach (JToken item in (reward["item"] ?? reward["items"]) as JArray ?? new JArray())
                AddItem(c, (int)item["id"], (int?)(item["quantity"] ?? item["number"]) ?? 1);
            return reward;
        }

        void AddXP(Call c, int xp)
        {
            JObject user = UserData(c);
            user["xp"] = (int)user["xp"] + xp;
            JObject levels = (JObject)Static["player_levels"];
            while (levels[((int)user["level"] + 1).ToString()] is JObject next && (int)user["xp"] >= (int)next["xp"])
            {
                user["level"] = (int)user["level"] + 1;
                user["base_xp"] = next["xp"];
                user["next_xp"] = (int?)levels[((int)user["level"] + 1).ToString()]?["xp"] ?? next["xp"];
            }
        }

        void AddItem(Call c, int itemId, int number)
        {
            JArray items = (JArray)c.Player["user_items"];
            JToken item = items.FirstOrDefault(i => (int)i["id"] == itemId);
            if (item == null)
            {
                JToken data = ((JArray)Static["item_data"]).FirstOrDefault(i => (int)i["id"] == itemId);
                item = data != null ? data.DeepClone() : new JObject { ["id"] = itemId };
                item["number"] = 0;
                items.Add(item);
            }
            item["number"] = (int)item["number"] + number;
            if ((int)item["number"] <= 0) item.Remove();
        }

        int ItemCount(Call c, int itemId)
        {
            return (int?)c.Player["user_items"].FirstOrDefault(i => (int)i["id"] == itemId)?["number"] ?? 0;
        }

        /// <summary>Takes an amount of a user_data currency ("money", "tokens", "salvage", "energy", "stamina"); false if too little.</summary>
        static bool Spend(Call c, string currency, int amount)
        {
            JObject user = UserData(c);
            if (currency == "energy") Regen(user, "energy", "max_energy", "energy_recharge_time", "last_energy_update_time");
            if (currency == "stamina") Regen(user, "stamina", "max_stamina", "stamina_recharge_time", "last_stam_update_time");
            if ((int)user[currency] < amount)
            {
                c.Fail("Not enough " + (currency == "money" ? "gold" : currency == "tokens" ? "gems" : currency) + ".");
                return false;
            }
            user[currency] = (int)user[currency] - amount;
            return true;
        }

        /// <summary>Energy and stamina come back one point per recharge time since the last update, up to the maximum.</summary>
        static void Regen(JObject user, string key, string max, string every, string last)
        {
            int value = (int)user[key], cap = (int)user[max];
            long since = (long)user[last], gained = (Now - since) / Math.Max(1, (int)user[every]);
            if (value >= cap) { user[last] = Now; return; }
            user[key] = (int)Math.Min(cap, value + gained);
            user[last] = (int)user[key] >= cap ? Now : since + gained * (int)user[every];
        }

        void SelectStarterPack(Call c)
        {
            JToken pack = Static["starter_packs"].FirstOrDefault(p => (int)p["id"] == c.Int("pack_id"));
            if (pack == null) { c.Fail("Unknown starter pack."); return; }
            int heroId = (int)pack["commander_id"];
            UserData(c)["starter_hero_id"] = heroId;
            AddHero(c, heroId);
            foreach (JToken card in pack["card"]) AddUnit(c, (int)card, 1);
            JObject deck = ActiveDeck(c);
            deck["commander"] = Hero(c, heroId).DeepClone();
            deck["units"] = new JArray(((JObject)c.Player["user_units"]).Properties().Select(p => p.Value.DeepClone()));
            Send(c, "user_data", "user_units", "user_decks", "user_heroes");
        }

        /// <summary>Skipping the tutorial leaves the player where the tutorial does: the starting player's leader and missions, tutorial flag 1.</summary>
        void SkipTutorial(Call c)
        {
            JObject user = UserData(c), start = (JObject)_newPlayer["user_data"];
            user["flags"]["tutorial"] = 1;
            if ((int)user["starter_hero_id"] == 0) user["starter_hero_id"] = start["starter_hero_id"];
            user["num_missions_won"] = Math.Max((int)user["num_missions_won"], (int)start["num_missions_won"]);
            JObject missions = (JObject)c.Player["missions"];
            foreach (JProperty p in ((JObject)_newPlayer["missions"]).Properties())
                if (missions[p.Name] == null || (int)p.Value["complete"] > (int)missions[p.Name]["complete"]) missions[p.Name] = p.Value.DeepClone();
            MissionBlocks(c);
            AchievementBlocks(c);
            Send(c, "user_data");
        }

        void GetUserProfile(Call c)
        {
            string target = c.Str("target_user_id");
            JObject profile;
            JObject other = Players[target] as JObject;
            if (other != null)
            {
                profile = (JObject)other["user_data"].DeepClone();
                JObject deck = (JObject)other["user_decks"].First(d => (int)d["deck_id"] == (int)other["user_data"]["active_deck"]);
                profile["commander"] = new JObject { ["unit_id"] = deck["commander"]["hero_id"], ["level"] = deck["commander"]["level"] };
                profile["pvp_data"] = other["pvp_data"].DeepClone();
            }
            else
            {
                JObject rival = Rival(c.Int("target_user_id"));
                if (rival == null) { c.Fail("Unknown player."); return; }
                profile = (JObject)rival.DeepClone();
                profile.Remove("deck");
                profile["pvp_data"] = new JObject { ["rating"] = rival["pvp_rating"], ["level"] = 1 };
            }
            c.Answer["user_profile_info"] = profile;
        }

        /// <summary>The server claims the day's login bonus itself on init (KEYS.md).</summary>
        void ClaimLoginBonus(Call c)
        {
            long today = Now / 86400;
            if ((long?)c.Player["last_bonus_day"] == today) return;
            c.Player["last_bonus_day"] = today;
            foreach (JToken bonus in c.Player["login_bonus"])
            {
                int claimed = (int)bonus["num_bonuses_claimed"];
                JToken day = bonus["bonus"].FirstOrDefault(b => (int)b["day"] == claimed + 1);
                if (claimed >= (int)bonus["num_bonuses"] || day == null) continue;
                bonus["num_bonuses_claimed"] = claimed + 1;
                Grant(c, new JObject { ["gold"] = day["give_gold"], ["hc"] = day["give_hc"], ["sp"] = day["give_sp"], ["card"] = day["card"], ["item"] = day["item"] });
            }
        }

        JObject SetMailStatus(Call c, int status)
        {
            JObject mail = (JObject)c.Player["mail_messages"].FirstOrDefault(m => (string)m["mail_id"] == c.Str("mail_id"));
            if (mail == null) { c.Fail("Unknown message."); return null; }
            if (status == 2 && (int)mail["status"] == 2) { c.Fail("Already claimed."); return null; }
            mail["status"] = status;
            return mail;
        }
    }
}
