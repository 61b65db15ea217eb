using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

namespace Havoc.Tests
{
    /// <summary>The arena (PvP) screen's jobs: the rival, refreshing it, fights, the leaderboard and profiles.</summary>
    [Collection("Game")]
    public class ArenaTests
    {
        private readonly GameFixture game;

        public ArenaTests(GameFixture game)
        {
            this.game = game;
        }

        private JObject Stored { get { return game.Server.GetPlayer(Managers.Authentication.UserID); } }

        private static long Now { get { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); } }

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

        /// <summary>Opens PvP and waits until its intro has run and the rival has come.</summary>
        private PvPSceneController OpenPvP()
        {
            GoTo(TScreen.PvP, "PvPScreen");
            Assert.True(game.Run(() => Managers.Arena.PVPOpponent != null, 20), "no rival");
            return Object.FindObjectOfType<PvPSceneController>();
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
            GoTo(TScreen.Home, "HomeScreen");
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

        [Fact]
        public void Entering_PvP_shows_the_rival_the_server_gives()
        {
            PvPSceneController pvp = OpenPvP();
            try
            {
                Assert.Equal((int)Stored["rival"], Managers.Arena.PVPOpponent.UserID);
                Assert.False(string.IsNullOrEmpty(pvp.OpponentNameText.text));
                Assert.Equal(Managers.Arena.PVPOpponent.Name, pvp.OpponentNameText.text);
                Assert.Equal("+" + Managers.Arena.PVPOpponent.GoldReward, pvp.CoinRewardText.text);
            }
            finally { Home(); }
        }

        [Fact]
        public void Refreshing_the_rival_asks_once_a_session_spends_coins_and_shows_the_next_rival()
        {
            PvPSceneController pvp = OpenPvP();
            try
            {
                int before = (int)Stored["rival"], money = (int)Stored["user_data"]["money"], cost = Managers.Arena.PVPOpponent.RefreshCost;
                pvp.OnRefresh();
                game.Frames(0.5);
                Assert.Equal(before, (int)Stored["rival"]);
                CallToActionPopup confirm = Object.FindObjectsOfType<CallToActionPopup>().Single(p => p.State != Popup.TState.Hidden);
                confirm.OnAction();
                Assert.True(game.Run(() => Managers.Arena.PVPOpponent.UserID != before && pvp.OpponentNameText.text == Managers.Arena.PVPOpponent.Name, 10), "rival not refreshed");
                Assert.Equal(money - cost, (int)Stored["user_data"]["money"]);
                Assert.Equal((int)Stored["rival"], Managers.Arena.PVPOpponent.UserID);
                Assert.Equal(Managers.Arena.PVPOpponent.Name, pvp.OpponentNameText.text);
                Assert.Equal(money - cost, Managers.Player.SoftCurrency);

                // Confirmed once: the second refresh goes straight to the server.
                int second = (int)Stored["rival"];
                game.Frames(0.5);
                pvp.OnRefresh();
                Assert.True(game.Run(() => Managers.Arena.PVPOpponent.UserID != second && pvp.OpponentNameText.text == Managers.Arena.PVPOpponent.Name, 10));
                Assert.False(Shown<CallToActionPopup>());
            }
            finally { Home(); }
        }

        [Fact]
        public void Refreshing_without_the_coins_only_tells_the_player()
        {
            int money = (int)Stored["user_data"]["money"];
            PvPSceneController pvp = OpenPvP();
            try
            {
                Edit(p => p["user_data"]["money"] = 1);
                Assert.True(Managers.Player.SoftCurrency < Managers.Arena.PVPOpponent.RefreshCost);
                int before = (int)Stored["rival"];
                pvp.OnRefresh();
                game.Frames(1);
                Assert.True(Shown<MessagePopup>());
                Assert.False(Shown<CallToActionPopup>());
                Assert.Equal(before, (int)Stored["rival"]);
                Assert.Equal(1, (int)Stored["user_data"]["money"]);
            }
            finally
            {
                Edit(p => p["user_data"]["money"] = money);
                Home();
            }
        }

        [Fact]
        public void Fighting_the_rival_spends_stamina_and_goes_into_combat()
        {
            PvPSceneController pvp = OpenPvP();
            try
            {
                int stamina = (int)Stored["user_data"]["stamina"];
                pvp.OnFight();
                Assert.True(game.Run(() => SceneManager.GetActiveScene().name == "CombatScreen", 20), "no combat");
                Assert.Equal(stamina - 1, (int)Stored["user_data"]["stamina"]);
                Assert.Equal((int)Stored["rival"], (int)Stored["battle"]["enemy_id"]);
            }
            finally { Home(); }
        }

        [Fact]
        public void With_no_stamina_a_fight_or_auto_fight_offers_the_recharge_and_sends_nothing()
        {
            int stamina = (int)Stored["user_data"]["stamina"];
            Edit(p => { p["user_data"]["stamina"] = 0; p["user_data"]["last_stam_update_time"] = Now; });
            PvPSceneController pvp = OpenPvP();
            try
            {
                Assert.Equal(0, Managers.Player.Stamina);
                pvp.OnFight();
                game.Frames(1);
                Assert.True(Shown<RechargePopup>());
                Managers.Popup.HideAllPopups(true);
                game.Frames(1);
                pvp.OnAutoFight();
                game.Frames(1);
                Assert.True(Shown<RechargePopup>());
                Assert.Equal("PvPScreen", SceneManager.GetActiveScene().name);
                Assert.Null(Stored["battle"]);
            }
            finally
            {
                Edit(p => p["user_data"]["stamina"] = stamina);
                Home();
            }
        }

        [Fact]
        public void Auto_fighting_the_rival_shows_the_result_in_place_and_counts_the_win()
        {
            PvPSceneController pvp = OpenPvP();
            try
            {
                int wins = (int)Stored["pvp_data"]["win_count"], stamina = (int)Stored["user_data"]["stamina"];
                pvp.OnAutoFight();
                Assert.True(game.Run(() => Shown<VictoryPopup>() || Shown<DefeatPopup>(), 20), "no result shown");
                Assert.Equal("PvPScreen", SceneManager.GetActiveScene().name);
                Assert.Equal(stamina - 1, (int)Stored["user_data"]["stamina"]);
                Assert.Null(Stored["battle"]);
                if (Shown<VictoryPopup>())
                {
                    Assert.Equal(wins + 1, (int)Stored["pvp_data"]["win_count"]);
                    Assert.Equal(wins + 1, Managers.Arena.PlayerPvPData.WinCount);
                }
            }
            finally { Home(); }
        }

        [Fact]
        public void The_leaderboard_lists_the_server_rankings_and_a_profile_shows_the_server_answer()
        {
            PvPSceneController pvp = OpenPvP();
            try
            {
                pvp.ShowLeaderboardRankings();
                var board = Object.FindObjectOfType<PvPLeaderboardPopup>();
                Assert.True(game.Run(() => board.PlayerListContainer.GetComponentsInChildren<LeaderboardEntryView>().Length > 0, 10), "no rankings");
                Assert.True(board.RankingsPanel.activeSelf);
                var rows = board.PlayerListContainer.GetComponentsInChildren<LeaderboardEntryView>();
                Assert.Contains(rows, r => r.NameText.text == "Mara" && r.RankText.text == "#1" && r.StatText.text == "150");
                Assert.Single(rows, r => r.IsPlayer);
                Managers.Popup.HideAllPopups(true);
                game.Frames(0.5);

                var profile = Managers.Popup.Load<PlayerProfilePopup>().Init(9002);
                profile.Show();
                Assert.True(game.Run(() => profile.Content.activeSelf, 10), "profile never came");
                Assert.Equal("Mara", profile.PlayerName.text);
            }
            finally { Home(); }
        }

        [Fact]
        public void Ranks_are_found_by_level_and_points()
        {
            // pvp_ranks: rank 1 up to 100 points, rank 2 (the highest) up to its own maximum.
            ArenaManager arena = Managers.Arena;
            Assert.Equal(1, arena.GetRankData(0).Id);
            Assert.Equal(arena.RankData.Last().Id, arena.GetRankData(99).Id);
            int firstMax = arena.GetRankData(1).MaxPoints;
            Assert.Equal(1, arena.GetTierForPoints(firstMax - 1));
            Assert.Equal(2, arena.GetTierForPoints(firstMax));
            Assert.Equal(0, arena.GetTierForPoints(arena.RankData.Last().MaxPoints));
            Assert.Equal(0, arena.GetRankBasePoints(1));
            Assert.Equal(firstMax, arena.GetRankBasePoints(2));
            Assert.Equal(firstMax + 5, arena.GetPoints(2, 5));
        }

        [Fact]
        public void A_win_streak_counts_down_on_the_PvP_screen_and_reads_zero_once_over()
        {
            Edit(p => p["pvp_data"]["winstreak_data"] = new JObject { ["wins"] = 3, ["max_wins"] = 10, ["end_time"] = Now + 125, ["bonus"] = 0.25 });
            PvPSceneController pvp = OpenPvP();
            try
            {
                Assert.Equal(3, Managers.Arena.WinStreak);
                Assert.Equal(0.25f, Managers.Arena.WinStreakBonus);
                Assert.True(game.Run(() => pvp.WinStreakTimerText.text.StartsWith("02:0"), 5), pvp.WinStreakTimerText.text);
                Assert.True(pvp.WinStreakPanel.gameObject.activeSelf);

                Edit(p => p["pvp_data"]["winstreak_data"]["end_time"] = Now - 1);
                Assert.Equal(0, Managers.Arena.WinStreak);
                Assert.Equal(0f, Managers.Arena.WinStreakBonus);
            }
            finally
            {
                Edit(p => p["pvp_data"]["winstreak_data"] = new JObject { ["wins"] = 0, ["max_wins"] = 10, ["end_time"] = 0, ["bonus"] = 0 });
                Home();
            }
        }
    }
}
