/*
 * Runs the game's item, reward-choice, login bonus, mailbox, slot machine, ad crate, loot boost,
 * offerwall and ad-boost flows end to end against the running game held by GameFixture. Each test
 * seeds stored player data through game.Edit, has the client reread it with game.Refresh where it
 * matters, then drives popups by calling their handlers directly. It checks both the client
 * managers and the stored JSON in game.Stored, so client and server must agree. Tests that leave
 * state behind undo it in finally blocks, and most finish with game.Home so the next test starts
 * from the home screen.
 */
using System.Collections.Generic;
using System.Linq;
using DorvaDex;
using DorvaDex.Data;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Havoc.Tests
{
    /// <summary>
    /// Every class in the "Game" collection shares one fixture instance, and xUnit runs them one
    /// after another, so data one test leaves in the stored profile is seen by the tests after it.
    /// </summary>
    [Collection("Game")]
    public class ItemTests
    {
        /// <summary>
        /// The shared running game, with its stored profile, its waits and its navigation helpers.
        /// </summary>
        private readonly GameFixture game;

        /// <summary>
        /// xUnit passes in the collection's fixture; nothing else is set up here.
        /// </summary>
        public ItemTests(GameFixture game)
        {
            this.game = game;
        }

        /// <summary>
        /// The controller is found again on every use rather than kept, so it follows whichever
        /// home scene is loaded at that moment; it is null while no home scene exists.
        /// </summary>
        private HomeSceneController HomeScreen { get { return Object.FindObjectOfType<HomeSceneController>(); } }

        /// <summary>
        /// Yielding the inner enumerator makes Unity's coroutine runner run it to its end before
        /// then() is called, which lets a test learn exactly when ShowLoginBonus has finished.
        /// </summary>
        private static System.Collections.IEnumerator Run(System.Collections.IEnumerator routine, System.Action then)
        {
            yield return routine;
            then();
        }

        /// <summary>Waits until a reward popup has revealed every reward and offers Continue.</summary>
        private RewardPopup Revealed()
        {
            // The popup is returned still open; no caller presses Continue, and later navigation
            // is left to close it.
            RewardPopup reward = game.Shown<RewardPopup>(20);
            Assert.True(game.Run(() => reward.ContinueContainer.activeSelf, 30));
            return reward;
        }

        [Fact]
        public void An_item_in_the_inventory_shows_the_cards_it_may_hold_and_using_it_spends_one_and_shows_the_card()
        {
            // Two units of item 5 go straight into the stored profile, and Refresh makes
            // Managers.Items reread them, as the count of 2 checks.
            game.Edit(p => ((JArray)p["user_items"]).Add(new JObject { ["id"] = 5, ["name"] = "Epic Card Crate", ["number"] = 2 }));
            game.Refresh();
            Assert.Equal(2, Managers.Items.GetNumItem(5));
            // Taken before use so that opening one crate can be checked as exactly one more stored
            // unit.
            int units = game.Stored["user_units"].Count();
            HomeScreen.ShowItemsPopup();
            ItemsPopup items = game.Shown<ItemsPopup>();
            // Selecting the item directly stands in for tapping its row, and it also picks what
            // UseItem spends below.
            items.ShowItemDetails(Managers.Items.GetItem(5));
            Assert.True(items.InfoButton.activeSelf);
            // SendMessage reaches the handler by name on the popup's GameObject, including a
            // method that is not public.
            items.SendMessage("OnClickInfoButton");
            CardListPopup pool = game.Shown<CardListPopup>();
            // The expected pool is every card of rarity 3 in card set 1, sorted by id; comparing
            // sorted sequences fails on a missing, extra or duplicated card.
            List<int> epics = Managers.Card.GetAllCards().Where(c => c.Rarity == 3 && c.CardSet == 1).Select(c => c.ID).OrderBy(i => i).ToList();
            Assert.NotEmpty(epics);
            // The popup fills its card views over later frames, so the comparison is retried
            // through game.Run.
            Assert.True(game.Run(() => pool.GetComponentsInChildren<CardViewFull>().Select(v => v.cardID).OrderBy(i => i).SequenceEqual(epics)));
            pool.Hide();
            items.UseItem();
            Revealed();
            // The count falls from 2 to 1 in the client and in the stored profile, and exactly one
            // unit is added.
            Assert.Equal(1, Managers.Items.GetNumItem(5));
            Assert.Equal(1, game.StoredItem(5));
            Assert.Equal(units + 1, game.Stored["user_units"].Count());
            game.Home();
        }

        [Fact]
        public void A_reward_choice_from_the_server_is_offered_and_the_picked_item_given()
        {
            // Item 2's stored count before the choice, so the picked option can be checked as
            // exactly +3.
            int drinks = game.StoredItem(2);
            // A choice of type 7 with two options: option 1 gives three of item 2, option 2 one of
            // item 1.
            game.Edit(p => ((JArray)p["active_choices"]).Add(JObject.Parse(
                "{\"user_id\":0,\"type\":7,\"options\":[{\"id\":1,\"item\":[{\"id\":2,\"quantity\":3}]},{\"id\":2,\"item\":[{\"id\":1,\"quantity\":1}]}]}")));
            game.Refresh();
            RewardChoicePopup popup = game.Shown<RewardChoicePopup>();
            RewardChoice first = null;
            // includeInactive is true so the option view is found even before it is active; the
            // assignment inside the lambda keeps the found view for the steps after the wait.
            Assert.True(game.Run(() => (first = popup.GetComponentsInChildren<RewardChoice>(true).FirstOrDefault(c => c.ID == 1)) != null));
            // The option's UI item component is passed as the message argument, as the handler
            // expects from a tap.
            popup.SendMessage("OnChoiceClick", first.GetComponent<tk2dUIItem>());
            popup.OnAcceptClick();
            // With drinks at 4 the count must reach 7; the choice must also be gone from the
            // stored active_choices, so it is not offered again.
            Assert.True(game.Run(() => Managers.Items.GetNumItem(2) == drinks + 3));
            Assert.Equal(drinks + 3, game.StoredItem(2));
            Assert.Empty(game.Stored["active_choices"]);
            game.Home();
        }

        [Fact]
        public void The_login_bonus_the_server_claimed_is_shown_once_with_its_day_checked()
        {
            // The fixture starts with one weekly bonus claimed and no monthly bonus.
            Assert.Equal(1, (int)game.Stored["login_bonus"][0]["num_bonuses_claimed"]);
            Assert.Equal(1, Managers.LoginBonus.WeeklyLoginBonus.NumBonusesClaimed);
            Assert.Null(Managers.LoginBonus.MonthlyLoginBonus);
            // Removing this key lets the first call show the popup whatever earlier tests did; the
            // second call below proves it is written again.
            PlayerPrefs.DeleteKey("login_bonus_shown_1_1");
            bool done = false;
            // The coroutine is started on the manager itself, and done flips only when
            // ShowLoginBonus has run to its end.
            Managers.LoginBonus.StartCoroutine(Run(Managers.LoginBonus.ShowLoginBonus(), () => done = true));
            DailyRewardsPopup popup = game.Shown<DailyRewardsPopup>();
            Assert.Equal("+50", popup.WeeklyRewards[0].QuantityText.text);
            Assert.Equal("6 Days Remaining", popup.WeeklyDaysRemainingText.text);
            // OnTabChange is called after setting the index so the panel switch runs as it would
            // after a tap.
            popup.Tabs.SelectedIndex = 1;
            popup.OnTabChange();
            Assert.True(popup.WeeklyPanel.activeSelf);
            // The claimed first day shows its checkmark once the rewards are laid out, while the
            // second day has none.
            Assert.True(game.Run(() => popup.WeeklyRewards[0].Checkmark.activeSelf));
            Assert.False(popup.WeeklyRewards[1].Checkmark.activeSelf);
            popup.Hide();
            // done only turns true after the popup is hidden, so ShowLoginBonus waits for the
            // player to close it.
            Assert.True(game.Run(() => done));
            game.Home();

            // On the second pass the shown key exists again, so the coroutine ends without opening
            // any popup.
            done = false;
            Managers.LoginBonus.StartCoroutine(Run(Managers.LoginBonus.ShowLoginBonus(), () => done = true));
            Assert.True(game.Run(() => done));
            Assert.Null(Object.FindObjectsOfType<DailyRewardsPopup>().FirstOrDefault(d => d.gameObject.activeInHierarchy));
        }

        [Fact]
        public void The_daily_reset_is_the_servers_time_while_ahead_else_the_next_midnight()
        {
            // The default reset is the next multiple of 86400 seconds after now, using integer
            // division: with now = 100000, 100000 / 86400 = 1, giving 2 * 86400 = 172800.
            long now = AbstractManagers.GameTime.seconds;
            Assert.Equal((now / 86400 + 1) * 86400, Managers.LoginBonus.DailyBonusResetTime);
            // A server reset time 500 seconds ahead is taken as is.
            Managers.LoginBonus.OnAPIResponse(new JSONObject("{\"daily_bonus_reset_time\":" + (now + 500) + "}", false));
            Assert.Equal(now + 500, Managers.LoginBonus.DailyBonusResetTime);
            // A server reset time already past is not kept, and the next midnight is used again.
            Managers.LoginBonus.OnAPIResponse(new JSONObject("{\"daily_bonus_reset_time\":" + (now - 10) + "}", false));
            Assert.Equal((now / 86400 + 1) * 86400, Managers.LoginBonus.DailyBonusResetTime);
        }

        [Fact]
        public void A_mail_is_read_claimed_and_deleted_from_the_mailbox()
        {
            // Mail 9 of type 1, stored with status 0 and a reward of 120 gold.
            game.Edit(p => ((JArray)p["mail_messages"]).Add(JObject.Parse(
                "{\"mail_id\":9,\"type\":1,\"user_id\":0,\"timestamp\":5,\"status\":0,\"subject\":\"Gift\",\"message\":\"For you.\",\"icon_type\":1,\"link\":\"\",\"reward\":{\"gold\":120}}")));
            HomeScreen.ShowMailboxPopup();
            MailboxPopup popup = game.Shown<MailboxPopup>();
            ServiceMailData mail = null;
            // The mailbox loads after the popup opens, so the mail is waited for by its id and
            // type.
            Assert.True(game.Run(() => (mail = Managers.Mailbox.GetMail(9, 1)) != null));
            // Either the manager flags new mail or the mail itself is still unread.
            Assert.True(Managers.Mailbox.HasNewMail || Managers.Mailbox.GetMail(9, 1).Status == ServiceMailData.STATUS_UNREAD);

            // The mark-read answer carries the mail list; the claim waits for it, as a player's next tap does.
            bool answered = false;
            Callback onMail = () => answered = true;
            Messenger.AddListener("MAILBOX_UPDATED", onMail);
            popup.ShowDetails(mail);
            Assert.True(game.Run(() => answered));
            // The listener is removed so mailbox updates in later tests do not reach this closure.
            Messenger.RemoveListener("MAILBOX_UPDATED", onMail);
            // The server's copy must already read as read before Claim is offered.
            Assert.Equal(ServiceMailData.STATUS_READ, (int)game.Stored["mail_messages"].First(m => (int)m["mail_id"] == 9)["status"]);
            Assert.True(popup.ClaimButton.activeSelf);

            // Gold before claiming, so the reward can be checked as exactly +120.
            int gold = Managers.Player.SoftCurrency;
            popup.ClaimRewards();
            Revealed();
            Assert.Equal(gold + 120, Managers.Player.SoftCurrency);
            // The client status turns claimed only after the server answers, so it is waited for.
            Assert.True(game.Run(() => Managers.Mailbox.GetMail(9, 1).Status == ServiceMailData.STATUS_CLAIMED));
            Assert.Equal(ServiceMailData.STATUS_CLAIMED, (int)game.Stored["mail_messages"].First(m => (int)m["mail_id"] == 9)["status"]);

            // Reopening the claimed mail must hide Claim, so one reward cannot be taken twice
            // through the popup.
            popup.ShowDetails(Managers.Mailbox.GetMail(9, 1));
            Assert.False(popup.ClaimButton.activeSelf);
            // Deleting removes the mail from the client mailbox and from the stored list.
            popup.DeleteMessage();
            Assert.True(game.Run(() => Managers.Mailbox.GetMail(9, 1) == null));
            Assert.DoesNotContain(game.Stored["mail_messages"], m => (int)m["mail_id"] == 9);
            game.Home();
        }

        [Fact]
        public void A_claimed_mail_cannot_be_claimed_again()
        {
            // Mail 10, stored with status 2 and a 50-gold reward, and without user_id, timestamp
            // or icon fields.
            game.Edit(p => ((JArray)p["mail_messages"]).Add(JObject.Parse(
                "{\"mail_id\":10,\"type\":1,\"status\":2,\"subject\":\"Old\",\"message\":\"\",\"reward\":{\"gold\":50}}")));
            // The list is fetched through the manager without opening the popup.
            Managers.Mailbox.GetMailMessages();
            Assert.True(game.Run(() => Managers.Mailbox.GetMail(10, 1) != null));
            Assert.False(Managers.Mailbox.GetMail(10, 1).IsClaimable);
            // Gold is read from the stored profile, so the server side is checked rather than the
            // client's copy.
            int gold = (int)game.Stored["user_data"]["money"];
            MailboxRewardsResponse answer = null;
            Managers.Mailbox.ClaimMessageRewards(10, 1, r => answer = r);
            Assert.True(game.Run(() => answer != null));
            // The server refuses the claim, and the stored gold is unchanged.
            Assert.False(answer.Response.Result);
            Assert.Equal(gold, (int)game.Stored["user_data"]["money"]);
        }

        [Fact]
        public void Pulling_the_slot_machine_costs_gems_and_shows_the_prize()
        {
            HomeScreen.ShowSlotMachinePopup();
            SlotMachinePopup popup = game.Shown<SlotMachinePopup>();
            // Gems and the server's pull counter before the pull.
            int gems = Managers.Player.HardCurrency, pulls = (int)game.Stored["slot_machine_data"]["pulls"];
            popup.OnPullSlotMachine();
            Revealed();
            // One pull costs 5 gems and adds one stored pull.
            Assert.Equal(gems - 5, Managers.Player.HardCurrency);
            Assert.Equal(pulls + 1, (int)game.Stored["slot_machine_data"]["pulls"]);
            game.Home();
        }

        [Fact]
        public void The_prize_pool_lists_the_slot_machines_prizes_and_tells_what_one_gives()
        {
            HomeScreen.ShowSlotMachinePopup();
            game.Shown<SlotMachinePopup>().ShowPrizePool();
            PrizePoolPopup pool = game.Shown<PrizePoolPopup>();
            // Inactive views are counted too, and there must be exactly one per stored reward.
            EventRewardView[] prizes = pool.RewardsContainer.GetComponentsInChildren<EventRewardView>(true);
            Assert.Equal(game.Stored["slot_machine_data"]["rewards"].Count(), prizes.Length);
            prizes[0].OnTap();
            // Tapping the first prize shows what it gives, "+100 Coins".
            Assert.Equal("+100 Coins", game.Shown<MessagePopup>().Message.text);
            game.Home();
        }

        [Fact]
        public void An_ad_crate_brought_from_a_battle_opens_after_an_ad_and_gives_its_card()
        {
            // One unit of item 30001, stored without a name.
            game.Edit(p => ((JArray)p["user_items"]).Add(new JObject { ["id"] = 30001, ["number"] = 1 }));
            game.Refresh();
            int units = game.Stored["user_units"].Count();
            // The Map screen is opened with SHOW_AD_CRATE naming the crate's id as a string, and
            // game.Run waits for NavigateTo to report true.
            Assert.True(game.Run(() => Managers.Screen.NavigateTo(TScreen.Map, new Dictionary<string, string> { { "SHOW_AD_CRATE", "30001" } }, true), 20));
            // ShowAdVideo is reached by name on the crate popup.
            game.Shown<AdCratePopup>(30).SendMessage("ShowAdVideo");
            MessagePopup thanks = game.Shown<MessagePopup>();
            // The thank-you message is hidden before the reward popup is waited for.
            Assert.Contains("Thanks for watching", thanks.Message.text);
            thanks.Hide();
            Revealed();
            // The crate is used up in the client and the stored profile, and one card unit is
            // added.
            Assert.Equal(0, Managers.Items.GetNumItem(30001));
            Assert.Equal(0, game.StoredItem(30001));
            Assert.Equal(units + 1, game.Stored["user_units"].Count());
            game.Home();
        }

        /// <summary>Sets the stored loot boost (null: none) and has the game read it.</summary>
        private void LootBoost(bool? active, long endTime = 0)
        {
            // Both keys are removed first, so null leaves no loot boost fields at all; otherwise
            // active is written as 1 or 0 together with its end time.
            game.Edit(p =>
            {
                var user = (JObject)p["user_data"];
                user.Remove("loot_booster_active");
                user.Remove("loot_booster_end_time");
                if (active != null) { user["loot_booster_active"] = active.Value ? 1 : 0; user["loot_booster_end_time"] = endTime; }
            });
            // Refresh makes the client reread the changed profile.
            game.Refresh();
        }

        [Fact]
        public void Under_a_loot_boost_an_ad_crate_in_the_inventory_opens_without_an_ad()
        {
            // The boost level is read so the test can show that opening the crate under a loot
            // boost does not raise it, as watching an ad does in a later test.
            int level = (int)game.Stored["user_data"]["boost_level"];
            game.Edit(p => ((JArray)p["user_items"]).Add(new JObject { ["id"] = 30001, ["number"] = 1 }));
            // A loot boost running for 600 more seconds.
            LootBoost(true, AbstractManagers.GameTime.seconds + 600);
            try
            {
                HomeScreen.ShowItemsPopup();
                ItemsPopup items = game.Shown<ItemsPopup>();
                items.ShowItemDetails(Managers.Items.GetItem(30001));
                items.UseItem();
                Revealed();
                Assert.Equal(0, game.StoredItem(30001));
                Assert.Equal(level, (int)game.Stored["user_data"]["boost_level"]);
            }
            finally
            {
                // Cleared even when an assert fails, so later tests never see the boost.
                LootBoost(null);
            }
            game.Home();
        }

        [Fact]
        public void The_loot_booster_counts_down_an_active_boost_and_else_sends_to_the_shop()
        {
            LootBoost(true, AbstractManagers.GameTime.seconds + 7200);
            try
            {
                HomeScreen.ShowLootBoosterPopup();
                LootBoosterPopup popup = game.Shown<LootBoosterPopup>();
                // A 7200-second boost shows "02:00:00", or "01:59…" once a second has passed; the
                // second argument puts the shown text into the failure message.
                Assert.True(game.Run(() => popup.TimerText.text.StartsWith("01:59") || popup.TimerText.text == "02:00:00"), popup.TimerText.text);
                Assert.False(popup.GoToShopButton.activeSelf);

                // A boost the server calls inactive shows no time left, though its end time lies ahead.
                LootBoost(false, AbstractManagers.GameTime.seconds + 7200);
                // With no time left the shop button is offered.
                Assert.True(game.Run(() => popup.TimerText.text == "00:00:00" && popup.GoToShopButton.activeSelf));
                // Without a boost, ShowAdVideo leads to the shop.
                popup.ShowAdVideo();
                game.Shown<ShopPopup>();
            }
            finally
            {
                LootBoost(null);
            }
            game.Home();
        }

        [Fact]
        public void Gems_the_offerwall_credited_come_when_it_closes_and_Home_shows_them()
        {
            // Stored tokens before the wall, which are the player's gems.
            int gems = (int)game.Stored["user_data"]["tokens"];
            ShopPopup shop = Managers.Popup.Shop(2);
            shop.Show();
            ShopItemView wall = null;
            // The offerwall is the shop entry whose model has ItemID 10; inactive views are
            // searched too.
            Assert.True(game.Run(() => (wall = shop.ItemsContainer.GetComponentsInChildren<ShopItemView>(true).FirstOrDefault(v => v.Model.ItemID == 10)) != null));
            wall.BuyClicked();
            game.Shown<MessagePopup>().Hide();
            // The ad network credits the game server for the offer done on the wall.
            Assert.True(game.Run(() => PlayerPrefs.GetInt("offerwall_rewards") > 0));
            // The amount the wall credited; gems grow by exactly it in the client and the stored
            // profile, and the stored offerwall_credit is cleared so it is not paid twice.
            int credited = PlayerPrefs.GetInt("offerwall_rewards");
            Assert.Equal(gems + credited, Managers.Player.HardCurrency);
            Assert.Equal(gems + credited, (int)game.Stored["user_data"]["tokens"]);
            Assert.Null(game.Stored["offerwall_credit"]);

            // On returning home the credit is shown in a visible reward popup titled "Offerwall
            // Reward", and the PlayerPrefs key is removed afterwards.
            Managers.Popup.HideAllPopups(true);
            Assert.True(game.Run(() => Managers.Screen.NavigateTo(TScreen.Home, null, true), 20));
            Assert.True(game.Run(() => Object.FindObjectsOfType<RewardPopup>().Any(r => r.State == Popup.TState.Visible && r.Title.text == "Offerwall Reward"), 30));
            Assert.False(PlayerPrefs.HasKey("offerwall_rewards"));
            game.Home();
        }

        [Fact]
        public void Watching_an_ad_raises_the_boost_and_shows_the_thanks()
        {
            // No boost running and the day's first ad: its gems are the reward shown.
            game.Edit(p => { p["user_data"]["boost_level"] = 0; p["user_data"]["boost_end_time"] = 0; ((JObject)p["user_data"]).Remove("daily_ad_day"); });
            HomeScreen.ShowWatchAdsPopup();
            WatchAdsPopup popup = game.Shown<WatchAdsPopup>();
            // Read after the edit, so the level starts at 0.
            int level = (int)game.Stored["user_data"]["boost_level"];
            // Checked first, so a failure points at ad availability rather than at the reward.
            Assert.True(Managers.Supersonic.rewardedVideoAvailability);
            popup.ShowAdVideo();
            Revealed();
            Assert.Equal(level + 1, (int)game.Stored["user_data"]["boost_level"]);
            Assert.Equal(level + 1, Managers.Player.BoostLevel);
            // The boost is given an end time still ahead of the game clock.
            Assert.True(Managers.Player.BoostEndTime > AbstractManagers.GameTime.seconds);
            game.Home();
        }

        [Fact]
        public void A_vip_pass_holder_is_told_the_ad_bonus_comes_by_itself_and_no_ad_runs()
        {
            int level = (int)game.Stored["user_data"]["boost_level"];
            long until = AbstractManagers.GameTime.seconds + 3600;
            // Item 212, one unit, decaying an hour from now, which makes HasVIPPass true after
            // Refresh.
            game.Edit(p => ((JArray)p["user_items"]).Add(new JObject { ["id"] = 212, ["number"] = 1, ["decay_time"] = until }));
            try
            {
                game.Refresh();
                Assert.True(Managers.Items.HasVIPPass);
                HomeScreen.ShowWatchAdsPopup();
                WatchAdsPopup popup = game.Shown<WatchAdsPopup>();
                popup.ShowAdVideo();
                Assert.Contains("VIP", game.Shown<MessagePopup>().Message.text);
                // One frame passes so any boost the ad would give could reach the stored profile;
                // the level must not change.
                game.Frames(1);
                Assert.Equal(level, (int)game.Stored["user_data"]["boost_level"]);
            }
            finally
            {
                // Removing the token takes the pass out of the stored items array, even when an
                // assert failed.
                game.Edit(p => p["user_items"].First(i => (int)i["id"] == 212).Remove());
                game.Refresh();
            }
            Assert.False(Managers.Items.HasVIPPass);
            game.Home();
        }

        [Fact]
        public void An_item_not_owned_counts_zero_and_using_more_than_owned_is_refused()
        {
            // An item never owned counts 0, and there is no user item for it.
            Assert.Equal(0, Managers.Items.GetNumItem(42));
            Assert.Null(Managers.Items.GetUserItem(42));
            int drinks = Managers.Items.GetNumItem(2);
            UseItemResponse answer = null;
            // Asking to use one more than owned is refused by the server; the stored count stays
            // and no reward popup appears.
            Managers.Items.UseItem(2, drinks + 1, r => answer = r);
            Assert.True(game.Run(() => answer != null));
            Assert.False(answer.Response.Result);
            Assert.Equal(drinks, game.StoredItem(2));
            Assert.Null(Object.FindObjectsOfType<RewardPopup>().FirstOrDefault(r => r.gameObject.activeInHierarchy));
        }

        [Fact]
        public void Rewards_read_gold_before_sc_cards_given_as_plain_ids_and_items_under_either_name()
        {
            // Both gold and sc are given, and SoftCurrency is 5, so gold wins; cards given as
            // plain ids become cards of level 1; the items array gives one item.
            var a = new ServiceRewardData(new JSONObject("{\"gold\":5,\"sc\":9,\"card\":[12,34],\"items\":[{\"id\":2,\"quantity\":1}]}", false));
            Assert.Equal(5, a.SoftCurrency);
            Assert.Equal(new[] { 12, 34 }, a.Cards.Select(c => c.ID));
            Assert.All(a.Cards, c => Assert.Equal(1, c.Level));
            Assert.Single(a.Items);
            // With only sc, SoftCurrency is 9; hero_xp yields no leader tokens.
            var b = new ServiceRewardData(new JSONObject("{\"sc\":9,\"hero_xp\":{\"hero_id\":0,\"xp\":4}}", false));
            Assert.Equal(9, b.SoftCurrency);
            Assert.Empty(b.LeaderTokens);
            // A reward holding only a title counts as empty.
            Assert.True(new ServiceRewardData(new JSONObject("{\"title\":\"x\"}", false)).IsEmpty());
        }
    }
}
