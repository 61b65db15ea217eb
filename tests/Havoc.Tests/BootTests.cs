/*
 * Checks what the shared boot leaves behind and the game's server plumbing against the game server
 * run by GameFixture. It covers the account and managers after boot, the fields a request carries,
 * message signing, JSON answer reading, and recovery when the server goes away. The tests share
 * one booted game, so each one must leave it usable: the lost-server test restarts the server in a
 * finally block and boots the game again before it returns.
 */
using System.Collections;
using System.Reflection;
using DorvaDex;
using DorvaDex.Data;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Havoc.Tests
{
    /// <summary>
    /// The "Game" collection binds this class to GameCollection, so it shares the single
    /// GameFixture with every other class in that collection, and xunit runs those tests one after
    /// another rather than in parallel.
    /// </summary>
    [Collection("Game")]
    public class BootTests
    {
        private readonly GameFixture game;

        /// <summary>
        /// xunit passes in the collection's single fixture, which has already booted the game and
        /// reached Home.
        /// </summary>
        public BootTests(GameFixture game)
        {
            this.game = game;
        }

        [Fact]
        public void Boot_makes_an_account_starts_every_manager_and_reaches_home()
        {
            // Boot must have created an account: the id is saved in PlayerPrefs under "user_id",
            // and the server holds a player for it.
            string userId = Managers.Authentication.UserID;
            Assert.False(string.IsNullOrEmpty(userId));
            Assert.Equal(userId, PlayerPrefs.GetString("user_id"));
            Assert.NotNull(game.Server.GetPlayer(userId));
            Assert.True(AbstractManagers.IsReady);
            // FlattenHierarchy also picks up public static properties inherited from a base class;
            // only properties marked with ManagerAttribute are checked, and each of them must
            // report Started.
            foreach (PropertyInfo p in typeof(Managers).GetProperties(BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy))
            {
                if (p.GetCustomAttribute<ManagerAttribute>() == null) continue;
                Assert.Equal(TManagerStatus.Started, ((IManager)p.GetValue(null)).Status);
            }
            Assert.Equal(TScreen.Home, Managers.Screen.CurrentScreen);
            Assert.NotNull(Object.FindObjectOfType<HomeSceneController>());
            Assert.Equal(userId, Managers.Player.UserID.ToString());
            // The last local update must fall within the past hour, counted in Unix seconds from
            // the local clock.
            long now = System.DateTimeOffset.Now.ToUnixTimeSeconds();
            Assert.InRange(Managers.Player.LastLocalUpdateTime, now - 3600, now);
        }

        [Fact]
        public void A_request_carries_the_credentials_the_message_and_the_registered_common_fields()
        {
            // A new client aimed at the fixture's URL; the test reads the request back from the
            // "request" object of the server's answer.
            var server = new SynapseServer(game.Url);
            server.SetCredentials(Managers.Authentication.UserID, Managers.Authentication.Password);
            // The bool argument arrives as the string "True", because it is sent in its string
            // form rather than as a JSON boolean.
            WWW www = server.CallAPI("getVersionNumber", new Hashtable { { "flag", true } }, true);
            // Runs frames until the WWW download finishes, giving up after the default 15 seconds.
            Assert.True(game.Run(() => www.isDone));
            JObject request = (JObject)JObject.Parse(www.text)["request"];
            Assert.Equal("getVersionNumber", (string)request["message"]);
            Assert.Equal(Managers.Authentication.UserID, (string)request["user_id"]);
            Assert.Equal(Managers.Authentication.Password, (string)request["password"]);
            Assert.Equal(AppInfo.CLIENT_VERSION.ToString(), (string)request["client_version"]);
            Assert.Equal("Droid", (string)request["platform"]);
            Assert.Equal("True", (string)request["flag"]);
        }

        [Fact]
        public void Messages_are_signed_with_the_user_time_and_name_and_keep_a_given_client_time()
        {
            // With no client_time given, AddMessageHash adds the current game time and signs it as
            // user id, time, message name and salt concatenated in that order.
            var service = new TyrantMobileService(game.Url);
            var args = new Hashtable();
            service.AddMessageHash("init", args);
            long time = (long)args["client_time"];
            // The stamped time may trail the game clock by up to 5 seconds.
            Assert.InRange(time, AbstractManagers.GameTime.seconds - 5, AbstractManagers.GameTime.seconds);
            Assert.Equal(TyrantMobileService.getHash(Managers.Authentication.UserID + time + "init" + "MESSAGE_SIGNATURE_SALT"), args["msgsig"]);

            // A client_time that is already present is kept, and that value (1234) goes into the
            // signature.
            var given = new Hashtable { { "client_time", 1234L } };
            service.AddMessageHash("recordAdBoost", given);
            Assert.Equal(TyrantMobileService.getHash(Managers.Authentication.UserID + "1234recordAdBoostMESSAGE_SIGNATURE_SALT"), given["msgsig"]);
            // Pins getHash to the fixed digest it must produce for "abc".
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", TyrantMobileService.getHash("abc"));
        }

        [Fact]
        public void Answers_are_read_with_the_games_json_rules()
        {
            var json = new JSONObject("{\"a\":\"1\",\"b\":2.5,\"c\":true,\"d\":0.5,\"e\":\"12\",\"list\":[1,{\"x\":\"y\"}],\"n\":null}", false);
            // ToJSONBool treats the string "1" and true as true and the number 0.5 as false; a
            // missing key returns the default that is passed in.
            Assert.True(json.ToJSONBool("a"));
            Assert.True(json.ToJSONBool("c"));
            Assert.False(json.ToJSONBool("d"));
            Assert.True(json.ToJSONBool("missing", true));
            // A numeric string such as "12" is read as an int, and a missing key yields the given
            // default of 7.
            Assert.Equal(12, json.ToJSONInt("e"));
            Assert.Equal(2.5f, json.ToJSONFloat("b"));
            Assert.Equal(7, json.ToJSONInt("missing", 7));
            Assert.Equal("y", json.GetField("list").list[1].GetField("x").str);
            Assert.Equal(2, json.GetField("list").list.Count);

            // An empty answer counts as success; only an explicit result of false fails, and its
            // message comes from the result_message array.
            var ok = new GameServiceResponse(new JSONObject("{}", false));
            Assert.True(ok.Response.Result);
            var failed = new GameServiceResponse(new JSONObject("{\"result\":false,\"result_message\":[\"Not enough gems\"]}", false));
            Assert.False(failed.Response.Result);
            Assert.Equal("Not enough gems", failed.Response.ResultMessage);
        }

        [Fact]
        public void Lost_server_goes_to_lost_connection_and_retry_restarts_the_boot()
        {
            game.Server.Stop();
            try
            {
                // With the server stopped, the update request fails and the game switches to the
                // LostConnection scene.
                Managers.Initialization.UpdateGame();
                Assert.True(game.Run(() => SceneManager.GetActiveScene().name == "LostConnection"));
                var lost = Object.FindObjectOfType<ConnectionLostSceneController>();
                Assert.True(game.Run(() => lost.RetryButton.activeSelf));
                lost.OnRetry();
                game.Frames(1);
                // One frame after a retry, the button must still be shown, because the retry
                // cannot reach the stopped server.
                Assert.True(lost.RetryButton.activeSelf, "retry must fail while the server is down");
            }
            finally
            {
                // Restarting the server in the finally block keeps later tests working even when
                // an assertion above fails.
                game.Restart();
            }
            // With the server back, a retry reboots through BootLoader and ends on Home, leaving
            // the game ready for the next test.
            Object.FindObjectOfType<ConnectionLostSceneController>().OnRetry();
            Assert.True(game.Run(() => SceneManager.GetActiveScene().name == "BootLoader"));
            Assert.True(game.Run(() => AbstractManagers.IsReady, 60));
            Assert.True(game.Run(() => SceneManager.GetActiveScene().name == "HomeScreen", 30));
        }
    }
}
