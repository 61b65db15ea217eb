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
    /// decks, auto-deck and deck types, choosing and unlocking the leader; and the rules they rest on.
    /// </summary>
    [Collection("Game")]
    public class DeckTests
    {
        private readonly GameFixture game;

        public DeckTests(GameFixture game)
        {
            this.game = game;
        }

        internal static void GoTo(GameFixture game, TScreen screen, string scene)
        {
            // Forced, so that a test left on the same screen starts it afresh.
            Assert.True(game.Run(() => Managers.Screen.NavigateTo(screen, null, true), 20), "could not leave " + Managers.Screen.CurrentScreen);
            Assert.True(game.Run(() => SceneManager.GetActiveScene().name == scene && (Object.FindObjectOfType<EditDeckSceneController>() != null) == (scene == "EditDeckScreen"), 20), scene + " never loaded");
            game.Frames(0.5);
        }

        internal static JObject Stored(GameFixture game)
        {
            return game.Server.GetPlayer(Managers.Authentication.UserID);
        }

        internal static JToken StoredDeck(GameFixture game, int deckId)
        {
            return Stored(game)["user_decks"].First(d => (int)d["deck_id"] == deckId);
        }

        internal static T Shown<T>(GameFixture game) where T : Popup
        {
            T popup = null;
            Assert.True(game.Run(() => (popup = Object.FindObjectsOfType<T>().FirstOrDefault(p => p.State == Popup.TState.Visible)) != null, 10), typeof(T).Name + " never showed; open: "
                + string.Join(", ", Object.FindObjectsOfType<Popup>().Select(p => p.GetType().Name + " " + p.State)));
            return popup;
        }

        private static List<int> Units(JToken deck)
        {
            return deck["units"].Select(u => (int)u["unit_index"]).OrderBy(i => i).ToList();
        }

        /// <summary>Puts the active deck back as the test found it, on the client and the server.</summary>
        private void Restore(List<int> units)
        {
            int deckId = Managers.Deck.CurrentDeckID;
            Assert.True(Managers.Deck.SetDeck(deckId, units.Select(UnitIndex.FromRaw).ToList()));
            bool saved = false;
            Managers.Deck.SaveDeck(deckId, r => saved = true);
            Assert.True(game.Run(() => saved));
            Assert.Equal(units, Units(StoredDeck(game, deckId)));
        }

        [Fact]
        public void Clearing_the_deck_and_leaving_EditDeck_stores_the_new_deck_for_the_next_start()
        {
            int deckId = Managers.Deck.CurrentDeckID;
            List<int> before = Units(StoredDeck(game, deckId));
            GoTo(game, TScreen.EditDeck, "EditDeckScreen");
            var screen = Object.FindObjectOfType<EditDeckSceneController>();

            screen.ClearDeck();
            Shown<CallToActionPopup>(game).OnAction();
            Assert.True(game.Run(() => screen.DeckScroller.UnfilteredCount == 0 && !Managers.Popup.popupIsOpen));
            Assert.Empty(Managers.Deck.CurrentDeckCards);
            Assert.Equal(before.Count, screen.LibraryScroller.GetAllCardsData().Count(c => before.Contains(c.UnitIndex.RawValue)));

            screen.GoBack();
            Assert.True(game.Run(() => SceneManager.GetActiveScene().name == "HomeScreen", 20));
            Assert.Empty(StoredDeck(game, deckId)["units"]);

            Restore(before);
        }

        [Fact]
        public void Leaving_is_refused_outside_the_deck_size_limits_and_a_deck_over_the_maximum_is_not_set()
        {
            int deckId = Managers.Deck.CurrentDeckID;
            List<int> before = Units(StoredDeck(game, deckId));
            GoTo(game, TScreen.EditDeck, "EditDeckScreen");
            var screen = Object.FindObjectOfType<EditDeckSceneController>();

            // Over the maximum: SetDeck leaves the deck as it was.
            List<UnitIndex> tooMany = Enumerable.Range(1, Managers.Deck.MaxDeckCards + 1).Select(UnitIndex.FromRaw).ToList();
            Assert.False(Managers.Deck.SetDeck(deckId, tooMany));
            Assert.Equal(before, Managers.Deck.CurrentDeckCards.Select(c => c.UnitIndex.RawValue).OrderBy(i => i).ToList());

            // Under the minimum: the player is told and stays on the screen.
            PropertyInfo min = typeof(DeckManager).GetProperty("MinDeckCards");
            int oldMin = Managers.Deck.MinDeckCards;
            min.SetValue(Managers.Deck, before.Count + 1);
            try
            {
                screen.GoBack();
                Shown<MessagePopup>(game);
                game.Frames(1);
                Assert.Equal("EditDeckScreen", SceneManager.GetActiveScene().name);
            }
            finally { min.SetValue(Managers.Deck, oldMin); }

            // At the limits it leaves.
            screen.GoBack();
            Assert.True(game.Run(() => SceneManager.GetActiveScene().name == "HomeScreen", 20));
            Assert.Equal(before, Units(StoredDeck(game, deckId)));
        }

        [Fact]
        public void A_deck_is_added_switched_to_and_renamed_from_the_deck_picker()
        {
            int firstDeck = Managers.Deck.CurrentDeckID;
            int decks = Managers.Deck.Decks.Count;
            GoTo(game, TScreen.EditDeck, "EditDeckScreen");
            var screen = Object.FindObjectOfType<EditDeckSceneController>();

            screen.SwapDeck();
            DeckSelectPopup picker = Shown<DeckSelectPopup>(game);
            picker.OnAddDeck();
            Assert.True(game.Run(() => Managers.Deck.Decks.Count == decks + 1));
            Assert.Equal(decks + 1, Stored(game)["user_decks"].Count());
            int newDeck = Managers.Deck.Decks.Max(d => d.DeckID);

            DeckEntry entry = null;
            Assert.True(game.Run(() => (entry = Object.FindObjectsOfType<DeckEntry>().FirstOrDefault(e => e.Model != null && e.Model.DeckID == newDeck)) != null));
            entry.OnRename();
            DeckRenamePopup rename = Shown<DeckRenamePopup>(game);
            rename.TextInput.Text = "Rumble";
            rename.OnRename();
            Assert.True(game.Run(() => (string)StoredDeck(game, newDeck)["name"] == "Rumble" && rename.State == Popup.TState.Hidden));
            Assert.Equal("Rumble", Managers.Deck.GetDeckByID(newDeck).Name);

            entry.OnTap();
            Assert.True(game.Run(() => Managers.Deck.CurrentDeckID == newDeck && !Managers.Popup.popupIsOpen));
            Assert.Equal(newDeck, (int)Stored(game)["user_data"]["active_deck"]);
            Assert.Equal("Rumble", Managers.Deck.CurrentDeck.Name);

            Managers.Deck.SetActiveDeck(firstDeck, null);
            Assert.True(game.Run(() => Managers.Deck.CurrentDeckID == firstDeck));
            GoTo(game, TScreen.Home, "HomeScreen");
        }

        [Fact]
        public void Auto_deck_and_a_defence_deck_type_are_stored()
        {
            int deckId = Managers.Deck.CurrentDeckID;
            GoTo(game, TScreen.EditDeck, "EditDeckScreen");
            var screen = Object.FindObjectOfType<EditDeckSceneController>();

            screen.AutoDeckButton.IsOn = true;
            screen.OnAutoOptimizeToggle(screen.AutoDeckButton);
            Assert.True(game.Run(() => (int)StoredDeck(game, deckId)["autodeck"] == 1 && !Managers.Popup.popupIsOpen));
            Assert.True(Managers.Deck.CurrentDeck.AutoDeck);
            Assert.False(screen.ClearDeckButton.gameObject.activeSelf);

            AutoDeckResponse auto = null;
            Managers.Deck.GetAutoDeck(r => auto = r);
            Assert.True(game.Run(() => auto != null));
            Assert.Equal(deckId, auto.AutoDeckId);
            Assert.NotEmpty(auto.AutoCards);

            screen.AutoDeckButton.IsOn = false;
            screen.OnAutoOptimizeToggle(screen.AutoDeckButton);
            Assert.True(game.Run(() => (int)StoredDeck(game, deckId)["autodeck"] == 0 && !Managers.Popup.popupIsOpen));

            if (Managers.Deck.CurrentSiegeDefenseDeckID != deckId)
            {
                SetDeckResponse set = null;
                Managers.Deck.SetSiegeDefenseDeck(deckId, r => set = r);
                Assert.True(game.Run(() => set != null));
            }
            Assert.Equal(deckId, Managers.Deck.CurrentSiegeDefenseDeckID);
            Assert.Equal(deckId, (int)Stored(game)["user_deck_types"]["1"]);
            GoTo(game, TScreen.Home, "HomeScreen");
        }

        [Fact]
        public void A_leader_is_bought_for_gems_and_led_the_deck_and_a_locked_one_cannot_be_bought()
        {
            int deckId = Managers.Deck.CurrentDeckID;
            GoTo(game, TScreen.EditDeck, "EditDeckScreen");
            var screen = Object.FindObjectOfType<EditDeckSceneController>();
            screen.ShowLeaderSelectPopup();
            LeaderSelectPopup popup = Shown<LeaderSelectPopup>(game);
            int Index(int cardId) => popup.Leaders.Leaders.FindIndex(l => l.model.ID == cardId);

            // A leader behind an arena rank only explains itself.
            JObject before = Stored(game);
            popup.SelectLeader(Index(1002));
            Shown<MessagePopup>(game);
            game.Frames(0.5);
            Assert.Equal((int)before["user_data"]["tokens"], (int)Stored(game)["user_data"]["tokens"]);
            Assert.DoesNotContain(Stored(game)["user_heroes"], h => (int)h["hero_id"] == 1002);

            // An open leader is bought after the player confirms, then leads the deck.
            if (!Managers.Deck.GetUnlockedCommanders().Exists(c => c.CardID == 1004))
            {
                int cost = Managers.Card.GetCommanderUnlockData(1004).RegularCost;
                popup.SelectLeader(Index(1004));
                Shown<ConfirmPopup>(game).gameObject.SendMessage("OnYes");
                Assert.True(game.Run(() => Managers.Deck.GetUnlockedCommanders().Exists(c => c.CardID == 1004)));
                Assert.Equal((int)before["user_data"]["tokens"] - cost, (int)Stored(game)["user_data"]["tokens"]);
            }
            popup.SelectLeader(Index(1004));
            Assert.True(game.Run(() => (int)StoredDeck(game, deckId)["commander"]["hero_id"] == 1004));
            Assert.Equal(1004, Managers.Deck.CurrentDeckCommander.CardID);

            popup.SelectLeader(Index(1001));
            Assert.True(game.Run(() => (int)StoredDeck(game, deckId)["commander"]["hero_id"] == 1001));
            // Closing the popup shows the deck's leader on the screen.
            Assert.True(game.Run(() => popup.State == Popup.TState.Visible && popup.IsTouchEnabled));
            popup.Hide();
            Assert.True(game.Run(() => !Managers.Popup.popupIsOpen));
            Assert.Equal(1001, screen.Leader.model.ID);
            GoTo(game, TScreen.Home, "HomeScreen");
        }
    }
}
