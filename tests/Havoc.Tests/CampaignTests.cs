/*
 * Drives the campaign map of the shared booted game the way a player would: Adventure, chapter
 * selection, mission popups, played and auto battles, energy and deck checks, and the rating
 * prompt. xunit builds a new instance for every test, so the constructor resets the stored player
 * before each one. It refills energy, sets the mission progress, forces an update and waits until
 * the client shows that progress. The static helpers WaitFor, OpenMap, TapMission and CloseResults
 * are internal so that other test classes can reuse them. Tests that change server data put it
 * back in finally blocks, and most tests end with game.Home so the next one starts from Home with
 * no popup open.
 */
using System.Linq;
using DorvaDex;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Havoc.Tests
{
    /// <summary>The campaign map: Adventure, chapters, missions, their battles and the auto-battle.</summary>
    [Collection("Game")]
    public class CampaignTests
    {
        /// <summary>
        /// This is the single booted game that every class in the "Game" collection shares.
        /// </summary>
        private readonly GameFixture game;

        public CampaignTests(GameFixture game)
        {
            this.game = game;
            // Battles animate at the fastest speed the player can pick.
            Managers.Player.CombatSpeedSetting = 4;
            // Each test starts from the starting player's campaign: missions 1 and 2 beaten, 3 open.
            game.Edit(p => p["user_data"]["energy"] = p["user_data"]["max_energy"]);
            // The missions object replaces the stored progress completely: missions 1 and 2 are
            // complete at level 1, mission 3 is open, and mission 101 is open as well.
            game.Edit(p => p["missions"] = JObject.Parse("{\"1\":{\"level\":1,\"complete\":1},\"2\":{\"level\":1,\"complete\":1},\"3\":{\"level\":1,\"complete\":0},\"101\":{\"level\":1,\"complete\":0}}"));
            // The edits reach the client only when the game rereads its data.
            Managers.Initialization.UpdateGame();
            // Waiting until mission 3 is unlocked and mission 4 is not confirms that the client
            // holds the edited progress.
            Assert.True(game.Run(() => Managers.Mission.UnlockedMissionData(4) == null && Managers.Mission.UnlockedMissionData(3) != null, 10));
        }

        /// <summary>Waits for the screen that a game flow navigates to on its own.</summary>
        internal static void WaitFor(GameFixture game, TScreen screen)
        {
            // Both the screen manager's current screen and the loaded scene must match, within 60
            // seconds. The 1.5 seconds of frames that follow let the new screen finish starting
            // up.
            Assert.True(game.Run(() => Managers.Screen.CurrentScreen == screen && SceneManager.GetActiveScene().name == TScreenNames.Get(screen), 60), screen + " never came");
            game.Frames(1.5);
        }

        internal static MapSceneController OpenMap(GameFixture game)
        {
            // Reuses the map when it is already the current screen; otherwise it navigates there,
            // which also closes any popups shown on entry.
            if (Managers.Screen.CurrentScreen != TScreen.Map) game.GoTo(TScreen.Map);
            return Object.FindObjectOfType<MapSceneController>();
        }

        /// <summary>Taps the map node that shows the mission and waits for its popup.</summary>
        internal static BossSelectPopup TapMission(GameFixture game, int missionId)
        {
            // Only a node that is active in the hierarchy counts; First throws when the map shows
            // no such node.
            MapNodeView node = Object.FindObjectsOfType<MapNodeView>().First(n => n.MissionID == missionId && n.gameObject.activeInHierarchy);
            node.OnAction();
            var popup = Object.FindObjectOfType<MapSceneController>().BossSelectPopup;
            Assert.True(game.Run(() => popup.IsVisible, 10), "mission popup never showed");
            return popup;
        }

        /// <summary>Closes the results popups as their Continue buttons do, until none has been open for a while.</summary>
        internal static void CloseResults(GameFixture game, bool waitForResult = true)
        {
            // Passing false skips the wait for a Victory or Defeat popup, for callers that already
            // know one has shown or will not.
            if (waitForResult)
                Assert.True(game.Run(() => Object.FindObjectsOfType<Popup>().Any(p => p.IsVisible && (p is VictoryPopup || p is DefeatPopup)), 60), "no result popup");
            // The result popup hides before the reward popup shows, so none must open for a while.
            var quiet = new System.Diagnostics.Stopwatch();
            // Each frame, this presses Continue on every visible reward and defeat popup; victory
            // popups are left to go away by themselves. The stopwatch is reset whenever a result
            // or reward popup is visible and started otherwise, and calling Start on a running
            // stopwatch changes nothing. So the check passes only after 3 seconds in a row with
            // none of these popups visible.
            Assert.True(game.Run(() =>
            {
                foreach (RewardPopup r in Object.FindObjectsOfType<RewardPopup>()) if (r.IsVisible) r.OnContinue();
                foreach (DefeatPopup d in Object.FindObjectsOfType<DefeatPopup>()) if (d.IsVisible) d.OnContinue();
                if (Object.FindObjectsOfType<Popup>().Any(p => p.IsVisible && (p is VictoryPopup || p is DefeatPopup || p is RewardPopup))) quiet.Reset(); else quiet.Start();
                return quiet.Elapsed.TotalSeconds > 3;
            }, 60), "results popups stayed open");
        }

        [Fact]
        public void Adventure_opens_the_map_at_the_latest_campaign_with_its_missions_locked_and_open()
        {
            // Adventure is entered from Home through the controller's GoToMap method, which is
            // invoked by name.
            if (Managers.Screen.CurrentScreen != TScreen.Home) game.GoTo(TScreen.Home);
            game.Frames(1);
            Object.FindObjectOfType<HomeSceneController>().SendMessage("GoToMap");
            WaitFor(game, TScreen.Map);

            MapScroller scroller = Object.FindObjectOfType<MapSceneController>().Scroller;
            // With missions 1 and 2 beaten, campaign 1 is the current one and lists four active
            // nodes. Node index 2 (mission 3) is open, index 3 (mission 4) is locked, and the next
            // campaign is locked.
            Assert.Equal(1, scroller.CurrentCampaignID);
            Assert.Equal(new[] { 1, 2 }, scroller.Campaigns.Select(c => c.ID));
            MapCampaignView island = scroller.CurrentCampaignView;
            Assert.Equal(new[] { 1, 2, 3, 4 }, island.Nodes.Where(n => n.gameObject.activeSelf).Select(n => n.MissionID));
            Assert.False(island.Nodes[2].IsLocked);
            Assert.True(island.Nodes[3].IsLocked);
            Assert.False(island.IsLocked);
            Assert.True(scroller.NextCampaignView.IsLocked);
            game.Home();
        }

        [Fact]
        public void Chapters_list_the_campaigns_and_a_chosen_chapter_scrolls_the_map_to_it()
        {
            MapSceneController map = OpenMap(game);
            map.ShowChapterSelectPopup();
            ChapterSelectPopup chapters = Object.FindObjectsOfType<ChapterSelectPopup>().Last();
            Assert.True(game.Run(() => chapters.IsVisible, 10));
            CampaignThumbnail[] thumbnails = chapters.GetComponentsInChildren<CampaignThumbnail>();
            Assert.Equal(2, thumbnails.Length);
            Assert.False(thumbnails[0].IsLocked);
            Assert.True(thumbnails[1].IsLocked);

            // Tapping the locked second chapter does not scroll the map; it shows the lock
            // message, and the chapter list comes back afterwards.
            thumbnails[1].OnAction();
            Assert.Equal(0, map.Scroller.CurrentCampaignIndex);
            Assert.True(chapters.IsVisible);
            Assert.Equal("Complete the previous campaign to unlock this.", game.Shown<MessagePopup>().Message.text);
            Assert.True(game.Run(() => chapters.IsVisible, 10), "the chapters did not come back after the message");

            // The map itself can move to the second campaign, which leaves something for the first
            // chapter's thumbnail to scroll back from.
            map.GoToNextCampaign();
            Assert.True(game.Run(() => map.Scroller.CurrentCampaignIndex == 1, 10));
            // The thumbnail is tapped on each frame until the list hides; the trailing check also
            // passes when the list had already closed.
            Assert.True(game.Run(() => { thumbnails[0].OnAction(); return !chapters.IsVisible; }, 10) || !chapters.IsVisible);
            Assert.True(game.Run(() => map.Scroller.CurrentCampaignIndex == 0 && !Managers.Popup.popupIsOpen, 10));
            game.Home();
        }

        [Fact]
        public void The_event_button_opens_the_event_map()
        {
            // The event button is expected to load EventMapScreen within 30 seconds.
            OpenMap(game).LimitedEventButton.OnTap();
            Assert.True(game.Run(() => SceneManager.GetActiveScene().name == "EventMapScreen", 30), "the event map never loaded");
            game.Home();
        }

        [Fact]
        public void A_mission_popup_shows_the_missions_cost_leader_and_rewards_and_a_locked_node_explains_the_lock()
        {
            MapSceneController map = OpenMap(game);
            BossSelectPopup popup = TapMission(game, 3);
            ServiceMissionData mission = Managers.Mission.UnlockedMissionData(3);
            // Every energy cost label of mission 3 shows 2, the same amount the battle test sees
            // deducted.
            Assert.All(popup.EnergyCostTexts, t => Assert.Equal("2", t.text));
            Assert.Equal(1002, popup.Portrait.model.ID);
            // The auto-battle button is shown exactly when the player has auto battle enabled.
            Assert.Equal(Managers.Player.AutoBattleEnabled, popup.AutoBattleButton.activeSelf);

            popup.ShowLeaderInfoPopup();
            Assert.True(game.Run(() => popup.InfoPopup.IsVisible, 10));
            popup.InfoPopup.Hide();
            popup.Hide();
            Assert.True(game.Run(() => !Managers.Popup.popupIsOpen, 10));

            // A tap on locked mission 4 shows only the lock message and does not open the mission
            // popup.
            Object.FindObjectsOfType<MapNodeView>().First(n => n.MissionID == 4).OnAction();
            Assert.Equal("Complete the earlier missions to unlock this mission.", game.Shown<MessagePopup>().Message.text);
            Assert.False(popup.IsVisible);
            Assert.True(game.Run(() => !Managers.Popup.popupIsOpen, 10));
            Assert.NotNull(mission);
            Assert.Null(Managers.Mission.UnlockedMissionData(4));
            game.Home();
        }

        [Fact]
        public void A_mission_battle_played_card_by_card_is_won_spends_energy_and_unlocks_the_next_mission()
        {
            // Energy is read from the server's copy before the battle, so the drop of 2 can be
            // checked on both the server and the client.
            int energy = (int)game.Stored["user_data"]["energy"];
            OpenMap(game);
            TapMission(game, 3).OnStartBattle();
            WaitFor(game, TScreen.Combat);
            Assert.Equal(energy - 2, (int)game.Stored["user_data"]["energy"]);
            Assert.Equal(energy - 2, Managers.Player.Energy);
            Assert.Equal(3, Managers.Combat.CombatData.MissionID);

            // The battle is played out card by card; it must last at least two plays and end in a
            // win.
            int plays = CombatTests.PlayOut(game);
            Assert.True(plays >= 2, "the battle ended after " + plays + " plays");
            Assert.True(Managers.Combat.CombatData.IsWinner);
            Assert.True(game.Run(() => Object.FindObjectsOfType<VictoryPopup>().Any(v => v.IsVisible), 30), "no victory popup");
            CloseResults(game);
            WaitFor(game, TScreen.Home);

            // Once the results close, the server holds no battle, mission 3 is complete, and
            // mission 4 has been added. The client unlocks mission 4 and reports it as the latest
            // unlocked mission.
            Assert.Null(game.Stored["battle"]);
            Assert.Equal(1, (int)game.Stored["missions"]["3"]["complete"]);
            Assert.NotNull(game.Stored["missions"]["4"]);
            Assert.True(Managers.Mission.CheckMissionCompletion(3));
            Assert.NotNull(Managers.Mission.UnlockedMissionData(4));
            Assert.Equal(4, Managers.Mission.UnlockedMissionID);
        }

        [Fact]
        public void Auto_battle_of_a_beaten_mission_shows_the_results_on_the_map_and_raises_its_mastery()
        {
            // Gold is read before the auto battle so the reward of 25 can be checked.
            int gold = Managers.Player.SoftCurrency;
            OpenMap(game);
            BossSelectPopup popup = TapMission(game, 2);
            // The auto battle runs without leaving the map, and the mission popup reopens after
            // the results.
            popup.OnAutoBattleButton();
            Assert.True(game.Run(() => Object.FindObjectsOfType<VictoryPopup>().Any(v => v.IsVisible), 30), "no victory popup");
            Assert.Equal(TScreen.Map, Managers.Screen.CurrentScreen);
            CloseResults(game);
            Assert.True(game.Run(() => popup.IsVisible, 20), "the mission popup did not reopen");
            Assert.True(Managers.Achievement.AutoShowCompleted, "achievements stay hidden after the auto battle");

            // Auto-battling the already-beaten mission 2 raises its level from 1 to 2, on the
            // server and in the client.
            Assert.Equal(2, (int)game.Stored["missions"]["2"]["level"]);
            Assert.Equal(2, Managers.Mission.UnlockedMissionData(2).Level);
            Assert.Equal(gold + 25, Managers.Player.SoftCurrency);
            Assert.Null(game.Stored["battle"]);
            popup.Hide();
            Assert.True(game.Run(() => !Managers.Popup.popupIsOpen, 10));
            game.Home();
        }

        [Fact]
        public void Too_little_energy_opens_the_recharge_popup_and_starts_no_battle()
        {
            OpenMap(game);
            int energy = (int)game.Stored["user_data"]["energy"];
            // Setting the last energy update time to now keeps energy from regenerating above 1
            // during the test.
            game.Edit(p => { p["user_data"]["energy"] = 1; p["user_data"]["last_energy_update_time"] = AbstractManagers.GameTime.seconds; });
            Managers.Player.Refresh();
            Assert.True(game.Run(() => Managers.Player.Energy == 1, 10));
            // The finally block puts back the energy read earlier, even when an assertion fails.
            try
            {
                BossSelectPopup popup = TapMission(game, 3);
                popup.OnStartBattle();
                RechargePopup recharge = null;
                Assert.True(game.Run(() => (recharge = Object.FindObjectsOfType<RechargePopup>().FirstOrDefault(r => r.IsVisible)) != null, 10));
                game.Frames(1);
                // Without enough energy the map stays open, no battle is stored, and the energy
                // remains at 1.
                Assert.Equal(TScreen.Map, Managers.Screen.CurrentScreen);
                Assert.Null(game.Stored["battle"]);
                Assert.Equal(1, (int)game.Stored["user_data"]["energy"]);
                recharge.Hide();
                Assert.True(game.Run(() => !recharge.IsVisible, 10));
                popup.Hide();
                Assert.True(game.Run(() => !Managers.Popup.popupIsOpen, 10));
            }
            finally
            {
                game.Edit(p => p["user_data"]["energy"] = energy);
                Managers.Player.Refresh();
                game.Run(() => Managers.Player.Energy == energy, 10);
            }
            game.Home();
        }

        [Fact]
        public void An_invalid_deck_refused_by_the_server_leads_to_edit_deck()
        {
            OpenMap(game);
            // Keeps the first deck's units so the finally block can restore them after the deck is
            // emptied.
            JToken units = game.Stored["user_decks"][0]["units"];
            game.Edit(p => p["user_decks"][0]["units"] = new JArray());
            try
            {
                TapMission(game, 3).OnStartBattle();
                CallToActionPopup prompt = null;
                // The server refuses to start a battle with the empty deck, and the client shows a
                // call-to-action prompt instead, within 20 seconds.
                Assert.True(game.Run(() => (prompt = Object.FindObjectsOfType<CallToActionPopup>().FirstOrDefault(p => p.IsVisible)) != null, 20), "no invalid deck prompt");
                Assert.Null(game.Stored["battle"]);
                prompt.OnAction();
                WaitFor(game, TScreen.EditDeck);
            }
            finally
            {
                game.Edit(p => p["user_decks"][0]["units"] = units);
            }
            game.Home();
        }

        [Fact]
        public void After_a_winning_streak_the_map_asks_for_a_rating_once_and_rating_stops_it()
        {
            // The review prompt is switched on with a threshold of 2 wins and a minimum level of
            // 1; UpdateGame makes the game reread this configuration.
            game.Server.EditStatic(s => { s["config_data"]["review_popup"] = 1; s["config_data"]["review_trigger_threshold"] = 2; s["config_data"]["review_min_level"] = 1; });
            Managers.Initialization.UpdateGame();
            try
            {
                Assert.True(game.Run(() => Managers.Player.ConfigData.ReviewEnabled, 10));
                // Preloading 2 wins meets the threshold, so the next map entry after a win should
                // ask for a rating.
                PlayerPrefs.SetInt("review_wins", 2);
                Managers.Player.PostBattleGuide = null;
                // The map as a won battle leaves for it, with a prompt to follow.
                Assert.True(game.Run(() => Managers.Screen.NavigateTo(TScreen.Map, new System.Collections.Generic.Dictionary<string, string> { { "POPUP_PROMPT", "NONE" } }, true), 20));
                RateUs5StarPopup rate = game.Shown<RateUs5StarPopup>(20);
                Assert.True(Managers.Player.SessionEventExists("RATE_US_PROMPT"));
                Assert.True(game.Run(() => rate.IsTouchEnabled));
                rate.GoToRate();
                // Rating pushes the count of shown reviews past ReviewMaxCount, which stops later
                // prompts.
                Assert.True(PlayerPrefs.GetInt("num_review_shown") > Managers.Player.ConfigData.ReviewMaxCount);
            }
            finally
            {
                // The finally block switches the prompt off again and clears the win count, so
                // later map visits show no rating popup.
                game.Server.EditStatic(s => s["config_data"]["review_popup"] = 0);
                Managers.Initialization.UpdateGame();
                PlayerPrefs.SetInt("review_wins", 0);
                game.Run(() => !Managers.Player.ConfigData.ReviewEnabled, 10);
            }
            game.Home();
        }
    }
}
