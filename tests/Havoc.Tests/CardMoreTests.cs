/*
 * Opens two chains of card popups through the shared game fixture and compares what they show with
 * the card and item data held by the managers. The first test goes from the items popup to the
 * list of cards an item can give, previews one of them at max fusion, and closes the popups in
 * reverse order. It checks that the previewed card's view hides while the preview is up and comes
 * back afterwards. The second test opens the archive from the EditDeck screen, checks that it
 * holds every attainable card, and taps one to see its info.
 */
using System.Collections.Generic;
using System.Linq;
using LanviMex.Data;
using UnityEngine;
using Xunit;

namespace Havoc.Tests
{
    /// <summary>
    /// The card popups reached from other jobs: the cards an item can give (CardListPopup) with one
    /// previewed at max fusion (MaxFusionPreviewPopup); the card archive's cards and their info.
    /// </summary>
    [Collection("Game")]
    public class CardMoreTests
    {
        private readonly GameFixture game;

        public CardMoreTests(GameFixture game)
        {
            this.game = game;
        }

        [Fact]
        public void An_items_info_lists_the_cards_it_can_give_and_one_previews_at_max_fusion()
        {
            game.Home();
            Object.FindObjectOfType<HomeSceneController>().ShowItemsPopup();
            ItemsPopup items = game.Shown<ItemsPopup>();
            // The item with ID 5 must give a card, or the assertion below fails the test.
            ServiceItemData crate = Managers.Items.GetItem(5);
            Assert.True(crate.DoesGiveCard);
            // The expected cards are every card whose set is among the first GiveCard entry's sets
            // and whose rarity matches that entry.
            List<int> expected = Managers.Card.GetAllCards().Where(c => crate.GiveCard[0].Sets.Contains(c.CardSet) && crate.GiveCard[0].Rarity == c.Rarity).Select(c => c.ID).ToList();
            Assert.NotEmpty(expected);
            items.ShowItemDetails(crate);
            // SendMessage calls the items popup's info button handler by name.
            items.SendMessage("OnClickInfoButton");
            CardListPopup list = game.Shown<CardListPopup>();
            List<CardViewFull> shown = null;
            // The list shows at most 12 cards. With 20 matching cards the wait expects 12 active
            // views; with 7 it expects 7.
            Assert.True(game.Run(() => (shown = list.GetComponentsInChildren<CardViewFull>().Where(v => v.gameObject.activeInHierarchy).ToList()).Count == System.Math.Min(12, expected.Count)));
            Assert.All(shown, v => Assert.Contains(v.cardID, expected));

            CardViewFull source = shown[0];
            MaxFusionPreviewPopup preview = Managers.Popup.Load<MaxFusionPreviewPopup>(null);
            // The preview is loaded through the popup manager, given a level 1 copy of the first
            // shown card and that card's view, and then shown.
            preview.Init(new ServiceCardData(source.cardID, 1), source).Show();
            Assert.Same(preview, game.Shown<MaxFusionPreviewPopup>());
            Assert.True(game.Run(() => preview.UIContainer.activeSelf && preview.MaxCard.gameObject.activeSelf, 5));
            // The source card's view is hidden while the preview shows the card.
            Assert.False(source.gameObject.activeSelf);
            Assert.Equal(source.cardID, preview.MaxCard.cardID);
            // The preview shows the card at the max level of its stats.
            Assert.Equal(new ServiceCardData(source.cardID, 1).Stats.MaxLevel, preview.MaxCard.level);
            preview.Hide();
            // A destroyed Unity object compares equal to null, so the check passes whether the
            // popup was destroyed or only hidden.
            Assert.True(game.Run(() => preview == null || preview.State == Popup.TState.Hidden));
            Assert.True(game.Run(() => source.gameObject.activeSelf), "the source card never came back");
            list.Hide();
            Assert.True(game.Run(() => list == null || list.State == Popup.TState.Hidden));
            items.Hide();
            game.Home();
        }

        [Fact]
        public void The_archive_shows_every_card_face_up_or_down_and_a_tapped_one_shows_its_info()
        {
            game.GoTo(TScreen.EditDeck);
            Object.FindObjectOfType<EditDeckSceneController>().SendMessage("ShowCardArchive");
            CardArchivePopup archive = game.Shown<CardArchivePopup>();
            // The archive must hold one card view per attainable card.
            int cards = Managers.Card.GetAttainableCards().Count;
            List<CardViewFull> shown = null;
            Assert.True(game.Run(() => (shown = archive.CardsContainer.GetComponentsInChildren<CardViewFull>().ToList()).Count == cards));
            Assert.True(archive.CardsScroller.ContentLength > 0);

            // A card with no rotation is taken as face-up. Tapping through its tk2dUIItem
            // simulates the click a player would make.
            CardViewFull card = shown.First(v => v.transform.localEulerAngles == Vector3.zero);
            card.GetComponent<tk2dUIItem>().SimulateClick();
            CardInfoPopup info = game.Shown<CardInfoPopup>();
            Assert.Equal(card.cardID, info.Card.cardID);
            info.Hide();
            // Closing the info popup must leave the archive open underneath it.
            Assert.True(game.Run(() => archive.State == Popup.TState.Visible && info.State == Popup.TState.Hidden));
            archive.Hide();
            game.Home();
        }
    }
}
