/*
 * Runs first-run flows by swapping the device to a brand-new account and back. FreshStart saves
 * the fixture player's credentials from PlayerPrefs, restarts the game, deletes them so a new
 * account is made, and clears the device's tutorial marks. Each test wraps its body in try/finally
 * so BackToTheFixturePlayer always restores those credentials and returns to Home, even after a
 * failed assertion. Results are checked in the client's managers and in the server's copy of the
 * new player, fetched by id with game.Server.GetPlayer.
 */
using System.Linq;
using DorvaDex;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Havoc.Tests
{
    /// <summary>
    /// The first-run intro and tutorial. Each test starts as a new player on this device (no account
    /// stored, no leader chosen), and ends back on Home with the fixture's player.
    /// </summary>
    [Collection("Game")]
    public class TutorialTests
    {
        private readonly GameFixture game;
        /// <summary>
        /// Set only in FreshStart and written back in BackToTheFixturePlayer, so FreshStart must
        /// run before the finally block does.
        /// </summary>
        private string _userId, _password;

        public TutorialTests(GameFixture game)
        {
            this.game = game;
        }

        [Fact]
        public void A_fresh_account_runs_the_intro_chooses_a_leader_and_a_name_and_reaches_the_first_battle()
        {
            string id = FreshStart();
            try
            {
                LeaderSelectView select = null;
                Assert.True(game.Run(() => (select = Object.FindObjectOfType<LeaderSelectView>()) != null, 15), "the IP intro never led to the leader choice");
                // The name step's trigger does not match while the leader is being chosen.
                Assert.False(Managers.Tutorial.EventTriggered("nameEntered"));

                // Leader 1004 is picked by clicking its card. Later the server's starter_hero_id
                // and the first deck's commander must both be 1004.
                Object.FindObjectsOfType<LeaderCard>().First(l => l.model.ID == 1004).OnClick();
                NameInputView name = null;
                Assert.True(game.Run(() => (name = Object.FindObjectOfType<NameInputView>()) != null, 15), "choosing a leader never asked for a name");
                // A name of spaces only is submitted first; after half a unit of game.Frames the
                // server must hold "Player".
                name.NameInput.Text = "  ";
                name.OnSubmit();
                game.Frames(0.5);
                Assert.Equal("Player", (string)game.Server.GetPlayer(id)["user_data"]["name"]);

                // A padded name must be stored as "Ace", with the spaces gone.
                name.NameInput.Text = " Ace ";
                name.OnSubmit();
                // Each frame the back key looks for a tutorial message, also while the finished intro
                // fades out, and a tap matches no step, also while the intro's last step shows.
                Assert.True(game.Run(() =>
                {
                    if (SceneManager.GetActiveScene().name == "CombatScreen")
                        return true;
                    _ = Managers.Tutorial.IsVisible;
                    Assert.False(Managers.Tutorial.EventTriggered("tap"));
                    return false;
                }, 20), "the intro never started the first battle");
                // Reaching the battle must record mission 1, mark tutorial step 1 complete and set
                // intro_viewed to 1.
                Assert.Equal(1, Managers.Mission.LastMissionID);
                JObject player = game.Server.GetPlayer(id);
                Assert.Equal("Ace", (string)player["user_data"]["name"]);
                Assert.Equal(1004, (int)player["user_data"]["starter_hero_id"]);
                Assert.Equal(1004, (int)player["user_decks"][0]["commander"]["hero_id"]);
                Assert.True(Managers.Tutorial.IsTutorialComplete(1));
                Assert.Equal(1, PlayerPrefs.GetInt("intro_viewed"));
            }
            finally
            {
                BackToTheFixturePlayer();
            }
        }

        [Fact]
        public void Skipping_the_tutorial_gives_the_starting_leader_and_missions_and_the_next_start_opens_home_in_full()
        {
            string id = FreshStart();
            try
            {
                // A fresh account has neither tutorial step done and the tutorial missions active.
                Assert.False(Managers.Tutorial.IsTutorialComplete(1));
                Assert.False(Managers.Tutorial.IsTutorialComplete(2));
                Assert.True(Managers.Mission.TutorialMissionsActive);

                bool skipped = false;
                // The callback keeps the response's Result, so the wait below passes only on a
                // successful skip.
                Managers.Player.SkipTutorial(r => skipped = r.Response.Result);
                Assert.True(game.Run(() => skipped));
                JObject user = (JObject)game.Server.GetPlayer(id)["user_data"];
                Assert.Equal(1, (int)user["flags"]["tutorial"]);
                // With no leader chosen, skipping must set the starter hero to 1001 and the
                // tutorial flag to 1, complete both steps and turn the tutorial missions off.
                Assert.Equal(1001, (int)user["starter_hero_id"]);
                Assert.True(Managers.Tutorial.IsTutorialComplete(1));
                Assert.True(Managers.Tutorial.IsTutorialComplete(2));
                Assert.False(Managers.Mission.TutorialMissionsActive);

                // After a restart, the skipped tutorial must open Home with its UI container
                // active.
                Startup.RestartGame();
                Assert.True(game.Run(() => SceneManager.GetActiveScene().name == "HomeScreen", 60), "a skipped tutorial must start on Home");
                Assert.True(Object.FindObjectOfType<HomeSceneController>().UIContainer.activeSelf);
            }
            finally
            {
                BackToTheFixturePlayer();
            }
        }

        [Fact]
        public void Before_the_tutorial_is_done_home_hides_its_menu_locks_the_deck_and_adventure_starts_the_tutorial_mission()
        {
            FreshStart();
            try
            {
                // The game runs a while on the new account before going to Home, where the UI
                // container must stay hidden.
                game.Frames(1.5);
                game.GoTo(TScreen.Home);
                var home = Object.FindObjectOfType<HomeSceneController>();
                Assert.False(home.UIContainer.activeSelf);

                // Editing the deck must be refused, leaving the active scene on Home.
                home.GoToEditDeck();
                game.Frames(1);
                Assert.Equal("HomeScreen", SceneManager.GetActiveScene().name);

                home.OnAdventureClick();
                Assert.True(game.Run(() => SceneManager.GetActiveScene().name == "CombatScreen", 20), "adventure must start the tutorial mission directly");
                // The adventure button must go straight to combat on mission 1.
                Assert.Equal(1, Managers.Mission.LastMissionID);
            }
            finally
            {
                BackToTheFixturePlayer();
            }
        }

        /// <summary>A new player on this device with the intro on: starts the game and waits for the intro.</summary>
        private string FreshStart()
        {
            _userId = PlayerPrefs.GetString("user_id");
            _password = PlayerPrefs.GetString("password");
            // The credentials are deleted right after the restart is requested. The wait below
            // then demands a UserID different from the saved one, proving that a new account was
            // made.
            Startup.RestartGame();
            PlayerPrefs.DeleteKey("user_id");
            PlayerPrefs.DeleteKey("password");
            // The device's tutorial marks go once the new account is made and before its game data comes,
            // as late answers for the old account set the leader again.
            Assert.True(game.Run(() => Managers.Authentication != null && Managers.Authentication.Status == TManagerStatus.Started
                && !string.IsNullOrEmpty(Managers.Authentication.UserID) && Managers.Authentication.UserID != _userId, 60));
            foreach (string key in new[] { "starting_commander", "intro_viewed", "TutorialComplete_1", "TutorialComplete_2" })
                PlayerPrefs.DeleteKey(key);
            Assert.True(game.Run(() => SceneManager.GetActiveScene().name == "IntroScreen", 60), "a fresh account must start on the intro");
            Assert.NotEqual(_userId, Managers.Authentication.UserID);
            // The new player must start with TutorialSetting 0.
            Assert.Equal(0, Managers.Player.TutorialSetting);
            return Managers.Authentication.UserID;
        }

        private void BackToTheFixturePlayer()
        {
            // The credentials are restored before the restart so authentication signs back in as
            // the fixture's player. The wait requires Home, ready managers and the saved UserID,
            // each within a limit of 60.
            PlayerPrefs.SetString("user_id", _userId);
            PlayerPrefs.SetString("password", _password);
            Startup.RestartGame();
            Assert.True(game.Run(() => SceneManager.GetActiveScene().name == "HomeScreen" && AbstractManagers.IsReady
                && Managers.Authentication.UserID == _userId, 60), "the fixture's player never came back to Home");
            game.Home();
        }
    }
}
