// Stand-in for the game's server (not rebuilt): the player's cards, decks and heroes, done in the
// plainest way each message's name and arguments say.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed partial class StandInServer
    {
        void RegisterDecks()
        {
            _handlers["getUserUnits"] = c => Send(c, "user_units");
            _handlers["getAutoDeck"] = c => c.Answer["auto_deck"] = new JObject
            {
                ["units"] = new JArray(AutoDeck(c).Select(u => u["unit_index"])),
                ["commander_index"] = ActiveDeck(c)["commander"]["hero_id"],
                ["deck_id"] = UserData(c)["active_deck"]
            };
            _handlers["getDiscoveredCards"] = c => c.Answer["discovered_cards"] = Discovered(c);
            _handlers["setDeckUnits"] = c => EditDeck(c, deck =>
            {
                deck["units"] = new JArray(c.Ints("units").Where(i => Units(c)[i.ToString()] != null).Select(i => Units(c)[i.ToString()].DeepClone()));
                if (Hero(c, c.Int("commander_index")) != null) deck["commander"] = Hero(c, c.Int("commander_index")).DeepClone();
            }, "user_decks");
            // The client shows a new name or leader before it asks, and keeps the deck's cards not yet saved.
            _handlers["setDeckName"] = c => EditDeck(c, deck => deck["name"] = c.Str("name"));
            _handlers["setDeckCommander"] = c => EditDeck(c, deck =>
            {
                if (Hero(c, c.Int("commander_id")) == null) c.Fail("Unknown hero.");
                else deck["commander"] = Hero(c, c.Int("commander_id")).DeepClone();
            });
            // Auto-deck on builds the deck from the player's cards, and the client takes it from the answer.
            _handlers["setAutoDeck"] = c => EditDeck(c, deck =>
            {
                deck["autodeck"] = c.Int("value");
                if (c.Int("value") == 1) deck["units"] = new JArray(AutoDeck(c).Select(u => u.DeepClone()));
            }, c.Int("value") == 1 ? "user_decks" : "user_data");
            _handlers["setActiveDeck"] = c => EditDeck(c, deck => UserData(c)["active_deck"] = deck["deck_id"]);
            _handlers["setDeckType"] = c => EditDeck(c, deck => c.Player["user_deck_types"][c.Str("deck_type")] = deck["deck_id"], "user_deck_types");
            _handlers["enableAdditionalDeck"] = c =>
            {
                JArray decks = (JArray)c.Player["user_decks"];
                JObject deck = (JObject)ActiveDeck(c).DeepClone();
                deck["deck_id"] = decks.Max(d => (int)d["deck_id"]) + 1;
                deck["name"] = "Deck " + deck["deck_id"];
                decks.Add(deck);
                UserData(c)["flags"]["decks_enabled"] = decks.Count;
                Send(c, "user_data", "user_decks");
            };
            _handlers["upgradeUnit"] = c => Upgrade(c, false);
            _handlers["buyUpgradeUnitWithCoins"] = c => Upgrade(c, true);
            _handlers["salvageUnit"] = c => Salvage(c, new[] { c.Int("unit_index") });
            _handlers["salvageUnitList"] = c => Salvage(c, c.Ints("units").ToArray());
            _handlers["startFusion"] = c =>
            {
                // Two copies of the fusion card at the same level fuse into one a level higher.
                var parts = c.Ints("components").Distinct().Select(i => Units(c)[i.ToString()]).ToList();
                if (parts.Count != 2 || parts.Any(u => u == null || (int)u["unit_id"] != c.Int("fusion_id") || (int)u["level"] != (int)parts[0]["level"])
                    || (int)parts[0]["level"] > ((JArray)Card(c.Int("fusion_id"))["upgrade"]).Count) { c.Fail("Cannot fuse these cards."); return; }
                var decks = c.Player["user_decks"].Where(d => d["units"].Any(u => parts.Any(p => (int)p["unit_index"] == (int)u["unit_index"]))).ToList();
                parts.ForEach(u => Units(c).Remove((string)u["unit_index"]));
                JObject fused = AddUnit(c, c.Int("fusion_id"), (int)parts[0]["level"] + 1);
                c.Answer["upgraded_unit_index"] = fused["unit_index"];
                // The fused card takes its parts' place in their deck, which is filled back to its minimum
                // from the library, else with a free common card.
                foreach (JToken deck in decks)
                {
                    var units = (JArray)deck["units"];
                    units.Where(u => Units(c)[(string)u["unit_index"]] == null).ToList().ForEach(u => u.Remove());
                    units.Add(fused.DeepClone());
                    while (units.Count < (int)Static["config_data"]["min_deck_size"])
                    {
                        JToken spare = DeckCards(c).FirstOrDefault(u => units.All(d => (int)d["unit_index"] != (int)u["unit_index"]));
                        units.Add((spare ?? AddUnit(c, (int)Static["card_data"].Values().First(card => (int)card["rarity"] == 1 && (int)card["commander"] == 0 && (int)card["set"] != 9000)["id"], 1)).DeepClone());
                    }
                }
                UnitsChanged(c);
            };
            _handlers["craftMythicCard"] = c =>
            {
                int fragments = Cost("card_upgrade_costs", 5, 0, 1);
                if (ItemCount(c, c.Int("card_id")) < fragments) { c.Fail("Not enough fragments."); return; }
                AddItem(c, c.Int("card_id"), -fragments);
                AddUnit(c, c.Int("card_id"), 1);
                UnitsChanged(c);
            };
            _handlers["buyHero"] = c =>
            {
                JToken offer = Static["hero_store"].FirstOrDefault(h => (int)h["id"] == c.Int("hero_id"));
                if (offer == null || Hero(c, c.Int("hero_id")) != null) { c.Fail("This hero cannot be bought."); return; }
                if (!Spend(c, "tokens", (int)offer["sc_cost"])) return;
                AddHero(c, (int?)offer["card_id"] ?? c.Int("hero_id"));
                Send(c, "user_heroes", "user_data");
            };
            _handlers["tutorialGiveUpgradeCard"] = c =>
            {
                JObject unit = AddUnit(c, (int)Static["config_data"]["tutorial_upgrade_card"], 1);
                c.Answer["new_cards"] = new JArray((int)unit["unit_id"]);
                UnitsChanged(c);
            };
        }

        JObject Card(int cardId) { return Static["card_data"][cardId.ToString()] as JObject; }

        static JObject Units(Call c) { return (JObject)c.Player["user_units"]; }

        /// <summary>The player's cards that a deck can hold (upgrade boosts, card set 9000, cannot).</summary>
        IEnumerable<JToken> DeckCards(Call c) { return Units(c).Values().Where(u => (int)Card((int)u["unit_id"])["set"] != 9000); }

        /// <summary>An auto deck: the player's strongest cards (by rarity, then level), as many as a deck holds.</summary>
        JToken[] AutoDeck(Call c)
        {
            return DeckCards(c).OrderByDescending(u => (int)Card((int)u["unit_id"])["rarity"]).ThenByDescending(u => (int)u["level"])
                .Take((int)Static["config_data"]["max_deck_size"]).ToArray();
        }

        /// <summary>The card ids the player has owned: a card once owned stays discovered.</summary>
        static JArray Discovered(Call c)
        {
            var ids = new JArray((c.Player["discovered_card_ids"] ?? new JArray()).Select(i => (int)i)
                .Union(Units(c).Values().Select(u => (int)u["unit_id"])));
            c.Player["discovered_card_ids"] = ids;
            return (JArray)ids.DeepClone();
        }

        static JObject ActiveDeck(Call c)
        {
            return (JObject)c.Player["user_decks"].First(d => (int)d["deck_id"] == (int)UserData(c)["active_deck"]);
        }

        static JObject Hero(Call c, int heroId)
        {
            return (JObject)c.Player["user_heroes"].FirstOrDefault(h => (int)h["hero_id"] == heroId);
        }

        /// <summary>Adds a card to the inventory (a commander card goes to the heroes) and returns it.</summary>
        JObject AddUnit(Call c, int cardId, int level)
        {
            if (cardId >= 1000 && cardId < 10000) return AddHero(c, cardId);
            int index = (int)c.Player["next_unit_index"];
            c.Player["next_unit_index"] = index + 1;
            var unit = new JObject { ["unit_id"] = cardId, ["level"] = level, ["unit_index"] = index, ["reserved"] = 0 };
            Units(c)[index.ToString()] = unit;
            Discovered(c);
            return unit;
        }

        static JObject AddHero(Call c, int heroId)
        {
            JObject hero = Hero(c, heroId);
            if (hero != null) return hero;
            hero = new JObject
            {
                ["hero_id"] = heroId, ["level"] = 1, ["xp"] = 0, ["next_level_xp"] = 10, ["base_level_xp"] = 0,
                ["unlocked"] = 1, ["training_level"] = 0, ["user_id"] = UserData(c)["user_id"]
            };
            ((JArray)c.Player["user_heroes"]).Add(hero);
            return hero;
        }

        /// <summary>Applies a change to the deck named by deck_id and answers the block it changed (user_data where
        /// the client shows the change itself): user_decks replaces the deck the client is editing, unsaved cards and all.</summary>
        static void EditDeck(Call c, Action<JObject> change, string block = "user_data")
        {
            JObject deck = (JObject)c.Player["user_decks"].FirstOrDefault(d => (int)d["deck_id"] == c.Int("deck_id"));
            if (deck == null) { c.Fail("Unknown deck."); return; }
            change(deck);
            Send(c, block);
        }

        /// <summary>After the inventory changed: decks keep only cards still owned, with their current level.</summary>
        static void UnitsChanged(Call c)
        {
            foreach (JToken deck in c.Player["user_decks"])
            {
                deck["units"] = new JArray(deck["units"].Where(u => Units(c)[(string)u["unit_index"]] != null)
                    .Select(u => Units(c)[(string)u["unit_index"]].DeepClone()));
                deck["commander"] = Hero(c, (int)deck["commander"]["hero_id"])?.DeepClone() ?? deck["commander"];
            }
            Send(c, "user_units", "user_decks", "user_heroes", "user_data", "user_items");
        }

        /// <summary>Costs[i] of a rarity in a cost table is charged for level i to i + 1 (as CardManager reads it).</summary>
        int Cost(string table, int rarity, int fromLevel, int toLevel)
        {
            int cost = 0;
            for (int i = fromLevel; i < toLevel; i++) cost += (int?)Static[table][rarity.ToString()]?[(i == 0 ? 999 : i).ToString()] ?? 0;
            return cost;
        }

        void Upgrade(Call c, bool withCoins)
        {
            JObject unit = Units(c)[c.Str("unit_index")] as JObject;
            if (unit == null) { c.Fail("Unknown card."); return; }
            JObject card = Card((int)unit["unit_id"]);
            int level = (int)unit["level"], target = c.Int("target_level", level + 1), rarity = (int)card["rarity"];
            if (target <= level || target > ((JArray)card["upgrade"]).Count + 1) { c.Fail("The card cannot reach that level."); return; }
            int watts = Cost("card_upgrade_costs", rarity, level, target);
            if (rarity == 5)
            {
                if (ItemCount(c, (int)card["id"]) < watts) { c.Fail("Not enough fragments."); return; }
                if (!Spend(c, "money", Cost("card_upgrade_sc_costs", rarity, level, target))) return;
                AddItem(c, (int)card["id"], -watts);
            }
            else if (withCoins)
            {
                float perWatt = (float?)Static["config_data"]["instant_upgrade_sc_per_watt"] ?? 500f;
                if (!Spend(c, "money", (int)Math.Ceiling(watts * perWatt))) return;
            }
            else if (!Spend(c, "salvage", watts)) return;
            unit["level"] = target;
            UnitsChanged(c);
        }

        void Salvage(Call c, int[] indexes)
        {
            if (indexes.Length == 0 || indexes.Any(i => Units(c)[i.ToString()] == null)) { c.Fail("Unknown card."); return; }
            int salvage = 0;
            Discovered(c);
            foreach (int index in indexes)
            {
                JToken unit = Units(c)[index.ToString()];
                int rarity = (int)Card((int)unit["unit_id"])["rarity"];
                salvage += (int?)Static["card_recycle_values"][rarity.ToString()]?[(string)unit["level"]] ?? 0;
                Units(c).Remove(index.ToString());
            }
            JObject user = UserData(c);
            user["salvage"] = Math.Min((int)user["salvage"] + salvage, (int)user["caps"]["max_salvage"]);
            c.Answer["rewards"] = new JObject { ["sp"] = salvage };
            c.Answer["new_items"] = new JArray();
            UnitsChanged(c);
        }
    }
}
