using System.Linq;
using DorvaDex;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Havoc.Tests
{
    /// <summary>The Home screen: quests, options, the age question, the start-up popups, locks and quitting.</summary>
    [Collection("Game")]
    public class HomeTests
    {
        private readonly GameFixture game;

        public HomeTests(GameFixture game)
        {
            this.game = game;
        }

        [Fact]
        public void A_finished_quest_is_claimed_on_home_and_the_quests_popup_lists_the_open_ones()
        {
            HomeSceneController home = ToHome();
            string id = Managers.Authentication.UserID;
            // The start-up chain shows the finished quest, which claims it with the server.
            Assert.True(game.Run(() => game.Server.GetPlayer(id)["claimed_achievements"].Any(a => (int)a == 1), 20), "the finished quest was never claimed");
            Assert.True(game.Run(() => !Managers.Achievement.GetFinishedAchievements().Any()));
            CloseAllPopups();

            home.ShowQuestsPopup();
            Assert.True(game.Run(() => Object.FindObjectOfType<QuestsPopup>()?.IsVisible == true));
            ServiceAchievementData veteran = Managers.Achievement.GetAchievement(2);
            Assert.Equal((int)game.Server.GetPlayer(id)["user_data"]["num_missions_won"], veteran.Progress);

            bool? claimed = null;
            Managers.Achievement.CompleteAchievement(2, r => claimed = r.Response.Result);
            Assert.True(game.Run(() => claimed != null));
            Assert.False(claimed.Value);
            Assert.DoesNotContain(game.Server.GetPlayer(id)["claimed_achievements"], a => (int)a == 2);
            CloseAllPopups();
        }

        [Fact]
        public void The_kong_panel_asks_the_age_first_and_the_answer_is_stored()
        {
            HomeSceneController home = ToHome();
            string id = Managers.Authentication.UserID;
            CloseAllPopups();
            Assert.Equal(0, Managers.Analytics.PlayerAge);

            home.ShowKongPopup();
            COPPACompliancePopup age = null;
            Assert.True(game.Run(() => (age = Object.FindObjectOfType<COPPACompliancePopup>()) != null && age.IsVisible), "no age question before the Kong panel");
            age.OnAge3();
            Assert.True(game.Run(() => (int?)game.Server.GetPlayer(id)["user_data"]["age"] == 35 && Managers.Analytics.PlayerAge == 35));
            Assert.True(game.Run(() => age == null || !age.IsVisible));

            home.ShowKongPopup();
            game.Frames(0.5);
            Assert.DoesNotContain(Object.FindObjectsOfType<COPPACompliancePopup>(), p => p.IsVisible);
        }

        [Fact]
        public void The_start_up_popups_come_in_order_init_rewards_then_offerwall_rewards()
        {
            ToHome();
            CloseAllPopups();
            PlayerPrefs.SetString("init_rewards", "{\"hc\":5,\"title\":\"VIP Reward\"}");
            PlayerPrefs.SetInt("offerwall_rewards", 7);
            Managers.Screen.NavigateTo(TScreen.Home, null, true);

            RewardPopup first = null;
            Assert.True(game.Run(() => (first = Object.FindObjectsOfType<RewardPopup>().FirstOrDefault(p => p.IsVisible)) != null, 20));
            Assert.False(PlayerPrefs.HasKey("init_rewards"));
            Assert.True(PlayerPrefs.HasKey("offerwall_rewards"), "the offerwall reward must wait for the init reward");
            first.Hide();
            Assert.True(game.Run(() => !PlayerPrefs.HasKey("offerwall_rewards")));
            CloseAllPopups();
        }

        [Fact]
        public void A_mode_above_the_players_level_stays_locked()
        {
            game.Server.EditStatic(s => s["config_data"]["feature_lock"] = JArray.Parse("[{\"feature\":\"arena\",\"level\":99}]"));
            try
            {
                Managers.Initialization.UpdateGame();
                Assert.True(game.Run(() => Managers.Player.ConfigData.FeatureLockLevel(HomeSceneController.ARENA) == 99));
                HomeSceneController home = ToHome();
                home.GoToPvP();
                game.Frames(1);
                Assert.Equal("HomeScreen", SceneManager.GetActiveScene().name);
            }
            finally
            {
                game.Server.EditStatic(s => s["config_data"]["feature_lock"] = new JArray());
                Managers.Initialization.UpdateGame();
                Assert.True(game.Run(() => Managers.Player.ConfigData.FeatureLockLevel(HomeSceneController.ARENA) == 0));
                CloseAllPopups();
            }
        }

        [Fact]
        public void Coming_soon_shows_a_message_and_the_back_key_on_home_asks_to_quit_and_quits()
        {
            HomeSceneController home = ToHome();
            CloseAllPopups();
            home.ShowComingSoonPopup();
            Assert.True(game.Run(() => Object.FindObjectsOfType<CallToActionPopup>().Any(p => p.IsVisible)));
            CloseAllPopups();

            // The back key first takes down any start-up popup that came up late.
            CallToActionPopup quit = null;
            Assert.True(game.Run(() =>
            {
                quit = Object.FindObjectsOfType<CallToActionPopup>().FirstOrDefault(p => p.IsVisible);
                if (quit == null && Managers.Screen.TouchEnabled && !Object.FindObjectsOfType<Popup>().Any(p => p.IsVisible)) EngineLoop.PressBack();
                return quit != null;
            }), "the back key on Home asks nothing");
            Assert.False(EngineLoop.QuitRequested);
            quit.OnAction();
            Assert.True(EngineLoop.QuitRequested);
        }

        private HomeSceneController ToHome()
        {
            if (SceneManager.GetActiveScene().name != "HomeScreen") Managers.Screen.NavigateTo(TScreen.Home);
            Assert.True(game.Run(() => SceneManager.GetActiveScene().name == "HomeScreen" && AbstractManagers.IsReady
                && Object.FindObjectOfType<HomeSceneController>() != null, 60));
            return Object.FindObjectOfType<HomeSceneController>();
        }

        /// <summary>Loads Home again, which takes every popup down.</summary>
        private void CloseAllPopups()
        {
            game.Run(() => Managers.Screen.NavigateTo(TScreen.Home, null, true), 10);
            Assert.True(game.Run(() => SceneManager.GetActiveScene().name == "HomeScreen" && Object.FindObjectOfType<HomeSceneController>() != null
                && !Object.FindObjectsOfType<Popup>().Any(p => p.IsVisible), 30), "Home never came back without popups");
        }
    }
}
