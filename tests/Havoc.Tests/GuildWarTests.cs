/*
 * Drives the guild rumble and guild siege screens from Home against the same shared game and
 * server, using the GuildTests helpers through the static import. A test joins or leads a guild,
 * enters a screen with EnterFromHome, acts through the scene controller or its popups, and checks
 * the client's managers and the server's stored record. Fight starts a battle, checks its stored
 * type, forfeits it and goes Home, so no battle outlives a test. Direct manager calls with result
 * callbacks show the server refusing what the UI hides, and the constructor and Dispose leave any
 * guild.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Havoc.Tests.GuildTests;
using Object = UnityEngine.Object;

namespace Havoc.Tests
{
    /// <summary>
    /// The guild rumble and the guild siege, from Home, for a player in a guild. Each test ends with the player
    /// in no guild, on Home, with no battle running.
    /// </summary>
    [Collection("Game")]
    public class GuildWarTests : IDisposable
    {
        /// <summary>
        /// The shared fixture of the "Game" collection; its game and server persist between tests.
        /// </summary>
        private readonly GameFixture game;

        public GuildWarTests(GameFixture game)
        {
            this.game = game;
            // Leaves any guild left by an earlier test, so each test starts guildless on Home.
            LeaveAnyGuild(game);
        }

        public void Dispose()
        {
            LeaveAnyGuild(game);
        }

        /// <summary>Taps Home's rumble or siege island and waits for its screen.</summary>
        private T EnterFromHome<T>(Action<HomeSceneController> go, string scene) where T : MonoBehaviour
        {
            // The caller picks the rumble or siege entry by acting on the Home controller.
            go(Object.FindObjectOfType<HomeSceneController>());
            // Scene loads take longer, so a larger timeout is given; the test waits for the scene,
            // its controller and enabled input, closing quest popups as it goes.
            Assert.True(game.Run(() =>
                {
                    DismissQuests();
                    return SceneManager.GetActiveScene().name == scene && Object.FindObjectOfType<T>() != null && tk2dUIManager.Instance.InputEnabled;
                }, 30), scene + " never loaded");
            return Object.FindObjectOfType<T>();
        }

        /// <summary>
        /// battleType is the stored battle's type: 10 for a rumble fight and 11 for a siege attack
        /// in these tests.
        /// </summary>
        private void Fight(Action start, int battleType)
        {
            start();
            Assert.True(game.Run(() => SceneManager.GetActiveScene().name == "CombatScreen", 30), "no battle started");
            Assert.Equal(battleType, (int)game.Stored["battle"]["type"]);
            bool done = false;
            // The battle is forfeited instead of played, which ends it on the server; the callback
            // sets done.
            Managers.Combat.ForfeitBattle(r => done = true);
            Assert.True(game.Run(() => done));
            // After the forfeit the server holds no battle for the player.
            Assert.Null(game.Stored["battle"]);
            game.Home();
        }

        [Fact]
        public void A_guild_member_opens_the_rumble_fights_views_the_rankings_and_sets_the_defence_deck()
        {
            // Guild 1 is expected to take part in the server's running rumble.
            Join(game, 1);
            var war = EnterFromHome<GuildWarSceneController>(h => h.GoToGuildWar(), "GuildWarScreen");
            // The war status loads after the scene, so the fight button is waited on with a longer
            // timeout.
            Assert.True(game.Run(() => Managers.GuildWar.CurrentGuildWar != null && war.FightButton.activeSelf, 20));
            // The match's guild name is read only when a match display exists, so a missing
            // display fails the test with a null.
            Assert.Equal("Iron Wolves", war.CurrentMatchDisplay != null ? Managers.GuildWar.CurrentGuildWar.GuildWarData.CurrentMatch.PlayerGuildName : null);
            // A fresh player has 5 energy; the one fight at the end leaves 4.
            Assert.Equal(5, Managers.GuildWar.CurrentGuildWar.GuildWarData.Energy);

            war.ShowMatchRankings();
            var rankings = Await<GuildWarMatchRankingsPopup>(game);
            Assert.True(game.Run(() => !rankings.Loading.activeSelf));
            Assert.Equal("Iron Wolves", rankings.GuildNameText.text);
            // The rankings list one entry for each member of the player's guild.
            Assert.Equal(Managers.Guild.Guild.MemberCount, Entries<LeaderboardEntryView>(rankings.MemberListContainer).Count());   // the guild's members
            rankings.Hide();

            int deck = Managers.Deck.Decks.First().DeckID;
            war.ShowSelectDeckPopup();
            Await<DeckSelectPopup>(game).SelectDeck(deck, true);
            Assert.True(game.Run(() => Managers.Deck.CurrentRumbleDefenseDeckID == deck));
            // The defence deck is stored under deck type "2".
            Assert.Equal(deck, (int)game.Stored["user_deck_types"]["2"]);

            Fight(() => war.OnFight(), 10);
            // Energy is kept per event in the stored events under the event id: 5 before the
            // fight, 4 after.
            Assert.Equal(4, (int)game.Stored["events"][Managers.GuildWar.CurrentGuildWar.EventID.ToString()]["energy"]);
        }

        [Fact]
        public void A_rumble_fight_needs_energy_which_each_fight_spends()
        {
            Join(game, 1);
            var war = EnterFromHome<GuildWarSceneController>(h => h.GoToGuildWar(), "GuildWarScreen");
            Assert.True(game.Run(() => Managers.GuildWar.CurrentGuildWar != null && war.FightButton.activeSelf, 20));
            // Every unit of energy is spent on a fight started straight through the manager and
            // forfeited, so 5 energy means five fights.
            int energy = Managers.GuildWar.CurrentGuildWar.GuildWarData.Energy;
            for (int i = 0; i < energy; i++)
            {
                bool? started = null;
                Managers.GuildWar.FightGuildWar(r => started = r.Response.Result);
                Assert.True(game.Run(() => started != null));
                Assert.True(started);
                bool done = false;
                Managers.Combat.ForfeitBattle(r => done = true);
                Assert.True(game.Run(() => done));
            }
            // The manager's energy changes only on a status refresh, so one is asked for before
            // checking for zero.
            Managers.GuildWar.GetGuildWarStatus(null);
            Assert.True(game.Run(() => Managers.GuildWar.CurrentGuildWar.GuildWarData.Energy == 0));

            // Out of energy: the screen only says when it refills, and the server refuses a fight.
            war.OnFight();
            game.Shown<MessagePopup>();
            // No loading popup means no fight request was sent.
            Assert.DoesNotContain(Object.FindObjectsOfType<LoadingPopup>(), p => p.State == Popup.TState.Visible);
            Assert.Null(game.Stored["battle"]);
            bool? refused = null;
            // refused is the inverse of the result, so true means the server said no.
            Managers.GuildWar.FightGuildWar(r => refused = !r.Response.Result);
            Assert.True(game.Run(() => refused != null));
            Assert.True(refused);
        }

        [Fact]
        public void A_guild_opts_in_to_the_siege_picks_its_islands_defends_one_and_attacks()
        {
            // As leader the player may opt the guild in and pick its islands.
            LeadNewGuild(game);
            var siege = EnterFromHome<GuildSiegeSceneController>(h => h.GoToGuildSiege(), "GuildSiegeScreen");
            Assert.True(game.Run(() => siege.JoinButton.gameObject.activeSelf, 20));
            // The server's siege is expected to start in the opt-in phase.
            Assert.Equal(TSiegePhase.OptIn, Managers.GuildSiege.GetSiegePhase());

            siege.OnOptInClick(null);
            Assert.True(game.Run(() => Managers.GuildSiege.GetSiegePhase() == TSiegePhase.Prep && siege.ChangeButton.gameObject.activeSelf, 20));
            Assert.True(Managers.GuildSiege.SiegeStatus.IsParticipating);

            siege.ShowIslandSelectPopup();
            var select = Await<SiegeIslandsSelectPopup>(game);
            // The entries are taken before the slots are emptied; reversing them makes the first
            // pick the last listed island, so the saved first location shows the new choice was
            // kept.
            var picks = Entries<GuildSiegeIslandSelectView>(select.ScrollerItems).Reverse().ToList();
            // The five islands the guild opted in with are emptied from their slots, then picked in reverse.
            foreach (var slot in select.SelectedIslands) select.OnSelectedIslandClick(slot.GetComponent<tk2dUIItem>());
            foreach (var pick in picks) select.OnIslandClick(pick.GetComponent<tk2dUIItem>());
            select.OnDone();
            // The first saved location must be the first island picked.
            Assert.True(game.Run(() => Managers.GuildSiege.SiegeStatus.Locations[0].LocationID == picks[0].Data.LocationID));

            var mine = siege.PlayerIslands[0];
            // The player's first island belongs to the guild, so its popup offers defending only.
            siege.OnIslandClick(mine.GetComponent<tk2dUIItem>());
            var island = Await<GuildSiegeIslandPopup>(game);
            Assert.True(island.DefendButton.gameObject.activeSelf);
            Assert.False(island.AttackButton.gameObject.activeSelf);
            island.DefendIsland();
            // Defending adds the player to that location's defenders and stores the island's slot
            // id as siege_slot.
            Assert.True(game.Run(() => Managers.GuildSiege.SiegeStatus.Locations[0].Defenders.Any(d => d.UserID == Managers.Player.UserID)));
            Assert.Equal(mine.LocationData.SlotID, (int)game.Stored["siege_slot"]);
            island.Hide();

            // The battle begins once the preparation is over; then the opponent's islands are attacked.
            Assert.True(game.Run(() => Managers.GuildSiege.GetSiegePhase() == TSiegePhase.Battle, 20));
            // The attack waits until no popup is open and the opponent's first island has data.
            Assert.True(game.Run(() => !Managers.Popup.popupIsOpen && siege.OpponentIslands[0].LocationData != null, 10));
            siege.OnIslandClick(siege.OpponentIslands[0].GetComponent<tk2dUIItem>());
            island = Await<GuildSiegeIslandPopup>(game);
            Assert.True(island.AttackButton.gameObject.activeSelf);
            Assert.False(island.DefendButton.gameObject.activeSelf);
            // An attack on an opponent island starts a battle of type 11.
            Fight(() => island.AttackIsland(), 11);
        }

        [Fact]
        public void Only_officers_opt_in_and_pick_islands_and_nobody_attacks_before_the_battle()
        {
            Account leader = NewPlayer(game);
            Call(game, "createGuild", leader, "guild_name", "Siege Ranks");
            // The player joins another account's guild as a plain member.
            Join(game, (int)game.Server.GetPlayer(leader.Id)["faction_id"]);
            var siege = EnterFromHome<GuildSiegeSceneController>(h => h.GoToGuildSiege(), "GuildSiegeScreen");
            // A plain member sees the officer waiting text instead of the join button.
            Assert.True(game.Run(() => siege.OfficerWaitingText.activeSelf, 20));
            Assert.False(siege.JoinButton.gameObject.activeSelf);
            bool? joined = null;
            // The opt-in is tried directly and the server refuses it for a member.
            Managers.GuildSiege.JoinGuildSiege(r => joined = r.Response.Result);
            Assert.True(game.Run(() => joined != null));
            Assert.False(joined);

            // The leader opts in server-side; GetGuildSiegeStatus makes the client load the new
            // phase.
            Call(game, "joinGuildSiege", leader);
            Managers.GuildSiege.GetGuildSiegeStatus();
            Assert.True(game.Run(() => Managers.GuildSiege.GetSiegePhase() == TSiegePhase.Prep && siege.PlayerIslandsContainer.activeSelf, 20));
            Assert.False(siege.ChangeButton.gameObject.activeSelf);   // a member does not change the islands
            bool? picked = null;
            // Picking islands through the manager is refused for a plain member.
            Managers.GuildSiege.SelectGuildSiegeLocation(new System.Collections.Generic.List<int> { 1 }, new System.Collections.Generic.List<int> { 2 }, r => picked = r.Response.Result);
            Assert.True(game.Run(() => picked != null));
            Assert.False(picked);

            bool? attacked = null;
            // An attack before the battle phase is refused and no battle is stored.
            Managers.GuildSiege.FightGuildSiege(1, r => attacked = r.Response.Result);
            Assert.True(game.Run(() => attacked != null));
            Assert.False(attacked);
            Assert.Null(game.Stored["battle"]);
        }

        [Fact]
        public void A_new_rumble_match_is_announced_on_the_first_visit_only()
        {
            Join(game, 1);
            // The status is loaded first, since the event id is needed to build the key.
            Managers.GuildWar.GetGuildWarStatus(null);
            Assert.True(game.Run(() => Managers.GuildWar.CurrentGuildWar != null));
            // Deleting the key that records the last announced match for this event makes this
            // visit count as the first.
            PlayerPrefs.DeleteKey("guild_war_last_match." + Managers.GuildWar.CurrentGuildWar.EventID);
            var war = EnterFromHome<GuildWarSceneController>(h => h.GoToGuildWar(), "GuildWarScreen");
            // The first visit shows the match result popup, which is closed here.
            game.Shown<GuildWarMatchResultPopup>().Hide();
            // The manager records the announced match, so later visits skip the popup.
            Assert.True(game.Run(() => Managers.GuildWar.LastMatchID == Managers.GuildWar.CurrentGuildWar.GuildWarData.CurrentMatch.MatchID));

            war.GoBack();
            Assert.True(game.Run(() => SceneManager.GetActiveScene().name == "HomeScreen" && tk2dUIManager.Instance.InputEnabled, 20));
            war = EnterFromHome<GuildWarSceneController>(h => h.GoToGuildWar(), "GuildWarScreen");
            // On the second visit the screen is waited on until ready, and the result popup must
            // not show.
            Assert.True(game.Run(() => war.FightButton.activeSelf, 20));
            Assert.DoesNotContain(Object.FindObjectsOfType<GuildWarMatchResultPopup>(), p => p.State == Popup.TState.Visible);
        }

        [Fact]
        public void The_rumble_event_info_shows_the_guild_rankings_and_the_war_log()
        {
            Join(game, 1);
            var war = EnterFromHome<GuildWarSceneController>(h => h.GoToGuildWar(), "GuildWarScreen");
            Assert.True(game.Run(() => Managers.GuildWar.CurrentGuildWar != null && war.FightButton.activeSelf, 20));
            war.ShowEventPopup();
            var info = Await<EventInfoPopup>(game);
            // The rumble's event popup offers both the guild and war log tabs.
            Assert.True(info.GuildTab.gameObject.activeSelf && info.WarLogTab.gameObject.activeSelf);
            info.SelectTab(EventInfoPopup.PopupTabs.Guild);
            // Each tab loads its list when selected, so its loading marker is waited on before
            // reading.
            Assert.True(game.Run(() => !info.GuildLoading.activeSelf));
            Assert.Contains("Iron Wolves", Entries<LeaderboardEntryView>(info.GuildRankingsContainer).Select(e => e.NameText.text));
            info.SelectTab(EventInfoPopup.PopupTabs.WarLog);
            Assert.True(game.Run(() => !info.WarLogLoading.activeSelf));
            Assert.Contains("Storm Riders", Entries<LeaderboardEntryView>(info.WarLogContainer).Select(e => e.NameText.text));
            info.Hide();
        }

        [Fact]
        public void The_siege_history_pages_from_the_last_siege_to_older_ones()
        {
            Join(game, 1);
            var siege = EnterFromHome<GuildSiegeSceneController>(h => h.GoToGuildSiege(), "GuildSiegeScreen");
            // The server is expected to hold two past sieges for guild 1.
            Assert.True(game.Run(() => Managers.GuildSiege.SiegeHistory.Count == 2, 20));
            siege.ShowHistoryPopup();
            var history = Await<GuildSiegeHistoryPopup>(game);
            Assert.True(history.VictoryDefeat.Victory.activeSelf);
            Assert.Equal("Storm Riders", history.VictoryDefeat.OpponentGuildNameText.text);
            // History opens at the newest siege: only the left arrow, to older ones, shows.
            Assert.Equal("120", history.VictoryDefeat.PlayerPointsText.text);
            Assert.True(history.LeftScroller.activeSelf);
            Assert.False(history.RightScroller.activeSelf);

            // One step left reaches the older siege, a defeat, and the right arrow appears while
            // the left one goes.
            history.scrollLeft();
            Assert.True(history.VictoryDefeat.Defeat.activeSelf);
            Assert.Equal("2023-12-01", history.VictoryDefeat.TitleText.text);
            Assert.False(history.LeftScroller.activeSelf);
            Assert.True(history.RightScroller.activeSelf);
            history.scrollLeft();   // the oldest stays
            // Still the oldest siege, with its 40 points.
            Assert.Equal("40", history.VictoryDefeat.PlayerPointsText.text);
            history.Hide();
        }

        [Fact]
        public void In_the_siege_battle_the_rankings_show_each_guilds_members_and_the_event_the_guilds()
        {
            LeadNewGuild(game);
            bool picked = false;
            // The island pick is sent only from the opt-in's callback, so picked turns true only
            // after both succeed.
            Managers.GuildSiege.JoinGuildSiege(r => Managers.GuildSiege.SelectGuildSiegeLocation(new System.Collections.Generic.List<int> { 1 }, new System.Collections.Generic.List<int> { 1 }, x => picked = x.Response.Result));
            Assert.True(game.Run(() => picked));
            var siege = EnterFromHome<GuildSiegeSceneController>(h => h.GoToGuildSiege(), "GuildSiegeScreen");
            // The player rankings tab stays hidden until the battle phase.
            Assert.False(siege.PlayerRankingsTab.activeSelf);   // not before the battle
            Assert.True(game.Run(() => Managers.GuildSiege.GetSiegePhase() == TSiegePhase.Battle && siege.PlayerRankingsTab.activeSelf, 20));

            siege.ShowMatchRankings();
            var rankings = Await<GuildSiegeMatchRankingsPopup>(game);
            Assert.True(game.Run(() => !rankings.Loading.activeSelf));
            // The player's guild rankings list the player by name.
            Assert.Contains(Managers.Player.PlayerName, Entries<LeaderboardEntryView>(rankings.MemberListContainer).Select(e => e.NameText.text));
            rankings.Hide();
            // The opponent tab is used only once the first rankings popup has closed.
            Assert.True(game.Run(() => !Managers.Popup.popupIsOpen && siege.OpponentRankingsTab.activeSelf));
            siege.ShowOpponentMatchRankings();
            rankings = Await<GuildSiegeMatchRankingsPopup>(game);
            Assert.True(game.Run(() => !rankings.Loading.activeSelf));
            // The opponent guild's rankings list its single member.
            Assert.Equal(new[] { "Oskar" }, Entries<LeaderboardEntryView>(rankings.MemberListContainer).Select(e => e.NameText.text));
            rankings.Hide();

            siege.ShowEventPopup();
            var info = Await<EventInfoPopup>(game);
            // The siege event popup loads the guild rankings and marks it done by hiding its
            // loading marker.
            Assert.True(game.Run(() => !info.RankingsLoading.activeSelf));
            Assert.Contains("Storm Riders", Entries<LeaderboardEntryView>(info.RankingsContainer).Select(e => e.NameText.text));
            info.Hide();
        }

        [Fact]
        public void The_siege_intro_shows_its_steps_and_closes()
        {
            Join(game, 1);
            var siege = EnterFromHome<GuildSiegeSceneController>(h => h.GoToGuildSiege(), "GuildSiegeScreen");
            siege.ShowSiegeTutorial();
            var intro = game.Shown<GuildSiegeIntroPopup>();
            // The step scroller's starting x is kept to detect the move to the next step.
            float x = intro.StepScroller.transform.localPosition.x;
            Assert.True(game.Run(() => Managers.Tutorial.IsVisible));
            // Going back acts as a tap on the intro and moves to the next step.
            Managers.Screen.NavigateBack();   // a tap: the next step
            // The next step is reached once the scroller has slid left by at least 4.9 units.
            Assert.True(game.Run(() => intro.StepScroller.transform.localPosition.x <= x - 4.9f, 5));
            Managers.Screen.NavigateBack();
            // The second tap closes the intro and marks its tutorial complete.
            Assert.True(game.Run(() => intro.State != Popup.TState.Visible && Managers.Tutorial.IsTutorialComplete(780), 5));
        }

        [Fact]
        public void Homes_rumble_and_siege_islands_need_a_guild_with_enough_members()
        {
            var home = Object.FindObjectOfType<HomeSceneController>();
            home.GoToGuildWar();
            // With no guild the rumble island shows a message, then the join popup.
            game.Shown<MessagePopup>().Hide();   // no guild: asked to join one
            Await<JoinGuildPopup>(game).Hide();

            Account founder = NewPlayer(game);
            Call(game, "createGuild", founder, "guild_name", "Lone Guild");
            Join(game, (int)game.Server.GetPlayer(founder.Id)["faction_id"]);
            // The founder leaves, so the player is left as the only member.
            Call(game, "leaveGuild", founder);
            // The founder's leave happened server-side, so the client is refreshed until it counts
            // one member.
            Managers.Guild.UpdateGuild(null);
            Assert.True(game.Run(() => Managers.Guild.Guild.MemberCount == 1 && !Managers.Popup.popupIsOpen, 20));
            home.GoToGuildWar();
            Assert.Contains("at least 2 members", game.Shown<MessagePopup>().Message.text);
            game.Home();
            // The Home controller is found again, since game.Home may have loaded a new scene.
            Object.FindObjectOfType<HomeSceneController>().GoToGuildSiege();
            Assert.Contains("at least 2 members", game.Shown<MessagePopup>().Message.text);
            game.Frames(1);
            // Neither island leaves Home when the guild is too small.
            Assert.Equal("HomeScreen", SceneManager.GetActiveScene().name);
        }
    }
}
