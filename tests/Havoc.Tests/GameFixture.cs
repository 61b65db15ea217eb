using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Havoc.Tests
{
    /// <summary>
    /// One booted game per test run: the game-server stand-in on the URL in AppInfo.json, a fresh
    /// HAVOC_DATA folder, BootLoader built as the player builds it, frames run until the managers are
    /// ready and the Home screen has loaded.
    /// </summary>
    public sealed class GameFixture : IDisposable
    {
        public GameServer.StandInServer Server { get; private set; }
        public string Url { get; private set; }

        public GameFixture()
        {
            string root = Path.Combine(Path.GetTempPath(), "havoc-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("HAVOC_DATA", Path.Combine(root, "game"));
            Environment.SetEnvironmentVariable("HAVOC_SERVER_DATA", Path.Combine(root, "server"));
            Url = Player.Program.ServerUrl();
            Server = GameServer.StandInServer.Start(Url);
            Supersonic.OfferwallCallback = (user, gems) => Server.CreditOfferwall(user, gems);
            EngineLoop.SceneBuilder = Player.SceneTable.Build;
            SceneManager.LoadScene("BootLoader");
            Assert.True(Run(() => DorvaDex.AbstractManagers.IsReady, 60), "managers never became ready");
            // A fresh account starts on the first-run intro. The player skips the tutorial (skipTutorial), and
            // the next start opens Home.
            Assert.True(Run(() => SceneManager.GetActiveScene().name == "IntroScreen", 30), "a fresh account never started on the intro");
            bool skipped = false;
            Managers.Player.SkipTutorial(r => skipped = r.Response.Result);
            Assert.True(Run(() => skipped), "the tutorial was never skipped");
            Startup.RestartGame();
            Assert.True(Run(() => SceneManager.GetActiveScene().name == "HomeScreen" && DorvaDex.AbstractManagers.IsReady, 60), "Home never loaded");
            Home();
        }

        /// <summary>Starts the game-server stand-in again after a test stopped it.</summary>
        public void Restart()
        {
            Server = GameServer.StandInServer.Start(Url);
        }

        /// <summary>Runs frames until the condition holds or the timeout passes.</summary>
        public bool Run(Func<bool> condition, double timeoutSeconds = 15)
        {
            return EngineLoop.RunUntil(condition, timeoutSeconds);
        }

        /// <summary>Runs frames for the given real time.</summary>
        public void Frames(double seconds)
        {
            EngineLoop.RunUntil(() => false, seconds);
        }

        /// <summary>The player as the game-server stand-in stores it.</summary>
        public JObject Stored { get { return Server.GetPlayer(Managers.Authentication.UserID); } }

        /// <summary>Edits the stored player; the game reads it back on its next update.</summary>
        public void Edit(Action<JObject> edit)
        {
            Server.EditPlayer(Managers.Authentication.UserID, edit);
        }

        /// <summary>How many of the item the stored player holds.</summary>
        public int StoredItem(int id)
        {
            return (int?)Stored["user_items"].FirstOrDefault(i => (int)i["id"] == id)?["number"] ?? 0;
        }

        /// <summary>The game reads its data again (the update message, as on a refresh) and this waits for the answer.</summary>
        public void Refresh()
        {
            bool updated = false;
            Callback onUpdate = () => updated = true;
            Messenger.AddListener(MessengerEvents.INITIAL_DATA_UPDATED, onUpdate);
            try
            {
                Managers.Initialization.StartCoroutine(Managers.Initialization.ForceRefresh());
                Assert.True(Run(() => updated, 20), "the game data never came again");
            }
            finally { Messenger.RemoveListener(MessengerEvents.INITIAL_DATA_UPDATED, onUpdate); }
        }

        /// <summary>ScreenManager's flag for a screen still loading (its transition still running).</summary>
        private static readonly System.Reflection.FieldInfo Loading = typeof(ScreenManager).GetField("_isLoading", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

        /// <summary>
        /// Navigates once the screen manager takes the request (forced, so a test left on the same screen starts it
        /// afresh), waits for the scene and closes what its entry shows (quests done, rewards) as a player would.
        /// </summary>
        public void GoTo(TScreen screen)
        {
            string scene = TScreenNames.Get(screen);
            Assert.True(Run(() => Managers.Screen.NavigateTo(screen, null, true), 20), "could not leave " + Managers.Screen.CurrentScreen);
            Assert.True(Run(() => SceneManager.GetActiveScene().name == scene && !(bool)Loading.GetValue(Managers.Screen), 30), scene + " never loaded");
            Assert.True(Run(() =>
            {
                foreach (Popup p in UnityEngine.Object.FindObjectsOfType<Popup>())
                    if (p.State == Popup.TState.Visible && p.CanClose && !(p is LoadingPopup)) p.Hide();
                return Managers.Screen.TouchEnabled && !(bool)Loading.GetValue(Managers.Screen);
            }, 20), scene + " never took touches");
        }

        /// <summary>Ends a battle left running and goes back Home with no popup open.</summary>
        public void Home()
        {
            if (Stored != null && Stored["battle"] != null)
            {
                bool forfeited = false;
                Managers.Combat.ForfeitBattle(x => forfeited = true);
                Run(() => forfeited);
            }
            Managers.Popup.HideAllPopups(true);
            if (SceneManager.GetActiveScene().name != "HomeScreen" || Managers.Screen.CurrentScreen != TScreen.Home) GoTo(TScreen.Home);
            Assert.True(Run(() =>
            {
                if (Managers.Popup.popupIsOpen) Managers.Popup.HideAllPopups(true);
                return !Managers.Popup.popupIsOpen && Managers.Popup.queueIsEmpty;
            }, 20), "a popup stayed open on Home");
        }

        /// <summary>Waits for a visible popup of the type.</summary>
        public T Shown<T>(double seconds = 10) where T : Popup
        {
            T popup = null;
            Assert.True(Run(() => (popup = UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(p => p.State == Popup.TState.Visible)) != null, seconds), typeof(T).Name + " never showed; open: "
                + string.Join(", ", UnityEngine.Object.FindObjectsOfType<Popup>().Select(p => p.GetType().Name + " " + p.State)));
            return popup;
        }

        public void Dispose()
        {
            EngineLoop.Shutdown();
            Server.Stop();
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}
