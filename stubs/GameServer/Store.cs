// Stand-in for the game's server (not rebuilt): the store, purchases (receipts are not checked:
// only a receipt naming a known product_id is granted), energy refills, items and the slot machine.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed partial class StandInServer
    {
        void RegisterStore()
        {
            _handlers["getStoreData"] = c => c.Answer["store_items"] = _game["store_items"].DeepClone();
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
                c.Answer["rewards"] = Grant(c, new JObject { ["item"] = item is JArray ? item : item == null ? new JArray() : new JArray(item) });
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

        /// <summary>Spends the item's cost (an item cost, else gems for a premium buy, else gold) and adds what it holds.</summary>
        void BuyStoreItem(Call c, int id, bool premium, JToken discount)
        {
            JToken item = StoreItem(id);
            if (item == null) { c.Fail("Unknown store item."); return; }
            if (!string.IsNullOrEmpty((string)item["product_id"])) { c.Fail("This item is sold by the platform's store."); return; }
            JToken price = discount ?? item;
            int costItem = (int?)price["cost"]?["item"] ?? 0;
            if (costItem > 0)
            {
                if (ItemCount(c, costItem) < (int)price["cost"]["num"]) { c.Fail("Not enough " + costItem + "."); return; }
                AddItem(c, costItem, -(int)price["cost"]["num"]);
            }
            else if (premium || (int?)price["sc_cost"] == null) { if (!Spend(c, "tokens", (int?)price["hc_cost"] ?? 0)) return; }
            else if (!Spend(c, "money", (int)price["sc_cost"])) return;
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
                ["card"] = new JArray(cards.Select(card => new JObject { ["id"] = card["id"], ["level"] = card["level"] ?? 1, ["num"] = card["number"] ?? card["count"] ?? 1 }))
            });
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
            AddItem(c, id, -number);
            var reward = new JObject { ["card"] = new JArray() };
            JObject user = UserData(c);
            user["stamina"] = (int)user["stamina"] + number * ((int?)data["stamina_refill"] ?? 0);
            foreach (JToken give in data["give_card"] ?? new JArray())
            {
                var pool = ((JObject)Static["card_data"]).Properties().Where(p => (int)p.Value["rarity"] == (int)give["rarity"] && (int)p.Value["commander"] == 0).ToList();
                for (int i = 0; i < number && pool.Count > 0; i++)
                    ((JArray)reward["card"]).Add(new JObject { ["id"] = pool[_random.Next(pool.Count)].Value["id"] });
            }
            c.Answer["rewards"] = Grant(c, reward);
            Send(c, "user_data", "user_items", "user_units");
        }
    }
}
