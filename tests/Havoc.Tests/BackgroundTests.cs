/*
 * Exercises the game's background jobs through the shared GameFixture. Each test edits the fake
 * server's static data, the environment or the player state. It then drives the managers through
 * direct calls, Messenger broadcasts and simulated frames, and asserts on popups, scenes,
 * PlayerPrefs or records the server kept. All tests run against one game in the "Game" collection,
 * so each test restores what it changed in a finally block. Several tests end by going home or
 * restarting, so the next test starts from HomeScreen with ready managers.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DorvaDex;
using I2.Loc;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Havoc.Tests
{
    /// <summary>The jobs the managers do on their own: account link, version watch, bundles, notifications,
    /// performance, data cache, analytics, experiments, audio, effects, sign-in and frame rate.</summary>
    [Collection("Game")]
    public class BackgroundTests
    {
        /// <summary>
        /// The one running game shared by every test in the collection; xUnit passes it in through
        /// the constructor.
        /// </summary>
        private readonly GameFixture game;

        public BackgroundTests(GameFixture game)
        {
            this.game = game;
        }

        /// <summary>
        /// Returns the first popup of type T whose State is anything but Hidden, or null. A hidden
        /// popup that is still in the scene counts as absent, so a null result means no such popup
        /// is showing.
        /// </summary>
        private static T Visible<T>() where T : Popup
        {
            return Object.FindObjectsOfType<T>().FirstOrDefault(p => p.State != Popup.TState.Hidden);
        }

        private void WaitForHome()
        {
            // Waits for the managers first and for HomeScreen second, each with its own limit. A
            // failure names which stage never finished.
            Assert.True(game.Run(() => AbstractManagers.IsReady, 60), "managers never became ready");
            Assert.True(game.Run(() => SceneManager.GetActiveScene().name == "HomeScreen", 30), "Home never loaded");
        }

        private void Restart()
        {
            // The BootLoader check confirms that the restart has begun before WaitForHome runs, so
            // the HomeScreen still active from before the restart cannot satisfy it early.
            global::Startup.RestartGame();
            Assert.True(game.Run(() => SceneManager.GetActiveScene().name == "BootLoader"));
            WaitForHome();
        }

        [Fact]
        public void A_profile_linked_to_the_signed_in_kongregate_player_is_taken_on_yes_and_kept_out_on_no()
        {
            // Keeps the fixture's own credentials so the finally block can put them back; every
            // later test relies on this account.
            string userId = Managers.Authentication.UserID, password = Managers.Authentication.Password;
            // Another account, to which a Kongregate player signed in first; that player now signs in here.
            GuildTests.Account linked = GuildTests.NewPlayer(game);
            // Builds the id from the linked account's id, so each run gets a fresh one.
            // getUserAccount stores the id on that account, and HAVOC_KONG_USER then presents it,
            // with a name after the space, as the player signed in on this client.
            string kong = "7" + linked.Id;
            GuildTests.Call(game, "getUserAccount", linked, "kong_id", kong);
            System.Environment.SetEnvironmentVariable("HAVOC_KONG_USER", kong + " Kim");
            try
            {
                // GetUserAccount finds the linked profile and asks through ConfirmSyncPopup.
                // Accepting replaces the current credentials with the linked account's id and
                // password.
                Managers.Authentication.GetUserAccount();
                game.Shown<ConfirmSyncPopup>().ConfirmSync();
                Assert.Equal(linked.Id, Managers.Authentication.UserID);
                Assert.Equal(linked.Password, Managers.Authentication.Password);

                // Before asking again, puts the original credentials back and broadcasts
                // CREDENTIALS_UPDATED so that listeners pick them up.
                Managers.Authentication.UserID = userId;
                Managers.Authentication.Password = password;
                Messenger.Broadcast("CREDENTIALS_UPDATED");
                Managers.Authentication.GetUserAccount();
                // Declining keeps the current id and sets NoSync.
                game.Shown<ConfirmSyncPopup>().DoNotSync();
                Assert.Equal(userId, Managers.Authentication.UserID);
                Assert.True(Managers.Authentication.NoSync);

                // Once declined, it is offered no more.
                Managers.Authentication.GetUserAccount();
                // One frame gives a popup the chance to appear before the test asserts that none
                // is visible.
                game.Frames(1);
                Assert.Null(Visible<ConfirmSyncPopup>());
                Assert.Equal(userId, Managers.Authentication.UserID);
            }
            finally
            {
                // Runs even when an assertion fails: clears the variable, clears the decline with
                // ResetSync, and restores and broadcasts the original credentials.
                System.Environment.SetEnvironmentVariable("HAVOC_KONG_USER", null);
                Managers.Authentication.ResetSync();
                Managers.Authentication.UserID = userId;
                Managers.Authentication.Password = password;
                Messenger.Broadcast("CREDENTIALS_UPDATED");
            }
        }

        [Fact]
        public void A_changed_server_version_shows_the_message_and_restarts_the_game()
        {
            // The listener is added before GetVersion so the VERSION_UPDATED broadcast cannot be
            // missed.
            bool updated = false;
            Callback onVersion = () => updated = true;
            Messenger.AddListener("VERSION_UPDATED", onVersion);
            // Parses the server version as an int and adds one, so "5" becomes "6". The client
            // then sees a version different from the one it holds.
            string next = (int.Parse(game.Server.Version) + 1).ToString();
            game.Server.Version = next;
            Managers.Initialization.GetVersion();
            Assert.True(game.Run(() => updated));
            // Removed as soon as the event is seen, so version changes in later tests do not touch
            // this closure.
            Messenger.RemoveListener("VERSION_UPDATED", onVersion);
            Assert.NotNull(Visible<MessagePopup>());
            Assert.True(game.Run(() => SceneManager.GetActiveScene().name == "BootLoader"), "the game never restarted");
            WaitForHome();
            // After the reboot the client holds the new version, which stops it from restarting
            // again.
            Assert.Equal(next, Managers.Initialization.Version);
        }

        [Fact]
        public void A_client_version_above_the_builds_shows_NewUpdatePopup_and_stops_the_boot()
        {
            try
            {
                // A client_version one above the build's CLIENT_VERSION marks this build as out of
                // date.
                game.Server.EditStatic(s => s["client_version"] = AppInfo.CLIENT_VERSION + 1);
                Managers.Initialization.UpdateGame();
                // Hiding this popup makes the next Shown wait for the popup that the boot raises,
                // instead of finding this one still up.
                game.Shown<NewUpdatePopup>().Hide();

                global::Startup.RestartGame();
                game.Shown<NewUpdatePopup>(60);
                // A few frames give the boot a chance to go on. The asserts show it stays halted
                // in BootLoader, with the managers not ready and Initialization not Started.
                game.Frames(3);
                Assert.False(AbstractManagers.IsReady);
                Assert.NotEqual(TManagerStatus.Started, Managers.Initialization.Status);
                Assert.Equal("BootLoader", SceneManager.GetActiveScene().name);
            }
            finally
            {
                // A client_version of 0 lies below any build. Restart runs after the finally
                // block, so it boots only once the server has been fixed.
                game.Server.EditStatic(s => s["client_version"] = 0);
            }
            Restart();
        }

        [Fact]
        public void The_hourly_update_goes_out_on_a_screen_change_only_once_the_hour_has_passed()
        {
            int updates = 0;
            Callback onUpdate = () => updates++;
            Messenger.AddListener(MessengerEvents.INITIAL_DATA_UPDATED, onUpdate);
            try
            {
                // A round trip within the hour must not send INITIAL_DATA_UPDATED.
                game.GoTo(TScreen.Map);
                game.GoTo(TScreen.Home);
                game.Frames(1);
                Assert.Equal(0, updates);

                // With UpdateSeconds at 0 the interval has already passed. After 1.1 seconds the
                // next screen change sends exactly one update, and SecondsSinceLastUpdate falls
                // back to about zero.
                Managers.Initialization.UpdateSeconds = 0;
                game.Frames(1.1);
                game.GoTo(TScreen.Map);
                Assert.True(game.Run(() => updates == 1));
                Assert.True(Managers.Initialization.SecondsSinceLastUpdate <= 1);
            }
            finally
            {
                // Puts back the hour, in seconds, before the listener is removed.
                Managers.Initialization.UpdateSeconds = 3600;
                Messenger.RemoveListener(MessengerEvents.INITIAL_DATA_UPDATED, onUpdate);
            }
            game.GoTo(TScreen.Home);
        }

        [Fact]
        public void The_boot_asks_before_downloading_new_bundles_and_goes_on_once_accepted()
        {
            int version = 0;
            try
            {
                // Turns on the prompt and raises every bundle's version so that each one looks
                // stale. The first bundle's new version is kept to compare with the version stored
                // under asset_bundle_version_common.unity3d.
                game.Server.EditStatic(s =>
                {
                    s["config_data"]["show_download_prompt"] = 1;
                    foreach (JToken bundle in s["asset_bundles"]) bundle["version"] = (int)bundle["version"] + 1;
                    version = (int)s["asset_bundles"][0]["version"];
                });
                global::Startup.RestartGame();
                var popup = game.Shown<AssetBundleDownloadPopup>(60);
                // The size, worded by the language bundle's text.
                Assert.True(game.Run(() => popup.DownloadLabel.text.EndsWith(" MB")));
                // While the prompt is up, the boot stays in BootLoader and the stored version is
                // unchanged.
                game.Frames(1);
                Assert.Equal("BootLoader", SceneManager.GetActiveScene().name);
                Assert.NotEqual(version, PlayerPrefs.GetInt("asset_bundle_version_common.unity3d"));

                // Hiding the popup lets the boot go on. The new version is stored once the bundles
                // are in, and the language text read afterwards comes from the refreshed bundles.
                popup.Hide();
                WaitForHome();
                Assert.True(game.Run(() => PlayerPrefs.GetInt("asset_bundle_version_common.unity3d") == version));
                Assert.Equal("Havoc has been updated and will refresh now.", LocalizationManager.GetTranslation("Messages/Server Refresh Message"));
            }
            finally
            {
                // Only the prompt flag is turned back off; the raised versions stay and now match
                // the cache. Any popup left over is hidden.
                game.Server.EditStatic(s => s["config_data"]["show_download_prompt"] = 0);
                Visible<AssetBundleDownloadPopup>()?.Hide();
            }
        }

        [Fact]
        public void Bundles_are_cached_by_version_and_unloaded_on_navigation_unless_kept_or_persistent()
        {
            var assets = Managers.Assets;
            // Bundles 1 and 3 are cached, so nothing is left to download and the size is 0. Bundle
            // 0 is already loaded, and the unknown id 99 is not.
            Assert.True(game.Run(() => assets.IsBundleCached(1) && assets.IsBundleCached(3)));
            Assert.True(assets.TryGetTotalDownloadSize(out long size));
            Assert.Equal(0, size);
            Assert.True(assets.IsBundleLoaded(0) && assets.IsBundleCached(0));
            Assert.False(assets.IsBundleLoaded(99));

            // The icon bundle is persistent: it stays loaded across screen changes.
            Assert.True(game.Run(() => assets.IsBundleLoaded(3)));
            // LoadBundle is a coroutine, so it runs on the asset manager's own StartCoroutine.
            assets.StartCoroutine(assets.LoadBundle(1));
            Assert.True(game.Run(() => assets.IsBundleLoaded(1)));
            // The first screen change leaves the kept bundle 1 loaded, and the second one unloads
            // it. The persistent bundle 3 stays loaded through both changes.
            assets.keepBundleIDs = new[] { 1 };
            game.GoTo(TScreen.Map);
            Assert.True(assets.IsBundleLoaded(1));
            game.GoTo(TScreen.Home);
            Assert.False(assets.IsBundleLoaded(1));
            Assert.True(assets.IsBundleLoaded(3));
        }

        [Fact]
        public void The_sprite_loading_test_screen_loads_its_sprites_and_the_sprite_manager_sets_sprites_by_name()
        {
            bool ready = false;
            Callback onReady = () => ready = true;
            // The SCENE_READY listener is added before GoTo so the broadcast cannot be missed.
            Messenger.AddListener(BaseMessageConstants.SCENE_READY, onReady);
            try
            {
                game.GoTo(TScreen.SpriteLoadingTest);
                Assert.True(game.Run(() => ready));
                Assert.NotNull(Object.FindObjectOfType<SpriteLoadingTestSceneController>());
            }
            finally
            {
                Messenger.RemoveListener(BaseMessageConstants.SCENE_READY, onReady);
            }

            var sprite = new GameObject("sprite").AddComponent<tk2dSprite>();
            // A sprite whose sheet is already loaded is set at once, by name.
            Managers.Sprite.LoadSprite(sprite, "icon_a");
            Assert.Equal("icon_a", sprite.CurrentSprite.name);
            bool done = false;
            // The routine form loads bundle 1 first; Routine wraps it so that done is set once it
            // finishes.
            Managers.Sprite.StartCoroutine(Routine(Managers.Sprite.LoadSpriteRoutine(sprite, "icon_b", 1), () => done = true));
            Assert.True(game.Run(() => done));
            Assert.Equal("icon_b", sprite.CurrentSprite.name);
            Assert.True(Managers.Assets.IsBundleLoaded(1));

            // A bundle load still pending does not overwrite a newer request.
            Managers.Sprite.UnloadSpriteSheet("common");
            Managers.Sprite.LoadSprite(sprite, "icon_c", 1);
            Managers.Sprite.LoadSprite(sprite, "icon_d");
            game.Frames(0.5);
            Assert.Equal("icon_d", sprite.CurrentSprite.name);
            Assert.NotNull(Managers.Sprite.getSpriteByName("icon_e"));
            Object.Destroy(sprite.gameObject);

            game.GoTo(TScreen.Home);
        }

        /// <summary>
        /// Yielding the inner enumerator makes Unity run it to the end as a nested coroutine; only
        /// then is the callback called.
        /// </summary>
        private static IEnumerator Routine(IEnumerator inner, System.Action then)
        {
            yield return inner;
            then();
        }

        [Fact]
        public void Notifications_are_scheduled_on_pause_and_quit_for_missing_energy_and_cancelled_on_resume()
        {
            var user = Managers.Player.UserData;
            int energy = user.Energy;
            try
            {
                // At full energy, pausing schedules no notification with id 1.
                EngineLoop.Pause(true);
                Assert.DoesNotContain(LocalNotification.Pending, n => n.Id == 1);
                EngineLoop.Pause(false);

                user.Energy = 0;
                int missing = Managers.Player.MaxEnergy - Managers.Player.Energy;
                Assert.True(missing > 0);
                // The fire time is the time left on the current unit plus a full recharge for each
                // remaining unit. For example, with 5 missing, 120 seconds left and 300 per unit:
                // 120 + 4 × 300 = 1320 seconds. The range allows for the time that passes before
                // the notification is scheduled.
                long seconds = Managers.Player.EnergyRechargeTimeLeft + (long)(missing - 1) * Managers.Player.EnergyRechargeTime;
                EngineLoop.Pause(true);
                var energyFull = Assert.Single(LocalNotification.Pending, n => n.Id == 1);
                Assert.InRange((energyFull.FireTime - System.DateTime.UtcNow).TotalSeconds, seconds - 3, seconds + 1);

                // Resuming cancels every pending notification.
                EngineLoop.Pause(false);
                Assert.Empty(LocalNotification.Pending);

                // SendMessage calls OnApplicationQuit on that object the way Unity does at quit,
                // and the notification is scheduled again.
                Managers.Initialization.gameObject.SendMessage("OnApplicationQuit");
                Assert.Single(LocalNotification.Pending, n => n.Id == 1);

                // With the energy setting off, pausing schedules nothing.
                Managers.Player.EnergyNotifSetting = false;
                EngineLoop.Pause(true);
                Assert.Empty(LocalNotification.Pending);
            }
            finally
            {
                // Restores the setting, resumes the game and puts back the saved energy, whatever
                // failed.
                Managers.Player.EnergyNotifSetting = true;
                EngineLoop.Pause(false);
                user.Energy = energy;
            }
        }

        [Fact]
        public void Performance_segments_are_timed_per_screen_and_reported_except_the_excluded()
        {
            try
            {
                // Turns on performance reports sent every second, with MapScreen in "segment",
                // which the asserts show is left out of reports. The wait of 1.5 seconds lets any
                // report already due go out before the count is taken.
                game.Server.EditStatic(s => s["performance_settings"] = JObject.Parse("{\"enabled\":true,\"send_interval\":1,\"segment\":[\"MapScreen\"]}"));
                Managers.Initialization.UpdateGame();
                game.Frames(1.5);
                int before = game.Server.PerformanceReports().Length;
                game.GoTo(TScreen.Map);
                game.GoTo(TScreen.Home);
                game.Frames(0.5);
                // Two screen changes must yield at least two new reports.
                Assert.True(game.Run(() => game.Server.PerformanceReports().Length > before + 1, 5));

                var segments = game.Server.PerformanceReports().Skip(before).SelectMany(r => JObject.Parse(r)["segments"]).ToList();
                Assert.DoesNotContain(segments, s => (string)s["name"] == "MapScreen");
                var home = segments.Where(s => (string)s["name"] == "HomeScreen").ToList();
                // HomeScreen must appear once with a load time above zero, and its active time
                // across reports must exceed 0.3 seconds.
                Assert.Contains(home, s => (int)s["count"] == 1 && (double)s["loading"] > 0);
                Assert.True(home.Sum(s => (double)s["active"]) > 0.3);
                // Each report covers only the time since the one before.
                Assert.All(segments, s => Assert.True((double)s["loading"] + (double)s["active"] < 2.5));
            }
            finally
            {
                // Turns reports off with a 60-second interval, and applies the change with
                // UpdateGame and a frame.
                game.Server.EditStatic(s => s["performance_settings"] = JObject.Parse("{\"enabled\":false,\"send_interval\":60,\"segment\":[]}"));
                Managers.Initialization.UpdateGame();
                game.Frames(1);
            }
        }

        [Fact]
        public void Cached_blocks_are_saved_their_versions_sent_and_replayed_when_the_server_leaves_them_out()
        {
            // data_cache.dat in persistentDataPath holds the saved blocks, skill_data among them.
            string file = Path.Combine(Application.persistentDataPath, "data_cache.dat");
            Assert.Contains("skill_data", File.ReadAllText(file));

            Restart();
            // After a restart the skill is still found, because it was loaded from the cached
            // block.
            Assert.NotNull(Managers.Card.GetSkillTypeByID("strike"));

            // Calls update directly with the player's credentials. The answer echoes the request:
            // skill_data_version "1" was sent, the server left skill_data out, and it named
            // skill_data under data_cache.
            var server = new SynapseServer(game.Url);
            server.SetCredentials(Managers.Authentication.UserID, Managers.Authentication.Password);
            WWW www = server.CallAPI("update", new Hashtable(), true);
            Assert.True(game.Run(() => www.isDone));
            JObject answer = JObject.Parse(www.text);
            Assert.Equal("1", (string)answer["request"]["skill_data_version"]);
            Assert.Null(answer["skill_data"]);
            Assert.Equal("skill_data", (string)answer["data_cache"][0]["id"]);
        }

        [Fact]
        public void Analytics_events_go_to_kongregate_and_to_amplitude_only_when_the_config_enables_it()
        {
            var kong = KongregateAPI.GetAPI().Analytics;
            // Takes the count first so that only lines sent by this test are checked.
            int sent = kong.Sent.Count;
            Managers.Analytics.SendBasicEvent("test_event", new Dictionary<string, object> { { "a", 1 } });
            Assert.Contains(kong.Sent.Skip(sent), line => line.Contains("test_event"));
            // Amplitude receives nothing while the config leaves it off.
            Assert.DoesNotContain(Amplitude.Instance.Sent, line => line.Contains("test_event"));

            try
            {
                // Setting amplitude_enabled to 1 takes effect after UpdateGame, so the test waits
                // for ConfigData before sending.
                game.Server.EditStatic(s => s["config_data"]["amplitude_enabled"] = 1);
                Managers.Initialization.UpdateGame();
                Assert.True(game.Run(() => Managers.Player.ConfigData.AmplitudeEnabled));
                Managers.Analytics.SendBasicEvent("test_event", new Dictionary<string, object> { { "a", 1 } });
                Assert.Contains(Amplitude.Instance.Sent, line => line.Contains("test_event"));
            }
            finally
            {
                // Removes the key rather than setting 0, which brings back the original config,
                // and waits until the flag reads false again.
                game.Server.EditStatic(s => ((JObject)s["config_data"]).Remove("amplitude_enabled"));
                Managers.Initialization.UpdateGame();
                Assert.True(game.Run(() => !Managers.Player.ConfigData.AmplitudeEnabled));
            }
        }

        [Fact]
        public void Experiment_variables_come_from_the_server()
        {
            try
            {
                game.Server.EditStatic(s => s["variables"] = JObject.Parse("{\"offer\":7}"));
                Managers.Initialization.UpdateGame();
                // getVariableInt reads the server's "variables" object after UpdateGame; a name
                // that is absent returns the default passed in, here 3.
                Assert.True(game.Run(() => Managers.Experiment.getVariableInt("offer") == 7));
                Assert.Equal(3, Managers.Experiment.getVariableInt("missing", 3));
            }
            finally
            {
                game.Server.EditStatic(s => s.Remove("variables"));
            }
        }

        [Fact]
        public void Music_by_name_cross_fades_onto_the_other_source_and_mute_follows_the_settings()
        {
            // MusicMuted is always the opposite of the player's MusicSetting.
            Assert.Equal(!Managers.Player.MusicSetting, Managers.Audio.MusicMuted);
            Managers.Audio.PlayCombatMusic();
            Assert.True(game.Run(() => Managers.Audio.musicSource.clip?.name == "BGCombat" || Managers.Audio.musicSource2.clip?.name == "BGCombat"));
            // Music plays on either of two sources, so the test finds the one that took BGCombat;
            // the other one is the source it faded away from.
            AudioSource combat = Managers.Audio.musicSource.clip?.name == "BGCombat" ? Managers.Audio.musicSource : Managers.Audio.musicSource2;
            AudioSource other = combat == Managers.Audio.musicSource ? Managers.Audio.musicSource2 : Managers.Audio.musicSource;
            Assert.True(game.Run(() => combat.volume == 1 && !other.isPlaying, 5));
            Managers.Audio.PlayDefaultMusic();
            // Default music cross-fades back onto the other source: it reaches volume 1 and the
            // combat source stops.
            Assert.True(game.Run(() => other.isPlaying && other.volume == 1 && !combat.isPlaying, 5));
        }

        [Fact]
        public void Start_up_caps_the_frame_rate_tries_google_play_games_and_effects_follow_the_device_quality()
        {
            // Effects: a device of low quality stops the particles of an effect that wants more.
            var effect = new GameObject("effect");
            var emitter = effect.AddComponent<ParticleEmitter>();
            // With QUALITY_HIGH requested, the emitter stays enabled only when the device quality
            // is at least high.
            Managers.Effects.EnsureQuality(effect.transform, EffectsManager.QUALITY_HIGH);
            Assert.Equal(Managers.Effects.GetDeviceQuality() >= EffectsManager.QUALITY_HIGH, emitter.enabled);
            Object.Destroy(effect);

            // Google Play Games: tried once at start, not signed in; frame rate and vSync.
            Assert.Equal(1, PlayerPrefs.GetInt("GPGStartup"));
            // In Unity, targetFrameRate is honoured only when vSyncCount is 0, so the cap of 45
            // and the vSync setting are checked together.
            Assert.Equal(45, Application.targetFrameRate);
            Assert.Equal(0, QualitySettings.vSyncCount);
        }
    }
}
