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
    public class ItemTests
    {
        private readonly GameFixture game;

        public ItemTests(GameFixture game)
        {
            this.game = game;
        }

        private string UserId { get { return Managers.Authentication.UserID; } }

        private JObject Stored { get { return game.Server.GetPlayer(UserId); } }

        private int StoredItem(int id) { return (int?)Stored["user_items"].FirstOrDefault(i => (int)i["id"] == id)?["number"] ?? 0; }

        private HomeSceneController Home()
        {
            Assert.True(game.Run(() => SceneManager.GetActiveScene().name == "HomeScreen" && Object.FindObjectOfType<HomeSceneController>() != null, 20));
            return Object.FindObjectOfType<HomeSceneController>();
        }

        /// <summary>Closes every popup and waits until none is open, so the next test starts on a bare Home.</summary>
        private void CloseAll()
        {
            Managers.Popup.HideAllPopups(true);
            Assert.True(game.Run(() => !Managers.Popup.popupIsOpen, 20));
            game.Frames(0.5);
        }

        /// <summary>Sends "update", which brings every block the server holds for the player.</summary>
        private void Update()
        {
            bool done = false;
            Managers.Initialization.StartCoroutine(Run(Managers.Initialization.ForceRefresh(), () => done = true));
            Assert.True(game.Run(() => done, 20));
        }

        private static System.Collections.IEnumerator Run(System.Collections.IEnumerator routine, System.Action then)
        {
            yield return routine;
            then();
        }

        /// <summary>Waits until a reward popup has revealed every reward and offers Continue.</summary>
        private RewardPopup Revealed()
        {
            RewardPopup reward = null;
            Assert.True(game.Run(() => (reward = Object.FindObjectsOfType<RewardPopup>().FirstOrDefault(r => r.gameObject.activeInHierarchy)) != null && reward.ContinueContainer.activeSelf, 30));
            return reward;
        }

        [Fact]
        public void Using_an_item_from_the_inventory_spends_one_and_shows_the_card_it_holds()
        {
            Home();
            game.Server.EditPlayer(UserId, p => ((JArray)p["user_items"]).Add(new JObject { ["id"] = 5, ["name"] = "Epic Card Crate", ["number"] = 2 }));
            Update();
            Assert.Equal(2, Managers.Items.GetNumItem(5));
            int units = Stored["user_units"].Count();
            Home().ShowItemsPopup();
            ItemsPopup items = null;
            Assert.True(game.Run(() => (items = Object.FindObjectOfType<ItemsPopup>()) != null && items.State == Popup.TState.Visible));
            items.ShowItemDetails(Managers.Items.GetItem(5));
            items.UseItem();
            Revealed();
            Assert.Equal(1, Managers.Items.GetNumItem(5));
            Assert.Equal(1, StoredItem(5));
            Assert.Equal(units + 1, Stored["user_units"].Count());
            CloseAll();
        }

        [Fact]
        public void A_reward_choice_from_the_server_is_offered_and_the_picked_item_given()
        {
            Home();
            int drinks = StoredItem(2);
            game.Server.EditPlayer(UserId, p => ((JArray)p["active_choices"]).Add(JObject.Parse(
                "{\"user_id\":0,\"type\":7,\"options\":[{\"id\":1,\"item\":[{\"id\":2,\"quantity\":3}]},{\"id\":2,\"item\":[{\"id\":1,\"quantity\":1}]}]}")));
            Update();
            RewardChoicePopup popup = null;
            Assert.True(game.Run(() => (popup = Object.FindObjectOfType<RewardChoicePopup>()) != null && popup.State == Popup.TState.Visible));
            RewardChoice first = null;
            Assert.True(game.Run(() => (first = popup.GetComponentsInChildren<RewardChoice>(true).FirstOrDefault(c => c.ID == 1)) != null));
            popup.SendMessage("OnChoiceClick", first.GetComponent<tk2dUIItem>());
            popup.OnAcceptClick();
            Assert.True(game.Run(() => Managers.Items.GetNumItem(2) == drinks + 3));
            Assert.Equal(drinks + 3, StoredItem(2));
            Assert.Empty(Stored["active_choices"]);
            CloseAll();
        }

        [Fact]
        public void The_login_bonus_the_server_claimed_is_shown_once_with_its_day_checked()
        {
            Home();
            Assert.Equal(1, (int)Stored["login_bonus"][0]["num_bonuses_claimed"]);
            Assert.Equal(1, Managers.LoginBonus.WeeklyLoginBonus.NumBonusesClaimed);
            Assert.Null(Managers.LoginBonus.MonthlyLoginBonus);
            PlayerPrefs.DeleteKey("login_bonus_shown_1_1");
            bool done = false;
            Managers.LoginBonus.StartCoroutine(Run(Managers.LoginBonus.ShowLoginBonus(), () => done = true));
            DailyRewardsPopup popup = null;
            Assert.True(game.Run(() => (popup = Object.FindObjectOfType<DailyRewardsPopup>()) != null && popup.State == Popup.TState.Visible));
            Assert.Equal("+50", popup.WeeklyRewards[0].QuantityText.text);
            Assert.Equal("6 Days Remaining", popup.WeeklyDaysRemainingText.text);
            popup.Tabs.SelectedIndex = 1;
            popup.OnTabChange();
            Assert.True(popup.WeeklyPanel.activeSelf);
            Assert.True(game.Run(() => popup.WeeklyRewards[0].Checkmark.activeSelf));
            Assert.False(popup.WeeklyRewards[1].Checkmark.activeSelf);
            popup.Hide();
            Assert.True(game.Run(() => done));
            CloseAll();

            done = false;
            Managers.LoginBonus.StartCoroutine(Run(Managers.LoginBonus.ShowLoginBonus(), () => done = true));
            Assert.True(game.Run(() => done));
            Assert.Null(Object.FindObjectsOfType<DailyRewardsPopup>().FirstOrDefault(d => d.gameObject.activeInHierarchy));
        }

        [Fact]
        public void The_daily_reset_is_the_servers_time_while_ahead_else_the_next_midnight()
        {
            long now = AbstractManagers.GameTime.seconds;
            Assert.Equal((now / 86400 + 1) * 86400, Managers.LoginBonus.DailyBonusResetTime);
            Managers.LoginBonus.OnAPIResponse(new JSONObject("{\"daily_bonus_reset_time\":" + (now + 500) + "}", false));
            Assert.Equal(now + 500, Managers.LoginBonus.DailyBonusResetTime);
            Managers.LoginBonus.OnAPIResponse(new JSONObject("{\"daily_bonus_reset_time\":" + (now - 10) + "}", false));
            Assert.Equal((now / 86400 + 1) * 86400, Managers.LoginBonus.DailyBonusResetTime);
        }

        [Fact]
        public void A_mail_is_read_claimed_and_deleted_from_the_mailbox()
        {
            Home();
            game.Server.EditPlayer(UserId, p => ((JArray)p["mail_messages"]).Add(JObject.Parse(
                "{\"mail_id\":9,\"type\":1,\"user_id\":0,\"timestamp\":5,\"status\":0,\"subject\":\"Gift\",\"message\":\"For you.\",\"icon_type\":1,\"link\":\"\",\"reward\":{\"gold\":120}}")));
            MailboxPopup popup = Managers.Popup.Load<MailboxPopup>();
            popup.Init();
            popup.Show();
            ServiceMailData mail = null;
            Assert.True(game.Run(() => (mail = Managers.Mailbox.GetMail(9, 1)) != null));
            Assert.True(Managers.Mailbox.HasNewMail || Managers.Mailbox.GetMail(9, 1).Status == ServiceMailData.STATUS_UNREAD);

            popup.ShowDetails(mail);
            Assert.True(game.Run(() => (int)Stored["mail_messages"].First(m => (int)m["mail_id"] == 9)["status"] == ServiceMailData.STATUS_READ));
            Assert.True(popup.ClaimButton.activeSelf);

            int gold = Managers.Player.SoftCurrency;
            popup.ClaimRewards();
            Revealed();
            Assert.Equal(gold + 120, Managers.Player.SoftCurrency);
            Assert.Equal(ServiceMailData.STATUS_CLAIMED, Managers.Mailbox.GetMail(9, 1).Status);
            Assert.Equal(ServiceMailData.STATUS_CLAIMED, (int)Stored["mail_messages"].First(m => (int)m["mail_id"] == 9)["status"]);

            popup.ShowDetails(Managers.Mailbox.GetMail(9, 1));
            Assert.False(popup.ClaimButton.activeSelf);
            popup.DeleteMessage();
            Assert.True(game.Run(() => Managers.Mailbox.GetMail(9, 1) == null));
            Assert.DoesNotContain(Stored["mail_messages"], m => (int)m["mail_id"] == 9);
            CloseAll();
        }

        [Fact]
        public void A_claimed_mail_cannot_be_claimed_again()
        {
            game.Server.EditPlayer(UserId, p => ((JArray)p["mail_messages"]).Add(JObject.Parse(
                "{\"mail_id\":10,\"type\":1,\"status\":2,\"subject\":\"Old\",\"message\":\"\",\"reward\":{\"gold\":50}}")));
            Managers.Mailbox.GetMailMessages();
            Assert.True(game.Run(() => Managers.Mailbox.GetMail(10, 1) != null));
            Assert.False(Managers.Mailbox.GetMail(10, 1).IsClaimable);
            int gold = (int)Stored["user_data"]["money"];
            MailboxRewardsResponse answer = null;
            Managers.Mailbox.ClaimMessageRewards(10, 1, r => answer = r);
            Assert.True(game.Run(() => answer != null));
            Assert.False(answer.Response.Result);
            Assert.Equal(gold, (int)Stored["user_data"]["money"]);
            CloseAll();
        }

        [Fact]
        public void Pulling_the_slot_machine_costs_gems_and_shows_the_prize()
        {
            Home().ShowSlotMachinePopup();
            SlotMachinePopup popup = null;
            Assert.True(game.Run(() => (popup = Object.FindObjectOfType<SlotMachinePopup>()) != null && popup.State == Popup.TState.Visible));
            int gems = Managers.Player.HardCurrency, pulls = (int)Stored["slot_machine_data"]["pulls"];
            popup.OnPullSlotMachine();
            Revealed();
            Assert.Equal(gems - 5, Managers.Player.HardCurrency);
            Assert.Equal(pulls + 1, (int)Stored["slot_machine_data"]["pulls"]);
            CloseAll();
        }

        [Fact]
        public void Watching_an_ad_raises_the_boost_and_shows_the_thanks()
        {
            Home().ShowWatchAdsPopup();
            WatchAdsPopup popup = null;
            Assert.True(game.Run(() => (popup = Object.FindObjectOfType<WatchAdsPopup>()) != null && popup.State == Popup.TState.Visible));
            int level = (int)Stored["user_data"]["boost_level"];
            Assert.True(Managers.Supersonic.rewardedVideoAvailability);
            popup.ShowAdVideo();
            Revealed();
            Assert.Equal(level + 1, (int)Stored["user_data"]["boost_level"]);
            Assert.Equal(level + 1, Managers.Player.BoostLevel);
            Assert.True(Managers.Player.BoostEndTime > AbstractManagers.GameTime.seconds);
            CloseAll();
        }

        [Fact]
        public void A_vip_pass_holder_is_told_the_ad_bonus_comes_by_itself_and_no_ad_runs()
        {
            int level = (int)Stored["user_data"]["boost_level"];
            long until = AbstractManagers.GameTime.seconds + 3600;
            game.Server.EditStatic(s => ((JArray)s["item_data"]).Add(new JObject { ["id"] = 212, ["name"] = "VIP Pass", ["decay_time"] = until }));
            game.Server.EditPlayer(UserId, p => ((JArray)p["user_items"]).Add(new JObject { ["id"] = 212, ["number"] = 1 }));
            try
            {
                Update();
                Assert.True(Managers.Items.HasVIPPass);
                Home().ShowWatchAdsPopup();
                WatchAdsPopup popup = null;
                Assert.True(game.Run(() => (popup = Object.FindObjectOfType<WatchAdsPopup>()) != null && popup.State == Popup.TState.Visible));
                popup.ShowAdVideo();
                MessagePopup message = null;
                Assert.True(game.Run(() => (message = Object.FindObjectsOfType<MessagePopup>().FirstOrDefault(m => m.gameObject.activeInHierarchy)) != null));
                Assert.Contains("VIP", message.Message.text);
                game.Frames(1);
                Assert.Equal(level, (int)Stored["user_data"]["boost_level"]);
            }
            finally
            {
                game.Server.EditStatic(s => s["item_data"].First(i => (int)i["id"] == 212).Remove());
                game.Server.EditPlayer(UserId, p => p["user_items"].First(i => (int)i["id"] == 212).Remove());
                Update();
            }
            Assert.False(Managers.Items.HasVIPPass);
            CloseAll();
        }

        [Fact]
        public void An_item_not_owned_counts_zero_and_using_more_than_owned_is_refused()
        {
            Assert.Equal(0, Managers.Items.GetNumItem(42));
            Assert.Null(Managers.Items.GetUserItem(42));
            int drinks = Managers.Items.GetNumItem(2);
            UseItemResponse answer = null;
            Managers.Items.UseItem(2, drinks + 1, r => answer = r);
            Assert.True(game.Run(() => answer != null));
            Assert.False(answer.Response.Result);
            Assert.Equal(drinks, StoredItem(2));
            Assert.Null(Object.FindObjectsOfType<RewardPopup>().FirstOrDefault(r => r.gameObject.activeInHierarchy));
            CloseAll();
        }

        [Fact]
        public void Rewards_read_gold_before_sc_cards_given_as_plain_ids_and_items_under_either_name()
        {
            var a = new ServiceRewardData(new JSONObject("{\"gold\":5,\"sc\":9,\"card\":[12,34],\"items\":[{\"id\":2,\"quantity\":1}]}", false));
            Assert.Equal(5, a.SoftCurrency);
            Assert.Equal(new[] { 12, 34 }, a.Cards.Select(c => c.ID));
            Assert.All(a.Cards, c => Assert.Equal(1, c.Level));
            Assert.Single(a.Items);
            var b = new ServiceRewardData(new JSONObject("{\"sc\":9,\"hero_xp\":{\"hero_id\":0,\"xp\":4}}", false));
            Assert.Equal(9, b.SoftCurrency);
            Assert.Empty(b.LeaderTokens);
            Assert.True(new ServiceRewardData(new JSONObject("{\"title\":\"x\"}", false)).IsEmpty());
        }
    }
}
