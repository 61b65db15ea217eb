/*
 * Drives the EditDeck screen through the shared fixture and checks each change both in the
 * client's Managers.Deck and in the stored player JSON. StoredDeck and Units read a stored deck as
 * a sorted list of raw unit indices. Restore puts that list back as the active deck and waits for
 * the save. Drop stands in for a finger drag between the library and deck scrollers. Deck size
 * limits and stored flags are changed on the shared player only inside try blocks and put back in
 * finally. Edits to the stored player reach the client only after game.Refresh or an UpdateGame
 * call.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Havoc.Tests
{
    /// <summary>
    /// The EditDeck screen's deck jobs: building and saving the deck, switching, adding and renaming
    /// decks, auto-deck, choosing, buying and being given a leader; and the rules they rest on
    /// (deck types are set from the guild war screen: GuildWarTests).
    /// </summary>
    [Collection("Game")]
    public class DeckTests
    {
        /// <summary>
        /// Shared with the other "Game" tests, so deck changes must be undone by the test that
        /// makes them.
        /// </summary>
        private readonly GameFixture game;

        public DeckTests(GameFixture game)
        {
            this.game = game;
        }

        private JToken StoredDeck(int deckId)
        {
            // First throws when no stored deck has this id.
            return game.Stored["user_decks"].First(d => (int)d["deck_id"] == deckId);
        }

        private static List<int> Units(JToken deck)
        {
            // Sorted so two decks compare equal whatever the order of their units.
            return deck["units"].Select(u => (int)u["unit_index"]).OrderBy(i => i).ToList();
        }

        /// <summary>Puts the active deck back as the test found it, on the client and the server.</summary>
        private void Restore(List<int> units)
        {
            int deckId = Managers.Deck.CurrentDeckID;
            // SetDeck returns false when the deck is refused, which fails here rather than saving
            // the wrong deck.
            Assert.True(Managers.Deck.SetDeck(deckId, units.Select(UnitIndex.FromRaw).ToList()));
            bool saved = false;
            // The save answers asynchronously; the callback sets the flag that game.Run polls.
            Managers.Deck.SaveDeck(deckId, r => saved = true);
            Assert.True(game.Run(() => saved));
            Assert.Equal(units, Units(StoredDeck(deckId)));
        }

        [Fact]
        public void Clearing_the_deck_and_leaving_EditDeck_stores_the_new_deck_for_the_next_start()
        {
            int deckId = Managers.Deck.CurrentDeckID;
            List<int> before = Units(StoredDeck(deckId));
            game.GoTo(TScreen.EditDeck);
            var screen = Object.FindObjectOfType<EditDeckSceneController>();

            // An empty deck may be left only where there is no minimum deck size.
            PropertyInfo min = typeof(DeckManager).GetProperty("MinDeckCards");
            int oldMin = Managers.Deck.MinDeckCards;
            // The limit is set through reflection and restored in finally, so the shared manager
            // gets its old minimum back even when an assert fails.
            min.SetValue(Managers.Deck, 0);
            try
            {
                screen.ClearDeck();
                // Clearing asks first; the confirmation's action does the clear.
                game.Shown<CallToActionPopup>().OnAction();
                Assert.True(game.Run(() => screen.DeckScroller.UnfilteredCount == 0 && !Managers.Popup.popupIsOpen));
                Assert.Empty(Managers.Deck.CurrentDeckCards);
                // Every card that left the deck is shown again in the library.
                Assert.Equal(before.Count, screen.LibraryScroller.GetAllCardsData().Count(c => before.Contains(c.UnitIndex.RawValue)));

                screen.GoBack();
                Assert.True(game.Run(() => SceneManager.GetActiveScene().name == "HomeScreen", 20));
            }
            finally { min.SetValue(Managers.Deck, oldMin); }
            // After going home the stored deck has no units.
            Assert.Empty(StoredDeck(deckId)["units"]);

            Restore(before);
        }

        /// <summary>
        /// A shown card of one scroller (the first that passes the check) dropped on another, as the scroller's drag
        /// hands it to the screen; a taken drop leaves the source scroller as the scroller does.
        /// </summary>
        internal static bool Drop(GameFixture game, CardScrollerViewNew from, CardScrollerViewNew to, out UnitIndex moved, System.Func<ServiceCardData, bool> pick = null)
        {
            // The first card that is shown, has data and passes pick, if one is given.
            int index = from.Cards.FindIndex(v => v.gameObject.activeSelf && v.CardData != null && (pick == null || pick(v.CardData)));
            CardViewFull card = from.Cards[index];
            moved = card.CardData.UnitIndex;
            // The card is moved onto the target scroller, since the drop is judged by where the
            // card lies when the drag ends.
            card.transform.position = to.transform.position;
            bool taken = from.OnCardDragEnd(from, index, card);
            // A taken drop leaves the source scroller, as the scroller's own drag does; a refused
            // one stays.
            if (taken) from.Remove(index);
            // Half a second lets the screen and any popup settle before the caller checks.
            game.Frames(0.5);
            return taken;
        }

        [Fact]
        public void Cards_dragged_between_library_and_deck_stay_within_the_size_limits_and_leaving_saves_the_deck()
        {
            int deckId = Managers.Deck.CurrentDeckID;
            List<int> before = Units(StoredDeck(deckId));
            game.GoTo(TScreen.EditDeck);
            var screen = Object.FindObjectOfType<EditDeckSceneController>();

            // At the minimum no card leaves the deck, at the maximum none comes in, under the minimum the screen stays.
            PropertyInfo min = typeof(DeckManager).GetProperty("MinDeckCards"), max = typeof(DeckManager).GetProperty("MaxDeckCards");
            int oldMin = Managers.Deck.MinDeckCards, oldMax = Managers.Deck.MaxDeckCards;
            try
            {
                // With minimum and maximum both at the deck's size, no card may leave and none may
                // come in; each refusal shows a message popup that is hidden before the next drop.
                min.SetValue(Managers.Deck, before.Count);
                max.SetValue(Managers.Deck, before.Count);
                Assert.False(Drop(game, screen.DeckScroller, screen.LibraryScroller, out _));
                game.Shown<MessagePopup>().Hide();
                // Upgrade boost cards are skipped so the refusal comes from the size limit.
                Assert.False(Drop(game, screen.LibraryScroller, screen.DeckScroller, out _, c => !c.IsUpgradeBoost));
                game.Shown<MessagePopup>().Hide();
                Assert.Equal(before.Count, screen.DeckScroller.UnfilteredCount);
                // A minimum one above the deck's size leaves the deck too small, so going back
                // only shows a message and stays on EditDeckScreen.
                min.SetValue(Managers.Deck, before.Count + 1);
                screen.GoBack();
                game.Shown<MessagePopup>();
                game.Frames(1);
                Assert.Equal("EditDeckScreen", SceneManager.GetActiveScene().name);
            }
            finally { min.SetValue(Managers.Deck, oldMin); max.SetValue(Managers.Deck, oldMax); }
            Assert.True(game.Run(() => !Managers.Popup.popupIsOpen));

            // Within the limits one card goes out, another comes in, and leaving stores the deck.
            Assert.True(Drop(game, screen.DeckScroller, screen.LibraryScroller, out UnitIndex removed));
            // The card added must differ from the one just removed, so the stored deck really
            // changes.
            Assert.True(Drop(game, screen.LibraryScroller, screen.DeckScroller, out UnitIndex added, c => c.UnitIndex != removed && !c.IsUpgradeBoost));
            Assert.True(screen.DeckScroller.GetAllCardsData().Any(c => c.UnitIndex == added));
            screen.GoBack();
            Assert.True(game.Run(() => SceneManager.GetActiveScene().name == "HomeScreen", 20));
            // With a deck of 3, 5 and 9, removing 5 and adding 7 must store 3, 7 and 9.
            List<int> expected = before.Where(i => i != removed.RawValue).Append(added.RawValue).OrderBy(i => i).ToList();
            Assert.Equal(expected, Units(StoredDeck(deckId)));
            Restore(before);
        }

        [Fact]
        public void A_deck_is_added_switched_to_and_renamed_from_the_deck_picker()
        {
            int firstDeck = Managers.Deck.CurrentDeckID;
            int decks = Managers.Deck.Decks.Count;
            game.GoTo(TScreen.EditDeck);
            var screen = Object.FindObjectOfType<EditDeckSceneController>();

            screen.SwapDeck();
            DeckSelectPopup picker = game.Shown<DeckSelectPopup>();
            picker.OnAddDeck();
            Assert.True(game.Run(() => Managers.Deck.Decks.Count == decks + 1));
            Assert.Equal(decks + 1, game.Stored["user_decks"].Count());
            // The new deck is taken to be the one with the highest id.
            int newDeck = Managers.Deck.Decks.Max(d => d.DeckID);

            DeckEntry entry = null;
            // The picker builds its entries over frames; the wait ends when one shows the new
            // deck.
            Assert.True(game.Run(() => (entry = Object.FindObjectsOfType<DeckEntry>().FirstOrDefault(e => e.Model != null && e.Model.DeckID == newDeck)) != null));
            entry.OnRename();
            DeckRenamePopup rename = game.Shown<DeckRenamePopup>();
            rename.TextInput.Text = "Rumble";
            rename.OnRename();
            // The rename counts once the server stores the name and the popup is hidden.
            Assert.True(game.Run(() => (string)StoredDeck(newDeck)["name"] == "Rumble" && rename.State == Popup.TState.Hidden));
            Assert.Equal("Rumble", Managers.Deck.GetDeckByID(newDeck).Name);

            // Tapping the entry makes it the active deck on both client and server.
            entry.OnTap();
            Assert.True(game.Run(() => Managers.Deck.CurrentDeckID == newDeck && !Managers.Popup.popupIsOpen));
            Assert.Equal(newDeck, (int)game.Stored["user_data"]["active_deck"]);
            Assert.Equal("Rumble", Managers.Deck.CurrentDeck.Name);

            // The first deck is made active again so later tests find the deck they started with.
            Managers.Deck.SetActiveDeck(firstDeck, null);
            Assert.True(game.Run(() => Managers.Deck.CurrentDeckID == firstDeck));
            game.Home();
        }

        /// <summary>
        /// A player who did not skip the tutorials (flag 0) meets EditDeck's upgrade tutorials on the first visit: a tap
        /// on the overlay starts an upgrade, another takes a free upgrade card; the next visit shows the deck picker's button.
        /// </summary>
        [Fact]
        public void The_upgrade_tutorials_of_a_new_player_end_with_the_deck_picker_button_shown()
        {
            game.Edit(p => { p["user_data"]["flags"]["tutorial"] = 0; p["user_data"]["salvage"] = 100; });
            // The completion keys are deleted so these tutorials count as not done on this device.
            foreach (int id in new[] { 500, 501, 550, 600, 640, 650, 660 }) PlayerPrefs.DeleteKey("TutorialComplete_" + id);
            try
            {
                // The tutorial manager reads its data before the player manager reads the flag: the second answer counts.
                game.Refresh();
                game.Refresh();
                // NavigateTo is retried until it accepts the move to EditDeck.
                Assert.True(game.Run(() => Managers.Screen.NavigateTo(TScreen.EditDeck, null, true), 20));
                Assert.True(game.Run(() => Managers.Tutorial.IsVisible, 20), "the upgrade tutorial never started");
                // The deck picker's button stays hidden while the tutorial runs.
                Assert.False(Object.FindObjectOfType<EditDeckSceneController>().SwapDeckButton.gameObject.activeSelf);
                // The tutorial's tap catcher is the tk2dUIItem on the message view's parent; half
                // a second passes before the tap.
                tk2dUIItem overlay = Object.FindObjectOfType<TutorialMessageView>().transform.parent.GetComponent<tk2dUIItem>();
                game.Frames(0.5);
                overlay.SimulateClick();
                Assert.True(game.Run(() => Managers.Tutorial.IsTutorialComplete(500), 20), "the upgrade tutorial never ended");
                game.Shown<CardReceivedPopup>();
                // The overlay is looked up again for the next tutorial step before the second tap.
                overlay = Object.FindObjectOfType<TutorialMessageView>().transform.parent.GetComponent<tk2dUIItem>();
                game.Frames(0.5);
                overlay.SimulateClick();
                Assert.True(game.Run(() => Managers.Tutorial.IsTutorialComplete(501) && Managers.Screen.TouchEnabled, 20), "the free card tutorial never ended");
                // The free card now belongs to the player on the server.
                Assert.Contains(game.Stored["user_units"].Values(), u => (int)u["unit_id"] == 100000);

                game.GoTo(TScreen.EditDeck);
                Assert.True(Object.FindObjectOfType<EditDeckSceneController>().SwapDeckButton.gameObject.activeSelf);
            }
            finally
            {
                // The skip flag is restored and refreshed whether or not the tutorial steps
                // passed.
                game.Edit(p => p["user_data"]["flags"]["tutorial"] = 1);
                game.Refresh();
                game.Home();
            }
        }

        [Fact]
        public void Auto_deck_is_stored_and_hides_clearing_the_deck()
        {
            int deckId = Managers.Deck.CurrentDeckID;
            List<int> before = Units(StoredDeck(deckId));
            game.GoTo(TScreen.EditDeck);
            var screen = Object.FindObjectOfType<EditDeckSceneController>();

            // IsOn is set before the handler is called, since the handler reads the button's state
            // as a tap would leave it.
            screen.AutoDeckButton.IsOn = true;
            screen.OnAutoOptimizeToggle(screen.AutoDeckButton);
            Assert.True(game.Run(() => (int)StoredDeck(deckId)["autodeck"] == 1 && !Managers.Popup.popupIsOpen));
            Assert.True(Managers.Deck.CurrentDeck.AutoDeck);
            Assert.False(screen.ClearDeckButton.gameObject.activeSelf);
            // The server builds the deck from the player's cards, and the screen shows what it built.
            Assert.Equal(System.Math.Min(Managers.Deck.MaxDeckCards, Managers.Deck.GetCardsInInventory().Count), screen.DeckScroller.UnfilteredCount);
            Assert.Equal(Units(StoredDeck(deckId)), screen.DeckScroller.GetAllCardsData().Select(c => c.UnitIndex.RawValue).OrderBy(i => i).ToList());

            AutoDeckResponse auto = null;
            Managers.Deck.GetAutoDeck(r => auto = r);
            Assert.True(game.Run(() => auto != null));
            // Asking the manager for an auto deck answers for the active deck, with cards in it.
            Assert.Equal(deckId, auto.AutoDeckId);
            Assert.NotEmpty(auto.AutoCards);

            screen.AutoDeckButton.IsOn = false;
            screen.OnAutoOptimizeToggle(screen.AutoDeckButton);
            Assert.True(game.Run(() => (int)StoredDeck(deckId)["autodeck"] == 0 && !Managers.Popup.popupIsOpen));

            // The auto-deck flag is off again before the original cards are restored.
            Restore(before);
            game.Home();
        }

        [Fact]
        public void A_leader_is_bought_for_gems_and_led_the_deck_and_a_locked_one_cannot_be_bought()
        {
            int deckId = Managers.Deck.CurrentDeckID;
            game.GoTo(TScreen.EditDeck);
            var screen = Object.FindObjectOfType<EditDeckSceneController>();
            screen.ShowLeaderSelectPopup();
            LeaderSelectPopup popup = game.Shown<LeaderSelectPopup>();
            // The leader's position in the popup's list, found by card id.
            int Index(int cardId) => popup.Leaders.Leaders.FindIndex(l => l.model.ID == cardId);

            // A leader behind an arena rank only explains itself.
            JObject before = game.Stored;
            popup.SelectLeader(Index(1002));
            game.Shown<MessagePopup>();
            game.Frames(0.5);
            // A locked leader only explains itself: no tokens are spent and no hero is stored.
            Assert.Equal((int)before["user_data"]["tokens"], (int)game.Stored["user_data"]["tokens"]);
            Assert.DoesNotContain(game.Stored["user_heroes"], h => (int)h["hero_id"] == 1002);

            // An open leader is bought after the player confirms, then leads the deck.
            if (!Managers.Deck.GetUnlockedCommanders().Exists(c => c.CardID == 1004))
            {
                int cost = Managers.Card.GetCommanderUnlockData(1004).RegularCost;
                popup.SelectLeader(Index(1004));
                // OnYes is sent to the confirmation's object, as its yes button would.
                game.Shown<ConfirmPopup>().gameObject.SendMessage("OnYes");
                Assert.True(game.Run(() => Managers.Deck.GetUnlockedCommanders().Exists(c => c.CardID == 1004)));
                // Exactly the leader's regular cost is taken from the stored tokens.
                Assert.Equal((int)before["user_data"]["tokens"] - cost, (int)game.Stored["user_data"]["tokens"]);
            }
            // Selecting an unlocked leader makes it lead the active deck.
            popup.SelectLeader(Index(1004));
            Assert.True(game.Run(() => (int)StoredDeck(deckId)["commander"]["hero_id"] == 1004));
            Assert.Equal(1004, Managers.Deck.CurrentDeckCommander.CardID);

            popup.SelectLeader(Index(1001));
            Assert.True(game.Run(() => (int)StoredDeck(deckId)["commander"]["hero_id"] == 1001));
            // Closing the popup shows the deck's leader on the screen.
            Assert.True(game.Run(() => popup.State == Popup.TState.Visible && popup.IsTouchEnabled));
            popup.Hide();
            Assert.True(game.Run(() => !Managers.Popup.popupIsOpen));
            // The screen's leader view shows 1001, the last one chosen.
            Assert.Equal(1001, screen.Leader.model.ID);
            game.Home();
        }

        [Fact]
        public void A_leader_won_outside_the_store_is_announced_on_coming_home()
        {
            game.Home();
            // The hero is added straight to the stored player, as a leader won outside the store
            // would arrive.
            game.Edit(p => ((JArray)p["user_heroes"]).Add(new JObject { ["hero_id"] = 1002, ["level"] = 1, ["xp"] = 0, ["next_level_xp"] = 10, ["base_level_xp"] = 0, ["unlocked"] = 1, ["training_level"] = 0, ["user_id"] = p["user_data"]["user_id"] }));
            try
            {
                // UpdateGame reloads the player; the manager notes the new leader in
                // UnlockedCommanderID.
                Managers.Initialization.UpdateGame();
                Assert.True(game.Run(() => Managers.Deck.UnlockedCommanderID == 1002, 10));
                Assert.True(game.Run(() => Managers.Screen.NavigateTo(TScreen.Home, null, true), 20));
                LeaderUnlockPopup popup = game.Shown<LeaderUnlockPopup>(20);
                Assert.Equal("You Unlocked Warlord!", popup.Title.text);
                // Showing the announcement clears the noted leader back to 0.
                Assert.Equal(0, Managers.Deck.UnlockedCommanderID);
                Assert.True(game.Run(() => popup.State == Popup.TState.Hidden, 15), "the popup never closed itself");
            }
            finally
            {
                // The added hero is removed and the game reloaded, so the leader is locked again
                // for later tests.
                game.Edit(p => p["user_heroes"].First(h => (int)h["hero_id"] == 1002).Remove());
                Managers.Initialization.UpdateGame();
                game.Run(() => !Managers.Deck.GetUnlockedCommanders().Exists(c => c.CardID == 1002), 10);
            }
            game.Home();
        }
    }
}
