using System.Linq;
using DorvaDex;
using DorvaDex.Data;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Havoc.Tests
{
    [Collection("Game")]
    public class ShopTests
    {
        private readonly GameFixture game;

        public ShopTests(GameFixture game)
        {
            this.game = game;
        }

        private JObject Stored { get { return game.Server.GetPlayer(Managers.Authentication.UserID); } }

        private int StoredUser(string key) { return (int)Stored["user_data"][key]; }

        private int StoredItem(int id) { return (int?)Stored["user_items"].FirstOrDefault(i => (int)i["id"] == id)?["number"] ?? 0; }

        /// <summary>Opens the shop screen on its featured tab, as the player does from Home.</summary>
        private ShopPopup OpenShop()
        {
            Assert.True(game.Run(() => Managers.Screen.NavigateTo(TScreen.Shop), 20));
            ShopPopup shop = null;
            Assert.True(game.Run(() => (shop = Object.FindObjectOfType<ShopSceneController>()?.ShopPopup) != null && shop.gameObject.activeInHierarchy && shop.CanClose, 20));
            shop.Tabs.SelectedIndex = 0;
            shop.OnTabChange();
            return shop;
        }

        private static ShopItemView View(ShopPopup shop, int itemId)
        {
            return shop.ItemsContainer.GetComponentsInChildren<ShopItemView>(true).First(v => v.Model.ItemID == itemId);
        }

        private void BackHome()
        {
            Assert.True(game.Run(() => Managers.Screen.CurrentScreen == TScreen.Home || Managers.Screen.NavigateTo(TScreen.Home), 20));
            Assert.True(game.Run(() => SceneManager.GetActiveScene().name == "HomeScreen" && Object.FindObjectOfType<HomeSceneController>() != null, 20));
            game.Frames(1);
        }

        [Fact]
        public void A_pack_bought_with_gems_shows_its_card_and_the_server_keeps_it()
        {
            ShopPopup shop = OpenShop();
            int gems = Managers.Player.HardCurrency, units = Stored["user_units"].Count(), held = Managers.Deck.GetCardsInInventory().Count;
            View(shop, 2).BuyClicked();
            CardpoolPopup pool = null;
            Assert.True(game.Run(() => (pool = Object.FindObjectOfType<CardpoolPopup>()) != null));
            pool.OnBuyItem();
            RewardPopup reward = null;
            Assert.True(game.Run(() => (reward = Object.FindObjectOfType<RewardPopup>()) != null));
            Assert.Equal(gems - 50, Managers.Player.HardCurrency);
            Assert.Equal(gems - 50, StoredUser("tokens"));
            Assert.Equal(units + 1, Stored["user_units"].Count());
            Assert.True(game.Run(() => Managers.Deck.GetCardsInInventory().Count == held + 1));
            BackHome();
        }

        [Fact]
        public void A_bundle_bought_with_coins_gives_its_items()
        {
            ShopPopup shop = OpenShop();
            int gold = Managers.Player.SoftCurrency, manuals = Managers.Items.GetNumItem(1);
            View(shop, 5).BuyClicked();
            SaleBundleListPopup bundle = null;
            Assert.True(game.Run(() => (bundle = Object.FindObjectOfType<SaleBundleListPopup>()) != null));
            bundle.OnBuyItem();
            Assert.True(game.Run(() => Object.FindObjectOfType<RewardPopup>() != null));
            Assert.Equal(gold - 300, Managers.Player.SoftCurrency);
            Assert.Equal(manuals + 3, Managers.Items.GetNumItem(1));
            Assert.Equal(manuals + 3, StoredItem(1));
            BackHome();
        }

        [Fact]
        public void Each_kind_of_store_item_opens_its_own_popup()
        {
            ShopPopup shop = OpenShop();
            View(shop, 3).BuyClicked();
            Assert.True(game.Run(() => Object.FindObjectOfType<SaleItemPopup>() != null));
            Assert.Null(Object.FindObjectOfType<CardpoolPopup>());
            Assert.Null(Object.FindObjectOfType<SaleBundleListPopup>());
            BackHome();
        }

        [Fact]
        public void Short_of_coins_the_store_says_so_and_sends_nothing()
        {
            int gold = StoredUser("money");
            var item = new ServiceStoreItemData(new JSONObject("{\"id\":1,\"item_type\":1,\"sc_cost\":" + (Managers.Player.SoftCurrency + 1) + "}", false));
            PurchasableItemResponse answer = null;
            bool called = false;
            Managers.Store.BuyItem(item, "test", r => { called = true; answer = r; });
            Assert.True(called);
            Assert.Null(answer);
            MessagePopup message = null;
            Assert.True(game.Run(() => (message = Object.FindObjectOfType<MessagePopup>()) != null));
            Assert.Contains("coins", message.Message.text);
            game.Frames(1);
            Assert.Equal(gold, StoredUser("money"));
            BackHome();
        }

        [Fact]
        public void Refilling_energy_costs_gems_per_missing_point_and_fills_it()
        {
            bool fought = false;
            Managers.Mission.AutoBattle(3, r => fought = true);
            Assert.True(game.Run(() => fought));
            Assert.True(Managers.Player.Energy < Managers.Player.MaxEnergy);
            int gems = Managers.Player.HardCurrency;
            int cost = Managers.Player.EnergyRefillCost * (Managers.Player.MaxEnergy - Managers.Player.Energy);
            RechargePopup popup = Managers.Popup.Load<RechargePopup>().Init(false);
            popup.Show();
            Assert.True(game.Run(() => popup.State == Popup.TState.Visible));
            popup.OnRechargeClick();
            Assert.True(game.Run(() => Managers.Player.Energy == Managers.Player.MaxEnergy));
            Assert.Equal(gems - cost, Managers.Player.HardCurrency);
            Assert.Equal(gems - cost, StoredUser("tokens"));
            Assert.Equal(StoredUser("max_energy"), StoredUser("energy"));
            BackHome();
        }

        [Fact]
        public void A_real_money_purchase_ends_unpaid_with_the_games_message()
        {
            ShopPopup shop = OpenShop();
            int gems = StoredUser("tokens");
            View(shop, 3).BuyClicked();
            SaleItemPopup sale = null;
            Assert.True(game.Run(() => (sale = Object.FindObjectOfType<SaleItemPopup>()) != null && sale.State == Popup.TState.Visible));
            sale.OnBuyItem();
            MessagePopup message = null;
            Assert.True(game.Run(() => (message = Object.FindObjectOfType<MessagePopup>()) != null));
            Assert.Contains("canceled", message.Message.text);
            game.Frames(1);
            Assert.Null(Object.FindObjectOfType<RewardPopup>());
            Assert.Equal(gems, StoredUser("tokens"));
            BackHome();
        }

        [Fact]
        public void A_paid_purchase_is_verified_by_the_server_and_rewarded()
        {
            ServiceStoreItemData pouch = Managers.Store.GetStoreItemByID(3);
            int gems = StoredUser("tokens");
            GoogleIAB.TestPayNextPurchase = true;
            PurchasableItemResponse answer = null;
            Managers.Store.BuyItem(pouch, "test", r => answer = r);
            Assert.True(game.Run(() => answer != null));
            Assert.True(answer.Response.Result);
            Assert.Equal(gems + 100, StoredUser("tokens"));
            Assert.True(game.Run(() => Managers.Player.HardCurrency == gems + 100));
            Assert.True(game.Run(() => Object.FindObjectOfType<RewardPopup>() != null));
            BackHome();
        }
    }
}
