using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

namespace Havoc.Tests
{
    /// <summary>
    /// The HeroSquad screen's jobs: a leader trained with training items, sped with gems and
    /// collected, and the squad changed. Data: training level 1 takes 60 s and one Training Manual
    /// (item 1, the player holds 2); hero 1001's level-1 upgrades are a health stat boost and a 10%
    /// drop boost of item 1.
    /// </summary>
    [Collection("Game")]
    public class HeroSquadTests
    {
        private readonly GameFixture game;

        public HeroSquadTests(GameFixture game)
        {
            this.game = game;
        }

        [Fact(Skip = "Open: after the gems rush the loading popup is hidden before it shows, so its onHide (completeHeroTraining, LeaderTrainingCompletePopup) never runs")]
        public void A_player_trains_a_leader_speeds_and_collects_it_then_sets_the_squad_and_gets_its_bonuses()
        {
            HeroSquadSceneController squad = Open();
            try
            {
                int manuals = Managers.Items.GetNumItem(1);
                squad.ShowTrainingPopup();
                LeaderTrainingPopup training = Shown<LeaderTrainingPopup>();
                training.StartTraining();
                Assert.True(game.Run(() => Managers.HeroTraining.GetCurrentTrainingTasks().Count == 1), "the training never started");
                ServiceUserTaskData task = Managers.HeroTraining.GetCurrentTrainingTasks()[0];
                Assert.Equal(1001, task.TaskID1);
                Assert.Equal(60, task.EndTime - task.StartTime);
                Assert.Equal(manuals - 1, Managers.Items.GetNumItem(1));
                training.Hide();
                game.Run(() => !Managers.Popup.popupIsOpen, 5);

                int gems = Managers.Player.HardCurrency;
                squad.ShowTrainingProgressPopup();
                LeaderTrainingProgressPopup progress = Shown<LeaderTrainingProgressPopup>();
                int cost = progress.FinishNowCost;
                Assert.Equal(Managers.Store.GetTrainingFinishNowCost(task.EndTime - DorvaDex.AbstractManagers.GameTime.seconds), cost);
                progress.OnFinishNow();
                Shown<LeaderTrainingCompletePopup>(20).Hide();
                Assert.Empty(Managers.HeroTraining.GetCurrentTrainingTasks());
                Assert.Equal(gems - cost, Managers.Player.HardCurrency);
                Assert.Equal(1, Managers.Deck.GetCommander(1001).TrainingLevel);
                JObject stored = Player();
                Assert.Equal(1, (int)stored["user_heroes"].Single(h => (int)h["hero_id"] == 1001)["training_level"]);
                Assert.DoesNotContain(stored["user_tasks"], t => (int)t["task_type"] == 2);

                bool set = false;
                Managers.HeroTraining.SetHeroSquad(new List<int> { 1001 }, r => set = r.Response.Result);
                Assert.True(game.Run(() => set));
                Assert.Equal(1001, Managers.HeroTraining.Heroes.Single().CardID);
                Assert.Equal(1, Managers.HeroTraining.Heroes[0].TrainingLevel);
                ServiceHeroTrainingBoostLevelData drop = Managers.HeroTraining.PlayerBoostTotals.Single(b => b.BoostType == "drop");
                Assert.Equal("1", drop.BoostID);
                Assert.Equal(0.1f, drop.Multiplier, 3);
                Assert.Equal(1, (int)Player()["user_hero_squad"].Single()["squad_id"]);
            }
            finally
            {
                GoHome();
            }
        }

        [Fact]
        public void Training_boosts_count_up_to_the_heros_training_level_and_costs_follow_the_level()
        {
            Assert.Empty(Managers.HeroTraining.GetBoostsForLevel(1001, 0));
            List<ServiceHeroTrainingBoostLevelData> boosts = Managers.HeroTraining.GetBoostsForLevel(1001, 1);
            Assert.Equal(new[] { "stat", "drop" }, boosts.Select(b => b.BoostType));
            Assert.Empty(Managers.HeroTraining.GetBoostsForLevel(1002, 1));

            Assert.Equal(2, Managers.HeroTraining.GetTrainingReqForLevel(2).IngredientQuantity);
            Assert.Equal(300, Managers.HeroTraining.GetTrainingReqForLevel(2).TimeRequired);
            Assert.Null(Managers.HeroTraining.GetTrainingReqForLevel(3));
        }

        private HeroSquadSceneController Open()
        {
            CloseAll();
            Assert.True(game.Run(() => Managers.Screen.NavigateTo(TScreen.HeroSquad), 20), "could not leave " + Managers.Screen.CurrentScreen);
            Assert.True(game.Run(() => SceneManager.GetActiveScene().name == "HeroSquadScreen" && Managers.Screen.TouchEnabled, 20), "HeroSquad never loaded");
            return Object.FindObjectOfType<HeroSquadSceneController>();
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
            game.Run(() => SceneManager.GetActiveScene().name == "HomeScreen" && Managers.Screen.TouchEnabled, 20);
        }

        private T Shown<T>(double seconds = 10) where T : Popup
        {
            T found = null;
            Assert.True(game.Run(() => (found = Object.FindObjectsOfType<T>().FirstOrDefault(p => p.State == Popup.TState.Visible)) != null, seconds),
                typeof(T).Name + " was never shown");
            return found;
        }

        private JObject Player()
        {
            return game.Server.GetPlayer(Managers.Authentication.UserID);
        }
    }
}
