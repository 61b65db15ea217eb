/*
 * Drives the HeroSquad screen through the shared game fixture. Each test first rewrites the stored
 * player data, using Reset and SetManuals to set hero 1001 and the Training Manual count. It then
 * opens the screen and calls popup methods directly, checking the result both in the client
 * managers and in the stored server JSON (game.Stored). game.Run serves as a wait that reports
 * whether its condition came true within the timeout, and game.Shown waits for a popup of the
 * given type. Steps therefore wait for the server's answer before asserting. Screen tests end with
 * game.Home in a finally block, so a failed assertion still leaves the next test in the Game
 * collection on the Home screen.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Havoc.Tests
{
    /// <summary>
    /// The HeroSquad screen's jobs: a leader trained with training items (or instantly with gems),
    /// sped with gems or an ad and collected, the squad changed and its bonuses shown, its intro. Data:
    /// training level 1 takes 60 s and one Training Manual (item 1), level 2 300 s and two; hero
    /// 1001's level-1 upgrades are a health stat boost and a 10% drop boost of item 1. Each training
    /// test first sets hero 1001 back to level 2, untrained, on the server.
    /// </summary>
    [Collection("Game")]
    public class HeroSquadTests
    {
        /// <summary>
        /// Injected by xUnit for the Game collection, so every test here shares one live game and
        /// one stored player. State that one test leaves behind is what the next test starts from.
        /// </summary>
        private readonly GameFixture game;

        public HeroSquadTests(GameFixture game)
        {
            this.game = game;
        }

        [Fact]
        public void A_player_trains_a_leader_speeds_and_collects_it_then_sets_the_squad_and_gets_its_bonuses()
        {
            // Two manuals is more than level 1 needs (one), so starting training succeeds. One
            // manual is still left for the count check below.
            Reset(2);
            HeroSquadSceneController squad = Open();
            try
            {
                // Read before training, so the check after the task appears can prove exactly one
                // manual was consumed.
                int manuals = Managers.Items.GetNumItem(1);
                squad.ShowTrainingPopup();
                LeaderTrainingPopup training = game.Shown<LeaderTrainingPopup>();
                training.StartTraining();
                // The task appears only once the server has answered, so this waits for it rather
                // than checking at once.
                Assert.True(game.Run(() => Managers.HeroTraining.GetCurrentTrainingTasks().Count == 1), "the training never started");
                ServiceUserTaskData task = Managers.HeroTraining.GetCurrentTrainingTasks()[0];
                Assert.Equal(1001, task.TaskID1);
                // The task's length comes from the level-1 requirement: EndTime minus StartTime
                // must be 60 seconds.
                Assert.Equal(60, task.EndTime - task.StartTime);
                Assert.Equal(manuals - 1, Managers.Items.GetNumItem(1));
                // Popups are hidden and the queue drained before the next popup is opened, so
                // game.Shown finds the intended one.
                CloseAll();

                int gems = Managers.Player.HardCurrency;
                squad.ShowTrainingProgressPopup();
                LeaderTrainingProgressPopup progress = game.Shown<LeaderTrainingProgressPopup>();
                // The finish-now price depends on the time left. The expected value is recomputed
                // from EndTime minus the current game time, which checks that the popup prices the
                // remaining seconds rather than the full duration.
                int cost = progress.FinishNowCost;
                Assert.Equal(Managers.Store.GetTrainingFinishNowCost(task.EndTime - DorvaDex.AbstractManagers.GameTime.seconds), cost);
                progress.OnFinishNow();
                // Finishing with gems completes the training and raises the completion popup,
                // which may take up to 20 to appear.
                game.Shown<LeaderTrainingCompletePopup>(20).Hide();
                Assert.Empty(Managers.HeroTraining.GetCurrentTrainingTasks());
                Assert.Equal(gems - cost, Managers.Player.HardCurrency);
                Assert.Equal(1, Managers.Deck.GetCommander(1001).TrainingLevel);
                JObject stored = game.Stored;
                Assert.Equal(1, (int)stored["user_heroes"].Single(h => (int)h["hero_id"] == 1001)["training_level"]);
                // Training tasks are stored with task_type 2 (the kind Reset clears), so none may
                // remain once the training is collected.
                Assert.DoesNotContain(stored["user_tasks"], t => (int)t["task_type"] == 2);

                bool set = false;
                // The callback records the server's result; the wait below spins until it reports
                // true.
                Managers.HeroTraining.SetHeroSquad(new List<int> { 1001 }, r => set = r.Response.Result);
                Assert.True(game.Run(() => set));
                Assert.Equal(1001, Managers.HeroTraining.Heroes.Single().CardID);
                Assert.Equal(1, Managers.HeroTraining.Heroes[0].TrainingLevel);
                // With hero 1001 at training level 1 and in the squad, the player's totals carry
                // its drop boost of item 1 as BoostID "1" with multiplier 0.1.
                ServiceHeroTrainingBoostLevelData drop = Managers.HeroTraining.PlayerBoostTotals.Single(b => b.BoostType == "drop");
                Assert.Equal("1", drop.BoostID);
                Assert.Equal(0.1f, drop.Multiplier, 3);
                Assert.Equal(1, (int)game.Stored["user_hero_squad"].Single()["squad_id"]);

                // The squad info popup fetches the squad (getHeroSquad) and shows its drop bonus.
                squad.ShowSquadBonusesPopup();
                HeroSquadInfoPopup info = game.Shown<HeroSquadInfoPopup>();
                // The bonus text only becomes active after the fetched squad arrives. The
                // multiplier 0.1 is shown as one plus the boost, "x1.1".
                Assert.True(game.Run(() => info.ItemDropBonusText.gameObject.activeSelf), "the drop bonus was never shown");
                Assert.Equal("x1.1", info.ItemDropBonusText.text);
                info.Hide();

                // A challenge battle asks for the squad's bonuses.
                ChallengeHeroSquadBonusesResponse battle = null;
                Managers.HeroTraining.GetChallengeHeroSquadBonuses(1, r => battle = r);
                // Waits for any response at all; the check below then requires the level-1 drop
                // boost for item 1 among the returned bonuses.
                Assert.True(game.Run(() => battle != null));
                Assert.Contains(battle.bonuses, b => b.BoostType == "drop" && b.BoostID == "1");
            }
            finally
            {
                // Runs even when an assertion fails, so the next test in the collection starts
                // from Home.
                game.Home();
            }
        }

        [Fact]
        public void A_short_player_is_sent_for_more_manuals_trains_instantly_with_gems_and_speeds_a_training_by_an_ad()
        {
            // With no manuals, starting training cannot proceed: the out-of-item popup appears and
            // no training task is stored.
            Reset(0);
            HeroSquadSceneController squad = Open();
            try
            {
                squad.ShowTrainingPopup();
                LeaderTrainingPopup training = game.Shown<LeaderTrainingPopup>();
                training.StartTraining();
                game.Shown<OutOfItemPopup>().Hide();
                Assert.DoesNotContain(game.Stored["user_tasks"], t => (int)t["task_type"] == 2);

                // Instant training of level 1: a confirm, then gems; the short manual is in the cost.
                int gems = Managers.Player.HardCurrency, cost = training.InstantTrainCost;
                // Instant training goes through a confirm popup first, so the cost is only charged
                // after "OnYes".
                training.OnInstantTrain();
                // SendMessage calls the confirm popup's OnYes handler by name, as a tap on its
                // button would.
                game.Shown<ConfirmPopup>().gameObject.SendMessage("OnYes");
                LeaderTrainingCompletePopup complete = game.Shown<LeaderTrainingCompletePopup>(20);
                // The completion message names the rank reached, here level 1.
                Assert.Contains("Rank 1!", complete.MessageText.text);
                complete.Hide();
                Assert.Equal(gems - cost, Managers.Player.HardCurrency);
                JObject stored = game.Stored;
                Assert.Equal(1, (int)stored["user_heroes"].Single(h => (int)h["hero_id"] == 1001)["training_level"]);
                // The stored tokens field must match the client's hard currency after the charge,
                // so client and server agree.
                Assert.Equal(gems - cost, (int)stored["user_data"]["tokens"]);
                CloseAll();

                // Level 2 with two manuals (300 s), sped by a watched ad, then collected.
                SetManuals(2);
                squad.ShowTrainingPopup();
                game.Shown<LeaderTrainingPopup>().StartTraining();
                Assert.True(game.Run(() => Managers.HeroTraining.GetCurrentTrainingTasks().Count == 1), "the training never started");
                CloseAll();
                squad.ShowTrainingProgressPopup();
                LeaderTrainingProgressPopup sped = game.Shown<LeaderTrainingProgressPopup>();
                // The ad speed-up button may only activate after the popup has loaded its state,
                // hence the wait.
                Assert.True(game.Run(() => sped.SpeedUpButton.activeSelf), "no ad speed-up offered");
                sped.OnSpeedUp();
                // A watched ad must pull the task's EndTime to the current game time or earlier.
                Assert.True(game.Run(() => Managers.HeroTraining.GetCurrentTrainingTasks()[0].EndTime <= DorvaDex.AbstractManagers.GameTime.seconds), "the ad never sped the training");
                // The extra second allows for the clock ticking between the server storing
                // end_time and this read.
                Assert.True((long)game.Stored["user_tasks"].Single(t => (int)t["task_type"] == 2)["end_time"] <= DorvaDex.AbstractManagers.GameTime.seconds + 1);
                CloseAll();
                // Reopening the progress popup once the time has run out shows the completion
                // popup, which collects the training.
                squad.ShowTrainingProgressPopup();
                game.Shown<LeaderTrainingCompletePopup>(20).Hide();
                // Collecting raises hero 1001 from level 1 to 2 in both the client deck and the
                // stored hero.
                Assert.Equal(2, Managers.Deck.GetCommander(1001).TrainingLevel);
                Assert.Equal(2, (int)game.Stored["user_heroes"].Single(h => (int)h["hero_id"] == 1001)["training_level"]);
            }
            finally
            {
                game.Home();
            }
        }

        [Fact]
        public void A_trained_leader_is_in_the_squad_unchosen_and_the_squad_info_lists_its_boosts_and_drop_bonus()
        {
            // Starts from training level 0 with no manuals; the edit below then sets the state
            // this test needs directly.
            Reset(0);
            game.Edit(p =>
            {
                // Removing every squad_id leaves no hero chosen. Setting training_level 1 gives
                // hero 1001 the level-1 drop boost anyway.
                foreach (JObject hero in p["user_heroes"]) hero.Remove("squad_id");
                p["user_heroes"].Single(h => (int)h["hero_id"] == 1001)["training_level"] = 1;
            });
            HeroSquadSceneController squad = Open();
            try
            {
                squad.ShowSquadBonusesPopup();
                HeroSquadInfoPopup info = game.Shown<HeroSquadInfoPopup>();
                Assert.True(game.Run(() => info.ItemDropBonusText.gameObject.activeSelf), "the drop bonus was never shown");
                Assert.Equal("x1.1", info.ItemDropBonusText.text);
                // The no-entries text stays hidden because at least one boost is listed.
                Assert.False(info.NoEntriesText.gameObject.activeSelf);
                // The hero appears in the squad list even though no squad_id was stored for it.
                Assert.Contains(Managers.HeroTraining.Heroes, h => h.CardID == 1001 && h.TrainingLevel == 1);
            }
            finally
            {
                game.Home();
            }
        }

        [Fact]
        public void Training_boosts_count_up_to_the_heros_training_level_and_costs_follow_the_level()
        {
            // Reads only static training data, with no screen. Level 0 has no boosts, and hero
            // 1002 has none at level 1.
            Assert.Empty(Managers.HeroTraining.GetBoostsForLevel(1001, 0));
            List<ServiceHeroTrainingBoostLevelData> boosts = Managers.HeroTraining.GetBoostsForLevel(1001, 1);
            // The level-1 boosts come back in data order: the stat boost first, then the drop
            // boost.
            Assert.Equal(new[] { "stat", "drop" }, boosts.Select(b => b.BoostType));
            Assert.Empty(Managers.HeroTraining.GetBoostsForLevel(1002, 1));

            Assert.Equal(2, Managers.HeroTraining.GetTrainingReqForLevel(2).IngredientQuantity);
            Assert.Equal(300, Managers.HeroTraining.GetTrainingReqForLevel(2).TimeRequired);
            // No requirement row exists for level 3, so the lookup returns null.
            Assert.Null(Managers.HeroTraining.GetTrainingReqForLevel(3));
        }

        /// <summary>
        /// A player who did not skip the tutorials (flag 0) gets tutorial 770 on first entering the screen: the intro
        /// popup fills the event's name and the training item into the messages; two taps end it.
        /// </summary>
        [Fact]
        public void The_first_visit_to_the_hero_squad_runs_its_intro()
        {
            // Flag 0 means the tutorials were not skipped, which lets the intro run.
            game.Edit(p => p["user_data"]["flags"]["tutorial"] = 0);
            // Deleting this key makes tutorial 770 count as never completed; it is written back as
            // 1 when the intro ends.
            PlayerPrefs.DeleteKey("TutorialComplete_770");
            try
            {
                // The tutorial manager reads its data before the player manager reads the flag: the second answer starts 770.
                game.Refresh();
                game.Refresh();
                Assert.Equal(0, Managers.Player.TutorialSetting);
                // NavigateTo is retried until it accepts the screen change, for up to 20.
                Assert.True(game.Run(() => Managers.Screen.NavigateTo(TScreen.HeroSquad), 20));
                HeroSquadIntroPopup intro = game.Shown<HeroSquadIntroPopup>(20);
                TutorialMessageView message = Object.FindObjectOfType<TutorialMessageView>();
                // The first intro message is built from the current hero squad event's name.
                Assert.Equal("Welcome to " + Managers.Events.CurrentHeroSquadEvent.Name + "! Train your leaders here.", message.Text.text);

                // Taps on the tutorial overlay (it takes them once faded in) move the intro on.
                tk2dUIItem overlay = message.transform.parent.GetComponent<tk2dUIItem>();
                game.Frames(0.5);
                overlay.SimulateClick();
                // The second message names the Training Manual by its plural name from the item
                // data.
                Assert.True(game.Run(() => message.Text.text.StartsWith("Training takes " + Managers.Items.GetItem(1).NamePlural + ":")), "the intro never advanced");
                game.Frames(0.5);
                overlay.SimulateClick();
                // The intro has ended only when the popup is no longer visible, the tutorial
                // manager is inactive and touch is re-enabled.
                Assert.True(game.Run(() => intro.State != Popup.TState.Visible && !Managers.Tutorial.IsActive && Managers.Screen.TouchEnabled), "the intro never ended");
                Assert.Equal(1, PlayerPrefs.GetInt("TutorialComplete_770"));
            }
            finally
            {
                // Restores the skip flag and refreshes, so later tests in the collection get no
                // tutorials.
                game.Edit(p => p["user_data"]["flags"]["tutorial"] = 1);
                game.Refresh();
                game.Home();
            }
        }


        /// <summary>Hero 1001 back to level 2, untrained, with no training running and the given manuals.</summary>
        private void Reset(int manuals)
        {
            // Resets hero 1001 to level 2 and training level 0, removes every training task, then
            // sets the manual count.
            game.Edit(p =>
            {
                JToken hero = p["user_heroes"].Single(h => (int)h["hero_id"] == 1001);
                hero["level"] = 2;
                hero["training_level"] = 0;
                // ToList takes a snapshot before removing, because removing tokens from the JArray
                // while the Where query enumerates it would change the sequence under it.
                foreach (JToken task in p["user_tasks"].Where(t => (int)t["task_type"] == 2).ToList()) task.Remove();
            });
            SetManuals(manuals);
            // Waits until the client's deck and training manager show the reset, so a test never
            // starts on stale data.
            Assert.True(game.Run(() => Managers.Deck.GetCommander(1001).TrainingLevel == 0 && Managers.Deck.GetCommander(1001).Level == 2
                && Managers.HeroTraining.GetCurrentTrainingTasks().Count == 0), "the reset never reached the game");
        }

        private void SetManuals(int manuals)
        {
            game.Edit(p =>
            {
                // Any existing item-1 entries are removed before one is added, so exactly one
                // Training Manual entry holds the given number, including 0.
                foreach (JToken item in p["user_items"].Where(i => (int)i["id"] == 1).ToList()) item.Remove();
                ((JArray)p["user_items"]).Add(new JObject { ["id"] = 1, ["name"] = "Training Manual", ["number"] = manuals });
            });
            // Asks the game to reload its data so the edit reaches the client; the wait that
            // follows confirms the new count arrived.
            Managers.Initialization.UpdateGame();
            Assert.True(game.Run(() => Managers.Items.GetNumItem(1) == manuals), "the manuals never reached the game");
        }

        private HeroSquadSceneController Open()
        {
            game.GoTo(TScreen.HeroSquad);
            // Returns the scene's controller after navigating; popup methods are called on it
            // directly.
            return Object.FindObjectOfType<HeroSquadSceneController>();
        }

        private void CloseAll()
        {
            // Each poll hides every visible popup, since hiding one can let a queued popup show.
            // The loop finishes once nothing is open and the queue is empty, or after 10; the
            // result is ignored.
            game.Run(() =>
            {
                foreach (Popup popup in Object.FindObjectsOfType<Popup>())
                    if (popup.State == Popup.TState.Visible) popup.Hide();
                return !Managers.Popup.popupIsOpen && Managers.Popup.queueIsEmpty;
            }, 10);
        }
    }
}
