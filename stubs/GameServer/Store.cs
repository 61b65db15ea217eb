// Stand-in for the game's server (not rebuilt): the store, purchases (receipts are not checked:
// only a receipt naming a known product_id is granted), step boxes (the player's tier in step_boxes), energy
// refills, items and the slot machine.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed partial class StandInServer
    {
        void RegisterStore()
        {
            _handlers["getStoreData"] = c => c.Answer["store_items"] = StoreItems(c);
            _handlers["buyStoreItem"] = c => BuyStoreItem(c, c.Int("item_id"), c.Int("cost_type") == 1, null);
            _handlers["buyBoxDiscount"] = c =>
            {
                JToken item = StoreItem(c.Int("item_id"));
                BuyStoreItem(c, c.Int("item_id"), true, item?["box_discount"]);
            };
            _handlers["buyChallengeReward"] = c => BuyStoreItem(c, c.Int("challenge_reward_id"), false, null);
            _handlers["rechargeEnergy"] = c => Recharge(c, "energy", "max_energy", "energy_recharge_time", "last_energy_update_time", (int?)Static["config_data"]["energy_recharge_cost"] ?? 0);
            _handlers["rechargeStamina"] = c => Recharge(c, "stamina", "max_stamina", "stamina_recharge_time", "last_stam_update_time", (int?)Static["config_data"]["stamina_recharge_cost"] ?? 0);
            _handlers["refillChallengeEnergy"] = c =>
            {
                JToken e = _game["events"].FirstOrDefault(ev => (int?)ev["challenge_data"]?["id"] == c.Int("challenge_id"));
                if (e == null) { c.Fail("Unknown challenge."); return; }
                JToken energy = e["challenge_data"]["energy"];
                if (!Spend(c, "tokens", (int?)energy["recharge_cost"] ?? 0)) return;
                EventProgress(c, (int)e["id"])["energy"] = energy["max_value"];
                c.Answer["active_events"] = ActiveEvents(c);
                Send(c, "user_data");
            };
            _handlers["initSteamPurchase"] = c => { };
            _handlers["verifyPurchase"] = VerifyPurchase;
            _handlers["testBuyPromoPack"] = c => { UserData(c)["promo_iap_purchased"] = 1; Send(c, "user_data"); };
            _handlers["useItem"] = c => UseItem(c, Math.Max(1, c.Int("number", 1)));
            _handlers["useAdLockedItem"] = c => UseItem(c, 1);
            _handlers["confirmUserChoice"] = c =>
            {
                JArray choices = (JArray)c.Player["active_choices"];
                JToken choice = choices.FirstOrDefault(ch => (int)ch["type"] == c.Int("type"));
                JToken option = choice?["options"]?.FirstOrDefault(o => (int)o["id"] == c.Int("choice"));
                if (option == null) { c.Fail("Unknown choice."); return; }
                choice.Remove();
                JToken item = option["item"];
                JArray items = item is JArray list ? list : item == null ? new JArray() : new JArray(item);
                foreach (JToken fragments in option["give_mythic_fragment"] ?? new JArray())
                    items.Add(new JObject { ["id"] = (int)fragments["fragment_id"], ["quantity"] = fragments["quantity"] });
                c.Answer["rewards"] = Grant(c, new JObject { ["item"] = items, ["card"] = option["give_card"] ?? new JArray() });
                Send(c, "active_choices", "user_items", "user_units");
            };
            _handlers["slotMachinePull"] = c =>
            {
                JObject slot = (JObject)c.Player["slot_machine_data"];
                if (!Spend(c, "tokens", (int)slot["cost"])) return;
                slot["pulls"] = (int)slot["pulls"] + 1;
                JArray prizes = (JArray)slot["rewards"];
                JObject prize = (JObject)prizes[_random.Next(prizes.Count)];
                c.Answer["rewards"] = Grant(c, new JObject { ["gold"] = prize["gold"], ["hc"] = prize["hc"], ["sp"] = prize["sp"], ["item"] = prize["item"], ["card"] = prize["card"] });
                Send(c, "slot_machine_data", "user_data", "user_items", "user_units");
            };
            _handlers["recordSlotMachineData"] = c => Send(c, "slot_machine_data");
        }

        JToken StoreItem(int id) { return _game["store_items"].FirstOrDefault(i => (int)i["id"] == id); }

        /// <summary>For tests: changes the store items (game.json "store_items") sent from now on.</summary>
        public void EditStore(Action<JArray> edit)
        {
            lock (_lock) edit((JArray)_game["store_items"]);
        }

        /// <summary>The store as this player sees it: a step box at the player's tier, priced by that tier.</summary>
        JArray StoreItems(Call c)
        {
            var items = (JArray)_game["store_items"].DeepClone();
            foreach (JToken item in items.Where(i => i["step_box_id"] != null))
            {
                item["current_tier"] = StepTier(c, item);
                item["hc_cost"] = item["tier"][StepTier(c, item) - 1]["hc_cost"];
            }
            return items;
        }

        static int StepTier(Call c, JToken item) { return (int?)c.Player["step_boxes"]?[(string)item["step_box_id"]] ?? 1; }

        /// <summary>Spends the item's cost (an item cost, else gems for a premium buy, else gold) and adds what it holds.</summary>
        void BuyStoreItem(Call c, int id, bool premium, JToken discount)
        {
            JToken item = StoreItem(id);
            if (item == null) { c.Fail("Unknown store item."); return; }
            if (!string.IsNullOrEmpty((string)item["product_id"])) { c.Fail("This item is sold by the platform's store."); return; }
            JToken price = discount ?? (item["step_box_id"] != null ? item["tier"][StepTier(c, item) - 1] : item);
            int costItem = (int?)price["cost"]?["item"] ?? 0;
            if (costItem > 0)
            {
                if (ItemCount(c, costItem) < (int)price["cost"]["num"]) { c.Fail("Not enough " + costItem + "."); return; }
                AddItem(c, costItem, -(int)price["cost"]["num"]);
            }
            else if (premium || (int?)price["sc_cost"] == null) { if (!Spend(c, "tokens", (int?)price["hc_cost"] ?? 0)) return; }
            else if (!Spend(c, "money", (int)price["sc_cost"])) return;
            if (item["step_box_id"] != null)
            {
                // A step box gives its tier's contents and moves on to the next tier (the last tier repeats).
                JToken contents = price["contents"];
                (c.Player["step_boxes"] ??= new JObject())[(string)item["step_box_id"]] = Math.Min(StepTier(c, item) + 1, (int)item["max_tier"]);
                c.Answer["store_items"] = StoreItems(c);
                item = new JObject { ["cards"] = new JObject { ["card"] = contents["cards"] }, ["item"] = contents["item"] };
            }
            GiveStoreItem(c, item);
        }

        void GiveStoreItem(Call c, JToken item)
        {
            var cards = new JArray();
            if (item["cards"]?["card"] is JArray pack) cards = pack;
            else if (item["card"] is JArray pool && pool.Count > 0) cards = new JArray(pool[_random.Next(pool.Count)]);
            int before = (int)c.Player["next_unit_index"];
            Grant(c, new JObject
            {
                ["hc"] = item["hc"], ["gold"] = item["gold"], ["sp"] = item["salvage"], ["item"] = item["item"],
                ["card"] = new JArray(cards.Select(card => new JObject { ["id"] = card["id"], ["level"] = card["level"] ?? 1, ["num"] = card["number"] ?? card["count"] ?? card["quantity"] ?? 1 }))
            });
            foreach (JToken given in item["item"] ?? new JArray())
            {
                // A timed item (item_data "duration", e.g. the VIP pass) lasts that long from now.
                JToken owned = c.Player["user_items"].FirstOrDefault(u => (int)u["id"] == (int)given["id"]);
                if (owned?["duration"] != null) owned["decay_time"] = Now + (long)owned["duration"];
            }
            if (item["hero_xp"] is JObject heroXP)
            {
                JObject hero = AddHero(c, (int)heroXP["id"]);
                hero["xp"] = (int)hero["xp"] + (int)heroXP["xp"];
                c.Answer["hero_xp"] = new JArray(new JObject { ["hero_id"] = heroXP["id"], ["xp"] = heroXP["xp"] });
            }
            c.Answer["new_hc"] = item["hc"] ?? 0;
            c.Answer["new_sc"] = item["gold"] ?? 0;
            c.Answer["new_salvage"] = item["salvage"] ?? 0;
            c.Answer["new_items"] = new JArray((item["item"] ?? new JArray()).Select(i => new JObject { ["id"] = i["id"], ["quantity"] = i["quantity"] }));
            c.Answer["new_units"] = new JArray(Units(c).Properties().Where(p => (int)p.Value["unit_index"] >= before).Select(p => p.Value.DeepClone()));
            if (item["banner_prefab"] != null) c.Answer["banner_prefab"] = item["banner_prefab"].DeepClone();
            Send(c, "user_data", "user_units", "user_items", "user_heroes");
        }

        /// <summary>Fills energy or stamina up for the recharge cost per missing point, as the client prices it.</summary>
        void Recharge(Call c, string currency, string max, string every, string last, int gemsPerPoint)
        {
            JObject user = UserData(c);
            Regen(user, currency, max, every, last);
            if (!Spend(c, "tokens", gemsPerPoint * Math.Max(0, (int)user[max] - (int)user[currency]))) return;
            user[currency] = user[max];
            user[last] = Now;
            Send(c, "user_data");
        }

        /// <summary>The receipt is not checked: a receipt naming the product_id of a store item grants that item.</summary>
        void VerifyPurchase(Call c)
        {
            string receipt = c.Str("receipt_data");
            JToken item = _game["store_items"].FirstOrDefault(i => !string.IsNullOrEmpty((string)i["product_id"]) && receipt.Contains((string)i["product_id"]));
            if (item == null) { c.Fail("The purchase could not be verified."); return; }
            c.Answer["product_id"] = item["product_id"];
            c.Answer["quantity"] = 1;
            c.Answer["currency_type"] = "USD";
            c.Answer["expected_gross"] = item["display_price"] ?? "";
            GiveStoreItem(c, item);
        }

        void UseItem(Call c, int number)
        {
            int id = c.Int("item_id");
            JToken data = Static["item_data"].FirstOrDefault(i => (int)i["id"] == id);
            if (data == null || ItemCount(c, id) < number) { c.Fail("You do not have this item."); return; }
            if ((int?)data["usable"] == 0) { c.Fail("This item cannot be used."); return; }
            AddItem(c, id, -number);
            var reward = new JObject { ["card"] = new JArray() };
            JObject user = UserData(c);
            user["stamina"] = (int)user["stamina"] + number * ((int?)data["stamina_refill"] ?? 0);
            foreach (JToken give in data["give_card"] ?? new JArray())
                for (int i = 0; i < number; i++) ((JArray)reward["card"]).Add(new JObject { ["id"] = RandomCard((int)give["rarity"]) });
            // An item of choices (item_data "choice") offers each option: a card drawn at each give_card rarity and the
            // mythic fragments of its give_mythic_fragment; confirmUserChoice gives the one picked.
            for (int i = 0; i < number && data["choice"] is JArray choice; i++)
                ((JArray)c.Player["active_choices"]).Add(new JObject
                {
                    ["user_id"] = user["user_id"], ["type"] = id, ["options"] = new JArray(choice.Select((o, at) => new JObject
                    {
                        ["id"] = at + 1, ["give_mythic_fragment"] = o["give_mythic_fragment"]?.DeepClone() ?? new JArray(),
                        ["give_card"] = new JArray((o["give_card"] ?? new JArray()).Select(g => new JObject { ["id"] = RandomCard((int)g["rarity"]) }))
                    }))
                });
            c.Answer["rewards"] = Grant(c, reward);
            Send(c, "user_data", "user_items", "user_units", "active_choices");
        }

        /// <summary>A card of the rarity, drawn from the cards that are not leaders.</summary>
        int RandomCard(int rarity)
        {
            var pool = ((JObject)Static["card_data"]).Properties().Where(p => (int)p.Value["rarity"] == rarity && (int)p.Value["commander"] == 0).ToList();
            return (int)pool[_random.Next(pool.Count)].Value["id"];
        }
    }
}
