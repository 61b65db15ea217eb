/*
 * Tests that drive the arena (PvP) screen through the shared GameFixture, checking both the game's
 * managers and the data the fixture keeps as game.Stored. Each test opens the screen with OpenPvP
 * and acts through the controller's own handlers. Its finally block returns home, so the next test
 * in the "Game" collection starts from the home screen. A test that edits stored data (the PvP
 * level here) puts it back before going home.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

namespace Havoc.Tests
{
    /// <summary>The arena (PvP) screen's other jobs: practice, the rival's leader, the platinum welcome and the side buttons.</summary>
    [Collection("Game")]
    public class ArenaMoreTests
    {
        /// <summary>
        /// Shared by every test in the "Game" collection (an xUnit collection fixture), so whatever
        /// one test leaves behind is seen by the next; this is why each test ends in finally with
        /// game.Home().
        /// </summary>
        private readonly GameFixture game;

        public ArenaMoreTests(GameFixture game)
        {
            this.game = game;
        }

        /// <summary>Opens PvP, waits for the rival and closes what its entry shows.</summary>
        private PvPSceneController OpenPvP()
        {
            game.GoTo(TScreen.PvP);
            // The test fails with "no rival" unless Managers.Arena.PVPOpponent is set within the
            // limit given to game.Run.
            Assert.True(game.Run(() => Managers.Arena.PVPOpponent != null, 20), "no rival");
            game.Frames(1);
            // Closes whatever popups opened on entry, unlike ArenaTests.OpenPvP. After this, the
            // popup a test opens is the only one not hidden, which lets Single find it.
            Managers.Popup.HideAllPopups(true);
            game.Frames(0.5);
            return Object.FindObjectOfType<PvPSceneController>();
        }

        [Fact]
        public void A_practice_battle_costs_no_stamina_and_can_be_forfeited_back_home()
        {
            PvPSceneController pvp = OpenPvP();
            try
            {
                // Stamina is read from the stored data before practice and compared after combat
                // has loaded, so the test proves practice left it unchanged.
                int stamina = (int)game.Stored["user_data"]["stamina"];
                pvp.OnPractice();
                Assert.True(game.Run(() => SceneManager.GetActiveScene().name == "CombatScreen", 20), "no combat");
                Assert.Equal(stamina, (int)game.Stored["user_data"]["stamina"]);
                Assert.Equal((int)game.Stored["rival"], (int)game.Stored["battle"]["enemy_id"]);

                bool forfeited = false;
                // The callback only sets the flag, and the next line waits for it. Only then is
                // the stored battle expected to be cleared.
                Managers.Combat.ForfeitBattle(x => forfeited = true);
                Assert.True(game.Run(() => forfeited, 10), "forfeit never answered");
                Assert.Null(game.Stored["battle"]);
            }
            finally { game.Home(); }
        }

        [Fact]
        public void The_rivals_leader_info_shows_its_card_and_hides_the_island_while_open()
        {
            PvPSceneController pvp = OpenPvP();
            try
            {
                pvp.ShowOppLeaderInfoPopup();
                game.Frames(0.5);
                // Single fails on zero matches and on more than one, so exactly one
                // LeaderInfoPopup must be showing; earlier instances may still exist in the Hidden
                // state.
                var info = Object.FindObjectsOfType<LeaderInfoPopup>().Single(p => p.State != Popup.TState.Hidden);
                var leader = pvp.OppIsland.model;
                Assert.Equal(leader.Name, info.NameText.text);
                // For the rival's leader the level text is expected to be inactive, and the
                // rival's island must stay hidden until the popup is hidden again.
                Assert.False(info.LevelText.gameObject.activeSelf);
                Assert.False(pvp.OppIsland.gameObject.activeSelf);
                info.Hide();
                game.Frames(0.5);
                Assert.True(pvp.OppIsland.gameObject.activeSelf);
            }
            finally { game.Home(); }
        }

        [Fact]
        public void The_platinum_welcome_shows_once_on_reaching_a_platinum_rank()
        {
            // Removing the key makes the welcome count as not yet shown. Showing it sets the key
            // again, which the test checks after Shown.
            PlayerPrefs.DeleteKey("platinum_rank_popup");
            // Pvp level 2 is asserted below to be a platinum rank; the finally block sets it back
            // to 1 so later tests see a non-platinum player.
            ArenaTests.Edit(game, p => p["pvp_data"]["level"] = 2);
            try
            {
                Assert.True(Managers.Arena.PlayerPvPLevelData.IsPlatinum);
                Assert.True(game.Run(() => Managers.Screen.NavigateTo(TScreen.PvP), 20));
                game.Shown<PlatinumWelcomePopup>(20);
                Assert.True(PlayerPrefs.HasKey("platinum_rank_popup"));
                game.Home();

                Assert.True(game.Run(() => Managers.Screen.NavigateTo(TScreen.PvP), 20));
                // Before checking that the welcome is absent, the second visit waits for the PvP
                // scene with touch enabled and then two more frames; the key set on the first
                // visit is what should keep the popup away.
                Assert.True(game.Run(() => SceneManager.GetActiveScene().name == "PvPScreen" && Managers.Screen.TouchEnabled, 20), "PvP never loaded");
                game.Frames(2);
                Assert.False(ArenaTests.IsOpen<PlatinumWelcomePopup>());
            }
            finally
            {
                ArenaTests.Edit(game, p => p["pvp_data"]["level"] = 1);
                game.Home();
            }
        }

        [Fact]
        public void The_side_buttons_open_the_shop_quests_inventory_and_ads_popups()
        {
            PvPSceneController pvp = OpenPvP();
            try
            {
                // Presses a button, requires a T popup to be shown, then closes every popup and
                // lets half a frame pass, so each check starts with nothing open.
                void Opens<T>(Action press) where T : Popup
                {
                    press();
                    game.Shown<T>();
                    Managers.Popup.HideAllPopups(true);
                    game.Frames(0.5);
                }
                Opens<ShopPopup>(pvp.ShowShopPopup);
                Opens<QuestsPopup>(pvp.ShowQuestsPopup);
                // The inventory popup is reached by name through SendMessage on the controller's
                // GameObject instead of a direct call.
                Opens<ItemsPopup>(() => pvp.gameObject.SendMessage("ShowInventoryPopup"));
                Opens<WatchAdsPopup>(pvp.ShowWatchAdsPopup);
            }
            finally { game.Home(); }
        }
    }
}
