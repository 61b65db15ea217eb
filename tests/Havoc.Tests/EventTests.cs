/*
 * Drives the game's event screens end to end through the shared fixture. Each test opens a popup
 * or scene and presses its buttons by direct calls or SendMessage. It then polls with game.Run
 * until the stored player JSON, the active scene or the managers show the expected change. Edits
 * to the stored player go through Edit, which follows with a cycling-challenge update so the
 * managers re-read the data. Tests that change server-side event fields undo them and refresh in
 * their finally block, and every UI test ends with game.Home so the next test in the collection
 * starts on Home with no popup open.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

namespace Havoc.Tests
{
    /// <summary>Events: the challenges list, challenge and burger boss fights, milestone and event claims, the news.</summary>
    [Collection("Game")]
    public class EventTests
    {
        // data/game.json: 1 PvE, 2 PvP (brawl), 3 challenge 301 (with a speech), 4 burger boss 304, 5 hero squad 303 (wants the Warlord), 6 guild challenge, 7 guild war, 8 siege.
        private const int PvEEvent = 1, PvPEvent = 2, Challenge = 3, BurgerBoss = 4, HeroSquad = 5, GuildChallenge = 6;

        /// <summary>
        /// Shared by the whole "Game" collection, so anything one test leaves in the stored player
        /// or on screen is seen by the next test.
        /// </summary>
        private readonly GameFixture game;

        public EventTests(GameFixture game)
        {
            this.game = game;
        }

        /// <summary>
        /// Indexes the stored events object by the id as a string; when the player has no entry the
        /// cast yields null, which is why the energy read guards with ?. and a default.
        /// </summary>
        private JObject Progress(int eventId) { return (JObject)game.Stored["events"][eventId.ToString()]; }

        /// <summary>Edits the stored player and lets the game read it back (the update message).</summary>
        private void Edit(Action<JObject> edit)
        {
            game.Edit(edit);
            // Without this step the managers keep the values they read before the edit, and
            // assertions on manager state would see stale data.
            Refresh();
        }

        private void Refresh()
        {
            bool done = false;
            // The callback flips the flag only when the update round trip completes; the assertion
            // fails the test if game.Run gives up waiting first.
            Managers.Events.UpdateCyclingChallenges(() => done = true);
            Assert.True(game.Run(() => done));
        }

        /// <summary>Opens the challenges popup from Home's island and returns its entries.</summary>
        private ChallengeEntry[] OpenChallenges()
        {
            // FindObjectOfType needs the Home scene to be active, which every test's finally
            // restores.
            Object.FindObjectOfType<HomeSceneController>().ShowChallengesPopup();
            return game.Shown<ChallengesPopup>().ChallengesContainer.GetComponentsInChildren<ChallengeEntry>();
        }

        [Fact]
        public void The_challenges_popup_lists_the_running_challenges()
        {
            try
            {
                ChallengeEntry[] entries = OpenChallenges();
                // Only ids 3 to 6 are listed and in id order: the PvE and PvP events, the guild
                // war and the siege are not challenges.
                Assert.Equal(new[] { Challenge, BurgerBoss, HeroSquad, GuildChallenge }, entries.Select(e => e.model.EventID));
                Assert.Equal("Trial of Might", entries[0].NameText.text);
                Assert.False(Object.FindObjectOfType<ChallengesPopup>().NoChallengesMessage.gameObject.activeSelf);
            }
            finally { game.Home(); }
        }

        [Fact]
        public void Fighting_a_challenge_first_plays_its_speech_then_spends_its_energy_and_goes_into_combat()
        {
            try
            {
                // Clearing the flag makes the speech play again even if an earlier test already
                // marked dialog 301 as seen.
                PlayerPrefs.DeleteKey("challengeDialog.301");
                // Falls back to 5 when no progress is stored, so the check after the fight then
                // expects 4.
                int energy = (int)(Progress(Challenge)?["energy"] ?? 5);
                OpenChallenges().Single(e => e.model.EventID == Challenge).OnTap();
                game.Shown<EventInfoPopup>().gameObject.SendMessage("OnFight");
                CharacterSpeechPopup speech = game.Shown<CharacterSpeechPopup>();
                Assert.True(game.Run(() => speech.RightSpeechText.text == "Prove your might!", 5), "no speech");
                // While the speech is up no battle has been stored, so the fight waits on the
                // speech.
                Assert.Null(game.Stored["battle"]);
                speech.SkipAll();
                // Skipping the speech is what records it as displayed and lets the fight continue.
                Assert.True(Managers.Challenge.HasDisplayedDialog(301));
                Assert.True(game.Run(() => SceneManager.GetActiveScene().name == "CombatScreen", 20), "no combat");
                // One fight costs one energy, for example 5 before and 4 after.
                Assert.Equal(energy - 1, (int)Progress(Challenge)["energy"]);
                // extra_id ties the stored battle to challenge 301.
                Assert.Equal(301, (int)game.Stored["battle"]["extra_id"]);
            }
            finally { game.Home(); }
        }

        [Fact]
        public void A_challenge_info_lists_its_rankings()
        {
            try
            {
                OpenChallenges().Single(e => e.model.EventID == Challenge).OnTap();
                EventInfoPopup info = game.Shown<EventInfoPopup>();
                info.SelectTab(EventInfoPopup.PopupTabs.Rankings);
                // The loading indicator going away is the signal that the ranking request has
                // answered.
                Assert.True(game.Run(() => !info.RankingsLoading.activeSelf, 10), "no rankings");
                Assert.True(info.RankingsPanel.activeSelf);
                Assert.NotEmpty(info.RankingsContainer.GetComponentsInChildren<LeaderboardEntryView>());
            }
            finally { game.Home(); }
        }

        [Fact]
        public void Without_challenge_energy_the_fight_offers_the_refill_which_restores_it_for_gems()
        {
            // Zero energy makes the fight button take the refill path instead of the speech and
            // combat.
            Edit(p => ((JObject)p["events"])[Challenge.ToString()]["energy"] = 0);
            try
            {
                int gems = (int)game.Stored["user_data"]["tokens"];
                OpenChallenges().Single(e => e.model.EventID == Challenge).OnTap();
                game.Shown<EventInfoPopup>().gameObject.SendMessage("OnFight");
                // One frame gives the refill popup time to appear before it is looked up.
                game.Frames(1);
                RechargePopup refill = game.Shown<RechargePopup>();
                Assert.Null(game.Stored["battle"]);
                // The player stays on Home: nothing was spent and no combat started.
                Assert.Equal("HomeScreen", SceneManager.GetActiveScene().name);

                refill.OnRechargeClick();
                // Both the stored progress and the manager's cached challenge data must reach the
                // full 5, since they update at different times.
                Assert.True(game.Run(() => (int)Progress(Challenge)["energy"] == 5 && Managers.Events.GetEvent(Challenge).ChallengeData.Energy == 5, 10), "not refilled");
                // The refill costs 10 of the gems kept in user_data.tokens.
                Assert.Equal(gems - 10, (int)game.Stored["user_data"]["tokens"]);
            }
            finally { game.Home(); }
        }

        [Fact]
        public void The_burger_boss_is_fought_at_the_chosen_level_and_shows_its_rankings()
        {
            try
            {
                OpenChallenges().Single(e => e.model.EventID == BurgerBoss).OnTap();
                // Tapping the burger boss entry loads its own scene instead of an info popup.
                Assert.True(game.Run(() => SceneManager.GetActiveScene().name == "BurgerBossScreen", 20), "no burger boss");
                game.GoTo(TScreen.BurgerBoss);
                BurgerBossSceneController boss = Object.FindObjectOfType<BurgerBossSceneController>();
                // Traced with top = 3: pressing NextLevel four times leaves the selector at 3
                // because it stops at the top, and one PreviousLevel gives 2, the
                // defend_commander_level expected below.
                int top = Managers.Events.CurrentBurgerBossEvent.ChallengeData.Level;
                // Needs at least level 2 so that top - 1 is still a playable level.
                Assert.True(top > 1);
                for (int i = 0; i < top + 1; i++) boss.gameObject.SendMessage("NextLevel");
                boss.gameObject.SendMessage("PreviousLevel");

                boss.gameObject.SendMessage("OnRankingsButtonPressed");
                // Passes once a name from the stored leaderboard appears among the ranking rows.
                Assert.True(game.Run(() => boss.GetComponentsInChildren<LeaderboardEntryView>().Any(r => r.NameText.text == "Mara"), 10), "no rankings");

                boss.gameObject.SendMessage("OnFightButtonPressed");
                Assert.True(game.Run(() => SceneManager.GetActiveScene().name == "CombatScreen", 20), "no combat");
                Assert.Equal(304, (int)game.Stored["battle"]["extra_id"]);
                // The stored battle uses the level picked with the buttons, not the top level
                // reached.
                Assert.Equal(top - 1, (int)game.Stored["battle"]["defend_commander_level"]);
            }
            finally { game.Home(); }
        }

        [Fact]
        public void A_reached_milestone_is_offered_and_claimed_once()
        {
            // Ten points meet exactly the first milestone threshold.
            Edit(p => ((JObject)p["events"])[Challenge.ToString()]["points"] = 10);
            try
            {
                int money = (int)game.Stored["user_data"]["money"];
                ServiceEventData e = Managers.Events.GetEvent(Challenge);
                Assert.Equal(10, e.Points);
                // Started on the Events manager so the coroutine runs on the game loop while the
                // test polls for the claim.
                Managers.Events.StartCoroutine(Managers.Events.ShowCompleteMilestoneRewards(e.Type));
                Assert.True(game.Run(() => Progress(Challenge)["milestones"].Any(), 10), "milestone never claimed");
                // 10 points reach tier 1 (10 points), not tier 2 (50).
                Assert.Equal(new[] { 1 }, Progress(Challenge)["milestones"].Select(t => (int)t));
                // The tier 1 milestone pays 100 money.
                Assert.Equal(money + 100, (int)game.Stored["user_data"]["money"]);
                // The manager's IsClaimed flag can lag behind the stored list, so it is polled
                // rather than read once.
                Assert.True(game.Run(() => Managers.Events.GetEvent(Challenge).MilestoneRewards.Single(m => m.MinPoints == 10).IsClaimed, 5));
                Assert.False(Managers.Events.GetEvent(Challenge).MilestoneRewards.Single(m => m.MinPoints == 50).IsClaimed);
                // Only asserts that the completion popup is open.
                game.Shown<EventMilestoneCompletePopup>();
            }
            finally { game.Home(); }
        }

        [Fact]
        public void An_ended_events_rewards_are_claimed_on_Home_at_the_tier_of_the_players_rank()
        {
            long now = DorvaDex.AbstractManagers.GameTime.seconds;
            // Scoring closed an hour ago while end_time is still a day ahead, so the event has
            // ended for ranking but is still listed.
            game.Server.EditEvent(PvPEvent, e => { e["start_time"] = now - 7 * 86400; e["tracking_end_time"] = now - 3600; e["end_time"] = now + 86400; });
            // 9 points: third behind the rivals' 15 and 12, so tier 2 (ranks 2-10); short of the first milestone (10).
            Edit(p => p["events"][PvPEvent.ToString()]["points"] = 9);
            try
            {
                int money = (int)game.Stored["user_data"]["money"];
                // Navigating to Home again runs Home's entry checks, and those bring up the claim
                // popup.
                Assert.True(game.Run(() => Managers.Screen.NavigateTo(TScreen.Home, null, true), 20));
                EventClaimRewardsPopup popup = game.Shown<EventClaimRewardsPopup>(20);
                Assert.Equal("#3", popup.RankDisplay.RankText.text);
                popup.OnAction();
                game.Shown<RewardPopup>();
                // has_claimed is stored as 1 once the reward is taken.
                Assert.Equal(1, (int)Progress(PvPEvent)["has_claimed"]);
                // Tier 2 pays 200 money.
                Assert.Equal(money + 200, (int)game.Stored["user_data"]["money"]);
                Assert.True(Managers.Events.GetEvent(PvPEvent).HasClaimed);
            }
            finally
            {
                // Removing the overrides brings back the data file's own times; the refresh makes
                // the event count as running again for later tests.
                game.Server.EditEvent(PvPEvent, e => { e.Remove("start_time"); e.Remove("tracking_end_time"); e.Remove("end_time"); });
                Refresh();
                game.Home();
            }
        }

        [Fact]
        public void A_challenge_reward_is_bought_with_challenge_tokens()
        {
            try
            {
                // Store item 6 trades 5 challenge tokens (item 3) for a stamina drink (item 2).
                int tokens = Items(3), drinks = Items(2);
                // Precondition from the stored data: enough tokens for one purchase.
                Assert.True(tokens >= 5);
                OpenChallenges();
                ChallengesPopup popup = game.Shown<ChallengesPopup>();
                popup.Tabs.SelectedIndex = 1;
                // Followed by OnTabChange so the popup actually switches to its rewards tab.
                popup.OnTabChange();
                // Shop rows are named after their store item id.
                popup.RewardsContainer.GetComponentsInChildren<ShopItemView>().Single(v => v.name == "ShopItem 6").BuyClicked();
                game.Shown<SaleItemPopup>().OnBuyItem();
                // Waits for the stored token count first, then checks the drink count and the
                // Items manager's cached count.
                Assert.True(game.Run(() => Items(3) == tokens - 5, 10), "not bought");
                Assert.Equal(drinks + 1, Items(2));
                Assert.True(game.Run(() => Managers.Items.GetNumItem(3) == tokens - 5, 10));
            }
            finally { game.Home(); }
        }

        private int Items(int id)
        {
            // Counts an item in the stored inventory; gives 0 when there is no entry for the id or
            // the entry has no number.
            return (int?)game.Stored["user_items"].FirstOrDefault(i => (int)i["id"] == id)?["number"] ?? 0;
        }

        [Fact]
        public void A_leader_requirement_stops_the_fight_and_offers_the_leader_choice()
        {
            try
            {
                // The hero squad trial wants the Warlord (1002); the starting leader is the Captain.
                Assert.NotEqual(1002, Managers.Deck.CurrentDeckCommander.CardID);
                OpenChallenges().Single(e => e.model.EventID == HeroSquad).OnTap();
                game.Shown<EventInfoPopup>().gameObject.SendMessage("OnFight");
                EventRequirementPopup requirement = game.Shown<EventRequirementPopup>();
                Assert.Contains("Warlord", requirement.Message.text);
                // The requirement check stops the fight before any battle is stored.
                Assert.Null(game.Stored["battle"]);
                // The popup's edit-deck button leads to the leader choice.
                requirement.OnEditDeckClick();
                game.Shown<LeaderSelectPopup>();
            }
            finally { game.Home(); }
        }

        [Fact]
        public void An_events_featured_offer_is_shown_on_Home_and_unpaid_billing_grants_nothing()
        {
            // The PvE event offers the Gem Pouch (store item 3, sold by the platform) once a day.
            game.Server.EditEvent(PvEEvent, e => { e["display_popup"] = 1; e["display_popup_delay"] = 24; e["store_item"] = 3; });
            Refresh();
            try
            {
                int gems = (int)game.Stored["user_data"]["tokens"];
                Assert.True(game.Run(() => Managers.Screen.NavigateTo(TScreen.Home, null, true), 20));
                InAppPurchasePopup offer = game.Shown<InAppPurchasePopup>(20);
                // Billing is never paid here, so the purchase must close the offer without
                // granting anything.
                offer.OnBuyItem();
                // A destroyed Unity object compares equal to null, so a popup that was removed
                // also counts as closed.
                Assert.True(game.Run(() => offer == null || offer.State == Popup.TState.Hidden, 10), "offer stayed open");
                Assert.Equal(gems, (int)game.Stored["user_data"]["tokens"]);
                // The preference defaults to "0" when the offer was never shown; any other value
                // means Home recorded showing it.
                Assert.NotEqual("0", PlayerPrefs.GetString("event_popup_shown_" + PvEEvent, "0"));
            }
            finally
            {
                game.Server.EditEvent(PvEEvent, e => { e.Remove("display_popup"); e.Remove("display_popup_delay"); e.Remove("store_item"); });
                Refresh();
                game.Home();
            }
        }

        [Fact]
        public void The_PvP_event_button_shows_the_event_and_fights_from_it()
        {
            try
            {
                game.GoTo(TScreen.PvP);
                // The event fight needs a rival, so the test waits for one before opening the
                // event popup.
                Assert.True(game.Run(() => Managers.Arena.PVPOpponent != null, 20), "no rival");
                Object.FindObjectOfType<PvPSceneController>().ShowEventPopup();
                EventInfoPopup info = game.Shown<EventInfoPopup>();
                Assert.True(game.Run(() => info.TitleText.text == "Arena Brawl", 10));
                info.gameObject.SendMessage("OnFight");
                Assert.True(game.Run(() => SceneManager.GetActiveScene().name == "CombatScreen", 20), "no combat");
                // A fight started from the PvP event popup is stored with battle type 5.
                Assert.Equal(5, (int)game.Stored["battle"]["type"]);
            }
            finally { game.Home(); }
        }

        [Fact]
        public void The_news_shows_each_running_event_with_a_banner_by_priority()
        {
            try
            {
                Object.FindObjectOfType<HomeSceneController>().ShowEventPopup();
                EventNewsPopup news = game.Shown<EventNewsPopup>();
                string[] banners = news.Container.GetComponentsInChildren<EventBannerView>().Select(b => b.gameObject.name).ToArray();
                // All eight running events get a banner, named EventView plus the id, in id order.
                Assert.Equal(Enumerable.Range(1, 8).Select(id => "EventView" + id), banners);
                // Opening the news marks each event as seen in PlayerPrefs.
                Assert.Equal(1, PlayerPrefs.GetInt("EventSeen_" + PvPEvent));
            }
            finally { game.Home(); }
        }

        [Fact]
        public void Events_are_told_apart_by_kind_and_count_their_time_left()
        {
            EventsManager events = Managers.Events;
            Assert.Equal(PvPEvent, events.CurrentPVPEvent.EventID);
            Assert.Equal(PvEEvent, events.CurrentPVEEvent.EventID);
            Assert.Equal(BurgerBoss, events.CurrentBurgerBossEvent.EventID);
            Assert.Equal(HeroSquad, events.CurrentHeroSquadEvent.EventID);
            Assert.True(events.IsBrawlEvent(PvPEvent));
            Assert.True(events.IsGuildChallengeEvent(GuildChallenge));
            Assert.False(events.IsGuildChallengeEvent(Challenge));
            Assert.True(events.IsChallengeEvent(Challenge));
            Assert.False(events.IsChallengeEvent(PvEEvent));
            Assert.Equal(new[] { Challenge, BurgerBoss, HeroSquad, GuildChallenge }, events.GetChallenges().Select(e => e.EventID));

            long end = events.GetEvent(Challenge).EndTime;
            // Time left is end time minus now, and the clock is read again after the call, so up
            // to 2 seconds of slack are allowed: with 60000 seconds remaining, anything from 59998
            // to 60000 passes.
            Assert.InRange(events.EventTimeLeft(Challenge), end - DorvaDex.AbstractManagers.GameTime.seconds - 2, end - DorvaDex.AbstractManagers.GameTime.seconds);
            // An unknown event id has no time left rather than throwing.
            Assert.Equal(0, events.EventTimeLeft(999));
        }
    }
}
