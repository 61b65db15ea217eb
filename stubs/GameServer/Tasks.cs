// Stand-in for the game's server (not rebuilt): timed tasks kept in user_tasks with start and end
// times (combo research, combo mastery, hero training), and the hero squad.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed partial class StandInServer
    {
        const int Research = 1, Training = 2, Mastery = 3;

        void RegisterCombos()
        {
            _handlers["researchCombo"] = c =>
            {
                JToken combo = Recipe(c.Int("card1"), c.Int("card2"));
                if (combo == null) { c.Fail("These cards make no combo."); return; }
                if (c.Int("slot_index") > (int)UserData(c)["max_research_slots"] || Tasks(c).Any(t => (int)t["task_type"] == Research && (int)t["slot_index"] == c.Int("slot_index")))
                { c.Fail("This research slot is not free."); return; }
                AddTask(c, Research, c.Int("slot_index"), c.Int("card1"), c.Int("card2"), ResearchTime(c.Int("card1"), c.Int("card2")));
                Send(c, "user_tasks", "user_data");
            };
            _handlers["buyResearch"] = c =>
            {
                JToken combo = Recipe(c.Int("card1"), c.Int("card2"));
                if (combo == null) { c.Fail("These cards make no combo."); return; }
                if (!Spend(c, "tokens", FinishNowCost(ResearchTime(c.Int("card1"), c.Int("card2")), "speed_up"))) return;
                AddCombo(c, combo);
            };
            _handlers["completeResearch"] = c =>
            {
                JToken task = EndTask(c, Research, true);
                if (task != null) AddCombo(c, Recipe((int)task["task_id_1"], (int)task["task_id_2"]));
            };
            _handlers["tutorialRushComboResearch"] = c => Rush(c, Research, "");
            _handlers["speedUpResearch"] = c => Rush(c, Research, "speed_up");
            _handlers["triggerResearchAd"] = c => Rush(c, Research, "");
            _handlers["useResearchSpeedUpItem"] = c => UseSpeedUpItem(c, Research, "research_speed_up_time");
            _handlers["useAdLockedResearchSlot"] = c =>
            {
                UserData(c)["max_research_slots"] = (int)UserData(c)["max_research_slots"] + 1;
                c.Answer["rewards"] = new JObject();
                Send(c, "user_tasks", "user_data");
            };

            _handlers["startComboMastery"] = c =>
            {
                int level = MasteryLevel(c, c.Int("combo_id")) + 1, token = 2000000 + c.Int("combo_id");
                JToken data = Static["combo_mastery_levels"][level.ToString()];
                if (data == null) { c.Fail("This combo is fully mastered."); return; }
                if (ItemCount(c, token) < (int)data["shard_cost"]) { c.Fail("Not enough mastery tokens."); return; }
                AddItem(c, token, -(int)data["shard_cost"]);
                float days = (float)data["time"];
                AddTask(c, Mastery, 0, c.Int("combo_id"), 0, (int)(days * 86400));
                Send(c, "user_tasks", "user_items");
            };
            _handlers["doInstantComboMastery"] = c => { RaiseMastery(c, c.Int("combo_id")); Send(c, "user_combo_mastery_stats", "user_combo_mastery", "user_data"); };
            _handlers["updateComboMastery"] = c => { FinishMastery(c); Send(c, "user_tasks", "user_combo_mastery_stats", "user_combo_mastery"); };
            _handlers["speedUpComboMastery"] = c => Rush(c, Mastery, "speed_up");
            _handlers["useComboMasterySpeedUpItem"] = c => UseSpeedUpItem(c, Mastery, "mastery_speed_up_time");

            _handlers["startHeroTraining"] = c =>
            {
                JObject hero = Hero(c, c.Int("hero_id"));
                JToken cost = TrainingCost(hero);
                if (hero == null || cost == null) { c.Fail("This hero cannot train."); return; }
                int item = (int?)cost["cost"]?["item"] ?? 0, number = (int?)cost["cost"]?["num"] ?? 0;
                if (item > 0 && ItemCount(c, item) < number) { c.Fail("Not enough training items."); return; }
                if (item > 0) AddItem(c, item, -number);
                AddTask(c, Training, 0, (int)hero["hero_id"], 0, (int)cost["time_required"]);
                Send(c, "user_tasks", "user_heroes", "user_items");
            };
            _handlers["rushHeroTraining"] = c => Rush(c, Training, "hero_squad_speed_up");
            _handlers["triggerTrainingSpeedupAd"] = c =>
            {
                // A watched ad takes config_data hero_training_ad_speedup_time off the training.
                JToken task = FindTask(c, Training);
                if (task == null) return;
                task["end_time"] = Math.Max(Now, (long)task["end_time"] - ((int?)Static["config_data"]["hero_training_ad_speedup_time"] ?? 0));
                Send(c, "user_tasks", "user_data");
            };
            _handlers["instantHeroTraining"] = c =>
            {
                JObject hero = Hero(c, c.Int("hero_id"));
                JToken cost = TrainingCost(hero);
                if (hero == null || cost == null) { c.Fail("This hero cannot train."); return; }
                if (!Spend(c, "tokens", (int?)cost["instant_hc_cost"] ?? 0)) return;
                hero["training_level"] = (int)hero["training_level"] + 1;
                UnitsChanged(c);
                SquadChanged(c);
            };
            _handlers["completeHeroTraining"] = c =>
            {
                JToken task = EndTask(c, Training, true);
                if (task == null) return;
                JObject hero = Hero(c, (int)task["task_id_1"]);
                hero["training_level"] = (int)hero["training_level"] + 1;
                UnitsChanged(c);
                SquadChanged(c);
                Send(c, "user_tasks");
            };
            _handlers["updateHeroTraining"] = c =>
            {
                foreach (JToken task in Tasks(c).Where(t => (int)t["task_type"] == Training && (long)t["end_time"] <= Now).ToList())
                {
                    JObject hero = Hero(c, (int)task["task_id_1"]);
                    hero["training_level"] = (int)hero["training_level"] + 1;
                    task.Remove();
                }
                SquadChanged(c);
                Send(c, "user_tasks", "user_heroes");
                c.Answer["training_levels"] = Static["training_levels"].DeepClone();
                c.Answer["hero_training_upgrades"] = Static["hero_training_upgrades"].DeepClone();
            };
            _handlers["getHeroSquad"] = c =>
            {
                JObject other = Players[c.Str("target_user_id")] as JObject ?? c.Player;
                c.Answer["user_hero_squad"] = Squad(other);
                c.Answer["max_hero_squad_slots"] = Static["config_data"]["max_hero_squad_slots"];
                c.Answer["user_hero_squad_bonuses"] = SquadBonuses((JArray)c.Answer["user_hero_squad"]);
            };
            _handlers["setHeroSquad"] = c =>
            {
                var chosen = c.Ints("heroes");
                if (chosen.Count > (int)Static["config_data"]["max_hero_squad_slots"]) { c.Fail("The squad is full."); return; }
                foreach (JToken hero in c.Player["user_heroes"]) hero["squad_id"] = chosen.Contains((int)hero["hero_id"]) ? 1 : 0;
                SquadChanged(c);
                Send(c, "user_heroes");
            };
            _handlers["getChallengeHeroSquadBonuses"] = c => c.Answer["challenge_hero_squad_bonuses"] = SquadBonuses(Squad(c.Player));
        }

        static JArray Tasks(Call c) { return (JArray)c.Player["user_tasks"]; }

        JToken Recipe(int card1, int card2)
        {
            return Static["combo_data"].FirstOrDefault(r =>
                ((int)r["cards"]["card1"] == card1 && (int)r["cards"]["card2"] == card2) ||
                ((int)r["cards"]["card1"] == card2 && (int)r["cards"]["card2"] == card1));
        }

        /// <summary>Seconds from research_times for the ingredients' average rarity, rounded up (an hour if absent).</summary>
        int ResearchTime(int card1, int card2)
        {
            int rarity = (int)Math.Ceiling(((int)Card(card1)["rarity"] + (int)Card(card2)["rarity"]) / 2.0);
            return (int?)Static["research_times"][rarity.ToString()] ?? 3600;
        }

        static void AddTask(Call c, int type, int slot, int id1, int id2, int seconds)
        {
            int index = Tasks(c).Select(t => (int)t["task_index"]).DefaultIfEmpty(0).Max() + 1;
            Tasks(c).Add(new JObject
            {
                ["task_type"] = type, ["task_index"] = index, ["slot_index"] = slot, ["task_id_1"] = id1, ["task_id_2"] = id2,
                ["start_time"] = Now, ["end_time"] = Now + seconds
            });
        }

        /// <summary>The task named by task_index (or slot_index), else the first of the type; removed when asked.</summary>
        static JToken FindTask(Call c, int type)
        {
            var ofType = Tasks(c).Where(t => (int)t["task_type"] == type).ToList();
            JToken task = ofType.FirstOrDefault(t => (int)t["task_index"] == c.Int("task_index", -1))
                ?? ofType.FirstOrDefault(t => (int)t["slot_index"] == c.Int("slot_index", -1)) ?? ofType.FirstOrDefault();
            if (task == null) c.Fail("No such task.");
            return task;
        }

        static JToken EndTask(Call c, int type, bool remove)
        {
            JToken task = FindTask(c, type);
            if (task == null) return null;
            if ((long)task["end_time"] > Now) { c.Fail("The task is not finished."); return null; }
            if (remove) task.Remove();
            return task;
        }

        /// <summary>Finishes a task now; the gems are ceil(base * (minutes left)^coefficient) from config_data (none for tutorial and ads).</summary>
        void Rush(Call c, int type, string costKey)
        {
            JToken task = FindTask(c, type);
            if (task == null) return;
            long left = Math.Max(0, (long)task["end_time"] - Now);
            if (costKey != "" && !Spend(c, "tokens", FinishNowCost(left, costKey))) return;
            task["end_time"] = Now;
            Send(c, "user_tasks", "user_data");
        }

        int FinishNowCost(long seconds, string costKey)
        {
            JToken config = Static["config_data"];
            double gems = ((double?)config[costKey + "_base"] ?? 1) * Math.Pow(seconds / 60.0, (double?)config[costKey + "_coefficient"] ?? 1);
            return (int)Math.Ceiling(gems);
        }

        void UseSpeedUpItem(Call c, int type, string timeKey)
        {
            JToken data = Static["item_data"].FirstOrDefault(i => (int)i["id"] == c.Int("item_id"));
            JToken task = FindTask(c, type);
            if (data == null || task == null || ItemCount(c, c.Int("item_id")) < 1) { c.Fail("This item cannot be used."); return; }
            AddItem(c, c.Int("item_id"), -1);
            task["end_time"] = Math.Max(Now, (long)task["end_time"] - ((int?)data[timeKey] ?? 0));
            Send(c, "user_tasks", "user_items");
        }

        void AddCombo(Call c, JToken recipe)
        {
            int cardId = (int)recipe["card_id"];
            // A combo researched again stays learned once (the client keys its combos by recipe).
            if (!c.Player["user_combos"].Any(k => (int)k["card_id"] == cardId))
                ((JArray)c.Player["user_combos"]).Add(new JObject
            {
                ["card_id"] = cardId, ["unit_id"] = cardId, ["level"] = 1, ["mastery_level"] = 0, ["cards"] = recipe["cards"].DeepClone()
            });
            JObject card = Card(cardId);
            c.Answer["new_combo_stats"] = new JObject
            {
                ["unit_id"] = cardId, ["level"] = 1, ["rarity"] = card["rarity"], ["attack"] = card["attack"], ["health"] = card["health"],
                ["skills"] = card["skill"].DeepClone()
            };
            UserData(c)["discovered_combos"] = ((JArray)c.Player["user_combos"]).Count;
            if (!c.Player["user_combo_mastery_stats"].Any(m => (int)m["card_id"] == cardId))
                ((JArray)c.Player["user_combo_mastery_stats"]).Add(new JObject
                {
                    ["card_id"] = cardId, ["unit_id"] = cardId, ["level"] = 1, ["mastery_level"] = 0, ["cards"] = recipe["cards"].DeepClone(),
                    ["max_stats"] = MasteryStats(cardId, 0), ["next_level_stats"] = MasteryStats(cardId, 1)
                });
            Send(c, "user_combos", "user_combo_mastery_stats", "user_tasks", "user_data");
        }

        /// <summary>The squad (as it is now) is sent with its bonuses.</summary>
        void SquadChanged(Call c)
        {
            c.Player["user_hero_squad"] = Squad(c.Player);
            Send(c, "user_hero_squad");
            c.Answer["user_hero_squad_bonuses"] = SquadBonuses((JArray)c.Player["user_hero_squad"]);
        }

        /// <summary>The player's unlocked heroes (those setHeroSquad chose, squad_id 1, if any), within max_hero_squad_slots.</summary>
        JArray Squad(JObject player)
        {
            var heroes = player["user_heroes"].Where(h => (int?)h["unlocked"] == 1).ToList();
            if (heroes.Any(h => (int?)h["squad_id"] == 1)) heroes = heroes.Where(h => (int?)h["squad_id"] == 1).ToList();
            return new JArray(heroes.Take((int)Static["config_data"]["max_hero_squad_slots"]).Select(h => h.DeepClone()));
        }

        /// <summary>The boosts each squad hero has reached by its training level, summed by type and id.</summary>
        JArray SquadBonuses(JArray squad)
        {
            var boosts = squad.SelectMany(h => Static["hero_training_upgrades"].Where(u => (int)u["id"] == (int)h["hero_id"])
                .SelectMany(u => u["upgrade"]).Where(l => (int)l["level"] <= (int)h["training_level"]).Select(l => l["boost"]));
            return new JArray(boosts.GroupBy(b => (string)b["type"] + "/" + (string)b["id"]).Select(g => new JObject
            {
                ["type"] = g.First()["type"], ["id"] = g.First()["id"], ["mult"] = g.Sum(b => (float)b["mult"]), ["y"] = g.Sum(b => (int?)b["y"] ?? 0)
            }));
        }

        static int MasteryLevel(Call c, int cardId)
        {
            return (int?)c.Player["user_combo_mastery"][cardId.ToString()]?["level"] ?? 0;
        }

        void RaiseMastery(Call c, int cardId)
        {
            int level = MasteryLevel(c, cardId) + 1;
            c.Player["user_combo_mastery"][cardId.ToString()] = new JObject { ["level"] = level };
            JToken stats = c.Player["user_combo_mastery_stats"].FirstOrDefault(m => (int)m["card_id"] == cardId);
            if (stats == null) return;
            stats["mastery_level"] = level;
            stats["max_stats"] = MasteryStats(cardId, level);
            stats["next_level_stats"] = MasteryStats(cardId, level + 1);
        }

        /// <summary>The card's top level stats raised by the boost of a mastery level (the part added; none at 0).</summary>
        JObject MasteryStats(int cardId, int masteryLevel)
        {
            JObject card = Card(cardId);
            JToken top = card["upgrade"].LastOrDefault() ?? card;
            float boost = (float?)Static["combo_mastery_levels"][masteryLevel.ToString()]?["boost"] ?? 0f;
            return new JObject
            {
                ["unit_id"] = cardId, ["level"] = top["level"] ?? 1, ["mastery_level"] = masteryLevel, ["rarity"] = card["rarity"],
                ["attack"] = (int)Math.Ceiling((int)top["attack"] * (1 + boost)), ["health"] = (int)Math.Ceiling((int)top["health"] * (1 + boost))
            };
        }

        void FinishMastery(Call c)
        {
            foreach (JToken task in Tasks(c).Where(t => (int)t["task_type"] == Mastery && (long)t["end_time"] <= Now).ToList())
            {
                RaiseMastery(c, (int)task["task_id_1"]);
                task.Remove();
            }
        }

        JToken TrainingCost(JObject hero)
        {
            return hero == null ? null : Static["training_levels"].FirstOrDefault(t => (int)t["id"] == (int)hero["training_level"] + 1);
        }
    }
}
