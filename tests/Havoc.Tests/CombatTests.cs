/*
 * Drives the combat screen end to end through the shared GameFixture and checks both the client's
 * ServiceCombatData and the stored player JSON in game.Stored. Each scene test starts mission 1
 * from the campaign map and waits until the board asks for a card. It then plays cards by
 * broadcasting the same message a board drop sends, or by simulated finger drags. WaitForTurn is
 * the sync point: after every play it must return before turns, field or health are read. Settings
 * a test changes are put back in finally blocks because the fixture's player is shared. The last
 * three tests feed hand-written battle JSON straight to the parser and the combat manager.
 */
using System.Linq;
using DorvaDex.Data;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Havoc.Tests
{
    /// <summary>The combat screen: turns, surrender, auto-pilot and speed, resuming a battle; and the battle data rules.</summary>
    [Collection("Game")]
    public class CombatTests
    {
        /// <summary>
        /// Shared by every class in the "Game" collection, so managers, scenes and the stored
        /// player carry over between tests; most tests end with game.Home() to leave the next one a
        /// known screen.
        /// </summary>
        private readonly GameFixture game;

        public CombatTests(GameFixture game)
        {
            this.game = game;
            // Battles animate at the fastest speed the player can pick.
            Managers.Player.CombatSpeedSetting = 4;
        }

        /// <summary>
        /// Looked up on every access rather than cached, because the board scene is created and
        /// destroyed as screens change; null means no combat scene is loaded.
        /// </summary>
        private static BoardSceneController Board { get { return Object.FindObjectOfType<BoardSceneController>(); } }

        /// <summary>Waits until the board asks the player for a card; false once the battle is over instead.</summary>
        private static bool WaitForTurn(GameFixture game)
        {
            // The wait ends on any of three conditions: the board is gone, the board waits for the
            // player with no popup over it, or the battle has an outcome; on timeout the assert
            // message carries the State dump.
            Assert.True(game.Run(() => Board == null || (Board.IsWaitingForPlayer && !Managers.Popup.popupIsOpen) || Managers.Combat.CombatData.HasOutcome, 60), "the board never asked for a card: " + State());
            // Re-checks the same conditions to tell which one ended the wait: true only for a live
            // turn with no outcome, so a result or a vanished board ends PlayOut's loop.
            return Board != null && Board.IsWaitingForPlayer && !Managers.Combat.CombatData.HasOutcome;
        }

        private static string State()
        {
            if (Board == null) return "no board";
            // Private fields of BoardSceneController are read by reflection so a timeout shows the
            // phase, turn, pause flag and whether a card was played this phase; if one of these
            // fields is absent, GetField returns null and the dump throws.
            var flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
            string state = string.Join(" ", new[] { "_currentPhase", "_currentTurn", "_paused", "_cardPlayedInCurrentPhase" }.Select(n => n + "=" + typeof(BoardSceneController).GetField(n, flags).GetValue(Board)));
            var view = Object.FindObjectOfType<BoardView>();
            var all = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;
            // EngineLoop keeps its coroutines in a static non-public field; each entry's owner,
            // stack of nested enumerators and current wait object are read the same way.
            var cos = (System.Collections.IList)typeof(EngineLoop).GetField("coroutines", all).GetValue(null);
            foreach (object co in cos)
            {
                var owner = (MonoBehaviour)co.GetType().GetField("owner", all).GetValue(co);
                // Only coroutines owned by the board controller, its view or the combat animator
                // are listed, as these are the ones that can hold up a turn.
                if (!(owner is BoardView) && !(owner is CombatAnimator) && !(owner is BoardSceneController)) continue;
                var stack = (System.Collections.IEnumerable)co.GetType().GetField("stack", all).GetValue(co);
                var wait = co.GetType().GetField("waitFor", all).GetValue(co);
                // Each listed coroutine adds its owner's type name, its enumerator type names
                // joined by ">", and the type it waits on, or "-" when it waits on nothing.
                state += " | " + owner.GetType().Name + ":" + string.Join(">", stack.Cast<object>().Select(e => e.GetType().Name)) + " w=" + (wait == null ? "-" : wait.GetType().Name);
            }
            // The view's ready flag and the names of visible popups close the dump, since either
            // can keep WaitForTurn from returning.
            return state + " ready=" + view.isReady + " popups=" + string.Join(",", Object.FindObjectsOfType<Popup>().Where(p => p.IsVisible).Select(p => p.name));
        }

        /// <summary>
        /// Plays the first card of the hand each turn, as dropping it on the board does, and skips the turn's
        /// animations with the skip button, until the battle ends.
        /// </summary>
        internal static int PlayOut(GameFixture game)
        {
            int plays = 0;
            while (WaitForTurn(game))
            {
                // Always takes the first entry of AutoplayCardIds, the server's list of cards to
                // play, so no drag or slot is involved.
                int uid = Managers.Combat.CombatData.AutoplayCardIds[0];
                Messenger<int, int, bool>.Broadcast("COMBAT_CARD_PLAY", uid, 0, false);
                plays++;
                // The broadcast must take the board out of its waiting state at once; if it did
                // not, the next WaitForTurn would return true for the same turn and replay it.
                Assert.False(Board.IsWaitingForPlayer);
                // Skipping hurries the answered turn's animations so the next wait is reached
                // sooner.
                Board.skipTurn();
            }
            // The count of cards played; zero when the battle already had an outcome at the first
            // wait.
            return plays;
        }

        /// <summary>The stored player has learned combo 501 (Grunt and Scout, uids 1 and 2 of the deck), once.</summary>
        private void LearnScoutSquad()
        {
            // The card_id check keeps the edit from adding a second entry when several tests call
            // it on the same stored player; callers run game.Refresh so the client reads it.
            game.Edit(p => { if (!p["user_combos"].Any(c => (int)c["card_id"] == 501)) ((JArray)p["user_combos"]).Add(JObject.Parse(@"{""card_id"":501,""unit_id"":501,""level"":1,""cards"":{""card1"":1,""card2"":2}}")); });
        }

        private void StartMission(int missionId)
        {
            // Opens the map, taps the mission and starts it as a player would; it returns once the
            // Combat screen is current, but the board may still be animating, so callers wait for
            // a turn next.
            CampaignTests.OpenMap(game);
            CampaignTests.TapMission(game, missionId).OnStartBattle();
            CampaignTests.WaitFor(game, TScreen.Combat);
        }

        [Fact]
        public void A_played_card_goes_to_the_board_and_the_turns_the_server_answers_are_played_out()
        {
            StartMission(1);
            Assert.True(WaitForTurn(game));
            // Health is read before the play so the drop's damage can be checked after it.
            int health = (int)game.Stored["battle"]["enemy_health"];
            int uid = Managers.Combat.CombatData.AutoplayCardIds[0];
            Messenger<int, int, bool>.Broadcast("COMBAT_CARD_PLAY", uid, 0, false);
            Assert.True(WaitForTurn(game));

            ServiceCombatData data = Managers.Combat.CombatData;
            Assert.Equal(uid, data.Turns[0].Plays.Single().CardUID);
            // The second turn is the opponent's answer, a single play of uid 101 in this mission.
            Assert.Equal(101, data.Turns[1].Plays.Single().CardUID);
            Assert.Equal(uid, (int)game.Stored["battle"]["field"][0]);
            GameObject card = Object.FindObjectOfType<BoardView>().GetGameObjectByUID(uid);
            Assert.NotNull(card);
            // The health in the single status of the player's action equals what the server
            // stored, so client and server agree on the damage.
            Assert.Equal(data.Turns[0].Actions.Single().Status.Single().StatusValue, (int)game.Stored["battle"]["enemy_health"]);
            Assert.True((int)game.Stored["battle"]["enemy_health"] < health);
            game.Home();
        }

        [Fact]
        public void The_hands_last_card_dragged_by_the_finger_to_the_left_slot_lands_there_and_is_played()
        {
            StartMission(1);
            Assert.True(WaitForTurn(game));
            var view = Object.FindObjectOfType<BoardView>();
            // Only cards with an enabled drag item are in the hand; the one with the largest
            // screen x is taken as the hand's last card.
            CardView card = Object.FindObjectsOfType<CardView>().Where(c => c.GetComponent<tk2dUIDragItem>()?.enabled == true).OrderBy(c => c.transform.position.x).Last();
            // SimulateDrag yields once per step of the drag, and each step runs one engine loop so
            // the drag's events are handled frame by frame.
            foreach (int step in card.GetComponent<tk2dUIItem>().SimulateDrag(tk2dUIItem.ScreenPoint(card.transform.position), tk2dUIItem.ScreenPoint(view.LeftCardSlot.transform.position)))
                EngineLoop.Step();
            // A card in a slot is only staged; PlayCard sends it as the play button would.
            view.PlayCard();
            Assert.True(WaitForTurn(game));
            Assert.Equal(card.cardUID, Managers.Combat.CombatData.Turns[0].Plays.Single().CardUID);
            game.Home();
        }

        [Fact]
        public void A_learned_pair_dragged_to_the_two_slots_shows_its_combo_card_which_is_played_and_attacks()
        {
            LearnScoutSquad();
            game.Refresh();
            StartMission(1);
            Assert.True(WaitForTurn(game));
            // AvailableHandCombos holds combos whose two cards are both in the hand; after
            // LearnScoutSquad the first must be 501.
            ServiceComboCardData combo = Managers.Combat.CombatData.AvailableHandCombos.First();
            Assert.Equal(501, combo.CardID);
            var view = Object.FindObjectOfType<BoardView>();
            // The pair is dragged left card first, then right; the combo's card is expected only
            // once both slots are filled.
            foreach (var (uid, slot) in new[] { (combo.ComboCard1UID, view.LeftCardSlot), (combo.ComboCard2UID, view.RightCardSlot) })
            {
                GameObject card = view.GetGameObjectByUID(uid);
                foreach (int step in card.GetComponent<tk2dUIItem>().SimulateDrag(tk2dUIItem.ScreenPoint(card.transform.position), tk2dUIItem.ScreenPoint(slot.transform.position)))
                    EngineLoop.Step();
            }
            Assert.True(game.Run(() => view.ComboResultCard.activeSelf && view.ComboResultCard.GetComponent<CardViewFull>().cardID == 501, 5), "the combo's card was not shown");
            int health = (int)game.Stored["battle"]["enemy_health"];
            view.PlayCard();
            Assert.True(WaitForTurn(game));
            int played = Managers.Combat.CombatData.Turns[0].Plays.Single().CardUID;
            Assert.Equal(501, Managers.Combat.GetCombatCardData(played).CardID);
            // The two cards leave as one: the field holds only the played combo uid, and neither
            // partner is left in the hand.
            Assert.Equal(new[] { played }, game.Stored["battle"]["field"].Select(u => (int)u));
            Assert.DoesNotContain(game.Stored["battle"]["hand"], u => (int)u == combo.ComboCard1UID || (int)u == combo.ComboCard2UID);
            // The enemy loses exactly the combo's attack: with 30 health and an attack of 4,
            // stored health must be 26.
            Assert.Equal(health - combo.Stats.Attack, (int)game.Stored["battle"]["enemy_health"]);
            game.Home();
        }

        [Fact]
        public void With_auto_combo_on_a_card_put_in_a_slot_brings_its_learned_partner_and_the_combo_is_played()
        {
            LearnScoutSquad();
            game.Refresh();
            Managers.Player.AutoComboSetting = true;
            try
            {
                StartMission(1);
                Assert.True(WaitForTurn(game));
                // Only the combo's first card is dragged; with auto combo on, the board must bring
                // the second into place on its own.
                ServiceComboCardData combo = Managers.Combat.CombatData.AvailableCombos.First();
                var view = Object.FindObjectOfType<BoardView>();
                GameObject card = view.GetGameObjectByUID(combo.ComboCard1UID);
                foreach (int step in card.GetComponent<tk2dUIItem>().SimulateDrag(tk2dUIItem.ScreenPoint(card.transform.position), tk2dUIItem.ScreenPoint(view.LeftCardSlot.transform.position)))
                    EngineLoop.Step();
                Assert.True(game.Run(() => view.ComboResultCard.activeSelf && view.ComboResultCard.GetComponent<CardViewFull>().cardID == 501, 5), "the partner was not brought");
                view.PlayCard();
                Assert.True(WaitForTurn(game));
                Assert.Equal(501, Managers.Combat.GetCombatCardData(Managers.Combat.CombatData.Turns[0].Plays.Single().CardUID).CardID);
                Assert.DoesNotContain(game.Stored["battle"]["hand"], u => (int)u == combo.ComboCard2UID);
            }
            finally
            {
                // Turned off in finally because the setting belongs to the shared player and would
                // change how later tests' drags behave.
                Managers.Player.AutoComboSetting = false;
            }
            game.Home();
        }

        [Fact]
        public void In_the_battlefield_arm_a_hand_card_dragged_onto_a_field_card_of_a_learned_combo_becomes_the_combo_card_in_its_place()
        {
            // The stored user_data flag is set to 1 before the refresh so the client reads it with
            // the learned combo; it is set back to 0 in finally.
            game.Edit(p => p["user_data"]["battlefield_combos"] = 1);
            LearnScoutSquad();
            game.Refresh();
            try
            {
                StartMission(1);
                Assert.True(WaitForTurn(game));
                // A plain play first puts one card on the field, so that a partner can later be
                // dropped onto it.
                Messenger<int, int, bool>.Broadcast("COMBAT_CARD_PLAY", Managers.Combat.CombatData.AutoplayCardIds[0], 0, false);
                Assert.True(WaitForTurn(game));
                int onField = (int)game.Stored["battle"]["field"][0];
                // Picks the combo that includes the field card; its other uid is the partner still
                // in the hand.
                ServiceComboCardData combo = Managers.Combat.CombatData.AvailableCombos.First(k => k.ComboCard1UID == onField || k.ComboCard2UID == onField);
                Assert.Equal(501, combo.CardID);
                int fromHand = combo.ComboCard1UID == onField ? combo.ComboCard2UID : combo.ComboCard1UID;
                var view = Object.FindObjectOfType<BoardView>();
                GameObject card = view.GetGameObjectByUID(fromHand), target = view.GetGameObjectByUID(onField);
                int health = (int)game.Stored["battle"]["enemy_health"];
                foreach (int step in card.GetComponent<tk2dUIItem>().SimulateDrag(tk2dUIItem.ScreenPoint(card.transform.position), tk2dUIItem.ScreenPoint(target.transform.position)))
                    EngineLoop.Step();
                // There is no PlayCard here: dropping the partner on the field card plays the
                // combo by itself.
                Assert.True(WaitForTurn(game));
                int played = Managers.Combat.CombatData.Turns[0].Plays.Single().CardUID;
                Assert.Equal(501, Managers.Combat.GetCombatCardData(played).CardID);
                // The combo card takes the field card's place, so the field holds only its uid.
                Assert.Equal(new[] { played }, game.Stored["battle"]["field"].Select(u => (int)u));
                Assert.DoesNotContain(game.Stored["battle"]["hand"], u => (int)u == fromHand);
                Assert.Equal(health - combo.Stats.Attack, (int)game.Stored["battle"]["enemy_health"]);
            }
            finally
            {
                game.Edit(p => p["user_data"]["battlefield_combos"] = 0);
                game.Refresh();
            }
            game.Home();
        }

        [Fact]
        public void A_win_that_leaves_no_energy_suggests_the_arena_on_the_map_and_the_suggestion_leads_there()
        {
            int energy = (int)game.Stored["user_data"]["energy"];
            // Energy 1 with the update time set to now leaves no time for regeneration, so the
            // mission spends the last point and the win leaves none.
            game.Edit(p => { p["user_data"]["energy"] = 1; p["user_data"]["last_energy_update_time"] = DorvaDex.AbstractManagers.GameTime.seconds; });
            Managers.Player.Refresh();
            try
            {
                // Waits for the client refresh to report the edited energy before the mission
                // starts.
                Assert.True(game.Run(() => Managers.Player.Energy == 1, 10));
                StartMission(1);
                PlayOut(game);
                CampaignTests.CloseResults(game);
                CampaignTests.WaitFor(game, TScreen.Map);
                PostBattleSuggestionPopup prompt = game.Shown<PostBattleSuggestionPopup>();
                // The suggestion is recorded as the session event "ARENA_PROMPT" as well as shown.
                Assert.True(Managers.Player.SessionEventExists("ARENA_PROMPT"));
                prompt.OnAction();
                CampaignTests.WaitFor(game, TScreen.PvP);
            }
            finally
            {
                // The original energy is written back and the client refreshed; the wait is not
                // asserted, so a slow refresh cannot fail the test from finally.
                game.Edit(p => p["user_data"]["energy"] = energy);
                Managers.Player.Refresh();
                game.Run(() => Managers.Player.Energy == energy, 10);
            }
            game.Home();
        }

        [Fact]
        public void Surrender_forfeits_the_battle_shows_the_defeat_and_goes_home()
        {
            // The mission's level is kept to check that a surrender leaves it unchanged.
            int level = (int)game.Stored["missions"]["1"]["level"];
            StartMission(1);
            Assert.True(WaitForTurn(game));
            // Any staged card is cancelled, and half a second passes, before the surrender popup
            // is opened.
            Object.FindObjectOfType<BoardView>().CancelCard();
            game.Frames(0.5);
            Board.ShowSurrenderPopup();
            CallToActionPopup confirm = null;
            Assert.True(game.Run(() => (confirm = Object.FindObjectsOfType<CallToActionPopup>().FirstOrDefault(p => p.IsVisible)) != null, 10));
            confirm.OnAction();
            Assert.True(game.Run(() => Object.FindObjectsOfType<DefeatPopup>().Any(p => p.IsVisible), 30), "no defeat popup");
            Assert.True(Managers.Combat.CombatData.HasOutcome);
            Assert.False(Managers.Combat.CombatData.IsWinner);
            // The stored battle is null once the forfeit is recorded.
            Assert.Null(game.Stored["battle"]);
            CampaignTests.CloseResults(game);
            CampaignTests.WaitFor(game, TScreen.Map);
            Assert.Equal(level, (int)game.Stored["missions"]["1"]["level"]);
            // A loss leaves the "review_wins" PlayerPrefs count at 0.
            Assert.Equal(0, PlayerPrefs.GetInt("review_wins"));
            game.Home();
        }

        [Fact]
        public void Auto_pilot_and_battle_speed_are_user_flags_and_the_auto_pilot_plays_the_battle_out()
        {
            StartMission(1);
            Assert.True(WaitForTurn(game));
            BoardView view = Object.FindObjectOfType<BoardView>();
            Board.toggleBattleSpeed();
            // The speed button stays off until the flag's answer is in, as a player sees it.
            Assert.True(game.Run(() => (int?)game.Stored["user_data"]["flags"]["speed"] == 1 && view.SpeedButton.enabled, 10), "speed flag not stored");
            // The constructor set speed 4, so the first toggle wraps around to 1.
            Assert.Equal(1, Managers.Player.CombatSpeedSetting);
            // Each further toggle doubles the speed: 2, then 4, after which the loop stops at 8;
            // the button must come back on before the next press.
            for (int speed = 2; speed <= 4; speed *= 2)
            {
                Board.toggleBattleSpeed();
                Assert.True(game.Run(() => view.SpeedButton.enabled, 10));
                Assert.Equal(speed, Managers.Player.CombatSpeedSetting);
            }
            try
            {
                Board.toggleAutoPilot(view.AutoPlayButton);
                Assert.True(view.AutoPlayButton.IsOn);
                Assert.True(game.Run(() => (int?)game.Stored["user_data"]["flags"]["autopilot"] == 1, 10), "autopilot flag not stored");
                // Auto-pilot must finish the battle alone within the 90 given to game.Run, and as
                // a win.
                Assert.True(game.Run(() => Managers.Combat.CombatData.HasOutcome, 90), "the auto-pilot did not finish the battle " + State());
                Assert.True(Managers.Combat.CombatData.IsWinner);
            }
            finally
            {
                // Client settings are put back even if an assert fails, speed to the constructor's
                // 4.
                Managers.Player.AutoPilotSetting = false;
                Managers.Player.CombatSpeedSetting = 4;
            }
            CampaignTests.CloseResults(game);
            CampaignTests.WaitFor(game, TScreen.Map);
            // Once the map is reached, the stored auto-pilot flag must be back to 0.
            Assert.True(game.Run(() => (int?)game.Stored["user_data"]["flags"]["autopilot"] == 0, 10));
            game.Home();
        }

        [Fact]
        public void A_battle_left_open_is_offered_at_the_next_start_to_resume_or_to_surrender()
        {
            StartMission(1);
            Assert.True(WaitForTurn(game));
            Messenger<int, int, bool>.Broadcast("COMBAT_CARD_PLAY", Managers.Combat.CombatData.AutoplayCardIds[0], 0, false);
            Assert.True(WaitForTurn(game));
            // The hand and the enemy's health are kept from before the restart, to compare with
            // the resumed battle.
            JArray hand = (JArray)game.Stored["battle"]["hand"].DeepClone();
            int enemyHealth = (int)game.Stored["battle"]["enemy_health"];

            ResumeBattlePopup offer = Restart();
            // Accepting the offer must bring the Combat screen back with the same battle.
            offer.OnAction();
            CampaignTests.WaitFor(game, TScreen.Combat);
            Assert.True(WaitForTurn(game));
            BoardView view = Object.FindObjectOfType<BoardView>();
            foreach (JToken uid in hand)
                Assert.Equal(CardView.CardStatus.inHand, view.GetGameObjectByUID((int)uid).GetComponent<CardViewFull>().status);
            Assert.NotNull(view.GetGameObjectByUID((int)game.Stored["battle"]["field"][0]));
            // The resumed client reads the same defender health the server stored before the
            // restart.
            Assert.Equal(enemyHealth, Managers.Combat.CombatData.DefenderHealth);

            offer = Restart();
            // Refusing the second offer surrenders: the server's battle must be cleared and the
            // game goes home.
            offer.OnCancel();
            Assert.True(game.Run(() => game.Stored["battle"] == null, 10), "the surrender was not sent");
            CampaignTests.WaitFor(game, TScreen.Home);
            CampaignTests.CloseResults(game, false);
        }

        /// <summary>Quits to the first scene as the game's restart does, and waits for the resume offer.</summary>
        private ResumeBattlePopup Restart()
        {
            Startup.RestartGame();
            ResumeBattlePopup offer = null;
            // The offer counts only once the managers are ready and it is visible; the last offer
            // found is returned.
            Assert.True(game.Run(() => DorvaDex.AbstractManagers.IsReady && (offer = Object.FindObjectsOfType<ResumeBattlePopup>().FirstOrDefault(p => p.IsVisible)) != null, 60), "no resume offer");
            return offer;
        }

        private static ServiceCombatData Parse(string battle)
        {
            return new ServiceCombatData(new JSONObject(battle, false));
        }

        [Fact]
        public void Turns_and_the_card_map_are_read_from_objects_keyed_by_number_and_uid()
        {
            ServiceCombatData data = Parse(@"{""battle_id"":7,""host_id"":1,""kv_store"":{""extra_battle_id"":3,""battle_type"":1},
                ""card_map"":{""12"":{""unit_id"":2,""level"":1,""attack"":4,""health"":5},""101"":{""unit_id"":3,""level"":1,""attack"":1,""health"":2}},
                ""turn"":{""5"":{""draws"":[12]},""6"":{""plays"":[{""card_uid"":101}],
                    ""actions"":[{""card_uid"":101,""targets"":[-1],""value"":1,""status"":[{""card_uid"":-1,""status_flag"":""health"",""value"":9}]},
                                 {""quest_id"":4,""progress"":2,""user_id"":1}],""defend_kill"":[101]}},
                ""auto_play"":[12,0]}");
            // Turns come from the "turn" object keyed by number, in the order 5 then 6.
            Assert.Equal(new[] { 5, 6 }, data.Turns.Select(t => t.Turn));
            Assert.Equal(12, data.Turns[0].Draws.Single().CardUID);
            ServiceCombatPlayData play = data.Turns[1].Plays.Single();
            // A play without field_order or cooldown reads both as -1.
            Assert.Equal(-1, play.FieldOrder);
            Assert.Equal(-1, play.Cooldown);
            ServiceCombatActionData hit = data.Turns[1].Actions[0];
            // An action without a skill id reads as "0"; one with a quest_id reads as "quest" and
            // targets its user_id.
            Assert.Equal("0", hit.SkillID);
            Assert.Equal(new[] { -1 }, hit.Targets);
            Assert.Equal(9, hit.CardStatus(-1, "health").StatusValue);
            // An action without a trample card reads its TrampleCardUID as -1.
            Assert.Equal(-1, hit.TrampleCardUID);
            ServiceCombatActionData quest = data.Turns[1].Actions[1];
            Assert.Equal("quest", quest.SkillID);
            Assert.Equal(new[] { 1 }, quest.Targets);
            // The turn's defend_kill list becomes its DefendRemovals.
            Assert.Equal(new[] { 101 }, data.Turns[1].DefendRemovals);

            Assert.Equal(new[] { 12, 101 }, data.CardMap.Select(c => c.CardUID));
            Assert.Equal(4, data.CardMap[0].Stats.Attack);
            // A card's CardID is taken from its unit_id, and the mission from kv_store's
            // extra_battle_id.
            Assert.Equal(2, data.CardMap[0].CardID);
            Assert.Equal(3, data.MissionID);
            Assert.True(data.MissionExists);
            // Without a "winner" key the battle has no outcome.
            Assert.False(data.HasOutcome);
            Assert.Equal(new[] { 12, 0 }, data.AutoplayCardIds);
        }

        [Fact]
        public void The_end_of_a_battle_is_the_presence_of_winner_and_is_copied_onto_the_last_turn()
        {
            // The outcome rests on the key being present: "winner":false still ends the battle, as
            // a loss.
            ServiceCombatData lost = Parse(@"{""winner"":false,""turn"":{""3"":{},""4"":{}}}");
            Assert.True(lost.HasOutcome);
            Assert.False(lost.IsWinner);
            Assert.True(lost.IsLoser);
            // Only the last turn carries the outcome; earlier turns have none.
            Assert.True(lost.Turns[1].OutcomeLoss);
            Assert.False(lost.Turns[0].HasOutcome);
            // No "rewards" key means no rewards.
            Assert.False(lost.HasRewards);

            // A winner of 1 reads as a win; each rewards entry is kept, gold as SoftCurrency and
            // cards by id.
            ServiceCombatData won = Parse(@"{""winner"":1,""rewards"":[{""gold"":30,""xp"":10,""card"":[{""id"":3,""num"":1}]},{""gold"":5}],""turn"":{""1"":{}}}");
            Assert.True(won.IsWinner);
            Assert.True(won.Turns[0].OutcomeWin);
            Assert.Equal(2, won.Rewards.Count);
            Assert.Equal(30, won.Rewards[0].SoftCurrency);
            Assert.Equal(3, won.Rewards[0].Cards.Single().ID);

            // An empty rewards array still counts as having rewards, and still no outcome without
            // "winner".
            ServiceCombatData open = Parse(@"{""rewards"":[],""turn"":{""1"":{}}}");
            Assert.False(open.HasOutcome);
            Assert.True(open.HasRewards);
        }

        [Fact]
        public void A_combo_is_found_in_either_order_battlefield_first_and_the_best_is_the_first_of_the_highest_power()
        {
            JObject battle = JObject.Parse(@"{""battle_id"":-5,""turn"":{""0"":{},""1"":{}},
                ""available_combo_data"":[
                    {""card_id"":31,""cards"":{""card1"":1,""card2"":2},""card_uid1"":1,""card_uid2"":2,""stats"":{""power"":5}},
                    {""card_id"":32,""cards"":{""card1"":1,""card2"":3},""card_uid1"":3,""card_uid2"":1,""stats"":{""power"":8}},
                    {""card_id"":22,""cards"":{""card1"":1,""card2"":4},""card_uid1"":1,""card_uid2"":4,""stats"":{""power"":8}},
                    {""card_id"":21,""cards"":{""card1"":5,""card2"":6},""card_uid1"":5,""card_uid2"":6,""stats"":{""power"":0}}],
                ""available_hand_combo_data"":[
                    {""card_id"":11,""cards"":{""card1"":1,""card2"":2},""card_uid1"":2,""card_uid2"":1,""stats"":{""power"":1}},
                    {""card_id"":12,""cards"":{""card1"":7,""card2"":8},""card_uid1"":7,""card_uid2"":8,""stats"":{""power"":9}}]}");
            // The battle is loaded through OnAPIResponse under "battle_data", the way a server
            // answer arrives.
            Managers.Combat.OnAPIResponse(new JSONObject(new JObject { ["battle_data"] = battle }.ToString(), false));
            // Cards 2 and 1 are in both lists and listed as 1 and 2: 31 from the battlefield list
            // wins over 11 from the hand list, whatever the order.
            Assert.Equal(31, Managers.Combat.GetComboResult(2, 1).CardID);
            Assert.Equal(32, Managers.Combat.GetComboResult(1, 3).CardID);
            // 8 and 7 are only in the hand list, so it is searched when the battlefield list has
            // no match.
            Assert.Equal(12, Managers.Combat.GetComboResult(8, 7).CardID);
            Assert.Null(Managers.Combat.GetComboResult(1, 5));
            // For card 1, 32 and 22 share the highest power of 8, and 32 wins as the first listed.
            Assert.Equal(32, Managers.Combat.GetBestComboResultForCard(1).CardID);
            // Card 5 is only in a combo of power 0, which is not offered as best.
            Assert.Null(Managers.Combat.GetBestComboResultForCard(5));
            // Card 7 is only in a hand combo, and the best result is looked for among the
            // battlefield combos only.
            Assert.Null(Managers.Combat.GetBestComboResultForCard(7));
        }
    }
}
