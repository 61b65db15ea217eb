using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

namespace Havoc.Tests
{
    /// <summary>The arena (PvP) screen's other jobs: practice, the rival's leader, the platinum welcome and the side buttons.</summary>
    [Collection("Game")]
    public class ArenaMoreTests
    {
        private readonly GameFixture game;

        public ArenaMoreTests(GameFixture game)
        {
            this.game = game;
        }

        private JObject Stored { get { return game.Server.GetPlayer(Managers.Authentication.UserID); } }

        private void GoTo(TScreen screen, string scene)
        {
            Assert.True(game.Run(() => Managers.Screen.NavigateTo(screen), 20), "could not leave " + Managers.Screen.CurrentScreen);
            Assert.True(game.Run(() => SceneManager.GetActiveScene().name == scene, 20), scene + " never loaded");
            Assert.True(game.Run(() => Managers.Screen.TouchEnabled && !(bool)Loading.GetValue(Managers.Screen), 20), scene + " never took touches");
        }

        /// <summary>ScreenManager's flag for a screen still loading (its transition still running).</summary>
        private static readonly System.Reflection.FieldInfo Loading = typeof(ScreenManager).GetField("_isLoading", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

        /// <summary>Opens PvP, waits for the rival and closes what its entry shows.</summary>
        private PvPSceneController OpenPvP()
        {
            GoTo(TScreen.PvP, "PvPScreen");
            Assert.True(game.Run(() => Managers.Arena.PVPOpponent != null, 20), "no rival");
            game.Frames(1);
            Managers.Popup.HideAllPopups(true);
            game.Frames(0.5);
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
            Assert.Null(Stored["battle"]);
            Assert.DoesNotContain(Object.FindObjectsOfType<Popup>(), p => p.State == Popup.TState.Visible);
        }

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
        public void A_practice_battle_costs_no_stamina_and_can_be_forfeited_back_home()
        {
            PvPSceneController pvp = OpenPvP();
            try
            {
                int stamina = (int)Stored["user_data"]["stamina"];
                pvp.OnPractice();
                Assert.True(game.Run(() => SceneManager.GetActiveScene().name == "CombatScreen", 20), "no combat");
                Assert.Equal(stamina, (int)Stored["user_data"]["stamina"]);
                Assert.Equal((int)Stored["rival"], (int)Stored["battle"]["enemy_id"]);

                bool forfeited = false;
                Managers.Combat.ForfeitBattle(x => forfeited = true);
                Assert.True(game.Run(() => forfeited, 10), "forfeit never answered");
                Assert.Null(Stored["battle"]);
            }
            finally { Home(); }
        }

        [Fact]
        public void The_rivals_leader_info_shows_its_card_and_hides_the_island_while_open()
        {
            PvPSceneController pvp = OpenPvP();
            try
            {
                pvp.ShowOppLeaderInfoPopup();
                game.Frames(0.5);
                var info = Object.FindObjectsOfType<LeaderInfoPopup>().Single(p => p.State != Popup.TState.Hidden);
                var leader = pvp.OppIsland.model;
                Assert.Equal(leader.Name, info.NameText.text);
                Assert.False(info.LevelText.gameObject.activeSelf);
                Assert.False(pvp.OppIsland.gameObject.activeSelf);
                info.Hide();
                game.Frames(0.5);
                Assert.True(pvp.OppIsland.gameObject.activeSelf);
            }
            finally { Home(); }
        }

        [Fact]
        public void The_platinum_welcome_shows_once_on_reaching_a_platinum_rank()
        {
            PlayerPrefs.DeleteKey("platinum_rank_popup");
            Edit(p => p["pvp_data"]["level"] = 2);
            try
            {
                Assert.True(Managers.Arena.PlayerPvPLevelData.IsPlatinum);
                GoTo(TScreen.PvP, "PvPScreen");
                Assert.True(game.Run(() => Shown<PlatinumWelcomePopup>(), 10), "no platinum welcome");
                Assert.True(PlayerPrefs.HasKey("platinum_rank_popup"));
                Home();

                GoTo(TScreen.PvP, "PvPScreen");
                game.Frames(2);
                Assert.False(Shown<PlatinumWelcomePopup>());
            }
            finally
            {
                Edit(p => p["pvp_data"]["level"] = 1);
                Home();
            }
        }

        [Fact]
        public void The_side_buttons_open_the_shop_quests_inventory_and_ads_popups()
        {
            PvPSceneController pvp = OpenPvP();
            try
            {
                void Opens<T>(Action press) where T : Popup
                {
                    press();
                    Assert.True(game.Run(() => Shown<T>(), 10), typeof(T).Name + " not shown");
                    Managers.Popup.HideAllPopups(true);
                    game.Frames(0.5);
                }
                Opens<ShopPopup>(pvp.ShowShopPopup);
                Opens<QuestsPopup>(pvp.ShowQuestsPopup);
                Opens<ItemsPopup>(() => pvp.gameObject.SendMessage("ShowInventoryPopup"));
                Opens<WatchAdsPopup>(pvp.ShowWatchAdsPopup);
            }
            finally { Home(); }
        }
    }
}
