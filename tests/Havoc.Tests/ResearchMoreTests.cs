using System.Linq;
using LanviMex.Data;
using UnityEngine;
using UnityEngine.SceneManagement;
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
                Combo combo = Managers.Combo.GetComboResult(11, 3);
                Assert.Equal(502, combo.resultCardID);
                Card preview = Managers.Combo.CalculatePreviewComboStats(combo);
                Assert.Equal(2, preview.Rarity);

                ComboRecipePopup popup = Managers.Popup.Load<ComboRecipePopup>().Init(combo, true, true, false);
                popup.Show();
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
                GoHome();
            }
        }

        [Fact]
        public void The_hero_squad_screen_shows_the_hero_squad_events_info()
        {
            CloseAll();
            Assert.True(game.Run(() => Managers.Screen.NavigateTo(TScreen.HeroSquad), 20), "could not leave " + Managers.Screen.CurrentScreen);
            try
            {
                Assert.True(game.Run(() => SceneManager.GetActiveScene().name == "HeroSquadScreen" && Managers.Screen.TouchEnabled, 20), "HeroSquad never loaded");
                ServiceEventData squadEvent = Managers.Events.CurrentHeroSquadEvent;
                Assert.NotNull(squadEvent);
                Assert.True(Managers.Events.IsHeroSquadChallengeEvent(squadEvent.EventID));

                Object.FindObjectOfType<HeroSquadSceneController>().ShowEventInfoPopup();
                EventInfoPopup info = null;
                Assert.True(game.Run(() => (info = Object.FindObjectsOfType<EventInfoPopup>().FirstOrDefault(p => p.State == Popup.TState.Visible)) != null, 10),
                    "EventInfoPopup was never shown");
                Assert.True(game.Run(() => info.TitleText.text == squadEvent.Name, 10), "the event's name was never shown");
                Assert.Equal(squadEvent.Desc, info.DescriptionText.text);
                info.Hide();
            }
            finally
            {
                GoHome();
            }
        }

        private void CloseAll()
        {
            game.Run(() =>
            {
                foreach (Popup popup in Object.FindObjectsOfType<Popup>())
                    if (popup.State == Popup.TState.Visible) popup.Hide();
                return !Managers.Popup.popupIsOpen && Managers.Popup.queueIsEmpty;
            }, 10);
        }

        private void GoHome()
        {
            CloseAll();
            game.Run(() => Managers.Screen.NavigateTo(TScreen.Home), 20);
            Assert.True(game.Run(() => SceneManager.GetActiveScene().name == "HomeScreen" && Managers.Screen.TouchEnabled, 20), "Home never came back");
            Assert.False(Managers.Popup.popupIsOpen);
        }
    }
}
