using System;
using System.Collections;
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
        // data/game.json: 1 PvE, 2 PvP (brawl), 3 challenge 301, 4 burger boss 304, 5 hero squad 303, 6 guild challenge, 7 guild war, 8 siege.
        private const int PvEEvent = 1, PvPEvent = 2, Challenge = 3, BurgerBoss = 4, HeroSquad = 5, GuildChallenge = 6;

        private readonly GameFixture game;

        public EventTests(GameFixture game)
        {
            this.game = game;
        }

        private JObject Stored { get { return game.Server.GetPlayer(Managers.Authentication.UserID); } }

        private JObject Progress(int eventId) { return (JObject)Stored["events"][eventId.ToString()]; }

        private void GoTo(TScreen screen, string scene)
        {
            Assert.True(game.Run(() => Managers.Screen.NavigateTo(screen), 20), "could not leave " + Managers.Screen.CurrentScreen);
            Settle(scene);
        }

        /// <summary>ScreenManager's flag for a screen still loading (its transition still running).</summary>
        private static readonly System.Reflection.FieldInfo Loading = typeof(ScreenManager).GetField("_isLoading", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

        /// <summary>Waits for the scene, closing what its entry shows (quests done, rewards) as a player would.</summary>
        private void Settle(string scene)
        {
            Assert.True(game.Run(() => SceneManager.GetActiveScene().name == scene, 20), scene + " never loaded");
            Assert.True(game.Run(() =>
            {
                foreach (Popup p in Object.FindObjectsOfType<Popup>())
                    if (p.State == Popup.TState.Visible && p.CanClose && !(p is LoadingPopup)) p.Hide();
                return Managers.Screen.TouchEnabled && !(bool)Loading.GetValue(Managers.Screen);
            }, 20), scene + " never took touches");
        }

        /// <summary>Ends a battle left running and goes back Home with no popup open.</summary>
        private void Home()
        {
            if (Stored["battle"] != null)
            {
                bool forfeited = false;
                Managers.Combat.ForfeitBattle(x => forfeited = true);
                game.Run(() => forfeited);
            }
            Managers.Popup.HideAllPopups(true);
            game.Frames(0.5);
            if (SceneManager.GetActiveScene().name != "HomeScreen") GoTo(TScreen.Home, "HomeScreen");
            game.Frames(0.5);
            Managers.Popup.HideAllPopups(true);
            game.Frames(0.5);
        }

        /// <summary>Edits the stored player and lets the game read it back (the update message).</summary>
        private void Edit(Action<JObject> edit)
        {
            game.Server.EditPlayer(Managers.Authentication.UserID, edit);
            bool done = false;
            Managers.Events.UpdateCyclingChallenges(() => done = true);
            Assert.True(game.Run(() => done));
        }

        private static bool Shown<T>() where T : Popup
        {
            return Object.FindObjectsOfType<T>().Any(p => p.State != Popup.TState.Hidden);
        }

        /// <summary>Opens the challenges popup from Home's island and returns its entries.</summary>
        private ChallengeEntry[] OpenChallenges()
        {
            Settle("HomeScreen");
            Object.FindObjectOfType<HomeSceneController>().ShowChallengesPopup();
            ChallengesPopup popup = Object.FindObjectOfType<ChallengesPopup>();
            Assert.True(game.Run(() => popup.State == Popup.TState.Visible, 10), "challenges never shown");
            return popup.ChallengesContainer.GetComponentsInChildren<ChallengeEntry>();
        }

        [Fact]
        public void The_challenges_popup_lists_the_running_challenges()
        {
            try
            {
                ChallengeEntry[] entries = OpenChallenges();
                Assert.Equal(new[] { Challenge, BurgerBoss, HeroSquad, GuildChallenge }, entries.Select(e => e.model.EventID));
                Assert.Equal("Trial of Might", entries[0].NameText.text);
                Assert.False(Object.FindObjectOfType<ChallengesPopup>().NoChallengesMessage.gameObject.activeSelf);
            }
            finally { Home(); }
        }

        [Fact]
        public void Fighting_a_challenge_spends_its_energy_and_goes_into_combat()
        {
            try
            {
                int energy = (int)(Progress(Challenge)?["energy"] ?? 5);
                OpenChallenges().Single(e => e.model.EventID == Challenge).OnTap();
                EventInfoPopup info = null;
                Assert.True(game.Run(() => (info = Object.FindObjectsOfType<EventInfoPopup>().FirstOrDefault(p => p.State == Popup.TState.Visible)) != null, 10), "no event info");
                info.gameObject.SendMessage("OnFight");
                Assert.True(game.Run(() => SceneManager.GetActiveScene().name == "CombatScreen", 20), "no combat");
                Assert.Equal(energy - 1, (int)Progress(Challenge)["energy"]);
                Assert.Equal(301, (int)Stored["battle"]["extra_id"]);
            }
            finally { Home(); }
        }

        [Fact]
        public void Without_challenge_energy_the_fight_offers_the_refill_which_restores_it_for_gems()
        {
            Edit(p => ((JObject)p["events"])[Challenge.ToString()]["energy"] = 0);
            try
            {
                int gems = (int)Stored["user_data"]["tokens"];
                EventInfoPopup info = Managers.Popup.Load<EventInfoPopup>().Init(Managers.Events.GetEvent(Challenge));
                info.Show();
                Assert.True(game.Run(() => info.State == Popup.TState.Visible, 10));
                info.gameObject.SendMessage("OnFight");
                game.Frames(1);
                RechargePopup refill = Object.FindObjectsOfType<RechargePopup>().Single(p => p.State != Popup.TState.Hidden);
                Assert.Null(Stored["battle"]);
                Assert.Equal("HomeScreen", SceneManager.GetActiveScene().name);

                refill.OnRechargeClick();
                Assert.True(game.Run(() => (int)Progress(Challenge)["energy"] == 5 && Managers.Events.GetEvent(Challenge).ChallengeData.Energy == 5, 10), "not refilled");
                Assert.Equal(gems - 10, (int)Stored["user_data"]["tokens"]);
            }
            finally { Home(); }
        }

        [Fact]
        public void The_burger_boss_is_fought_at_the_chosen_level_and_shows_its_rankings()
        {
            try
            {
                OpenChallenges().Single(e => e.model.EventID == BurgerBoss).OnTap();
                Settle("BurgerBossScreen");
                BurgerBossSceneController boss = Object.FindObjectOfType<BurgerBossSceneController>();
                int top = Managers.Events.CurrentBurgerBossEvent.ChallengeData.Level;
                Assert.True(top > 1);
                for (int i = 0; i < top + 1; i++) boss.gameObject.SendMessage("NextLevel");
                boss.gameObject.SendMessage("PreviousLevel");

                boss.gameObject.SendMessage("OnRankingsButtonPressed");
                Assert.True(game.Run(() => boss.GetComponentsInChildren<LeaderboardEntryView>().Any(r => r.NameText.text == "Mara"), 10), "no rankings");

                boss.gameObject.SendMessage("OnFightButtonPressed");
                Assert.True(game.Run(() => SceneManager.GetActiveScene().name == "CombatScreen", 20), "no combat");
                Assert.Equal(304, (int)Stored["battle"]["extra_id"]);
                Assert.Equal(top - 1, (int)Stored["battle"]["defend_commander_level"]);
            }
            finally { Home(); }
        }

        [Fact]
        public void A_reached_milestone_is_offered_and_claimed_once()
        {
            Edit(p => ((JObject)p["events"])[Challenge.ToString()]["points"] = 10);
            try
            {
                int money = (int)Stored["user_data"]["money"];
                ServiceEventData e = Managers.Events.GetEvent(Challenge);
                Assert.Equal(10, e.Points);
                Managers.Events.StartCoroutine(Managers.Events.ShowCompleteMilestoneRewards(e.Type));
                Assert.True(game.Run(() => Progress(Challenge)["milestones"].Any(), 10), "milestone never claimed");
                // 10 points reach tier 1 (10 points), not tier 2 (50).
                Assert.Equal(new[] { 1 }, Progress(Challenge)["milestones"].Select(t => (int)t));
                Assert.Equal(money + 100, (int)Stored["user_data"]["money"]);
                Assert.True(game.Run(() => Managers.Events.GetEvent(Challenge).MilestoneRewards.Single(m => m.MinPoints == 10).IsClaimed, 5));
                Assert.False(Managers.Events.GetEvent(Challenge).MilestoneRewards.Single(m => m.MinPoints == 50).IsClaimed);
                Assert.True(Shown<EventMilestoneCompletePopup>());
            }
            finally { Home(); }
        }

        [Fact]
        public void Claiming_an_events_rewards_grants_its_tier_once()
        {
            try
            {
                int gems = (int)Stored["user_data"]["tokens"];
                bool claimed = false;
                EventClaimRewardsPopup popup = Managers.Popup.Load<EventClaimRewardsPopup>().Init(PvPEvent);
                popup.setOnClaimed(() => claimed = true);
                popup.Show();
                Assert.True(game.Run(() => popup.State == Popup.TState.Visible, 10));
                popup.OnAction();
                Assert.True(game.Run(() => Shown<RewardPopup>(), 10), "no rewards shown");
                Assert.Equal(1, (int)Progress(PvPEvent)["has_claimed"]);
                Assert.Equal(gems + 50, (int)Stored["user_data"]["tokens"]);
                Assert.True(Managers.Events.GetEvent(PvPEvent).HasClaimed);
                Managers.Popup.HideAllPopups(true);
                Assert.True(game.Run(() => claimed, 10));
            }
            finally { Home(); }
        }

        [Fact]
        public void The_news_shows_each_running_event_with_a_banner_by_priority()
        {
            try
            {
                Object.FindObjectOfType<HomeSceneController>().ShowEventPopup();
                EventNewsPopup news = Object.FindObjectOfType<EventNewsPopup>();
                Assert.True(game.Run(() => news.State == Popup.TState.Visible, 10));
                string[] banners = news.Container.GetComponentsInChildren<EventBannerView>().Select(b => b.gameObject.name).ToArray();
                Assert.Equal(Enumerable.Range(1, 8).Select(id => "EventView" + id), banners);
                Assert.Equal(1, PlayerPrefs.GetInt("EventSeen_" + PvPEvent));
            }
            finally { Home(); }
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
            Assert.InRange(events.EventTimeLeft(Challenge), end - DorvaDex.AbstractManagers.GameTime.seconds - 2, end - DorvaDex.AbstractManagers.GameTime.seconds);
            Assert.Equal(0, events.EventTimeLeft(999));
        }
    }
}
