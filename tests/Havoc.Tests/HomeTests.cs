/*
 * Drives the Home screen and the flows that start from it through the shared game fixture. Edits
 * to stored player data or to the server's static data reach the client through
 * Managers.Initialization.UpdateGame. Popups are found with game.Shown and driven through their
 * handler methods. Results are read from the managers, PlayerPrefs, the active scene name and the
 * stored JSON. Some tests restart the game, by Startup.RestartGame or a language change, and wait
 * for HomeScreen with AbstractManagers.IsReady before reading settings back, which shows the
 * values survive a fresh start. Tests that change shared config, options or language put them back
 * for the rest of the Game collection.
 */
using System.Linq;
using DorvaDex;
using I2.Loc;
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
        public void A_finished_quest_is_claimed_on_home_with_its_rewards_and_the_quests_popup_lists_the_open_ones()
        {
            HomeSceneController home = Home();
            // A finished quest not yet claimed: once the game data comes, Home shows it and claims it with the
            // server; closing it shows its rewards.
            game.Edit(p => p["claimed_achievements"] = new JArray());
            Managers.Initialization.UpdateGame();
            QuestCompletePopup done = game.Shown<QuestCompletePopup>(20);
            // The spinner goes once the claim is answered.
            Assert.True(game.Run(() => game.Stored["claimed_achievements"].Any(a => (int)a == 1) && !done.Loading.activeSelf), "the finished quest was never claimed");
            done.Hide();
            game.Shown<RewardPopup>();
            // After the claim no finished-but-unclaimed quest remains, so Home will not raise the
            // popup again.
            Assert.False(Managers.Achievement.GetFinishedAchievements().Any());
            home = Home();

            home.ShowQuestsPopup();
            game.Shown<QuestsPopup>();
            ServiceAchievementData veteran = Managers.Achievement.GetAchievement(2);
            // Quest 2's progress mirrors the stored missions-won count.
            Assert.Equal((int)game.Stored["user_data"]["num_missions_won"], veteran.Progress);

            bool? claimed = null;
            Managers.Achievement.CompleteAchievement(2, r => claimed = r.Response.Result);
            Assert.True(game.Run(() => claimed != null));
            // Quest 2 is not finished, so the server refuses the claim: the result is false and
            // nothing is stored.
            Assert.False(claimed.Value);
            Assert.DoesNotContain(game.Stored["claimed_achievements"], a => (int)a == 2);
            game.Home();
        }

        [Fact]
        public void A_quests_Go_link_opens_the_screen_of_what_it_counts()
        {
            // Veteran counts missions won: its link opens the campaign map.
            game.GoTo(TScreen.Home);
            Object.FindObjectOfType<HomeSceneController>().ShowQuestsPopup();
            game.Shown<QuestsPopup>().HandleQuestAction(2);
            // The failure message names the scene actually reached, to show where the link went
            // instead.
            Assert.True(game.Run(() => SceneManager.GetActiveScene().name == "MapScreen", 20), "the link stayed on " + SceneManager.GetActiveScene().name);
            game.Home();
        }

        [Fact]
        public void A_second_screen_tapped_while_one_loads_leaves_the_loading_one_current()
        {
            game.GoTo(TScreen.Home);
            HomeSceneController home = Object.FindObjectOfType<HomeSceneController>();
            // The shop request comes while the map is still loading and is ignored, so the map
            // stays the current screen.
            home.GoToMap();
            home.GoToShop();
            Assert.True(game.Run(() => SceneManager.GetActiveScene().name == "MapScreen", 20));
            Assert.Equal(TScreen.Map, Managers.Screen.CurrentScreen);
            game.Home();
        }

        [Fact]
        public void The_kong_panel_asks_the_age_first_and_the_answer_is_stored()
        {
            HomeSceneController home = Home();
            // 0 means the age has never been answered, which is why the panel asks for it first.
            Assert.Equal(0, Managers.Analytics.PlayerAge);

            home.ShowKongPopup();
            COPPACompliancePopup age = game.Shown<COPPACompliancePopup>();
            age.OnAge3();
            // The third age answer is stored as 35, both on the server and in analytics.
            Assert.True(game.Run(() => (int?)game.Stored["user_data"]["age"] == 35 && Managers.Analytics.PlayerAge == 35));
            // The popup counts as gone when hidden or when destroyed, since a destroyed Unity
            // object compares equal to null.
            Assert.True(game.Run(() => age == null || !age.IsVisible));

            home.ShowKongPopup();
            // Gives the popup time to appear before checking that no age question came up the
            // second time.
            game.Frames(0.5);
            Assert.DoesNotContain(Object.FindObjectsOfType<COPPACompliancePopup>(), p => p.IsVisible);
        }

        [Fact]
        public void The_start_up_popups_come_in_order_init_rewards_then_offerwall_rewards()
        {
            game.Home();
            PlayerPrefs.SetString("init_rewards", "{\"hc\":5,\"title\":\"VIP Reward\"}");
            PlayerPrefs.SetInt("offerwall_rewards", 7);
            // Returning to Home makes it read the two PlayerPrefs rewards.
            Managers.Screen.NavigateTo(TScreen.Home, null, true);

            RewardPopup first = game.Shown<RewardPopup>(20);
            Assert.False(PlayerPrefs.HasKey("init_rewards"));
            // The init reward is consumed first. The offerwall reward stays in PlayerPrefs until
            // the first popup is hidden.
            Assert.True(PlayerPrefs.HasKey("offerwall_rewards"), "the offerwall reward must wait for the init reward");
            first.Hide();
            Assert.True(game.Run(() => !PlayerPrefs.HasKey("offerwall_rewards")));
            game.Home();
        }

        [Fact]
        public void A_mode_above_the_players_level_stays_locked()
        {
            // Locks the arena at level 99 in the server's static config, above the player's level.
            game.Server.EditStatic(s => s["config_data"]["feature_lock"] = JArray.Parse("[{\"feature\":\"arena\",\"level\":99}]"));
            try
            {
                Managers.Initialization.UpdateGame();
                Assert.True(game.Run(() => Managers.Player.ConfigData.FeatureLockLevel(HomeSceneController.ARENA) == 99));
                HomeSceneController home = Home();
                home.GoToPvP();
                game.Frames(1);
                // A second after the tap the active scene is still HomeScreen, so the locked mode
                // never opened.
                Assert.Equal("HomeScreen", SceneManager.GetActiveScene().name);
            }
            finally
            {
                // Clears the lock and waits for the client to read 0, so later tests can reach the
                // arena.
                game.Server.EditStatic(s => s["config_data"]["feature_lock"] = new JArray());
                Managers.Initialization.UpdateGame();
                Assert.True(game.Run(() => Managers.Player.ConfigData.FeatureLockLevel(HomeSceneController.ARENA) == 0));
                game.Home();
            }
        }

        [Fact]
        public void Coming_soon_shows_a_message_and_the_back_key_on_home_asks_to_quit_and_quits()
        {
            HomeSceneController home = Home();
            home.ShowComingSoonPopup();
            game.Shown<CallToActionPopup>();
            game.Home();

            // The back key first takes down any start-up popup that came up late.
            CallToActionPopup quit = null;
            Assert.True(game.Run(() =>
            {
                quit = Object.FindObjectsOfType<CallToActionPopup>().FirstOrDefault(p => p.IsVisible);
                // Back is pressed only when no popup is visible and touch is enabled, so each
                // press reaches Home itself rather than another popup.
                if (quit == null && Managers.Screen.TouchEnabled && !Object.FindObjectsOfType<Popup>().Any(p => p.IsVisible)) EngineLoop.PressBack();
                return quit != null;
            }), "the back key on Home asks nothing");
            // Showing the quit question does not quit; only its action sets QuitRequested.
            Assert.False(EngineLoop.QuitRequested);
            quit.OnAction();
            Assert.True(EngineLoop.QuitRequested);
        }

        [Fact]
        public void Options_store_music_sound_auto_play_and_speed_which_the_next_start_reads()
        {
            Home().ShowOptionsPopup();
            OptionsPopup options = game.Shown<OptionsPopup>();
            options.MusicButton.IsOn = false;
            options.SoundButton.IsOn = false;
            options.AutoPlayButton.IsOn = true;
            // Battle speed index 2 is stored as speed 4 in the flags, as the wait below checks.
            options.BattleSpeedGroup.SelectedIndex = 2;
            Assert.True(Managers.Audio.MusicMuted && Managers.Audio.SoundMuted);
            Assert.True(game.Run(() =>
            {
                JToken flags = game.Stored["user_data"]["flags"];
                return (int)flags["music"] == 0 && (int)flags["sound"] == 0 && (int?)flags["autopilot"] == 1 && (int)flags["speed"] == 4;
            }), "the options never reached the server");

            // A restart reloads everything, so the settings read afterwards come from the stored
            // flags rather than from the popup.
            Startup.RestartGame();
            Assert.True(game.Run(() => SceneManager.GetActiveScene().name == "HomeScreen" && AbstractManagers.IsReady, 60));
            Assert.False(Managers.Player.MusicSetting);
            Assert.False(Managers.Player.SoundSetting);
            Assert.True(Managers.Player.AutoPilotSetting);
            Assert.Equal(4, Managers.Player.CombatSpeedSetting);

            Home().ShowOptionsPopup();
            options = game.Shown<OptionsPopup>();
            Assert.False(options.MusicButton.IsOn);
            Assert.Equal(2, options.BattleSpeedGroup.SelectedIndex);
            options.MusicButton.IsOn = true;
            options.SoundButton.IsOn = true;
            options.AutoPlayButton.IsOn = false;
            options.BattleSpeedGroup.SelectedIndex = 0;
            // Index 0 is stored as speed 1, and turning music back on stores 1.
            Assert.True(game.Run(() => (int)game.Stored["user_data"]["flags"]["music"] == 1 && (int)game.Stored["user_data"]["flags"]["speed"] == 1));
            game.Home();
        }

        [Fact]
        public void A_language_change_restarts_the_game_in_it_and_a_language_without_texts_is_refused()
        {
            OptionsPopup options = LanguageTab();
            Assert.Equal("English", LocalizationManager.CurrentLanguage);
            // Index 2 has no texts, so the change is refused with a message, the selection reverts
            // to 0 and the language stays English.
            options.LanguageGroup.SelectedIndex = 2;
            options.OnLanguageChange();
            game.Shown<MessagePopup>();
            Assert.Equal(0, options.LanguageGroup.SelectedIndex);
            Assert.Equal("English", LocalizationManager.CurrentLanguage);

            // Index 1 restarts the game through BootLoader; afterwards the French texts are
            // loaded, as the translated message shows.
            options.LanguageGroup.SelectedIndex = 1;
            options.OnLanguageChange();
            Assert.True(game.Run(() => SceneManager.GetActiveScene().name == "BootLoader"), "the game never restarted");
            Assert.True(game.Run(() => SceneManager.GetActiveScene().name == "HomeScreen" && AbstractManagers.IsReady, 60));
            Assert.Equal("Havoc a été mis à jour et va redémarrer.", LocalizationManager.GetTranslation("Messages/Server Refresh Message"));

            // The next start: until the language bundle is merged again, the sources have English only.
            typeof(LocalizationManager).GetField("_currentLanguage", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
            LocalizationManager.Sources[0].Import_CSV(string.Empty, "Key,Type,Desc,English");
            Assert.Equal("English", LocalizationManager.CurrentLanguage);
            Startup.RestartGame();
            Assert.True(game.Run(() => SceneManager.GetActiveScene().name == "BootLoader"));
            Assert.True(game.Run(() => SceneManager.GetActiveScene().name == "HomeScreen" && AbstractManagers.IsReady, 60));

            options = LanguageTab();
            // The stored choice survives the restart: the selection is still index 1.
            Assert.Equal(1, options.LanguageGroup.SelectedIndex);
            options.LanguageGroup.SelectedIndex = 2;
            options.OnLanguageChange();
            game.Shown<MessagePopup>();
            // A refused pick keeps the current selection, which is now 1 rather than 0.
            Assert.Equal(1, options.LanguageGroup.SelectedIndex);
            options.LanguageGroup.SelectedIndex = 0;
            options.OnLanguageChange();
            Assert.True(game.Run(() => SceneManager.GetActiveScene().name == "BootLoader"));
            Assert.True(game.Run(() => SceneManager.GetActiveScene().name == "HomeScreen" && AbstractManagers.IsReady, 60));
            Assert.Equal("English", LocalizationManager.CurrentLanguage);
            game.Home();
        }

        private OptionsPopup LanguageTab()
        {
            Home().ShowOptionsPopup();
            OptionsPopup options = game.Shown<OptionsPopup>();
            // Tab 2 is the language tab; the panel check makes sure the options popup opened on
            // it.
            options.ShowTab(2);
            Assert.True(options.LanguagePanel.activeSelf);
            return options;
        }

        private HomeSceneController Home()
        {
            // Navigating home and then looking up the controller gives a fresh reference after any
            // scene reload.
            game.Home();
            return Object.FindObjectOfType<HomeSceneController>();
        }
    }
}
