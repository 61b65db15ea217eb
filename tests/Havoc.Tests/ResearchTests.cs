/*
 * Drives the research screen through ResearchSceneController, its popups and Managers.Combo, and
 * checks every step both in the client (slot statuses, managers, currency) and in the stored JSON.
 * In that JSON, user_tasks with task_type 1 are research and task_type 3 are mastery, and
 * user_combos, user_combo_mastery and user_data tokens hold the results. OpenResearch opens the
 * screen, Drop imitates a card dragged onto a popup slot, and Start and Collect run one research
 * of combo 501 in pod 1 through the manager so a test can repeat it. Screen tests end with
 * game.Home in finally.
 */
using System;
using System.Linq;
using LanviMex.Data;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Havoc.Tests
{
    /// <summary>
    /// The Research screen's jobs: combo research in a pod (started, rushed with gems, collected),
    /// instant research, the item, ad and tutorial rushes, combo mastery (started with tokens, sped
    /// with an item or gems, collected, instant), and the rules they rest on. Data: combo 501 = cards 1 + 2 (rarity 1 + 1), 502 = cards 3 + 11 (1 + 2);
    /// research_times 1: 60 s, 2: 120 s; mastery level 1: 0.01 days, 1 token; the player holds 3
    /// tokens of 502 (item 2000502) and one Mastery Boost (item 6, 3600 s).
    /// </summary>
    [Collection("Game")]
    public class ResearchTests
    {
        /// <summary>
        /// The shared running game of the "Game" collection.
        /// </summary>
        private readonly GameFixture game;

        public ResearchTests(GameFixture game)
        {
            this.game = game;
        }

        [Fact]
        public void A_player_starts_a_research_rushes_it_with_gems_and_collects_the_combo()
        {
            ResearchSceneController research = OpenResearch();
            try
            {
                // The first pod must start empty.
                ResearchSlot slot = research.ResearchSlots[0];
                Assert.Equal(ResearchSlot.ResearchStatus.empty, slot.Status);

                research.OnResearchSlotClick(slot);
                ResearchPopup popup = game.Shown<ResearchPopup>();
                Drop(popup.LibraryNew, 1, popup.CardSlot1);
                Drop(popup.LibraryNew, 2, popup.CardSlot2);
                popup.StartResearch();
                Assert.True(game.Run(() => slot.Status == ResearchSlot.ResearchStatus.inProgress), "the research never started");
                // Exactly one research task is stored; pod ResearchSlots[0] is stored as
                // slot_index 1, and its 60 seconds match two rarity-1 cards.
                JToken task = game.Stored["user_tasks"].Single(t => (int)t["task_type"] == 1);
                Assert.Equal(1, (int)task["slot_index"]);
                Assert.Equal(60, (long)task["end_time"] - (long)task["start_time"]);
                // A few seconds may pass between start and check, hence 55 to 60.
                Assert.InRange(Managers.Combo.GetResearchTimeLeft(1), 55, 60);
                // With max_research_slots 1 there is no free pod left.
                Assert.Equal(0, Managers.Combo.ResearchSlotsAvailable());

                int gems = Managers.Player.HardCurrency;
                // The cost is taken from the time left before the rush, so the gem drop can be
                // checked exactly.
                int cost = Managers.Store.GetFinishNowCost(Managers.Combo.GetResearchTimeLeft(1));
                research.OnResearchSlotClick(slot);
                game.Shown<ResearchProgressPopup>().OnFinishNow();
                // The recharge popup confirms paying gems for the rush.
                game.Shown<RechargePopup>().OnRechargeClick();
                ResearchCompletePopup complete = game.Shown<ResearchCompletePopup>(20);

                Assert.Equal(501, complete.ComboCard.CardData.CardID);
                Assert.True(Managers.Combo.IsComboLearned(1, 2));
                // Gems fall by exactly the cost in the client, and the stored tokens match.
                Assert.Equal(gems - cost, Managers.Player.HardCurrency);
                Assert.Equal(ResearchSlot.ResearchStatus.empty, slot.Status);
                JObject stored = game.Stored;
                Assert.Contains(stored["user_combos"], c => (int)c["card_id"] == 501);
                // Collecting removes the research task from the stored profile.
                Assert.DoesNotContain(stored["user_tasks"], t => (int)t["task_type"] == 1);
                Assert.Equal(gems - cost, (int)stored["user_data"]["tokens"]);
                complete.Hide();
            }
            finally
            {
                game.Home();
            }
        }

        [Fact]
        public void Instant_research_costs_gems_and_its_combo_is_mastered_with_tokens_an_item_and_collected()
        {
            ResearchSceneController research = OpenResearch();
            try
            {
                // Instant research of combo 502: 120 s of research, bought with gems.
                int gems = Managers.Player.HardCurrency;
                research.OnResearchSlotClick(research.ResearchSlots[0]);
                ResearchPopup popup = game.Shown<ResearchPopup>();
                Drop(popup.LibraryNew, 3, popup.CardSlot1);
                Drop(popup.LibraryNew, 11, popup.CardSlot2);
                // No pod is started first; the instant research goes straight to payment.
                popup.InstantResearch();
                game.Shown<RechargePopup>().OnRechargeClick();
                ResearchCompletePopup complete = game.Shown<ResearchCompletePopup>(20);
                Assert.Equal(502, complete.ComboCard.CardData.CardID);
                // GetFinishNowCost(120) is 2 by the cost test, so gems fall by 2.
                Assert.Equal(gems - Managers.Store.GetFinishNowCost(120), Managers.Player.HardCurrency);
                complete.Hide();
                // Waits until no popup is open before the mastery slot is clicked.
                Assert.True(game.Run(() => !Managers.Popup.popupIsOpen));

                // Mastery: one token for level 1, 0.01 days.
                MasterySlot slot = research.MasterySlot;
                // Refresh updates the slot from the manager before its status is read.
                slot.Refresh();
                Assert.Equal(MasterySlot.MasteryStatus.empty, slot.Status);
                research.OnMasterySlotClick(slot);
                MasteryPopup mastery = game.Shown<MasteryPopup>();
                Drop(mastery.LibraryNew, 502, mastery.CardSlot);
                mastery.StartMastery();
                Assert.True(game.Run(() => slot.Status == MasterySlot.MasteryStatus.inProgress), "the mastery never started");
                // One token is spent: the player's 3 tokens of 502 fall to 2.
                Assert.Equal(2, Managers.Items.GetNumItem(2000502));
                JToken task = game.Stored["user_tasks"].Single(t => (int)t["task_type"] == 3);
                Assert.Equal(502, (int)task["task_id_1"]);
                // Level 1 takes 0.01 days: 0.01 * 86400 = 864 seconds.
                Assert.Equal(864, (long)task["end_time"] - (long)task["start_time"]);

                bool sped = false;
                // The Mastery Boost takes 3600 seconds off, more than the 864 left, so the mastery
                // is done at once.
                Managers.Items.UseComboMasterySpeedUpItem(6, r => sped = r.Response.Result);
                Assert.True(game.Run(() => sped));
                Assert.Equal(0, Managers.Combo.GetMasteryTimeLeft());
                slot.Refresh();
                Assert.Equal(MasterySlot.MasteryStatus.complete, slot.Status);

                // Clicking a completed slot collects the mastery.
                research.OnMasterySlotClick(slot);
                MasteryCompletePopup done = game.Shown<MasteryCompletePopup>(20);
                Assert.Equal(1, Managers.Combo.GetComboMasteryCard(502).MasteryLevel);
                Assert.False(Managers.Combo.IsMasteringCombo());
                JObject stored = game.Stored;
                Assert.Equal(1, (int)stored["user_combo_mastery"]["502"]["level"]);
                // The single Mastery Boost has been used up.
                Assert.Equal(0, Managers.Items.GetNumItem(6));
                done.Hide();

                // Instant mastery raises it to level 2 at once.
                UpdateComboMasteryResponse instant = null;
                // Instant mastery raises 502 from level 1 to 2 with no task, in the client and the
                // stored profile.
                Managers.Combo.InstantComboMastery(502, r => instant = r);
                Assert.True(game.Run(() => instant != null));
                Assert.True(instant.Response.Result);
                Assert.Equal(2, Managers.Combo.GetComboMasteryCard(502).MasteryLevel);
                Assert.Equal(2, (int)game.Stored["user_combo_mastery"]["502"]["level"]);
            }
            finally
            {
                game.Home();
            }
        }

        [Fact]
        public void A_research_is_sped_by_an_item_an_ad_and_the_tutorial_rush_and_a_mastery_is_rushed_with_gems()
        {
            ResearchSceneController research = OpenResearch();
            try
            {
                ResearchSlot slot = research.ResearchSlots[0];
                // The Research Boost (item 4) takes an hour off: the 60 s research is done.
                Start(slot);
                bool sped = false;
                // Pod 1 with item 4; its hour exceeds the 60 seconds left.
                Managers.Items.UseResearchSpeedUpItem(4, 1, r => sped = r.Response.Result);
                Assert.True(game.Run(() => sped));
                Assert.Equal(0, Managers.Combo.GetResearchTimeLeft(1));
                Assert.Equal(0, Managers.Items.GetNumItem(4));
                // Item 4 may stay in the stored list only with a count of 0.
                Assert.DoesNotContain(game.Stored["user_items"], i => (int)i["id"] == 4 && (int)i["number"] > 0);
                Collect(slot);

                // The ad boost popup: the video is watched, its thank-you closed, the research rushed.
                Start(slot);
                // The ad boost popup is opened for the pod through the popup manager.
                Managers.Popup.Load<ResearchAdBoostPopup>().Init(slot).Show();
                game.Shown<ResearchAdBoostPopup>().ShowAdVideo();
                game.Shown<MessagePopup>().Hide();
                Assert.True(game.Run(() => Managers.Combo.GetResearchTimeLeft(1) == 0), "the ad never rushed the research");
                // The stored end time is moved to now, allowing one second.
                Assert.True((long)game.Stored["user_tasks"].Single(t => (int)t["task_type"] == 1)["end_time"] <= DorvaDex.AbstractManagers.GameTime.seconds + 1);
                Collect(slot);

                // The tutorial's rush is free.
                Start(slot);
                int gems = Managers.Player.HardCurrency;
                bool rushed = false;
                Managers.Combo.TutorialRushResearch(1, r => rushed = r.Response.Result);
                Assert.True(game.Run(() => rushed));
                Assert.Equal(0, Managers.Combo.GetResearchTimeLeft(1));
                // Gems are unchanged by the tutorial rush.
                Assert.Equal(gems, Managers.Player.HardCurrency);
                Collect(slot);

                // Mastery of combo 501 (one token), rushed with gems from its progress popup.
                game.Edit(p => ((JArray)p["user_items"]).Add(new JObject { ["id"] = 2000501, ["name"] = "Token", ["number"] = 1 }));
                MasterComboResponse started = null;
                Managers.Combo.StartComboMastery(501, r => started = r);
                Assert.True(game.Run(() => started != null) && started.Response.Result, "the mastery never started");
                MasterySlot mastery = research.MasterySlot;
                mastery.Refresh();
                gems = Managers.Player.HardCurrency;
                // The cost is taken from the mastery time left before the rush.
                int cost = Managers.Store.GetFinishNowCost(Managers.Combo.GetMasteryTimeLeft());
                research.OnMasterySlotClick(mastery);
                game.Shown<MasteryProgressPopup>().OnFinishNow();
                game.Shown<RechargePopup>().OnRechargeClick();
                game.Shown<MasteryCompletePopup>(20).Hide();
                Assert.Equal(1, Managers.Combo.GetComboMasteryCard(501).MasteryLevel);
                Assert.Equal(gems - cost, Managers.Player.HardCurrency);
                JObject stored = game.Stored;
                Assert.Equal(gems - cost, (int)stored["user_data"]["tokens"]);
                Assert.Equal(1, (int)stored["user_combo_mastery"]["501"]["level"]);
                // Collecting removes the mastery task from the stored profile.
                Assert.DoesNotContain(stored["user_tasks"], t => (int)t["task_type"] == 3);
            }
            finally
            {
                game.Home();
            }
        }

        [Fact]
        public void Research_time_follows_the_ingredients_average_rarity_and_rushing_costs_by_time_left()
        {
            // same uses rarities 1 and 1, mixed uses rarities 1 and 2.
            Combo same = Managers.Combo.GetComboResult(1, 2), mixed = Managers.Combo.GetComboResult(3, 11);
            // Average rarity 1 gives research_times 1, 60 seconds.
            Assert.Equal(60f, Managers.Combo.GetResearchTime(same));
            // Rarities 1 and 2 average 1.5, rounded up to 2.
            Assert.Equal(120f, Managers.Combo.GetResearchTime(mixed));
            // ceil(base 1 * (minutes)^0.5)
            Assert.Equal(1, Managers.Store.GetFinishNowCost(60));
            // 120 seconds are 2 minutes: ceil(2^0.5) = ceil(1.414) = 2.
            Assert.Equal(2, Managers.Store.GetFinishNowCost(120));
            // A pod with no research has no time left.
            Assert.Equal(0, Managers.Combo.GetResearchTimeLeft(3));
        }

        [Fact]
        public void Combos_are_found_in_either_card_order_and_preview_stats_come_from_the_ingredients()
        {
            // Reversed ingredients give the same Combo object, not just an equal result.
            Assert.Equal(501, Managers.Combo.GetComboResult(2, 1).resultCardID);
            Assert.Same(Managers.Combo.GetComboResult(1, 2), Managers.Combo.GetComboResult(2, 1));
            // Cards 1 and 3 make no combo, and 1 with 11 is not available.
            Assert.Null(Managers.Combo.GetComboResult(1, 3));
            Assert.False(Managers.Combo.IsComboAvailable(1, 11));
            // Searching by ingredient 11 finds 502; card 1 is no combo's result.
            Assert.Contains(Managers.Combo.GetCombosByComboCardID(11), c => c.resultCardID == 502);
            Assert.Empty(Managers.Combo.GetCombosByResultCardID(1));

            // Brute 2/4 (rarity 1) + Ranger 2/4 (rarity 2): rarity ceil(1.5) = 2; each stat is the
            // scaled sum, never below the stronger ingredient.
            Card result = Managers.Combo.CalculatePreviewComboStats(Managers.Combo.GetComboResult(3, 11));
            // The stored attack 4 is the sum 2 + 2 and health 8 the sum 4 + 4; the lower bounds 2
            // and 4 are the stronger ingredient's stats.
            float scale = Managers.Player.ConfigData.ComboBaseMultiplier;
            Assert.Equal(2, result.Rarity);
            Assert.Equal(Math.Max(Mathf.CeilToInt(4 * scale * result.ComboAttackMultiplier), 2), result.getLevel(1).Attack);
            Assert.Equal(Math.Max(Mathf.CeilToInt(8 * scale * result.ComboHealthMultiplier), 4), result.getLevel(1).Health);
        }

        [Fact]
        public void Mastery_levels_give_time_in_days_token_cost_and_boost_and_nothing_past_the_table()
        {
            // Level 1 takes 864 seconds, compared to one decimal place; level 2 costs 2 tokens and
            // boosts 0.2; level 3 lies past the table and gives 0 time and 0 cost.
            Assert.Equal(0.01f * 86400f, Managers.Combo.GetMasteryTime(1), 1);
            Assert.Equal(2, Managers.Combo.GetMasteryCost(2));
            Assert.Equal(0.2f, Managers.Combo.GetMasteryBoost(2), 3);
            Assert.Equal(0f, Managers.Combo.GetMasteryTime(3));
            Assert.Equal(0, Managers.Combo.GetMasteryCost(3));
        }

        [Fact]
        public void Pods_past_the_players_slots_open_ad_locked_and_the_server_keeps_them_closed()
        {
            ResearchSceneController research = OpenResearch();
            try
            {
                // max_research_slots is 1; ad_research_tube_enabled keeps pod 2 usable by an ad.
                ResearchSlot adPod = research.ResearchSlots[1];
                // Pod 2 shows empty though the player has one slot.
                Assert.Equal(ResearchSlot.ResearchStatus.empty, adPod.Status);
                research.OnResearchSlotClick(adPod);
                ResearchPopup popup = game.Shown<ResearchPopup>();
                // The popup offers only the ad-locked buttons, and the normal ones are hidden.
                Assert.True(popup.AdLockedButtonPanel.activeSelf);
                Assert.False(popup.ButtonPanel.activeSelf);
                popup.Hide();

                ResearchComboResponse answer = null;
                // Starting research in pod 2 through the manager is refused by the server, and
                // nothing is recorded for that pod.
                Managers.Combo.StartResearch(3, 11, 2, r => answer = r);
                Assert.True(game.Run(() => answer != null));
                Assert.False(answer.Response.Result);
                Assert.Null(Managers.Combo.GetResearchedCombo(2));
            }
            finally
            {
                game.Home();
            }
        }

        /// <summary>Combo 501 (cards 1 + 2) researched in the pod by the game's manager: the pick itself is a drag.</summary>
        private void Start(ResearchSlot slot)
        {
            ResearchComboResponse answer = null;
            // Pod 1 is ResearchSlots[0], as the stored slot_index shows in the first test.
            Managers.Combo.StartResearch(1, 2, 1, r => answer = r);
            Assert.True(game.Run(() => answer != null) && answer.Response.Result, "the research never started");
            // Refresh makes the slot show the started research.
            slot.Refresh();
        }

        private void Collect(ResearchSlot slot)
        {
            CompleteResearchResponse answer = null;
            // Collecting pod 1 must succeed, and afterwards the manager holds no combo there.
            Managers.Combo.CompleteResearch(1, r => answer = r);
            Assert.True(game.Run(() => answer != null) && answer.Response.Result, "the research was never collected");
            Assert.Null(Managers.Combo.GetResearchedCombo(1));
            // Popups opened by collecting are closed before the next step.
            CloseAll();
            slot.Refresh();
        }

        private ResearchSceneController OpenResearch()
        {
            // GoTo loads the Research screen, whose controller is then found in the scene.
            game.GoTo(TScreen.Research);
            return Object.FindObjectOfType<ResearchSceneController>();
        }

        private void CloseAll()
        {
            // Home queues its own popups (quests, daily rewards): each is closed as it shows.
            game.Run(() =>
            {
                // Each round hides every visible popup; the wait ends only when none is open and
                // the queue is empty, within a limit of 10.
                foreach (Popup popup in Object.FindObjectsOfType<Popup>())
                    if (popup.State == Popup.TState.Visible) popup.Hide();
                return !Managers.Popup.popupIsOpen && Managers.Popup.queueIsEmpty;
            }, 10);
        }

        /// <summary>A library card dragged out and dropped over a slot: the scroller hands it to the popup's drop handler.</summary>
        private void Drop(CardScrollerViewNew library, int cardId, GameObject slot)
        {
            CardViewFull card = null;
            int index = -1;
            Assert.True(game.Run(() =>
            {
                // Library children are named "<library name> Card <i>"; the first 50 are scanned
                // for an active view holding the card, and its index is kept for OnCardDragEnd and
                // Remove.
                for (int i = 0; i < 50; i++)
                {
                    Transform t = library.transform.Find(library.name + " Card " + i);
                    CardViewFull view = t != null ? t.GetComponent<CardViewFull>() : null;
                    if (view != null && view.gameObject.activeSelf && view.CardData != null && view.CardData.CardID == cardId) { card = view; index = i; return true; }
                }
                return false;
            }), "card " + cardId + " is not in the library");
            // The card is placed over the slot so the drop handler sees it there.
            card.transform.position = slot.transform.position;
            // The drop must be accepted, so a refused card fails here.
            Assert.True(library.OnCardDragEnd(library, index, card));
            // The card is removed from the library at the same index.
            library.Remove(index);
            // Waits 0.5 before the next step.
            game.Frames(0.5);
        }
    }
}
