/*
 * Drives ComboRecipePopup and EventInfoPopup directly and checks the cards, banners and texts they
 * show against the fixture's data; each test returns home in a finally block, so a failed assert
 * never leaves the next test on another screen.
 */
using LanviMex.Data;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Havoc.Tests
{
    /// <summary>
    /// The combo recipe popup (a combo's recipe and its preview stats from ComboManager) and the
    /// hero squad event's info shown from the HeroSquad screen. Data: combo 502 = cards 3 + 11.
    /// </summary>
    [Collection("Game")]
    public class ResearchMoreTests
    {
        /// <summary>
        /// The shared running game of the "Game" collection.
        /// </summary>
        private readonly GameFixture game;

        public ResearchMoreTests(GameFixture game)
        {
            this.game = game;
        }

        [Fact]
        public void The_combo_recipe_popup_shows_the_recipe_cards_and_the_preview_stats_of_an_unresearched_combo()
        {
            try
            {
                // Asked with the cards reversed, 11 then 3, the lookup still gives combo 502.
                Combo combo = Managers.Combo.GetComboResult(11, 3);
                Assert.Equal(502, combo.resultCardID);
                Card preview = Managers.Combo.CalculatePreviewComboStats(combo);
                // Preview rarity 2, from ingredient rarities 1 and 2.
                Assert.Equal(2, preview.Rarity);

                // Only the third Init argument differs from the call below: true gives "Combo
                // Ready to Research!" with the needsResearch banner, false gives "Recipe Cards Not
                // Owned" and no banner.
                ComboRecipePopup popup = Managers.Popup.Load<ComboRecipePopup>().Init(combo, true, true, false);
                popup.Show();
                // The slots show the ingredients 3 and 11 and the result 502, whatever order the
                // combo was asked in.
                Assert.Equal(3, popup.Card1.CardData.CardID);
                Assert.Equal(11, popup.Card2.CardData.CardID);
                Assert.Equal(502, popup.Card3.CardData.CardID);
                Assert.Equal(CardView.Banner.needsResearch, popup.Card3.banner);
                Assert.Equal("Combo Ready to Research!", popup.Message.text);

                popup.Init(combo, true, false, false);
                Assert.Equal("Recipe Cards Not Owned", popup.Message.text);
                Assert.Equal(CardView.Banner.none, popup.Card3.banner);
                popup.Hide();
            }
            finally
            {
                game.Home();
            }
        }

        [Fact]
        public void The_hero_squad_screen_shows_the_hero_squad_events_info()
        {
            game.GoTo(TScreen.HeroSquad);
            try
            {
                // The screen's current event must exist and be a hero squad challenge.
                ServiceEventData squadEvent = Managers.Events.CurrentHeroSquadEvent;
                Assert.NotNull(squadEvent);
                Assert.True(Managers.Events.IsHeroSquadChallengeEvent(squadEvent.EventID));

                Object.FindObjectOfType<HeroSquadSceneController>().ShowEventInfoPopup();
                EventInfoPopup info = game.Shown<EventInfoPopup>();
                // The title fills in after the popup shows, so it is waited for up to 10.
                Assert.True(game.Run(() => info.TitleText.text == squadEvent.Name, 10), "the event's name was never shown");
                Assert.Equal(squadEvent.Desc, info.DescriptionText.text);
                info.Hide();
            }
            finally
            {
                game.Home();
            }
        }
    }
}
