/*
 * Exercises the EditDeck screen's card jobs against the running game, checking each job twice: in
 * the stored player data, where a removed unit reads as null, and in the deck manager and
 * scrollers. Some tests reshape the stored units, the deck minimum or the item counts first. They
 * then call UpdateGame so the managers see those edits, and they put the data back in finally
 * blocks because later tests in the collection share it. The upgrade tests go through OpenUpgrade
 * and CloseUpgrade: info popup, then upgrade popup, then back in reverse order. The final test
 * hands the deck manager inventory deltas directly to check how it applies a delta when the
 * checksum matches and fetches the full inventory when it does not.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DorvaDex.Data;
using LanviMex.Data;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Havoc.Tests
{
    /// <summary>
    /// The EditDeck screen's card jobs: upgrade, instant upgrade and fusion from the card info popup,
    /// recycling, mythic crafting, the archive and filters, the free upgrade card tutorial and the
    /// inventory sync; and the rules they rest on.
    /// </summary>
    [Collection("Game")]
    public class CardTests
    {
        private readonly GameFixture game;

        public CardTests(GameFixture game)
        {
            this.game = game;
        }

        private EditDeckSceneController OpenEditDeck()
        {
            game.GoTo(TScreen.EditDeck);
            return Object.FindObjectOfType<EditDeckSceneController>();
        }

        /// <summary>
        /// Looks the unit up by its raw index as a string key. The result is null once the unit is
        /// gone, which is how the tests see removals.
        /// </summary>
        private JToken StoredUnit(UnitIndex index) { return game.Stored["user_units"][index.RawValue.ToString()]; }

        /// <summary>Opens the card's info popup from the scroller and its upgrade popup from there.</summary>
        private UpgradeCardPopup OpenUpgrade(CardScrollerViewNew scroller, InventoryCard card, out CardInfoPopup info)
        {
            // Init returns the info popup itself, which is then shown and must be the popup that
            // appears.
            info = scroller.InfoPopup.Init(new ServiceCardData(card), null);
            info.Show();
            Assert.Same(info, game.Shown<CardInfoPopup>());
            // The upgrade button must be showing before it is pressed.
            Assert.True(info.UpgradeButton.activeSelf);
            info.OnUpgrade();
            return game.Shown<UpgradeCardPopup>();
        }

        /// <summary>
        /// Waits until the upgrade popup accepts touches again before hiding it, then hides the
        /// info popup beneath it.
        /// </summary>
        private void CloseUpgrade(UpgradeCardPopup upgrade, CardInfoPopup info)
        {
            Assert.True(game.Run(() => upgrade.IsTouchEnabled, 15));
            upgrade.Hide();
            Assert.True(game.Run(() => upgrade.State == Popup.TState.Hidden));
            info.Hide();
        }

        private InventoryCard UpgradableDeckCard()
        {
            // Takes the lowest-level deck card that is below its max level and not ready for
            // fusion, so an upgrade raises its level instead of fusing it. First throws if no deck
            // card qualifies.
            return Managers.Deck.CurrentDeckCards.OrderBy(c => c.Level)
                .First(c => !Managers.Card.IsFusionReady(c) && c.Level < new ServiceCardData(c).Stats.MaxLevel);
        }

        [Fact]
        public void Upgrading_a_card_spends_its_salvage_cost_and_the_screen_shows_the_new_level()
        {
            EditDeckSceneController screen = OpenEditDeck();
            InventoryCard card = UpgradableDeckCard();
            int level = card.Level, rarity = Managers.Card.GetCardByID(card.UnitId).Rarity;
            // The salvage cost of one level at the card's rarity. The player must hold at least
            // that much.
            int cost = Managers.Card.GetCardUpgradeCost(rarity, level, level + 1);
            int salvage = (int)game.Stored["user_data"]["salvage"];
            Assert.True(cost > 0 && salvage >= cost);

            UpgradeCardPopup upgrade = OpenUpgrade(screen.DeckScroller, card, out CardInfoPopup info);
            upgrade.OnNormalUpgradeCard();
            // Waits for the stored unit to reach the next level, then checks that exactly the cost
            // left the stored salvage and the player manager.
            Assert.True(game.Run(() => (int)StoredUnit(card.UnitIndex)["level"] == level + 1));
            Assert.Equal(salvage - cost, (int)game.Stored["user_data"]["salvage"]);
            Assert.True(game.Run(() => Managers.Player.SalvagePoints == salvage - cost));

            CloseUpgrade(upgrade, info);
            Assert.Equal(level + 1, Managers.Deck.GetCard(card.UnitIndex).Level);
            // The new level must show in the deck manager, in the deck scroller and in the info
            // popup.
            Assert.Equal(level + 1, screen.DeckScroller.GetAllCardsData().Single(c => c.UnitIndex == card.UnitIndex).Level);
            // The info label must start with the new level, so a card going from level 3 to 4
            // shows "Level 4/".
            Assert.StartsWith("Level " + (level + 1) + "/", info.LevelText.text);
            game.Home();
        }

        [Fact]
        public void An_instant_upgrade_spends_gold_at_the_price_per_watt()
        {
            EditDeckSceneController screen = OpenEditDeck();
            InventoryCard card = UpgradableDeckCard();
            int level = card.Level, rarity = Managers.Card.GetCardByID(card.UnitId).Rarity;
            int price = Managers.Card.GetInstantCardUpgradeCost(rarity, level, level + 1);
            // The gold price is the salvage cost times InstantUpgradeSCPerWatt, rounded up. A cost
            // of 30 at 0.5 gives 15; at 0.45 it gives 13.5, which rounds up to 14.
            Assert.Equal(Mathf.CeilToInt(Managers.Card.GetCardUpgradeCost(rarity, level, level + 1) * Managers.Player.ConfigData.InstantUpgradeSCPerWatt), price);
            JObject before = game.Stored;

            UpgradeCardPopup upgrade = OpenUpgrade(screen.DeckScroller, card, out CardInfoPopup info);
            upgrade.OnInstantUpgradeCard();
            Assert.True(game.Run(() => (int)StoredUnit(card.UnitIndex)["level"] == level + 1));
            // Gold drops by exactly the price, and salvage does not change.
            Assert.Equal((int)before["user_data"]["money"] - price, (int)game.Stored["user_data"]["money"]);
            Assert.Equal((int)before["user_data"]["salvage"], (int)game.Stored["user_data"]["salvage"]);

            CloseUpgrade(upgrade, info);
            Assert.Equal(level + 1, Managers.Deck.GetCard(card.UnitIndex).Level);
            game.Home();
        }

        [Fact]
        public void Fusing_two_copies_at_the_end_of_a_tier_makes_one_card_a_level_higher()
        {
            EditDeckSceneController screen = OpenEditDeck();
            // A library card, not one in the deck, that already has a fusion partner.
            InventoryCard card = Managers.Deck.GetCardsInInventory()
                .First(c => !Managers.Deck.IsCardInDeck(c.UnitIndex) && Managers.Deck.GetFusionCardPair(new ServiceCardData(c)) != null);
            InventoryCard pair = Managers.Deck.GetFusionCardPair(new ServiceCardData(card));
            Assert.Equal(card.UnitId, pair.UnitId);
            // The partner is a copy of the same card at the same level.
            Assert.Equal(card.Level, pair.Level);
            int level = card.Level;

            UpgradeCardPopup upgrade = OpenUpgrade(screen.LibraryScroller, card, out CardInfoPopup info);
            // On a card ready for fusion, the normal upgrade fuses the pair instead of levelling
            // the card.
            upgrade.OnNormalUpgradeCard();
            // Both source units must disappear from the stored data.
            Assert.True(game.Run(() => StoredUnit(card.UnitIndex) == null && StoredUnit(pair.UnitIndex) == null, 15));
            // Last is taken because other copies of the card may already be at the new level.
            JToken fused = game.Stored["user_units"].Values().Last(u => (int)u["unit_id"] == card.UnitId && (int)u["level"] == level + 1);
            UnitIndex fusedIndex = UnitIndex.FromRaw((int)fused["unit_index"]);
            // The upgrade popup must switch to the fused card.
            Assert.True(game.Run(() => upgrade.cardData.UnitIndex == fusedIndex, 10), "the popup never showed the fused card");

            CloseUpgrade(upgrade, info);
            Assert.Null(Managers.Deck.GetCard(card.UnitIndex));
            Assert.Null(Managers.Deck.GetCard(pair.UnitIndex));
            Assert.Equal(level + 1, Managers.Deck.GetCard(fusedIndex).Level);
            Assert.True(game.Run(() => screen.LibraryScroller.GetAllCardsData().Any(c => c.UnitIndex == fusedIndex)));
            // The library lists the fused card and neither of its sources.
            Assert.DoesNotContain(screen.LibraryScroller.GetAllCardsData(), c => c.UnitIndex == card.UnitIndex || c.UnitIndex == pair.UnitIndex);
            game.Home();
        }

        [Fact]
        public void Fusing_two_deck_cards_at_the_deck_minimum_waits_for_the_player_and_keeps_the_fused_card_in_the_deck()
        {
            // Two fusion-ready copies in the active deck; other copies at their level step aside until the end.
            int deckId = Managers.Deck.CurrentDeckID, first = 0;
            // Copies of card 11 at level 3 removed from the stored data for this test. The finally
            // block puts them back.
            List<JToken> aside = null;
            game.Edit(p =>
            {
                // Removes every existing level 3 copy of card 11, so the two units added below can
                // only pair with each other.
                aside = p["user_units"].Values().Where(u => (int)u["unit_id"] == 11 && (int)u["level"] == 3).ToList();
                aside.ForEach(u => u.Parent.Remove());
                // Takes two new indices from next_unit_index and moves the counter past them.
                first = (int)p["next_unit_index"];
                p["next_unit_index"] = first + 2;
                for (int i = first; i < first + 2; i++)
                {
                    var unit = new JObject { ["unit_id"] = 11, ["level"] = 3, ["unit_index"] = i, ["reserved"] = 0 };
                    p["user_units"][i.ToString()] = unit;
                    ((JArray)p["user_decks"].First(d => (int)d["deck_id"] == deckId)["units"]).Add(unit.DeepClone());
                }
            });
            // Makes the managers see the edited units and deck.
            Managers.Initialization.UpdateGame();
            UnitIndex a = UnitIndex.FromRaw(first), b = UnitIndex.FromRaw(first + 1);
            Assert.True(game.Run(() => Managers.Deck.IsCardInDeck(a) && Managers.Deck.IsCardInDeck(b), 10));
            EditDeckSceneController screen = OpenEditDeck();
            InventoryCard card = Managers.Deck.GetCard(a);
            // The two added units must be each other's fusion partners.
            Assert.Equal(b, Managers.Deck.GetFusionCardPair(new ServiceCardData(card)).UnitIndex);

            // Reflection sets MinDeckCards to the deck's current size. Fusing two deck cards into
            // one then takes the deck below the minimum: a deck of 10 with a minimum of 10 would
            // drop to 9.
            PropertyInfo min = typeof(DeckManager).GetProperty("MinDeckCards");
            int oldMin = Managers.Deck.MinDeckCards;
            min.SetValue(Managers.Deck, Managers.Deck.getNumDeckCards(deckId));
            UpgradeCardPopup upgrade;
            CardInfoPopup info;
            try
            {
                upgrade = OpenUpgrade(screen.DeckScroller, card, out info);
                upgrade.OnNormalUpgradeCard();
                // Instead of fusing at once, the game asks for confirmation, and the message names
                // the minimum.
                FusionConfirmPopup confirm = game.Shown<FusionConfirmPopup>();
                Assert.Contains(Managers.Deck.MinDeckCards.ToString(), confirm.Message.text);
                // Autofill with cards left in the library, else Fuse; no Edit Deck on the EditDeck screen.
                bool library = Managers.Deck.getNumCardsNotInDeck() > 0;
                Assert.Equal(library, confirm.AutofillButton.activeSelf);
                Assert.Equal(!library, confirm.FuseButton.activeSelf);
                Assert.False(confirm.EditDeckButton.activeSelf);
                // After a frame, unit a is still stored, which shows the fusion waits for the
                // player's choice.
                game.Frames(1);
                Assert.NotNull(StoredUnit(a));
                if (library) confirm.OnAutofillClick(); else confirm.OnFuseClick();
                Assert.True(game.Run(() => StoredUnit(a) == null && StoredUnit(b) == null, 15));
            }
            finally
            {
                // Restores the minimum and puts the set-aside units back under their own index
                // keys, even if the fusion failed.
                min.SetValue(Managers.Deck, oldMin);
                game.Edit(p => aside.ForEach(u => p["user_units"][(string)u["unit_index"]] = u));
            }
            // The fused unit is the one level 4 copy of card 11 whose index is above the two added
            // units' first index.
            JToken fused = game.Stored["user_units"].Values().Single(u => (int)u["unit_id"] == 11 && (int)u["level"] == 4 && (int)u["unit_index"] > first);
            UnitIndex fusedIndex = UnitIndex.FromRaw((int)fused["unit_index"]);
            Assert.True(game.Run(() => upgrade.cardData.UnitIndex == fusedIndex, 10), "the popup never showed the fused card");
            CloseUpgrade(upgrade, info);
            // The fused card takes the sources' place in the deck.
            Assert.True(Managers.Deck.IsCardInDeck(fusedIndex));

            // Leaving the screen stores the fused card in the deck.
            screen.GoBack();
            // Waits until Home is current and the stored deck lists the fused card's index.
            Assert.True(game.Run(() => Managers.Screen.CurrentScreen == TScreen.Home && game.Stored["user_decks"].First(d => (int)d["deck_id"] == deckId)["units"].Any(u => (int)u["unit_index"] == fusedIndex.RawValue), 20));
            // Reloads so that the restored set-aside units appear in the inventory again.
            Managers.Initialization.UpdateGame();
            Assert.True(game.Run(() => aside.All(u => Managers.Deck.GetCard(UnitIndex.FromRaw((int)u["unit_index"])) != null)));
            game.Home();
        }

        [Fact]
        public void Only_two_copies_of_one_card_at_the_same_tier_end_fuse()
        {
            // Copies below the end of their tier have no partner, and a card never pairs with itself.
            InventoryCard low = Managers.Deck.GetCardsInInventory()
                .First(c => !Managers.Card.IsFusionReady(c) && Managers.Deck.GetCardsInInventory().Count(o => o.UnitId == c.UnitId && o.Level == c.Level) > 1);
            // A copy below the end of its tier has no fusion partner, even though another copy
            // exists at the same level.
            Assert.Null(Managers.Deck.GetFusionCardPair(new ServiceCardData(low)));
            var lowData = new ServiceCardData(low);
            Assert.False(Managers.Deck.IsValidFusion(lowData, lowData));

            // The server refuses two different cards.
            List<InventoryCard> cards = Managers.Deck.GetCardsInInventory();
            // Two cards with different unit IDs. First throws if the inventory holds only one kind
            // of card.
            InventoryCard a = cards.First(), b = cards.First(c => c.UnitId != a.UnitId);
            FuseCardResponse response = null;
            // Calls the deck manager directly, without any popup, and waits for the server's
            // answer.
            Managers.Deck.FuseCard(a.UnitId, a.UnitIndex, b.UnitIndex, r => response = r);
            Assert.True(game.Run(() => response != null));
            // The server refuses, and both units stay in the stored data.
            Assert.False(response.Response.Result);
            Assert.NotNull(StoredUnit(a.UnitIndex));
            Assert.NotNull(StoredUnit(b.UnitIndex));
        }

        [Fact]
        public void Recycling_all_commons_removes_them_and_adds_their_recycle_value_in_salvage()
        {
            EditDeckSceneController screen = OpenEditDeck();
            // Commons are the library cards of rarity 1.
            List<UnitIndex> commons = screen.LibraryScroller.GetAllCardsData().Where(c => c.Stats.Rarity == 1).Select(c => c.UnitIndex).ToList();
            Assert.NotEmpty(commons);
            // The salvage expected back is the sum of each common's recycle value.
            int value = commons.Sum(u => Managers.Card.GetCardRecycleValue(Managers.Deck.GetCard(u)));
            int salvage = (int)game.Stored["user_data"]["salvage"];

            screen.RecycleAllCommonCards();
            // Both sides are sorted by raw index, so the recycle scroller must hold exactly the
            // commons, in any order.
            Assert.Equal(commons.OrderBy(u => u.RawValue), screen.RecycleScroller.GetAllCardsData().Select(c => c.UnitIndex).OrderBy(u => u.RawValue));
            Assert.DoesNotContain(screen.LibraryScroller.GetAllCardsData(), c => c.Stats.Rarity == 1);

            screen.OnRecycleCards();
            // Every common must leave the stored data, and salvage must rise by exactly their
            // total value.
            Assert.True(game.Run(() => commons.All(u => StoredUnit(u) == null)));
            Assert.Equal(salvage + value, (int)game.Stored["user_data"]["salvage"]);
            // The recycle scroller empties once the recycling is done.
            Assert.True(game.Run(() => screen.RecycleScroller.UnfilteredCount == 0, 10));
            Assert.All(commons, u => Assert.Null(Managers.Deck.GetCard(u)));
            Assert.Equal(salvage + value, Managers.Player.SalvagePoints);
            game.Home();
        }

        [Fact]
        public void The_free_upgrade_card_tutorial_gives_a_boost_card_that_recycles_alone()
        {
            EditDeckSceneController screen = OpenEditDeck();
            int boosts = Managers.Deck.GetUpgradeBoostsInInventory().Count;
            // The tutorial's giveFreeUpgradeCard action must add exactly one upgrade boost to the
            // inventory.
            Messenger<TutorialAction>.Broadcast("TUTORIAL_ACTION", new TutorialAction { { "name", "giveFreeUpgradeCard" } });
            Assert.True(game.Run(() => Managers.Deck.GetUpgradeBoostsInInventory().Count == boosts + 1));
            // The new boost is taken to be the boost with the highest index.
            InventoryCard boost = Managers.Deck.GetUpgradeBoostsInInventory().OrderBy(c => c.UnitIndex.RawValue).Last();
            Assert.NotNull(StoredUnit(boost.UnitIndex));

            Messenger<TutorialAction>.Broadcast("TUTORIAL_ACTION", new TutorialAction { { "name", "showFreeUpgradeCard" } });
            CardReceivedPopup received = game.Shown<CardReceivedPopup>();
            // Putting the card in the inventory closes the received popup and adds the boost to
            // the library.
            Messenger<TutorialAction>.Broadcast("TUTORIAL_ACTION", new TutorialAction { { "name", "putFreeUpgradeCardInInventory" } });
            Assert.True(game.Run(() => received == null || received.State == Popup.TState.Hidden));
            Assert.True(game.Run(() => screen.LibraryScroller.GetAllCardsData().Any(c => c.UnitIndex == boost.UnitIndex)));

            // Dropped on the deck, the boost goes to the recycle bin instead, and is recycled alone.
            int salvage = (int)game.Stored["user_data"]["salvage"];
            int value = Managers.Card.GetCardRecycleValue(boost);
            // Drags the boost from the library to the deck.
            Assert.True(DeckTests.Drop(game, screen.LibraryScroller, screen.DeckScroller, out _, c => c.UnitIndex == boost.UnitIndex));
            // The screen switches to the second upper tab, and the recycle scroller holds only the
            // boost, which stays out of the deck.
            Assert.Equal(1, screen.UpperTabs.SelectedIndex);
            Assert.Equal(new[] { boost.UnitIndex }, screen.RecycleScroller.GetAllCardsData().Select(c => c.UnitIndex));
            Assert.False(Managers.Deck.IsCardInDeck(boost.UnitIndex));
            screen.OnRecycleCards();
            // Recycling removes the boost and adds exactly its recycle value in salvage.
            Assert.True(game.Run(() => StoredUnit(boost.UnitIndex) == null));
            Assert.Equal(salvage + value, (int)game.Stored["user_data"]["salvage"]);
            Assert.True(game.Run(() => Managers.Deck.GetCard(boost.UnitIndex) == null && screen.RecycleScroller.UnfilteredCount == 0, 10));
            game.Home();
        }

        [Fact]
        public void A_mythic_is_crafted_from_its_fragments_and_one_without_enough_tells_where_to_find_them()
        {
            // The starting player's 50 Phoenix fragments and no Phoenix, whatever earlier tests did (a Mystery Box may give one).
            game.Edit(p =>
            {
                // Sets item 41 to 50 and removes every unit with unit_id 41, so the crafting state
                // is the same whatever earlier tests did.
                foreach (JToken item in p["user_items"]) if ((int)item["id"] == 41) item["number"] = 50;
                foreach (JProperty unit in ((JObject)p["user_units"]).Properties().Where(u => (int)u.Value["unit_id"] == 41).ToList()) unit.Remove();
            });
            Managers.Initialization.UpdateGame();
            // Waits until the item count and the crafted state reach the managers.
            Assert.True(game.Run(() => Managers.Items.GetNumItem(41) == 50 && !Managers.Deck.HasCraftedMythic(41), 10));
            EditDeckSceneController screen = OpenEditDeck();
            List<ServiceCardData> mythics = screen.MythicsScroller.GetAllCardsData();
            // A mythic that is not yet crafted and does not have enough fragments to be crafted.
            ServiceCardData poor = mythics.First(c => c.IsUncrafted && !c.IsReadyToUpgrade);
            CardInfoPopup info = screen.MythicsScroller.InfoPopup.Init(poor, null);
            info.Show();
            game.Shown<CardInfoPopup>();
            info.OnUpgrade();
            // Upgrading it opens a FragmentCallToActionPopup, which is closed again, and the
            // mythic stays uncrafted.
            game.Shown<FragmentCallToActionPopup>().Hide();
            Assert.True(game.Run(() => Object.FindObjectsOfType<FragmentCallToActionPopup>().All(p => p.State == Popup.TState.Hidden)));
            Assert.False(Managers.Deck.HasCraftedMythic(poor.CardID));

            // A mythic that is not yet crafted but has enough fragments to be crafted.
            ServiceCardData mythic = mythics.First(c => c.IsUncrafted && c.IsReadyToUpgrade);
            int fragments = Managers.Items.GetNumItem(mythic.CardID);
            // The crafting cost is the upgrade cost from level 0 to 1 at rarity 5.
            int cost = Managers.Card.GetCardUpgradeCost(5, 0, 1);
            info.Init(mythic, null);
            info.OnUpgrade();
            CraftCardPopup craft = game.Shown<CraftCardPopup>();
            // Waits until the craft popup reports the card crafted and accepts touches again.
            Assert.True(game.Run(() => craft.cardCrafted && craft.IsTouchEnabled, 15));
            Assert.Contains(game.Stored["user_units"].Values(), u => (int)u["unit_id"] == mythic.CardID);
            // Fragments drop by exactly the cost. If the item entry is gone, the null-coalescing
            // reads it as 0.
            Assert.Equal(fragments - cost, ((int?)game.Stored["user_items"].FirstOrDefault(i => (int)i["id"] == mythic.CardID)?["number"] ?? 0));
            Assert.True(Managers.Deck.HasCraftedMythic(mythic.CardID));

            craft.Hide();
            // After the craft popup closes, the mythics scroller lists the card as crafted.
            Assert.True(game.Run(() => screen.MythicsScroller.GetAllCardsData().Any(c => c.CardID == mythic.CardID && !c.IsUncrafted)));
            Assert.Equal(fragments - cost, Managers.Items.GetNumItem(mythic.CardID));
            info.Hide();
            game.Home();
        }

        [Fact]
        public void The_archive_lists_every_card_in_columns_of_two_and_a_skill_filter_narrows_the_library()
        {
            // A free upgrade card has no skill, so the library always holds a card the filter hides.
            TutorialGiveUpgradeCardResponse given = null;
            // Waits for the server to give the upgrade card before the screen opens.
            Managers.Deck.TutorialGiveUpgradeCard(r => given = r);
            Assert.True(game.Run(() => given != null));
            EditDeckSceneController screen = OpenEditDeck();
            screen.ShowCardArchive();
            CardArchivePopup archive = game.Shown<CardArchivePopup>();
            int cards = Managers.Card.GetAttainableCards().Count;
            // The archive lays cards out in columns of two, so 7 cards need 4 columns and 8 need 4
            // as well. The loading indicator must also be gone.
            Assert.True(game.Run(() => archive.CardsContainer.ItemCount == (cards + 1) / 2 && !archive.Loading.activeSelf), archive.CardsContainer.ItemCount + " columns for " + cards + " cards, loading " + archive.Loading.activeSelf);
            archive.Hide();
            Assert.True(game.Run(() => !Managers.Popup.popupIsOpen));

            List<ServiceCardData> library = screen.LibraryScroller.GetAllCardsData();
            // The first skill found on any library card. None at all fails the NotNull check
            // below.
            string skill = library.SelectMany(c => c.Stats.Skills).Select(s => s.SkillID).FirstOrDefault();
            Assert.NotNull(skill);
            screen.ShowCardFilterPopup();
            CardFilterPopup filter = game.Shown<CardFilterPopup>();
            // Switches on the toggle named after that skill and applies the filter.
            filter.Skills.Single(t => t.name == skill).IsOn = true;
            filter.ApplyFilter();
            int matching = library.Count(c => c.Stats.Skills.Any(s => s.SkillID == skill));
            // The library must show exactly the cards with that skill, and fewer than it holds,
            // since the upgrade card has no skill.
            Assert.True(game.Run(() => screen.LibraryScroller.Count == matching, 5), screen.LibraryScroller.Count + " shown, " + matching + " match");
            Assert.True(matching < screen.LibraryScroller.UnfilteredCount);

            Assert.True(game.Run(() => !Managers.Popup.popupIsOpen));
            screen.ShowCardFilterPopup();
            filter = game.Shown<CardFilterPopup>();
            // Switches on a different toggle, then clears the filter. The library must return to
            // its full count.
            filter.GetComponentsInChildren<tk2dUIToggleButton>(true).Single(t => t.name == "CharacterButton").IsOn = true;
            filter.ClearFilter();
            Assert.True(game.Run(() => screen.LibraryScroller.Count == screen.LibraryScroller.UnfilteredCount, 5));
            game.Home();
        }

        /// <summary>The checksum the server sends with an inventory delta, over the patched inventory.</summary>
        private static string Checksum(IEnumerable<InventoryCard> cards)
        {
            // Sorts the cards by raw index and hashes the concatenation of "id-index-level-" for
            // each. A card 11 whose index prints as 5, at level 3, adds "11-5-3-".
            return TyrantMobileService.getHash(string.Concat(cards.OrderBy(c => c.UnitIndex.RawValue).Select(c => c.UnitId + "-" + c.UnitIndex + "-" + c.Level + "-")));
        }

        [Fact]
        public void An_inventory_delta_is_kept_when_its_checksum_matches_and_refetched_when_it_does_not()
        {
            game.Frames(3); // let the screen's own requests settle, so that only a re-fetch can bring the card back
            // A library card, so that deleting it leaves the deck intact.
            InventoryCard gone = Managers.Deck.GetCardsInInventory().First(c => !Managers.Deck.IsCardInDeck(c.UnitIndex));
            int count = Managers.Deck.Inventory.Count;
            // The inventory as it should be after the deletion, which is what the checksum is
            // computed over.
            var rest = Managers.Deck.Inventory.Values.Where(c => c.UnitIndex != gone.UnitIndex).ToList();

            // A delta that deletes the card and carries the matching checksum is applied as it
            // stands.
            Managers.Deck.OnAPIResponse(new JSONObject("{\"user_units_delta\":{\"deleted\":[" + gone.UnitIndex + "],\"checksum\":\"" + Checksum(rest) + "\"}}"));
            game.Frames(1);
            Assert.Null(Managers.Deck.GetCard(gone.UnitIndex));
            Assert.Equal(count - 1, Managers.Deck.Inventory.Count);

            // A mismatch asks the server for the whole inventory, which still holds the card.
            Managers.Deck.OnAPIResponse(new JSONObject("{\"user_units_delta\":{\"checksum\":\"stale\"}}"));
            // The stale checksum causes a full fetch, which brings the card back and makes the
            // inventory match the stored units.
            Assert.True(game.Run(() => Managers.Deck.GetCard(gone.UnitIndex) != null));
            Assert.Equal(game.Stored["user_units"].Count(), Managers.Deck.Inventory.Count);
        }
    }
}
