/*
 * Shows the player's mastered combo card beside a preview of its next mastery level, with the
 * boost for that level, a row of mastery speed-up items and a countdown with a finish-now cost.
 * Init loads the two card views once, hides the character and chalkboard, and calls Refresh, which
 * rebuilds the cards and the item row from Managers.Combo and Managers.Items. Refresh and Update
 * share masteryTimeRemaining: Refresh sets it to a sentinel so Update fetches fresh time and then
 * counts it down locally each frame. The pop-in and pop-out animations move the character and
 * chalkboard by relative offsets that cancel each other out. Tapping an item spends it on the
 * server and then calls Refresh again.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using LanviMex.Utils;
using System;

public class MasteryProgressPopup : Popup
{
    public PrefabProxy Card1Proxy;
    public PrefabProxy Card2Proxy;

    /// <summary>
    /// Card1 shows the mastered card at its max stats and Card2 shows the next level with its
    /// changed fields highlighted; both are assigned only once, on the first Init.
    /// </summary>
    public CardViewFull Card1 { get; private set; }
    public CardViewFull Card2 { get; private set; }

    public TextMeshPro MasteryText;
    public TextMeshPro BoostText;
    public GameObject Timer;
    public GameObject CompleteText;
    public TextMeshPro TimerText;
    public GameObject FinishNowButton;
    public TextMeshPro[] CostTexts;
    public Transform[] CostIcons;
    public Transform Character;
    public Transform Chalkboard;

    public tk2dUIScrollableArea ItemsScroller;
    public tk2dUILayoutContainerSizer ItemsContainer;
    public GameObject ItemPrefab;

    /// <summary>
    /// Set through setOnFinishNow and run by OnFinishNow; while it is null, OnFinishNow does
    /// nothing.
    /// </summary>
    private Action _onFinishNow;

    public override Popup Init()
    {
        base.Init();

        // The null checks make only the first Init create the card views; later Inits reuse the
        // same instances.
        if (Card1 == null)
        {
            Card1 = Card1Proxy.LoadPrefab().GetComponent<CardViewFull>();
        }

        if (Card2 == null)
        {
            Card2 = Card2Proxy.LoadPrefab().GetComponent<CardViewFull>();
        }

        PopAnimation = TPopAnimation.Custom;
        ShowSound = "UI/cardbabies_swipe";
        HideSound = "UI/cardbabies_swipe";

        // The character and chalkboard stay hidden until the pop-in's begin handler moves them
        // offscreen and turns them on.
        Character.gameObject.SetActive(false);
        Chalkboard.gameObject.SetActive(false);

        Refresh();

        return this;
    }

    private void Refresh()
    {
        // -1 is a sentinel: on the next frame Update asks Managers.Combo for the remaining time
        // instead of counting down a stale value, so the timer reflects a speed-up item just used.
        masteryTimeRemaining = -1f;

        ServiceComboCardData maxMasteryCard = Managers.Combo.GetMasteredCombo();

        // Card1 and the stat comparison below both use the max stats, not the card's current
        // stats.
        maxMasteryCard.Stats = maxMasteryCard.MaxStats;

        ServiceCardData nextMasteryCard = Managers.Combo.GetNextMasteryStats(maxMasteryCard.CardID);
        // The level is raised by one before display, so Card2, MasteryText and the boost lookup
        // all use this raised value.
        nextMasteryCard.MasteryLevel++;

        Card1.initialize(maxMasteryCard, CardView.CardStatus.offScreen);
        Card2.initialize(nextMasteryCard, CardView.CardStatus.offScreen);

        // Compares the max-stat mastered card against the next-level card, so only the fields that
        // differ light up on Card2.
        highlightChangedStats(Card2, maxMasteryCard, nextMasteryCard);

        MasteryText.text = LocalizationUtil.LocalizeUI("Mastery") + " " + nextMasteryCard.MasteryLevel;

        // The boost fraction becomes a whole percent; for example 0.127 gives 12.7, which rounds
        // to 13 and shows as "+13%".
        int boostPercent = Mathf.RoundToInt(Managers.Combo.GetMasteryBoost(nextMasteryCard.MasteryLevel) * 100f);
        BoostText.text = LocalizationUtil.LocalizeUI("Boost:") + "+" + boostPercent + "%";


        List<ServiceItemData> MasterySpeedupItems = Managers.Items.Items.FindAll(x => x.IsMasteryBoost == true);

        // The container is cleared first so that calling Refresh again does not stack a second
        // copy of every item.
        ItemsContainer.Clear();

        for (int i = 0; i < MasterySpeedupItems.Count; i++)
        {
            int numItems = Managers.Items.GetNumItem(MasterySpeedupItems[i].ItemID);

            // The item prefab is expected to carry at least two ItemView components; index 0 is
            // laid out and clickable, and index 1 receives the same data and quantity.
            ItemView[] temp = Instantiate(ItemPrefab).GetComponents<ItemView>();

            temp[0].gameObject.SetActive(true);

            ItemsContainer.AddLayout(temp[0].GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());

            temp[0].initialize(MasterySpeedupItems[i]);
            temp[1].initialize(MasterySpeedupItems[i]);

            temp[0].QuantityText.text = "x" + numItems.ToString();
            temp[1].QuantityText.text = "x" + numItems.ToString();

            // An item with a count of zero gets its collider and button turned off and is forced
            // into its pressed look, so it cannot be tapped.
            if (numItems > 0)
            {
                temp[0].GetComponent<BoxCollider>().enabled = true;
                temp[0].GetComponent<tk2dUIUpDownButton>().enabled = true;
            }
            else
            {
                temp[0].GetComponent<BoxCollider>().enabled = false;
                temp[0].GetComponent<tk2dUIUpDownButton>().enabled = false;
                temp[0].GetComponent<tk2dUIUpDownButton>().upStateGO.SetActive(false);
                temp[0].GetComponent<tk2dUIUpDownButton>().downStateGO.SetActive(true);
            }
        }

        // The scroll length comes from the laid-out row's width, so it must be set after every
        // item has been added.
        ItemsScroller.ContentLength = ItemsContainer.GetInnerSize().x;
        ItemsScroller.Value = 0.07f;
    }

    /// <summary>
    /// The chalkboard chain starts at 0s and the character chain at 0.1s. The begin handler first
    /// shifts the character by -4 and the chalkboard by +11 on x. The relative moves then bring
    /// them back: the character moves +5 then -1, a net +4, and the chalkboard moves -12 then +1, a
    /// net -11, so both land where they started.
    /// </summary>
    public override AbstractGoTween PopInAnimation()
    {
        GoTweenFlow seq = new GoTweenFlow();
        seq.autoRemoveOnComplete = true;

        // Earlier tweens on the same transform are killed so they cannot keep adding relative
        // moves and leave the object off its resting spot.
        Go.killAllTweensWithTarget(Character);

        GoTweenChain characterMoveChain = new GoTweenChain();
        characterMoveChain.autoRemoveOnComplete = true;

        characterMoveChain.append(new GoTween(Character, 0.15f, new GoTweenConfig().localPosition(new Vector3(5f, 0f, 0f), true).setEaseType(GoEaseType.BackOut)));
        characterMoveChain.append(new GoTween(Character, 0.1f, new GoTweenConfig().localPosition(new Vector3(-1f, 0f, 0f), true).setEaseType(GoEaseType.BackIn)));

        seq.insert(0.1f, characterMoveChain);

        Go.killAllTweensWithTarget(Chalkboard);

        GoTweenChain chalkboardMoveChain = new GoTweenChain();
        chalkboardMoveChain.autoRemoveOnComplete = true;

        chalkboardMoveChain.append(new GoTween(Chalkboard, 0.25f, new GoTweenConfig().localPosition(new Vector3(-12f, 0f, 0f), true).setEaseType(GoEaseType.BackOut)));
        chalkboardMoveChain.append(new GoTween(Chalkboard, 0.1f, new GoTweenConfig().localPosition(new Vector3(1f, 0f, 0f), true).setEaseType(GoEaseType.BackIn)));

        seq.insert(0f, chalkboardMoveChain);

        //Move offscreen since were starting animation right as popup is showing
        seq.setOnBeginHandler(
        delegate (AbstractGoTween a)
        {
            Character.localPosition += new Vector3(-4f, 0f, 0f);
            Chalkboard.localPosition += new Vector3(11f, 0f, 0f);

            Character.gameObject.SetActive(true);
            Chalkboard.gameObject.SetActive(true);
        });

        return seq;
    }

    /// <summary>
    /// This reverses the pop-in. The character moves +1 then -5, a net -4, and the chalkboard moves
    /// -1 then +12, a net +11. The complete handler hides both and adds +4 and -11, putting them
    /// back at rest so the next pop-in's offsets start from the same point.
    /// </summary>
    public override AbstractGoTween PopOutAnimation()
    {
        GoTweenFlow seq = new GoTweenFlow();
        seq.autoRemoveOnComplete = true;

        Go.killAllTweensWithTarget(Character);

        GoTweenChain characterMoveChain = new GoTweenChain();
        characterMoveChain.autoRemoveOnComplete = true;

        characterMoveChain.append(new GoTween(Character, 0.1f, new GoTweenConfig().localPosition(new Vector3(1f, 0f, 0f), true).setEaseType(GoEaseType.BackIn)));
        characterMoveChain.append(new GoTween(Character, 0.15f, new GoTweenConfig().localPosition(new Vector3(-5f, 0f, 0f), true).setEaseType(GoEaseType.BackOut)));


        seq.insert(0f, characterMoveChain);

        Go.killAllTweensWithTarget(Chalkboard);

        GoTweenChain moveOffscreenChain = new GoTweenChain();
        moveOffscreenChain.autoRemoveOnComplete = true;

        moveOffscreenChain.append(new GoTween(Chalkboard, 0.1f, new GoTweenConfig().localPosition(new Vector3(-1f, 0f, 0f), true).setEaseType(GoEaseType.BackIn)));
        moveOffscreenChain.append(new GoTween(Chalkboard, 0.25f, new GoTweenConfig().localPosition(new Vector3(12f, 0f, 0f), true).setEaseType(GoEaseType.BackOut)));

        seq.insert(0f, moveOffscreenChain);

        //Move offscreen and reset position after completion
        seq.setOnCompleteHandler(
            delegate (AbstractGoTween a)
            {
                Character.gameObject.SetActive(false);
                Chalkboard.gameObject.SetActive(false);

                Character.localPosition += new Vector3(4f, 0f, 0f);
                Chalkboard.localPosition += new Vector3(-11f, 0f, 0f);
            });

        return seq;
    }

    /// <summary>
    /// Seconds left, reduced by Time.deltaTime in Update; a negative value means it must be fetched
    /// again. finishNowCost is recomputed every frame while the timer runs.
    /// </summary>
    float masteryTimeRemaining;
    int finishNowCost;

    void Update()
    {
        // A negative time from the manager is clamped to 0, so the popup shows the complete state
        // and does not fetch again every frame.
        if (masteryTimeRemaining < 0f)
        {
            masteryTimeRemaining = Managers.Combo.GetMasteryTimeLeft();
            if (masteryTimeRemaining < 0f)
            {
                masteryTimeRemaining = 0f;
            }
        }

        // Counts down without going below 0, so the check that follows can catch the exact moment
        // the timer reaches zero within the same frame.
        if (masteryTimeRemaining > 0){
            masteryTimeRemaining = Mathf.Max(0, masteryTimeRemaining - Time.deltaTime);
            Timer.SetActive(true);
            CompleteText.SetActive(false);
            FinishNowButton.SetActive(true);
        }
        //NOTE: Do not use else if, else where, because it will use the new value.
        if (masteryTimeRemaining == 0){
            Timer.SetActive(false);
            CompleteText.SetActive(true);
            FinishNowButton.SetActive(false);
            return;
        }

        // The cost is 0 while the tutorial is active; otherwise the store prices the time still
        // left.
        ScreenUtil.ShowCountdown(TimerText, Mathf.RoundToInt(masteryTimeRemaining));
        finishNowCost = Managers.Tutorial.IsActive ? 0 : Managers.Store.GetFinishNowCost(masteryTimeRemaining);

        foreach (TextMeshPro cost in CostTexts)
        {
            cost.text = finishNowCost.ToString();
        }

        foreach (Transform costIcon in CostIcons)
        {
            // A single-digit cost moves the icon to x 1.31 and a cost of 10 or more moves it to
            // 1.15, so the icon sits beside the wider number.
            costIcon.localPosition = new Vector3(finishNowCost < 10 ? 1.31f : 1.15f, costIcon.localPosition.y, costIcon.localPosition.z);
        }
    }

    public void setOnFinishNow(Action action)
    {
        _onFinishNow = action;
    }

    public void OnFinishNow()
    {
        if (_onFinishNow != null)
        {
            _onFinishNow();
        }
    }

    public override void OnShow()
    {
        base.OnShow();
    }

    /// <summary>
    /// Does nothing once no mastery time is left. Otherwise touch stays off and a loading popup
    /// shows until the server replies. The reply is not inspected; the callback hides the loading
    /// popup, turns touch back on and calls Refresh, which also resets the timer sentinel.
    /// </summary>
    private void OnBoostTap(tk2dUIItem button)
    {
        if (Managers.Combo.GetMasteryTimeLeft() <= 0)
        {
            return;
        }

        IsTouchEnabled = false;
        LoadingPopup loading = Managers.Popup.Loading(LocalizationUtil.LocalizeUI("Processing..."));

        Managers.Items.UseComboMasterySpeedUpItem(button.GetComponent<ItemView>().itemID, delegate (GameServiceResponse r)
       {
           loading.Hide();

           IsTouchEnabled = true;

           Refresh();
       }
        );
    }

    /// <summary>
    /// Clears old highlights first, then marks level, attack and health if they differ. Each new
    /// skill is compared as an "ID X" string with the old skill that has the same ID, using the
    /// last match, or with "noSkill" if there is none. Only the first three skill slots can light
    /// up. For example, if slot 2 holds a skill with X 5 and the old card has the same skill ID
    /// with X 3, the strings differ and skill2 is highlighted.
    /// </summary>
    private void highlightChangedStats(CardView card, ServiceCardData oldCardData, ServiceCardData newCardData)
    {
        card.unhighlightAllCardFields();
        List<CardView.CardField> changedFields = new List<CardView.CardField>();

        if (oldCardData.Stats.Level != newCardData.Stats.Level)
        {
            changedFields.Add(CardView.CardField.level);
        }

        if (oldCardData.Stats.Attack != newCardData.Stats.Attack)
        {
            changedFields.Add(CardView.CardField.attack);
        }

        if (oldCardData.Stats.Health != newCardData.Stats.Health)
        {
            changedFields.Add(CardView.CardField.health);
        }

        for (int i = 0; i < newCardData.Stats.Skills.Count; i++)
        {
            string newSkill = newCardData.Stats.Skills[i].SkillID + " " + newCardData.Stats.Skills[i].X;
            string oldSkill = "noSkill";
            for (int j = 0; j < oldCardData.Stats.Skills.Count; j++)
            {
                if (oldCardData.Stats.Skills[j].SkillID == newCardData.Stats.Skills[i].SkillID)
                {
                    oldSkill = oldCardData.Stats.Skills[j].SkillID + " " + oldCardData.Stats.Skills[j].X;
                }
            }

            if (newSkill != oldSkill)
            {
                switch (i + 1)
                {
                    case 1:
                        changedFields.Add(CardView.CardField.skill1);
                        break;
                    case 2:
                        changedFields.Add(CardView.CardField.skill2);
                        break;
                    case 3:
                        changedFields.Add(CardView.CardField.skill3);
                        break;
                    default:
                        break;
                }
            }
        }

        for (int i = 0; i < changedFields.Count; i++)
        {
            card.highlightCardField(changedFields[i]);
        }
    }
}
