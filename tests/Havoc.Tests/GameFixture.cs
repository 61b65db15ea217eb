using System;
using System.IO;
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
            EngineLoop.SceneBuilder = Player.SceneTable.Build;
            SceneManager.LoadScene("BootLoader");
            Assert.True(Run(() => DorvaDex.AbstractManagers.IsReady, 60), "managers never became ready");
            Assert.True(Run(() => SceneManager.GetActiveScene().name == "HomeScreen", 30), "Home never loaded");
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
