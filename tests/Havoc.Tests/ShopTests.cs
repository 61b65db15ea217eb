/*
 * Drives the shop's popups and the store manager on the shared game fixture. Each purchase is
 * checked twice: once in the client's managers and once in the server's stored player JSON, read
 * through game.Stored and game.StoredItem. Most tests follow the same path. OpenShop opens the
 * shop, View finds an item's view by store id, BuyClicked opens the item's popup, and game.Shown
 * returns that popup so its buy handler can run. Each test then waits for the RewardPopup before
 * comparing balances. Every test ends with game.Home so the next one starts from Home.
 */
using System.Linq;
using DorvaDex;
using DorvaDex.Data;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Havoc.Tests
{
    /// <summary>
    /// Tests in the "Game" collection share one GameFixture and run one at a time. That matters
    /// because every test changes the same player and the same scenes.
    /// </summary>
    [Collection("Game")]
    public class ShopTests
    {
        /// <summary>
        /// The shared fixture. It runs the game and holds the server's copy of the player, which
        /// Stored, Edit and StoredItem read or change.
        /// </summary>
        private readonly GameFixture game;

        public ShopTests(GameFixture game)
        {
            this.game = game;
        }

        /// <summary>
        /// Reads one integer field of the stored user_data object, such as "tokens" or "money". The
        /// cast throws when the field is missing, which fails the test.
        /// </summary>
        private int StoredUser(string key) { return (int)game.Stored["user_data"][key]; }

        /// <summary>
        /// Returns the xp of the user_heroes row with this hero_id, or 0 when the player has no
        /// such row yet. Because of that, an "xp + 5" assertion holds for a first purchase as well
        /// as a repeat one.
        /// </summary>
        private int StoredHeroXP(int heroId) { return (int?)game.Stored["user_heroes"].FirstOrDefault(h => (int)h["hero_id"] == heroId)?["xp"] ?? 0; }

        /// <summary>Tops the player's gems up on the server, when short, and lets the game read them again.</summary>
        private void GemsAtLeast(int gems)
        {
            // Only ever raises the balance. For example, with 25 gems and a request for 40, the
            // stored tokens become exactly 40; with 60 gems nothing changes.
            if (Managers.Player.HardCurrency >= gems) return;
            // The server copy is edited first, then UpdateGame makes the client read it again. The
            // wait below passes only once the client's HardCurrency equals the new value.
            game.Edit(p => p["user_data"]["tokens"] = gems);
            Managers.Initialization.UpdateGame();
            Assert.True(game.Run(() => Managers.Player.HardCurrency == gems));
        }

        /// <summary>Opens the shop screen on its featured tab, as the player does from Home.</summary>
        private ShopPopup OpenShop()
        {
            // Run repeats the check until NavigateTo succeeds or its limit of 20 runs out; running
            // out fails the assertion.
            Assert.True(game.Run(() => Managers.Screen.NavigateTo(TScreen.Shop), 20));
            ShopPopup shop = null;
            // The shop counts as ready only when the scene controller exists, its popup is active
            // in the hierarchy and CanClose is true. The assignment inside the lambda hands the
            // found popup out of the wait.
            Assert.True(game.Run(() => (shop = Object.FindObjectOfType<ShopSceneController>()?.ShopPopup) != null && shop.gameObject.activeInHierarchy && shop.CanClose, 20));
            // Setting SelectedIndex alone does not fill the tab. OnTabChange is called so that
            // ItemsContainer holds the featured tab's item views.
            shop.Tabs.SelectedIndex = 0;
            shop.OnTabChange();
            return shop;
        }

        private static ShopItemView View(ShopPopup shop, int itemId)
        {
            // Searches inactive children too. First throws when no view has this ItemID, failing
            // the calling test.
            return shop.ItemsContainer.GetComponentsInChildren<ShopItemView>(true).First(v => v.Model.ItemID == itemId);
        }

        [Fact]
        public void A_pack_bought_with_gems_shows_its_card_and_the_server_keeps_it()
        {
            ShopPopup shop = OpenShop();
            // Balances are taken after the shop is open, so only this purchase can change them.
            // Item 2 must cost 50 gems and add one unit on the server and one card in the client's
            // inventory.
            int gems = Managers.Player.HardCurrency, units = game.Stored["user_units"].Count(), held = Managers.Deck.GetCardsInInventory().Count;
            View(shop, 2).BuyClicked();
            game.Shown<CardpoolPopup>().OnBuyItem();
            game.Shown<RewardPopup>();
            Assert.Equal(gems - 50, Managers.Player.HardCurrency);
            Assert.Equal(gems - 50, StoredUser("tokens"));
            Assert.Equal(units + 1, game.Stored["user_units"].Count());
            // The inventory count is awaited rather than read at once, so a card list updated a
            // few frames later still passes.
            Assert.True(game.Run(() => Managers.Deck.GetCardsInInventory().Count == held + 1));
            game.Home();
        }

        [Fact]
        public void A_bundle_bought_with_coins_gives_its_items()
        {
            ShopPopup shop = OpenShop();
            // Item 5 must take 300 coins and give three of item 1, both in the client and in the
            // stored items.
            int gold = Managers.Player.SoftCurrency, manuals = Managers.Items.GetNumItem(1);
            View(shop, 5).BuyClicked();
            game.Shown<SaleBundleListPopup>().OnBuyItem();
            game.Shown<RewardPopup>();
            Assert.Equal(gold - 300, Managers.Player.SoftCurrency);
            Assert.Equal(manuals + 3, Managers.Items.GetNumItem(1));
            Assert.Equal(manuals + 3, game.StoredItem(1));
            game.Home();
        }

        [Fact]
        public void Each_kind_of_store_item_opens_its_own_popup()
        {
            ShopPopup shop = OpenShop();
            View(shop, 3).BuyClicked();
            game.Shown<SaleItemPopup>();
            // Buying item 3 must open only SaleItemPopup; neither the card-pool popup nor the
            // bundle popup may exist.
            Assert.Null(Object.FindObjectOfType<CardpoolPopup>());
            Assert.Null(Object.FindObjectOfType<SaleBundleListPopup>());
            game.Home();
        }

        [Fact]
        public void Short_of_coins_the_store_says_so_and_sends_nothing()
        {
            int gold = StoredUser("money");
            // The item is built from JSON with an sc_cost one coin above the player's balance, so
            // the store must refuse it. The callback is checked at once, with no wait: it must
            // have run already, with a null answer.
            var item = new ServiceStoreItemData(new JSONObject("{\"id\":1,\"item_type\":1,\"sc_cost\":" + (Managers.Player.SoftCurrency + 1) + "}", false));
            PurchasableItemResponse answer = null;
            bool called = false;
            Managers.Store.BuyItem(item, "test", r => { called = true; answer = r; });
            Assert.True(called);
            Assert.Null(answer);
            Assert.Contains("coins", game.Shown<MessagePopup>().Message.text);
            // The game runs a little longer before the stored money is compared, so a request sent
            // after the message would still show up as a changed balance.
            game.Frames(1);
            Assert.Equal(gold, StoredUser("money"));
            game.Home();
        }

        [Fact]
        public void Refilling_energy_costs_gems_per_missing_point_and_fills_it()
        {
            bool fought = false;
            // Mission 3 is auto-battled to spend energy, and the assertion after it makes sure
            // there is something left to refill.
            Managers.Mission.AutoBattle(3, r => fought = true);
            Assert.True(game.Run(() => fought));
            Assert.True(Managers.Player.Energy < Managers.Player.MaxEnergy);
            int gems = Managers.Player.HardCurrency;
            // The cost is fixed before the popup opens: the refill cost times the missing points.
            // For example, a cost of 2 with 24 of 30 energy gives 2 × 6 = 12 gems.
            int cost = Managers.Player.EnergyRefillCost * (Managers.Player.MaxEnergy - Managers.Player.Energy);
            RechargePopup popup = Managers.Popup.Load<RechargePopup>().Init(false);
            popup.Show();
            game.Shown<RechargePopup>().OnRechargeClick();
            Assert.True(game.Run(() => Managers.Player.Energy == Managers.Player.MaxEnergy));
            Assert.Equal(gems - cost, Managers.Player.HardCurrency);
            Assert.Equal(gems - cost, StoredUser("tokens"));
            // Besides the gems, the server's energy must equal its max_energy after the refill.
            Assert.Equal(StoredUser("max_energy"), StoredUser("energy"));
            game.Home();
        }

        [Fact]
        public void A_real_money_purchase_ends_unpaid_with_the_games_message()
        {
            ShopPopup shop = OpenShop();
            // No paid purchase is set up here, so buying item 3 must end with a "canceled"
            // message, no reward popup and unchanged stored tokens.
            int gems = StoredUser("tokens");
            View(shop, 3).BuyClicked();
            game.Shown<SaleItemPopup>().OnBuyItem();
            Assert.Contains("canceled", game.Shown<MessagePopup>().Message.text);
            game.Frames(1);
            Assert.Null(Object.FindObjectOfType<RewardPopup>());
            Assert.Equal(gems, StoredUser("tokens"));
            game.Home();
        }

        [Fact]
        public void A_paid_purchase_is_verified_by_the_server_and_rewarded()
        {
            ServiceStoreItemData pouch = Managers.Store.GetStoreItemByID(3);
            int gems = StoredUser("tokens");
            // The test billing flag is set just before BuyItem. The answer is then awaited, and
            // its Result must be true, the server must credit 100 tokens, and the client's gems
            // must catch up.
            GoogleIAB.TestPayNextPurchase = true;
            PurchasableItemResponse answer = null;
            Managers.Store.BuyItem(pouch, "test", r => answer = r);
            Assert.True(game.Run(() => answer != null));
            Assert.True(answer.Response.Result);
            Assert.Equal(gems + 100, StoredUser("tokens"));
            Assert.True(game.Run(() => Managers.Player.HardCurrency == gems + 100));
            game.Shown<RewardPopup>();
            game.Home();
        }

        [Fact]
        public void A_step_box_shows_its_tiers_and_each_buy_moves_to_the_next_tier()
        {
            // Item 7 is a step box whose first tier costs 10 gems. After one buy the tier must be
            // 2, the price 20, the stored step_boxes entry "1" equal to 2, and one more of item 1
            // given.
            GemsAtLeast(10);
            ShopPopup shop = OpenShop();
            int gems = Managers.Player.HardCurrency, manuals = game.StoredItem(1);
            View(shop, 7).BuyClicked();
            // The popup's handlers are reached by SendMessage with their method names.
            game.Shown<StepBoxPopup>().SendMessage("OnClickInfoButton");
            game.Shown<StepBoxTiersPopup>().Hide();
            Assert.Equal(3, Object.FindObjectsOfType<StepBoxTierView>().Length);
            game.Shown<StepBoxPopup>().SendMessage("OnClickBuyButton");
            Assert.True(game.Run(() => Managers.Store.GetStoreItemByID(7).CurrentStepBoxTier == 2));
            game.Shown<RewardPopup>();
            Assert.Equal(20, Managers.Store.GetStoreItemByID(7).PremiumCost);
            Assert.Equal(gems - 10, Managers.Player.HardCurrency);
            Assert.Equal(2, (int)game.Stored["step_boxes"]["1"]);
            Assert.Equal(manuals + 1, game.StoredItem(1));
            game.Home();
        }

        [Fact]
        public void A_hero_on_sale_shows_the_leader_and_buying_brings_him_in()
        {
            GemsAtLeast(40);
            ShopPopup shop = OpenShop();
            // Hero 1003's xp is read before the buy, as 0 when he is not owned. Item 8 must show
            // the "Overseer" title, cost 40 gems, add 5 xp and unlock commander 1003.
            int gems = Managers.Player.HardCurrency, xp = StoredHeroXP(1003);
            View(shop, 8).BuyClicked();
            LeaderSalePopup sale = game.Shown<LeaderSalePopup>();
            Assert.Equal("Overseer", sale.TitleText.text);
            sale.OnBuy();
            game.Shown<RewardPopup>();
            Assert.Equal(gems - 40, Managers.Player.HardCurrency);
            Assert.Equal(xp + 5, StoredHeroXP(1003));
            Assert.True(game.Run(() => Managers.Deck.GetUnlockedCommanders().Exists(c => c.CardID == 1003)));
            game.Home();
        }

        [Fact]
        public void A_store_item_opened_from_a_link_shows_over_Home_and_buys_from_there()
        {
            GemsAtLeast(40);
            int gems = Managers.Player.HardCurrency, xp = StoredHeroXP(1003);
            // The broadcast carries store item 8 and a source string. It must open the hero sale
            // popup while the current screen stays Home, and after the buy that popup must no
            // longer be Visible.
            Messenger<int, string>.Broadcast("DISPLAY_STORE_ITEM", 8, "store_thumbnail");
            LeaderSalePopup sale = game.Shown<LeaderSalePopup>();
            Assert.Equal(TScreen.Home, Managers.Screen.CurrentScreen);
            sale.OnBuy();
            game.Shown<RewardPopup>();
            Assert.NotEqual(Popup.TState.Visible, sale.State);
            Assert.Equal(gems - 40, Managers.Player.HardCurrency);
            Assert.Equal(xp + 5, StoredHeroXP(1003));
            game.Home();
        }

        [Fact]
        public void A_lapsed_VIP_pass_is_offered_at_Home_and_a_paid_renewal_is_verified()
        {
            // A pass that was held but is no longer active makes Home offer VIPPassPopup when it
            // is entered through NavigateTo with the third argument true. The popup is awaited
            // with a limit of 30.
            Managers.Items.HadVIPPass = true;
            Assert.True(game.Run(() => Managers.Screen.NavigateTo(TScreen.Home, null, true), 20));
            VIPPassPopup vip = game.Shown<VIPPassPopup>(30);
            GoogleIAB.TestPayNextPurchase = true;
            vip.OnBuyItem();
            Assert.True(game.Run(() => Managers.Items.HasVIPPass));
            game.Shown<RewardPopup>();
            // After the paid renewal, stored item 212's decay_time must lie after the current
            // GameTime seconds.
            Assert.True((long)game.Stored["user_items"].First(i => (int)i["id"] == 212)["decay_time"] > DorvaDex.AbstractManagers.GameTime.seconds);
            Assert.False(Managers.Items.HadVIPPass && !Managers.Items.HasVIPPass);
            // Cleanup removes item 212 from the stored player, reloads the game and resets
            // HadVIPPass, so later tests neither hold a pass nor get the offer.
            game.Edit(p => p["user_items"].First(i => (int)i["id"] == 212).Remove());
            Managers.Initialization.UpdateGame();
            Assert.True(game.Run(() => !Managers.Items.HasVIPPass));
            Managers.Items.HadVIPPass = false;
            game.Home();
        }

        [Fact]
        public void A_paid_purchase_left_unconsumed_is_verified_when_Home_checks()
        {
            int gems = StoredUser("tokens");
            // The test billing is given an unconsumed purchase of this product. A matching store
            // entry 20 is added on the server, then Refresh is called, and the wait for a "$0.99"
            // price shows the entry is loaded with a billing price.
            GoogleIAB.TestOwnUnconsumedPurchase("com.havoc.gems500");
            game.Server.EditStore(s => s.Add(new JObject { ["id"] = 20, ["item_type"] = 3, ["name"] = "Gem Sack", ["product_id"] = "com.havoc.gems500", ["hc"] = 500 }));
            Managers.Store.Refresh();
            Assert.True(game.Run(() => Managers.Store.GetStoreItemByID(20)?.PurchasePrice == "$0.99"));
            // Home's event popup check must grant the pending 500 gems once the news popup is
            // hidden.
            Object.FindObjectOfType<HomeSceneController>().ShowEventPopup();
            game.Shown<EventNewsPopup>().Hide();
            Assert.True(game.Run(() => Managers.Player.HardCurrency == gems + 500));
            Assert.Equal(gems + 500, StoredUser("tokens"));
            // Entry 20 is removed and the store refreshed, so no later test sees it.
            game.Server.EditStore(s => s.Remove(s.First(i => (int)i["id"] == 20)));
            Managers.Store.Refresh();
            game.Home();
        }
    }
}
