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
        private readonly GameFixture game;

        public GuildWarTests(GameFixture game)
        {
            this.game = game;
            LeaveAnyGuild(game);
        }

        public void Dispose()
        {
            if (Managers.Combat.CombatData != null && SceneManager.GetActiveScene().name == "CombatScreen")
            {
                bool done = false;
                Managers.Combat.ForfeitBattle(r => done = true);
                game.Run(() => done);
            }
            GoHome();
            LeaveAnyGuild(game);
        }

        /// <summary>Back to Home before leaving the guild: the guild screens show the player's guild.</summary>
        private void GoHome()
        {
            CloseAll(game);
            if (SceneManager.GetActiveScene().name != "HomeScreen") Managers.Screen.NavigateTo(TScreen.Home);
            Assert.True(game.Run(() => { DismissQuests(); return SceneManager.GetActiveScene().name == "HomeScreen" && tk2dUIManager.Instance.InputEnabled; }, 30), "Home never loaded");
        }

        private JObject Me { get { return game.Server.GetPlayer(Managers.Authentication.UserID); } }

        private T EnterFromHome<T>(Action<HomeSceneController> go, string scene) where T : MonoBehaviour
        {
            go(Object.FindObjectOfType<HomeSceneController>());
            Assert.True(game.Run(() =>
                {
                    DismissQuests();
                    return SceneManager.GetActiveScene().name == scene && Object.FindObjectOfType<T>() != null && tk2dUIManager.Instance.InputEnabled;
                }, 30),
                scene + " never loaded: " + Shown<MessagePopup>()?.Message.text + " " + SceneManager.GetActiveScene().name + " " + (Object.FindObjectOfType<T>() != null) + " " + Managers.Screen.CurrentScreen + " ready " + DorvaDex.AbstractManagers.IsReady + " input " + tk2dUIManager.Instance.InputEnabled);
            return Object.FindObjectOfType<T>();
        }

        private void Fight(Action start, int battleType)
        {
            start();
            Assert.True(game.Run(() => SceneManager.GetActiveScene().name == "CombatScreen", 30), "no battle started");
            Assert.Equal(battleType, (int)Me["battle"]["type"]);
            bool done = false;
            Managers.Combat.ForfeitBattle(r => done = true);
            Assert.True(game.Run(() => done));
            Assert.Null(Me["battle"]);
            Assert.True(game.Run(() => tk2dUIManager.Instance.InputEnabled, 30));
            GoHome();
        }

        [Fact]
        public void A_guild_member_opens_the_rumble_fights_views_the_rankings_and_sets_the_defence_deck()
        {
            Join(game, 1);
            var war = EnterFromHome<GuildWarSceneController>(h => h.GoToGuildWar(), "GuildWarScreen");
            Assert.True(game.Run(() => Managers.GuildWar.CurrentGuildWar != null && war.FightButton.activeSelf, 20));
            Assert.Equal("Iron Wolves", war.CurrentMatchDisplay != null ? Managers.GuildWar.CurrentGuildWar.GuildWarData.CurrentMatch.PlayerGuildName : null);
            Assert.Equal(5, Managers.GuildWar.CurrentGuildWar.GuildWarData.Energy);

            war.ShowMatchRankings();
            var rankings = Await<GuildWarMatchRankingsPopup>(game);
            Assert.True(game.Run(() => !rankings.Loading.activeSelf));
            Assert.Equal("event_guild_war", rankings.GuildNameText.text);
            CloseAll(game);

            int deck = Managers.Deck.Decks.First().DeckID;
            war.ShowSelectDeckPopup();
            Await<DeckSelectPopup>(game).SelectDeck(deck, true);
            Assert.True(game.Run(() => Managers.Deck.CurrentRumbleDefenseDeckID == deck));
            Assert.Equal(deck, (int)Me["user_deck_types"]["2"]);

            Fight(() => war.OnFight(), 10);
            Assert.Equal(4, (int)Me["events"][Managers.GuildWar.CurrentGuildWar.EventID.ToString()]["energy"]);
        }

        [Fact]
        public void A_rumble_fight_needs_energy_which_each_fight_spends()
        {
            Join(game, 1);
            var war = EnterFromHome<GuildWarSceneController>(h => h.GoToGuildWar(), "GuildWarScreen");
            Assert.True(game.Run(() => Managers.GuildWar.CurrentGuildWar != null && war.FightButton.activeSelf, 20));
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
            Managers.GuildWar.GetGuildWarStatus(null);
            Assert.True(game.Run(() => Managers.GuildWar.CurrentGuildWar.GuildWarData.Energy == 0));

            // Out of energy: the screen only says when it refills, and the server refuses a fight.
            war.OnFight();
            Assert.True(game.Run(() => Shown<MessagePopup>() != null));
            Assert.Null(Shown<LoadingPopup>());
            Assert.Null(Me["battle"]);
            bool? refused = null;
            Managers.GuildWar.FightGuildWar(r => refused = !r.Response.Result);
            Assert.True(game.Run(() => refused != null));
            Assert.True(refused);
        }

        [Fact]
        public void A_guild_opts_in_to_the_siege_picks_its_islands_defends_one_and_attacks()
        {
            LeadNewGuild(game);
            var siege = EnterFromHome<GuildSiegeSceneController>(h => h.GoToGuildSiege(), "GuildSiegeScreen");
            Assert.True(game.Run(() => siege.JoinButton.gameObject.activeSelf, 20));
            Assert.Equal(TSiegePhase.OptIn, Managers.GuildSiege.GetSiegePhase());

            siege.OnOptInClick(null);
            Assert.True(game.Run(() => Managers.GuildSiege.GetSiegePhase() == TSiegePhase.Prep && siege.ChangeButton.gameObject.activeSelf, 20));
            Assert.True(Managers.GuildSiege.SiegeStatus.IsParticipating);

            siege.ShowIslandSelectPopup();
            var select = Await<SiegeIslandsSelectPopup>(game);
            var picks = Entries<GuildSiegeIslandSelectView>(select.ScrollerItems).Reverse().ToList();
            // The five islands the guild opted in with are emptied from their slots, then picked in reverse.
            foreach (var slot in select.SelectedIslands) select.OnSelectedIslandClick(slot.GetComponent<tk2dUIItem>());
            foreach (var pick in picks) select.OnIslandClick(pick.GetComponent<tk2dUIItem>());
            select.OnDone();
            Assert.True(game.Run(() => Managers.GuildSiege.SiegeStatus.Locations[0].LocationID == picks[0].Data.LocationID));

            var mine = siege.PlayerIslands[0];
            siege.OnIslandClick(mine.GetComponent<tk2dUIItem>());
            var island = Await<GuildSiegeIslandPopup>(game);
            Assert.True(island.DefendButton.gameObject.activeSelf);
            Assert.False(island.AttackButton.gameObject.activeSelf);
            island.DefendIsland();
            Assert.True(game.Run(() => Managers.GuildSiege.SiegeStatus.Locations[0].Defenders.Any(d => d.UserID == Managers.Player.UserID)));
            Assert.Equal(mine.LocationData.SlotID, (int)Me["siege_slot"]);
            CloseAll(game);

            // The battle begins once the preparation is over; then the opponent's islands are attacked.
            Assert.True(game.Run(() => Managers.GuildSiege.GetSiegePhase() == TSiegePhase.Battle, 20));
            Assert.True(game.Run(() => !Managers.Popup.popupIsOpen && siege.OpponentIslands[0].LocationData != null, 10));
            siege.OnIslandClick(siege.OpponentIslands[0].GetComponent<tk2dUIItem>());
            island = Await<GuildSiegeIslandPopup>(game);
            Assert.True(island.AttackButton.gameObject.activeSelf);
            Assert.False(island.DefendButton.gameObject.activeSelf);
            Fight(() => island.AttackIsland(), 11);
        }

        [Fact]
        public void Only_officers_opt_in_and_pick_islands_and_nobody_attacks_before_the_battle()
        {
            Account leader = NewPlayer(game);
            Call(game, "createGuild", leader, "guild_name", "Siege Ranks");
            Join(game, (int)game.Server.GetPlayer(leader.Id)["faction_id"]);
            var siege = EnterFromHome<GuildSiegeSceneController>(h => h.GoToGuildSiege(), "GuildSiegeScreen");
            Assert.True(game.Run(() => siege.OfficerWaitingText.activeSelf, 20));
            Assert.False(siege.JoinButton.gameObject.activeSelf);
            bool? joined = null;
            Managers.GuildSiege.JoinGuildSiege(r => joined = r.Response.Result);
            Assert.True(game.Run(() => joined != null));
            Assert.False(joined);

            Call(game, "joinGuildSiege", leader);
            Managers.GuildSiege.GetGuildSiegeStatus();
            Assert.True(game.Run(() => Managers.GuildSiege.GetSiegePhase() == TSiegePhase.Prep && siege.PlayerIslandsContainer.activeSelf, 20));
            Assert.False(siege.ChangeButton.gameObject.activeSelf);   // a member does not change the islands
            bool? picked = null;
            Managers.GuildSiege.SelectGuildSiegeLocation(new System.Collections.Generic.List<int> { 1 }, new System.Collections.Generic.List<int> { 2 }, r => picked = r.Response.Result);
            Assert.True(game.Run(() => picked != null));
            Assert.False(picked);

            bool? attacked = null;
            Managers.GuildSiege.FightGuildSiege(1, r => attacked = r.Response.Result);
            Assert.True(game.Run(() => attacked != null));
            Assert.False(attacked);
            Assert.Null(Me["battle"]);
        }
    }
}
