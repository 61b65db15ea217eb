// Stand-in for the game's server (not rebuilt): battles are a plain script, not the game's rules.
// The player (attacker, leader uid -1) plays a card from the hand (or a pair whose combo it has learned,
// as the combo's card; in the battlefield arm also a hand card with a field card, in that card's place),
// the opponent (defender, leader uid -2) plays its next card, and every card on the board hits the opposite
// leader for its attack (actions with skill_id "0" and a "health" status).
// The battle ends when a leader reaches 0 health.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed partial class StandInServer
    {
        const int MissionBattle = 1, HuntingBattle = 5, PracticeBattle = 8, ChallengeBattle = 9, GuildWarBattle = 10, SiegeBattle = 11;
        const int MaxTurns = 60;

        void RegisterBattles()
        {
            _handlers["startMission"] = c =>
            {
                JObject mission = Static["mission_data"][c.Str("mission_id")] as JObject;
                if (mission == null || c.Player["missions"][c.Str("mission_id")] == null) { c.Fail("This mission is locked."); return; }
                if (!ActiveDeck(c)["units"].Any()) { c.Fail("Your active deck is not valid."); return; }
                if (!Spend(c, "energy", (int)mission["energy"])) return;
                StartBattle(c, MissionBattle, (int)mission["id"], (string)mission["enemy_name"], 0, (int)mission["commander"],
                    (int)mission["commander_level"], (JArray)mission["deck"]);
            };
            _handlers["startHuntingBattle"] = c =>
            {
                JObject rival = Rival(c.Int("target_user_id"));
                if (rival == null) { c.Fail("Unknown rival."); return; }
                if (!Spend(c, "stamina", 1)) return;
                StartBattle(c, HuntingBattle, 0, (string)rival["name"], (int)rival["user_id"], (int)rival["commander"]["unit_id"],
                    (int)rival["commander"]["level"], (JArray)rival["deck"]);
            };
            _handlers["startPracticeBattle"] = c =>
            {
                JObject rival = Rival(c.Int("target_user_id")) ?? (JObject)_game["rivals"][0];
                StartBattle(c, PracticeBattle, 0, (string)rival["name"], (int)rival["user_id"], (int)rival["commander"]["unit_id"],
                    (int)rival["commander"]["level"], (JArray)rival["deck"]);
            };
            _handlers["startChallenge"] = StartChallenge;
            _handlers["fightGuildWar"] = c =>
            {
                if (!StartRumbleFight(c)) return;
                StartBattle(c, GuildWarBattle, 0, "Rival Guild", 0, 1002, 1, (JArray)_game["opponent_deck"]);
            };
            _handlers["fightGuildSiege"] = c =>
            {
                if (!StartSiegeFight(c)) return;
                StartBattle(c, SiegeBattle, c.Int("slot_id"), "Siege Defender", 0, 1003, 1, (JArray)_game["opponent_deck"]);
            };
            _handlers["playCard"] = PlayCard;
            _handlers["playBattlefieldCard"] = PlayCard;
            _handlers["forfeitBattle"] = c =>
            {
                JObject battle = c.Player["battle"] as JObject;
                if (battle == null) { c.Fail("No battle."); return; }
                EndBattle(c, battle, false);
                c.Answer["battle_data"] = BattleData(c, battle, new JObject { [((int)battle["turn"]).ToString()] = new JObject() });
            };
        }

        /// <summary>A battle left open is answered in init as active_battle_data: the battle at the player's turn, with
        /// state_data giving both sides' field, hand and health (units keyed by uid + 1, as the client reads them).</summary>
        void ResumeBlock(Call c)
        {
            JObject battle = c.Player["battle"] as JObject;
            if (battle == null) return;
            int turn = (int)battle["turn"];
            JObject data = BattleData(c, battle, new JObject { [(turn - 1).ToString()] = new JObject(), [turn.ToString()] = new JObject() });
            data["state_data"] = new JObject
            {
                ["attacker_state"] = SideState(battle, "field", "hand", "health", "player_maxhealth"),
                ["defender_state"] = SideState(battle, "enemy_field", null, "enemy_health", "enemy_maxhealth")
            };
            c.Answer["active_battle_data"] = data;
        }

        static JObject SideState(JObject battle, string field, string hand, string health, string maxHealth)
        {
            var order = new JObject();
            var units = new JObject();
            int at = 0;
            foreach (JToken uid in battle[field])
            {
                order[(string)uid] = (at++).ToString();
                units[((int)uid + 1).ToString()] = new JObject
                {
                    ["a"] = battle["card_map"][(string)uid]["attack"], ["m"] = battle["card_map"][(string)uid]["health"], ["r"] = 0,
                    ["st"] = new JObject { ["wait"] = 0 }, ["sk"] = new JObject()
                };
            }
            var cards = new JObject();
            if (hand != null)
                foreach (JToken uid in battle[hand]) cards[cards.Count.ToString()] = uid;
            return new JObject
            {
                ["field"] = battle[field].DeepClone(), ["health"] = battle[health], ["max_health"] = battle[maxHealth],
                ["hidden_field_order"] = order, ["hand"] = cards, ["drawn"] = cards.DeepClone(), ["units"] = units
            };
        }

        JObject Rival(int userId) { return (JObject)_game["rivals"].FirstOrDefault(r => (int)r["user_id"] == userId); }

        /// <summary>Stats of a card at a level: the base, then each upgrade up to the level (0 keeps the value).</summary>
        JObject CardStats(int cardId, int level)
        {
            JObject card = Card(cardId);
            int attack = (int)card["attack"], health = (int)card["health"];
            foreach (JToken up in card["upgrade"].Where(u => (int)u["level"] <= level))
            {
                if ((int)up["attack"] > 0) attack = (int)up["attack"];
                if ((int)up["health"] > 0) health = (int)up["health"];
            }
            return new JObject
            {
                ["unit_id"] = cardId, ["level"] = level, ["attack"] = attack, ["health"] = health, ["rarity"] = card["rarity"],
                ["max_level"] = ((JArray)card["upgrade"]).Count + 1, ["skills"] = card["skill"].DeepClone()
            };
        }

        /// <summary>Builds the battle from the player's active deck and the opponent's deck (card ids), and answers its first two turns.</summary>
        void StartBattle(Call c, int type, int extraId, string enemyName, int enemyId, int enemyCommander, int enemyLevel, JArray enemyDeck)
        {
            JObject deck = ActiveDeck(c);
            var map = new JObject();
            int uid = 1;
            foreach (JToken unit in deck["units"]) map[(uid++).ToString()] = CardStats((int)unit["unit_id"], (int)unit["level"]);
            int enemyUid = 101;
            foreach (JToken cardId in enemyDeck) map[(enemyUid++).ToString()] = CardStats((int)cardId, 1);
            int hero = (int)deck["commander"]["hero_id"], heroLevel = (int)deck["commander"]["level"];
            int health = (int)CardStats(hero, heroLevel)["health"], enemyHealth = (int)CardStats(enemyCommander, enemyLevel)["health"];

            var battle = new JObject
            {
                ["battle_id"] = Now * 1000 + _random.Next(1000), ["type"] = type, ["extra_id"] = extraId,
                ["enemy_name"] = enemyName, ["enemy_id"] = enemyId,
                ["attack_commander"] = hero, ["attack_commander_level"] = heroLevel,
                ["defend_commander"] = enemyCommander, ["defend_commander_level"] = enemyLevel,
                ["player_maxhealth"] = health, ["enemy_maxhealth"] = enemyHealth, ["health"] = health, ["enemy_health"] = enemyHealth,
                ["card_map"] = map, ["deck_count"] = uid - 1, ["enemy_count"] = enemyUid - 101,
                ["deck"] = new JArray(Enumerable.Range(1, uid - 1)), ["hand"] = new JArray(), ["field"] = new JArray(),
                ["enemy_deck"] = new JArray(Enumerable.Range(101, enemyUid - 101)), ["enemy_field"] = new JArray(),
                ["turn"] = 1
            };
            c.Player["battle"] = battle;
            var turns = new JObject { ["0"] = new JObject(), ["1"] = new JObject { ["draws"] = Draw(battle, 3) } };

            if (c.Int("auto_battle") == 1)
            {
                while (battle["winner"] == null)
                {
                    JToken hand = battle["hand"].FirstOrDefault();
                    foreach (var turn in PlayTurn(c, battle, hand == null ? 0 : (int)hand))
                    {
                        JObject into = turns[turn.Key] as JObject ?? new JObject();
                        foreach (var part in (JObject)turn.Value) into[part.Key] = part.Value;
                        turns[turn.Key] = into;
                    }
                }
            }
            c.Answer["battle_data"] = BattleData(c, battle, turns);
            Send(c, "user_data", "user_units", "user_items");
        }

        void StartChallenge(Call c)
        {
            JObject challenge = null;
            JObject progress = null;
            foreach (JToken e in _game["events"])
                if ((int?)e["challenge_data"]?["id"] == c.Int("challenge_id")) { challenge = (JObject)e["challenge_data"]; progress = EventProgress(c, (int)e["id"]); }
            if (challenge == null) { c.Fail("Unknown challenge."); return; }
            int cost = (int?)challenge["energy"]?["battle_cost"] ?? 0;
            if ((int)progress["energy"] < cost) { c.Fail("Not enough challenge energy."); return; }
            progress["energy"] = (int)progress["energy"] - cost;
            StartBattle(c, ChallengeBattle, c.Int("challenge_id"), (string)challenge["name"], 0, (int)challenge["commander"], Math.Max(1, c.Int("level", 1)),
                (JArray)challenge["deck"]);
            c.Player["battle"]["kv_challenge_type"] = challenge["type"];
            ((JObject)c.Answer["battle_data"]["kv_store"])["challenge_type"] = challenge["type"];
            c.Answer["active_events"] = ActiveEvents(c);
        }

        JArray Draw(JObject battle, int count)
        {
            var drawn = new JArray(battle["deck"].Take(count));
            foreach (JToken uid in drawn) { battle["deck"].First(u => (int)u == (int)uid).Remove(); ((JArray)battle["hand"]).Add(uid); }
            return drawn;
        }

        void PlayCard(Call c)
        {
            JObject battle = c.Player["battle"] as JObject;
            if (battle == null) { c.Fail("No battle."); return; }
            int uid = c.Str("skip") == "True" || c.Str("skip") == "true" ? 0 : c.Int("card_uid"), uid2 = c.Int("card_uid2"), at = -1;
            if (uid != 0 && uid2 != 0)
            {
                // A pair of a learned combo leaves the hand for the combo's card (uid 1000 + its first hand card's, a uid no
                // other card has), which is then played as a single card; with playBattlefieldCard, a hand card and a
                // card on the field make it in that field card's place.
                JToken combo = HandCombos(c, battle).Concat(c.Message == "playBattlefieldCard" ? FieldCombos(c, battle) : new JArray())
                    .FirstOrDefault(k => new[] { uid, uid2 }.All(u => (int)k["card_uid1"] == u || (int)k["card_uid2"] == u));
                if (combo == null) { c.Fail("These cards make no learned combo."); return; }
                JToken onField = battle["field"].FirstOrDefault(f => (int)f == uid || (int)f == uid2);
                if (onField != null) at = ((JArray)battle["field"]).IndexOf(onField);
                foreach (int used in new[] { uid, uid2 }) battle["hand"].FirstOrDefault(h => (int)h == used)?.Remove();
                uid = (onField != null && (int)onField == uid ? uid2 : uid) + 1000;
                battle["card_map"][uid.ToString()] = combo["stats"].DeepClone();
                ((JArray)battle["hand"]).Add(uid);
            }
            c.Answer["battle_data"] = BattleData(c, battle, PlayTurn(c, battle, uid, at));
            // Only a battle's end changes the player; a play's answer carries no flags that a setting sent at the same
            // time would find overwritten.
            if (battle["winner"] != null) Send(c, "user_data", "user_units", "user_items");
        }

        /// <summary>The player's turn (play uid, 0 to skip; at the field's end, or in place of the card at field index at),
        /// the opponent's turn and the player's next draw, until a leader falls.</summary>
        JObject PlayTurn(Call c, JObject battle, int uid, int at = -1)
        {
            int turn = (int)battle["turn"];
            var turns = new JObject();
            var mine = new JObject();
            turns[turn.ToString()] = mine;
            if (uid != 0 && battle["hand"].Any(h => (int)h == uid))
            {
                battle["hand"].First(h => (int)h == uid).Remove();
                if (at < 0) ((JArray)battle["field"]).Add(uid);
                else battle["field"][at] = uid;
                mine["plays"] = new JArray(new JObject { ["card_uid"] = uid, ["field_order"] = at < 0 ? ((JArray)battle["field"]).Count - 1 : at, ["cooldown"] = 0 });
            }
            mine["actions"] = Attack(battle, "field", -2, "enemy_health");
            if ((int)battle["enemy_health"] <= 0) { EndBattle(c, battle, true); return turns; }

            var theirs = new JObject();
            turns[(turn + 1).ToString()] = theirs;
            JToken next = battle["enemy_deck"].FirstOrDefault();
            if (next != null)
            {
                next.Remove();
                ((JArray)battle["enemy_field"]).Add(next);
                theirs["plays"] = new JArray(new JObject { ["card_uid"] = next, ["field_order"] = ((JArray)battle["enemy_field"]).Count - 1, ["cooldown"] = 0 });
            }
            theirs["actions"] = Attack(battle, "enemy_field", -1, "health");
            if ((int)battle["health"] <= 0 || turn + 2 > MaxTurns) { EndBattle(c, battle, false); return turns; }

            battle["turn"] = turn + 2;
            turns[(turn + 2).ToString()] = new JObject { ["draws"] = Draw(battle, 1) };
            return turns;
        }

        static JArray Attack(JObject battle, string field, int leader, string healthKey)
        {
            var actions = new JArray();
            foreach (JToken uid in battle[field])
            {
                if ((int)battle[healthKey] <= 0) break;
                int attack = (int)battle["card_map"][(string)uid]["attack"];
                battle[healthKey] = Math.Max(0, (int)battle[healthKey] - attack);
                actions.Add(new JObject
                {
                    ["card_uid"] = uid, ["skill_id"] = "0", ["targets"] = new JArray(leader), ["value"] = attack,
                    ["status"] = new JArray(new JObject { ["card_uid"] = leader, ["status_flag"] = "health", ["value"] = battle[healthKey] })
                });
            }
            return actions;
        }

        /// <summary>The pairs of hand cards (or of the cards given) whose combo (combo_data) the player has learned, with the
        /// combo card's stats.</summary>
        JArray HandCombos(Call c, JObject battle, IEnumerable<JToken> cards = null)
        {
            JToken[] hand = (cards ?? battle["hand"]).ToArray();
            return new JArray(from a in hand from b in hand where (int)a < (int)b
                let recipe = Recipe((int)battle["card_map"][(string)a]["unit_id"], (int)battle["card_map"][(string)b]["unit_id"])
                where recipe != null && c.Player["user_combos"].Any(k => (int)k["card_id"] == (int)recipe["card_id"])
                select new JObject
                {
                    ["card_id"] = recipe["card_id"], ["unit_id"] = recipe["card_id"], ["cards"] = recipe["cards"].DeepClone(),
                    ["card_uid1"] = a, ["card_uid2"] = b, ["stats"] = ComboStats(c, (int)recipe["card_id"])
                });
        }

        /// <summary>The combo card's stats at the player's mastery of it, as the mastery screens show them, with its power
        /// (which auto-combo picks the highest of): its attack plus its health.</summary>
        JObject ComboStats(Call c, int cardId)
        {
            JObject mastered = MasteryStats(cardId, MasteryLevel(c, cardId));
            JObject stats = CardStats(cardId, (int)mastered["level"]);
            stats.Merge(mastered);
            stats["power"] = (int)stats["attack"] + (int)stats["health"];
            return stats;
        }

        /// <summary>The pairs of a hand card and a card on the player's field whose combo the player has learned, as
        /// HandCombos gives them: HandCombos over the hand and the field together, less the pairs within either.</summary>
        JArray FieldCombos(Call c, JObject battle)
        {
            JToken[] field = battle["field"].ToArray();
            return new JArray(HandCombos(c, battle, battle["hand"].Concat(field)).Where(k => field.Any(f => (int)f == (int)k["card_uid1"]) != field.Any(f => (int)f == (int)k["card_uid2"])));
        }

        JObject BattleData(Call c, JObject battle, JObject turns)
        {
            JArray handCombos = HandCombos(c, battle);
            var data = new JObject
            {
                ["battle_id"] = battle["battle_id"], ["host_id"] = UserData(c)["user_id"], ["host_is_attacker"] = true,
                ["attack_commander"] = battle["attack_commander"], ["attack_commander_level"] = battle["attack_commander_level"],
                ["defend_commander"] = battle["defend_commander"], ["defend_commander_level"] = battle["defend_commander_level"],
                ["player_maxhealth"] = battle["player_maxhealth"], ["enemy_maxhealth"] = battle["enemy_maxhealth"],
                ["enemy_name"] = battle["enemy_name"], ["enemy_id"] = battle["enemy_id"],
                ["enemy_size"] = battle["enemy_count"], ["attacker_deck_count"] = battle["deck_count"], ["defender_deck_count"] = battle["enemy_count"],
                ["kv_store"] = new JObject
                {
                    ["extra_battle_id"] = battle["extra_id"], ["battle_type"] = battle["type"], ["challenge_type"] = battle["kv_challenge_type"] ?? 0
                },
                ["card_map"] = battle["card_map"].DeepClone(), ["turn"] = turns,
                // In the battlefield arm of combo play (user data battlefield_combos) the combos are the pairs with a field card.
                ["available_combo_data"] = (int?)UserData(c)["battlefield_combos"] > 0 ? FieldCombos(c, battle) : handCombos,
                ["available_hand_combo_data"] = handCombos.DeepClone(),
                ["auto_play"] = new JArray(battle["hand"].FirstOrDefault() ?? 0, 0)
            };
            if (battle["winner"] != null)
            {
                data["winner"] = battle["winner"];
                if (battle["rewards"].HasValues) data["rewards"] = new JArray(battle["rewards"]);
            }
            return data;
        }

        /// <summary>Ends the battle: the winner gets the rewards of its kind; the stored battle is cleared.</summary>
        void EndBattle(Call c, JObject battle, bool won)
        {
            battle["winner"] = won;
            var reward = new JObject();
            int type = (int)battle["type"];
            if (won && type == MissionBattle) reward = MissionWon(c, (int)battle["extra_id"]);
            else if (won && type == HuntingBattle)
            {
                JObject rival = Rival((int)battle["enemy_id"]);
                reward = new JObject { ["gold"] = rival["gold_reward"], ["points"] = rival["points_reward"], ["rating_change"] = 10, ["xp"] = 1 };
                JObject pvp = (JObject)c.Player["pvp_data"];
                pvp["points"] = (int)pvp["points"] + (int)rival["points_reward"];
                pvp["rating"] = (int)pvp["rating"] + 10;
                pvp["win_count"] = (int)pvp["win_count"] + 1;
                UserData(c)["pvp_wins"] = (int)UserData(c)["pvp_wins"] + 1;
                UserData(c)["pvp_rating"] = pvp["rating"];
            }
            else if (won && type == ChallengeBattle)
            {
                JToken e = _game["events"].First(ev => (int?)ev["challenge_data"]?["id"] == (int)battle["extra_id"]);
                int points = (int?)e["challenge_data"]["battle_reward"]?["win_points"] ?? 1;
                EventProgress(c, (int)e["id"])["points"] = (int)EventProgress(c, (int)e["id"])["points"] + points;
                // The item of the level fought (battle_reward_levels), else the challenge's own reward item.
                JToken tier = e["challenge_data"]["battle_reward_levels"]?.ElementAtOrDefault((int)battle["defend_commander_level"] - 1) ?? e["challenge_data"];
                reward = new JObject { ["gold"] = 10, ["event"] = new JObject { ["event_id"] = e["id"], ["points"] = points } };
                if ((int?)tier["reward_item_id"] > 0)
                    reward["item"] = new JArray(new JObject { ["id"] = tier["reward_item_id"], ["quantity"] = tier["reward_item_amount"] ?? 1 });
                c.Answer["active_events"] = ActiveEvents(c);
            }
            else if (won && type == GuildWarBattle)
            {
                reward = new JObject { ["guild_war_points"] = 10, ["gold"] = 10 };
                if (Guild(c) != null) Guild(c)["war_kills"] = ((int?)Guild(c)["war_kills"] ?? 0) + 1;
                GuildFight(c, "war", (int)reward["guild_war_points"]);
            }
            else if (won && type == SiegeBattle)
            {
                JObject guild = Guild(c);
                guild["siege_points"] = ((int?)guild["siege_points"] ?? 0) + 10;
                reward = new JObject { ["points"] = 10, ["gold"] = 10 };
                GuildFight(c, "siege", (int)reward["points"]);
            }
            if (type == SiegeBattle && Guild(c) != null)
                Guild(c)["siege_attacks"] = ((int?)Guild(c)["siege_attacks"] ?? 0) + 1;
            battle["rewards"] = Grant(c, reward);
            c.Player.Remove("battle");
            if (type == MissionBattle) MissionBlocks(c);
            if (type == HuntingBattle) ArenaBlocks(c);
            if (type == SiegeBattle || type == GuildWarBattle) GuildBlocks(c);
            AchievementBlocks(c);
        }
    }
}
