/*
 * Tests for the arena (PvP) screen, run against the shared GameFixture, whose game.Stored holds
 * the data the game reads and writes. They cover the rival, refreshing it, fights, the
 * leaderboard, profiles, ranks and the win streak. Most tests open the screen with OpenPvP, then
 * act through the PvPSceneController's handlers. They then check the screen's texts and
 * Managers.Arena and Managers.Player against game.Stored. To change the player's data, a test uses
 * Edit, which writes to game.Stored and lets the game read it back. Every test returns home in
 * finally, and a test that changed stored values restores them first, because the next test in the
 * "Game" collection shares the same game.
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
    /// <summary>The arena (PvP) screen's jobs: the rival, refreshing it, fights, the leaderboard and profiles.</summary>
    [Collection("Game")]
    public class ArenaTests
    {
        /// <summary>
        /// One game shared by the whole "Game" collection; its state carries over from one test to
        /// the next.
        /// </summary>
        private readonly GameFixture game;

        public ArenaTests(GameFixture game)
        {
            this.game = game;
        }

        /// <summary>
        /// Current UTC time in Unix seconds, the form the tests write into stored timestamps such
        /// as last_stam_update_time and the win streak's end_time.
        /// </summary>
        private static long Now { get { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); } }

        /// <summary>Opens PvP and waits until its intro has run and the rival has come.</summary>
        private PvPSceneController OpenPvP()
        {
            // Unlike ArenaMoreTests.OpenPvP, this leaves any popups opened on entry as they are
            // and returns as soon as the rival is set.
            game.GoTo(TScreen.PvP);
            Assert.True(game.Run(() => Managers.Arena.PVPOpponent != null, 20), "no rival");
            return Object.FindObjectOfType<PvPSceneController>();
        }

        /// <summary>Edits the stored player and lets the game read it back (the update message).</summary>
        internal static void Edit(GameFixture game, Action<JObject> edit)
        {
            game.Edit(edit);
            bool done = false;
            Managers.Events.UpdateCyclingChallenges(() => done = true);
            Assert.True(game.Run(() => done));
        }

        /// <summary>
        /// True when any instance of T is in a state other than Hidden; closed popups can stay
        /// around as hidden instances, so merely finding one is not enough.
        /// </summary>
        internal static bool IsOpen<T>() where T : Popup
        {
            return Object.FindObjectsOfType<T>().Any(p => p.State != Popup.TState.Hidden);
        }

        [Fact]
        public void Entering_PvP_shows_the_rival_the_server_gives()
        {
            PvPSceneController pvp = OpenPvP();
            try
            {
                // The rival the game shows must be the one the stored data names, by user id.
                Assert.Equal((int)game.Stored["rival"], Managers.Arena.PVPOpponent.UserID);
                Assert.False(string.IsNullOrEmpty(pvp.OpponentNameText.text));
                Assert.Equal(Managers.Arena.PVPOpponent.Name, pvp.OpponentNameText.text);
                // The reward label is "+" followed by the gold reward, so a GoldReward of 40 must
                // read "+40".
                Assert.Equal("+" + Managers.Arena.PVPOpponent.GoldReward, pvp.CoinRewardText.text);
            }
            finally { game.Home(); }
        }

        [Fact]
        public void Refreshing_the_rival_asks_once_a_session_spends_coins_and_shows_the_next_rival()
        {
            PvPSceneController pvp = OpenPvP();
            try
            {
                // Records the rival, the money and the refresh cost before refreshing, so the
                // spend can be checked exactly afterwards.
                int before = (int)game.Stored["rival"], money = (int)game.Stored["user_data"]["money"], cost = Managers.Arena.PVPOpponent.RefreshCost;
                // The first refresh only opens a confirmation: the stored rival is still the old
                // one until the CallToActionPopup's action is taken.
                pvp.OnRefresh();
                game.Frames(0.5);
                Assert.Equal(before, (int)game.Stored["rival"]);
                CallToActionPopup confirm = Object.FindObjectsOfType<CallToActionPopup>().Single(p => p.State != Popup.TState.Hidden);
                confirm.OnAction();
                // Waits for both a new rival id and its name on screen, since the two may change
                // at different times.
                Assert.True(game.Run(() => Managers.Arena.PVPOpponent.UserID != before && pvp.OpponentNameText.text == Managers.Arena.PVPOpponent.Name, 10), "rival not refreshed");
                // The coins are taken once, in the stored data and in Managers.Player alike: with
                // 500 coins and a cost of 50 both must read 450.
                Assert.Equal(money - cost, (int)game.Stored["user_data"]["money"]);
                Assert.Equal((int)game.Stored["rival"], Managers.Arena.PVPOpponent.UserID);
                Assert.Equal(Managers.Arena.PVPOpponent.Name, pvp.OpponentNameText.text);
                Assert.Equal(money - cost, Managers.Player.SoftCurrency);

                // Confirmed once: the second refresh goes straight to the server.
                int second = (int)game.Stored["rival"];
                // Half a frame passes before the second refresh. That refresh must give a new
                // rival without opening the CallToActionPopup again.
                game.Frames(0.5);
                pvp.OnRefresh();
                Assert.True(game.Run(() => Managers.Arena.PVPOpponent.UserID != second && pvp.OpponentNameText.text == Managers.Arena.PVPOpponent.Name, 10));
                Assert.False(IsOpen<CallToActionPopup>());
            }
            finally { game.Home(); }
        }

        [Fact]
        public void Refreshing_without_the_coins_only_tells_the_player()
        {
            // The real money is saved before it is set to 1, so the finally block can put it back.
            int money = (int)game.Stored["user_data"]["money"];
            PvPSceneController pvp = OpenPvP();
            try
            {
                // One coin is asserted to be below the refresh cost, so the refresh must fail. It
                // must show a MessagePopup and no confirmation, and leave the stored rival and
                // money as they were.
                Edit(game, p => p["user_data"]["money"] = 1);
                Assert.True(Managers.Player.SoftCurrency < Managers.Arena.PVPOpponent.RefreshCost);
                int before = (int)game.Stored["rival"];
                pvp.OnRefresh();
                game.Frames(1);
                game.Shown<MessagePopup>();
                Assert.False(IsOpen<CallToActionPopup>());
                Assert.Equal(before, (int)game.Stored["rival"]);
                Assert.Equal(1, (int)game.Stored["user_data"]["money"]);
            }
            finally
            {
                Edit(game, p => p["user_data"]["money"] = money);
                game.Home();
            }
        }

        [Fact]
        public void Fighting_the_rival_spends_stamina_and_goes_into_combat()
        {
            PvPSceneController pvp = OpenPvP();
            try
            {
                int stamina = (int)game.Stored["user_data"]["stamina"];
                pvp.OnFight();
                Assert.True(game.Run(() => SceneManager.GetActiveScene().name == "CombatScreen", 20), "no combat");
                // A real fight costs one stamina in the stored data, e.g. 5 becomes 4. The
                // battle's enemy must be the stored rival.
                Assert.Equal(stamina - 1, (int)game.Stored["user_data"]["stamina"]);
                Assert.Equal((int)game.Stored["rival"], (int)game.Stored["battle"]["enemy_id"]);
            }
            finally { game.Home(); }
        }

        [Fact]
        public void With_no_stamina_a_fight_or_auto_fight_offers_the_recharge_and_sends_nothing()
        {
            int stamina = (int)game.Stored["user_data"]["stamina"];
            // Stamina is set to 0 together with an update time of now, and the test asserts
            // Managers.Player.Stamina reads 0 before pressing anything. The old value is restored
            // in finally.
            Edit(game, p => { p["user_data"]["stamina"] = 0; p["user_data"]["last_stam_update_time"] = Now; });
            PvPSceneController pvp = OpenPvP();
            try
            {
                Assert.Equal(0, Managers.Player.Stamina);
                pvp.OnFight();
                game.Frames(1);
                game.Shown<RechargePopup>();
                // The first RechargePopup is closed, so the auto fight must open one of its own
                // for the second Shown check.
                Managers.Popup.HideAllPopups(true);
                game.Frames(1);
                pvp.OnAutoFight();
                game.Frames(1);
                game.Shown<RechargePopup>();
                // Neither press may leave the PvP screen or store a battle.
                Assert.Equal("PvPScreen", SceneManager.GetActiveScene().name);
                Assert.Null(game.Stored["battle"]);
            }
            finally
            {
                Edit(game, p => p["user_data"]["stamina"] = stamina);
                game.Home();
            }
        }

        [Fact]
        public void Auto_fighting_the_rival_shows_the_result_in_place_and_counts_the_win()
        {
            PvPSceneController pvp = OpenPvP();
            try
            {
                int wins = (int)game.Stored["pvp_data"]["win_count"], stamina = (int)game.Stored["user_data"]["stamina"];
                pvp.OnAutoFight();
                // Either result popup passes. The auto fight must stay on the PvP screen, cost one
                // stamina and leave no stored battle.
                Assert.True(game.Run(() => IsOpen<VictoryPopup>() || IsOpen<DefeatPopup>(), 20), "no result shown");
                Assert.Equal("PvPScreen", SceneManager.GetActiveScene().name);
                Assert.Equal(stamina - 1, (int)game.Stored["user_data"]["stamina"]);
                Assert.Null(game.Stored["battle"]);
                // The fight's outcome is not fixed, so the win count is checked only after a
                // victory: one more win in both the stored data and PlayerPvPData.
                if (IsOpen<VictoryPopup>())
                {
                    Assert.Equal(wins + 1, (int)game.Stored["pvp_data"]["win_count"]);
                    Assert.Equal(wins + 1, Managers.Arena.PlayerPvPData.WinCount);
                }
            }
            finally { game.Home(); }
        }

        [Fact]
        public void The_leaderboard_lists_the_server_rankings_and_a_profile_shows_the_server_answer()
        {
            PvPSceneController pvp = OpenPvP();
            try
            {
                pvp.ShowLeaderboardRankings();
                // The popup is looked up right after the call, so it must exist at once. Its rows
                // come later, which is why the next line waits for them.
                var board = Object.FindObjectOfType<PvPLeaderboardPopup>();
                Assert.True(game.Run(() => board.PlayerListContainer.GetComponentsInChildren<LeaderboardEntryView>().Length > 0, 10), "no rankings");
                Assert.True(board.RankingsPanel.activeSelf);
                var rows = board.PlayerListContainer.GetComponentsInChildren<LeaderboardEntryView>();
                // The rankings in the fixture's data must include a row for "Mara" at rank #1
                // showing 150, and exactly one row marked as the player.
                Assert.Contains(rows, r => r.NameText.text == "Mara" && r.RankText.text == "#1" && r.StatText.text == "150");
                Assert.Single(rows, r => r.IsPlayer);
                Managers.Popup.HideAllPopups(true);
                game.Frames(0.5);

                // Loads the profile of user id 9002 and waits until its content is active, which
                // happens only once the answer has come; the name shown must be "Mara".
                var profile = Managers.Popup.Load<PlayerProfilePopup>().Init(9002);
                profile.Show();
                Assert.True(game.Run(() => profile.Content.activeSelf, 10), "profile never came");
                Assert.Equal("Mara", profile.PlayerName.text);
            }
            finally { game.Home(); }
        }

        [Fact]
        public void Ranks_are_found_by_level_and_points()
        {
            // pvp_ranks: rank 1 up to 100 points, rank 2 (the highest) up to its own maximum.
            ArenaManager arena = Managers.Arena;
            // Levels out of range are expected to fall on the ends: level 0 gives rank 1 and level
            // 99 gives the last rank. With the 100-point first rank, 99 points is tier 1 and 100
            // points tier 2. The last rank's maximum gives tier 0, rank 2's base is 100, and
            // GetPoints(2, 5) is 105.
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
            // A streak of 3 wins ending 125 seconds from now with a bonus of 0.25; 125 seconds
            // reads 02:05, so the prefix "02:0" still matches as the timer counts down to 02:00.
            Edit(game, p => p["pvp_data"]["winstreak_data"] = new JObject { ["wins"] = 3, ["max_wins"] = 10, ["end_time"] = Now + 125, ["bonus"] = 0.25 });
            PvPSceneController pvp = OpenPvP();
            try
            {
                Assert.Equal(3, Managers.Arena.WinStreak);
                Assert.Equal(0.25f, Managers.Arena.WinStreakBonus);
                Assert.True(game.Run(() => pvp.WinStreakTimerText.text.StartsWith("02:0"), 5), pvp.WinStreakTimerText.text);
                Assert.True(pvp.WinStreakPanel.gameObject.activeSelf);

                // With end_time in the past, WinStreak and WinStreakBonus must read 0 even though
                // the stored wins are still 3.
                Edit(game, p => p["pvp_data"]["winstreak_data"]["end_time"] = Now - 1);
                Assert.Equal(0, Managers.Arena.WinStreak);
                Assert.Equal(0f, Managers.Arena.WinStreakBonus);
            }
            finally
            {
                // Restores an empty streak (no wins, end_time 0), so later tests see no active
                // streak.
                Edit(game, p => p["pvp_data"]["winstreak_data"] = new JObject { ["wins"] = 0, ["max_wins"] = 10, ["end_time"] = 0, ["bonus"] = 0 });
                game.Home();
            }
        }
    }
}
