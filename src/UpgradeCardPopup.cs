/*
 * Shows one card's upgrade or fusion preview in a popup and carries out the upgrade or fusion the
 * player picks. Init loads the card views, builds a working copy of the card and looks up a fusion
 * partner. RefreshUpgradeDisplay then works out costs and affordability and sets up the buttons
 * and counters from that copy. The button handlers send the request to either the UpgradeCard or
 * the FuseCards coroutine, both started on Managers.Popup. Each coroutine advances the copy
 * through incrementCardDataLevel, plays Spine and GoKit animations, adjusts the locally tracked
 * currency totals and asks Managers.Deck to persist the change. Those salvage and soft-currency
 * totals are read once in Awake and then kept in step through Messenger listeners and the
 * coroutines.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;
using LanviMex.Utils;
using Spine.Unity;
using TMPro;

/// <summary>
/// Exposes read-only outcome flags (needCardScrollerUpdate, changesMade, isMythic) that the upgrade
/// and fusion coroutines set while the popup is open.
/// </summary>
public class UpgradeCardPopup : Popup
{
    /// <summary>
    /// Working copy of the card being upgraded. incrementCardDataLevel replaces it with a new
    /// object at each upgrade or fusion rather than changing it, and a fusion replaces it again
    /// with the fused card.
    /// </summary>
    public ServiceCardData cardData { get; private set; }

    /// <summary>
    /// Reset in Init. Set true by the fusion-confirm callbacks, or when a fusion adds the fused
    /// card to a deck or moves it to another deck id.
    /// </summary>
    public bool needCardScrollerUpdate { get; private set; }

    /// <summary>
    /// Set at the start of UpgradeCard and FuseCards, before any server request finishes, so it is
    /// true even if the request later fails.
    /// </summary>
    public bool changesMade { get; private set; }

    /// <summary>
    /// Set from rarity 5 only when UpgradeCard runs. After a fusion-only session it stays false.
    /// </summary>
    public bool isMythic { get; private set; }

    /////////// Animation references ////////////

    public PrefabProxy CardProxy;
    /// <summary>
    /// Fusion partner view. RefreshUpgradeDisplay initializes it with the same cardData as Card,
    /// and it is shown only when a partner exists.
    /// </summary>
    public PrefabProxy Card2Proxy;
    /// <summary>
    /// Preview of the card at the level the next upgrade reaches, or of the card itself once it is
    /// at max level.
    /// </summary>
    public PrefabProxy UpgradeResultCardProxy;

    /// <summary>
    /// These three views and the animation cards below are loaded from their proxies only when
    /// still null, so later Init calls reuse them.
    /// </summary>
    public CardViewFull Card { get; private set; }
    public CardViewFull Card2 { get; private set; }
    public CardViewFull UpgradeResultCard { get; private set; }
    /// <summary>
    /// Kept hidden until the pop-in card tween completes, and hidden again during the pop-out and
    /// the fusion animation.
    /// </summary>
    public GameObject UIContainer;

    public TextMeshPro UpgradeTitleText;

    public GameObject MaxLevelMessage;

    public GameObject UpgradeButton;

    public GameObject InstantUpgradeButton;

    public GameObject FuseButton;

    /// <summary>
    /// Each entry in the following text and icon arrays is updated the same way by
    /// RefreshUpgradeDisplay.
    /// </summary>
    public TextMeshPro[] UpgradeButtonTexts;

    public TextMeshPro[] UpgradeCostTexts;

    public TextMeshPro[] InstantUpgradeCostTexts;

    public Transform[] UpgradeButtonIcons;

    public Transform[] InstantUpgradeButtonIcons;

    public SalvagePointsBar SalvagePointsCounter;

    public SoftCurrencyBar SoftCurrencyCounter;

    /// <summary>
    /// Shown only for mythic cards, where upgrades spend fragments. MaxValue is the fragment count
    /// needed and Value is the fragments owned.
    /// </summary>
    public tk2dUIProgressBar FragmentsProgress;
    public CardFragment FragmentIcon;

    /// <summary>
    /// Spine animation and overlay card used for non-mythic upgrades. UpgradeCard picks between
    /// this pair and the mythic pair.
    /// </summary>
    public SkeletonAnimation CardUpgradeAnimation;
    public PrefabProxy CardUpgradeAnimationCardProxy;
    public CardViewFull CardUpgradeAnimationCard { get; private set; }

    public SkeletonAnimation MythicUpgradeAnimation;
    public PrefabProxy MythicUpgradeAnimationCardProxy;
    public CardViewFull MythicUpgradeAnimationCard { get; private set; }
    
    /// <summary>
    /// Fusion Spine animation with its top, bottom and result card overlays. FuseCards shows and
    /// hides these on a fixed timeline.
    /// </summary>
    public SkeletonAnimation CardFusionAnimation;
    public PrefabProxy CardFusionAnimationTopCardProxy;
    public PrefabProxy CardFusionAnimationBottomCardProxy;
    public PrefabProxy CardFusionAnimationResultCardProxy;

    public CardViewFull CardFusionAnimationTopCard { get; private set; }
    public CardViewFull CardFusionAnimationBottomCard { get; private set; }
    public CardViewFull CardFusionAnimationResultCard { get; private set; }

    ////////// local data

    CardViewFull sourceCard;

    /// <summary>
    /// The second copy of the card that a fusion consumes, or null when Managers.Deck finds none.
    /// FuseCards clears it after fusing, so PopOutAnimation no longer puts it back in the
    /// inventory.
    /// </summary>
    InventoryCard fusionCardPairData;

    /// <summary>
    /// Local running totals, read from Managers.Player only in Awake and not again in Init. The
    /// Messenger handlers and UpgradeCard keep them in step, and affordability checks use them.
    /// </summary>
    int totalSalvagePoints;
    int totalSoftCurrency;

    /// <summary>
    /// For mythic cards this is the soft-currency cost of one level. Otherwise it is the
    /// salvage-point cost of going from the current level to nextLevel.
    /// </summary>
    int upgradeCost;
    /// <summary>
    /// Computed only on the non-mythic path. For mythic cards it keeps its earlier value (0 after
    /// Init).
    /// </summary>
    int instantUpgradeCost;
    int numFragmentsToUpgrade;

    /// <summary>
    /// The max flag from Init. When set, an upgrade jumps to one level below the next fusion level,
    /// or to the card's max level when GetNextFusionLevel returns 0.
    /// </summary>
    bool maxUpgrade;

    bool _gemsConfirmed;
    /// <summary>
    /// Affordability flags and their messages, recomputed by RefreshUpgradeDisplay. OnUpgradeCard
    /// shows the message and stops when the matching flag is false.
    /// </summary>
    bool _hasEnoughToUpgrade;
    bool _hasEnoughToInstantUpgrade;

    string _notEnoughToUpgradeMessage;
    string _notEnoughToInstantUpgradeMessage;

    /// <summary>
    /// Awake runs before Init, so the totals start from the player's values when the popup is
    /// created. Each listener added here has a matching removal in OnDestroy.
    /// </summary>
    void Awake()
    {
        totalSalvagePoints = Managers.Player.SalvagePoints;
        totalSoftCurrency = Managers.Player.SoftCurrency;

        Messenger<int>.AddListener("ADD_SALVAGE_POINTS_FOR_RECYCLE", addSalvagePoints);
        Messenger<int>.AddListener("DEDUCT_SALVAGE_POINTS_FOR_CARD_UPGRADE", deductSalvagePoints);
        Messenger<int>.AddListener("DEDUCT_SOFT_CURRENCY_FOR_CARD_UPGRADE", deductSoftCurrency);
        // When the tutorial ends, touch is re-enabled only if the upgrade tutorial is marked
        // complete.
        Messenger.AddListener("TUTORIAL_DEACTIVATED", EndTutorial);
    }

    /// <summary>
    /// Removes exactly the four listeners that Awake added, so a destroyed popup is not called
    /// back.
    /// </summary>
    void OnDestroy()
    {
        Messenger<int>.RemoveListener("ADD_SALVAGE_POINTS_FOR_RECYCLE", addSalvagePoints);
        Messenger<int>.RemoveListener("DEDUCT_SALVAGE_POINTS_FOR_CARD_UPGRADE", deductSalvagePoints);
        Messenger<int>.RemoveListener("DEDUCT_SOFT_CURRENCY_FOR_CARD_UPGRADE", deductSoftCurrency);
        
        Messenger.RemoveListener("TUTORIAL_DEACTIVATED", EndTutorial);
    }

    /// <summary>
    /// Same rule the coroutines use at their end: input stays off until the tutorial with
    /// UPGRADE_TUTORIAL_2_ID is complete.
    /// </summary>
    private void EndTutorial()
    {
        IsTouchEnabled = Managers.Tutorial.IsTutorialComplete(UPGRADE_TUTORIAL_2_ID);
    }

    /// <summary>
    /// Returns this so callers can chain calls. The card views must be loaded before
    /// RefreshUpgradeDisplay, because that method initializes every one of them.
    /// </summary>
    public UpgradeCardPopup Init(UnitIndex unitIndex, CardViewFull SourceCard, bool max = false)
    {
        base.Init();

        if (Card == null)
        {
            Card = CardProxy.LoadPrefab().GetComponent<CardViewFull>();
        }

        if (Card2 == null)
        {
            Card2 = Card2Proxy.LoadPrefab().GetComponent<CardViewFull>();
        }

        if (UpgradeResultCard == null)
        {
            UpgradeResultCard = UpgradeResultCardProxy.LoadPrefab().GetComponent<CardViewFull>();
        }

        if (CardUpgradeAnimationCard == null)
        {
            CardUpgradeAnimationCard = CardUpgradeAnimationCardProxy.LoadPrefab().GetComponent<CardViewFull>();
        }

        if (MythicUpgradeAnimationCard == null)
        {
            MythicUpgradeAnimationCard = MythicUpgradeAnimationCardProxy.LoadPrefab().GetComponent<CardViewFull>();
        }

        if (CardFusionAnimationTopCard == null)
        {
            CardFusionAnimationTopCard = CardFusionAnimationTopCardProxy.LoadPrefab().GetComponent<CardViewFull>();
        }
        if (CardFusionAnimationBottomCard == null)
        {
            CardFusionAnimationBottomCard = CardFusionAnimationBottomCardProxy.LoadPrefab().GetComponent<CardViewFull>();
        }
        if (CardFusionAnimationResultCard == null)
        {
            CardFusionAnimationResultCard = CardFusionAnimationResultCardProxy.LoadPrefab().GetComponent<CardViewFull>();
        }

        // Builds the working copy from the inventory card found by unit index. Card views then
        // display this copy, not the inventory object.
        var card = Managers.Deck.GetCard(unitIndex);

        cardData = new ServiceCardData(card);
        // May be null, and the pop-in, pop-out and fusion paths all check for that.
        fusionCardPairData = Managers.Deck.GetFusionCardPair(cardData);

        sourceCard = SourceCard;
        // Per-open state is reset here because the popup object can be initialized again with
        // another card.
        upgradeCost = 0;
        instantUpgradeCost = 0;
        numFragmentsToUpgrade = 0;

        needCardScrollerUpdate = false;
        changesMade = false;
        isMythic = false;

        maxUpgrade = max;

        // Custom pop mode. FuseCards may switch it to PopSettle when the fused card ends up in a
        // different deck.
        PopAnimation = Popup.TPopAnimation.Custom;

        ShowSound = "UI/cardbabies_swipe";
        HideSound = "UI/cardbabies_swipe";

        // All views start hidden. PopInAnimation reveals them at set times, and its completion
        // handler shows UIContainer.
        Card.gameObject.SetActive(false);
        Card2.gameObject.SetActive(false);
        UpgradeResultCard.gameObject.SetActive(false);
        UIContainer.SetActive(false);

        RefreshUpgradeDisplay();

        return this;
    }


    //
    // ANIMATION HANDLERS
    //

    ////// Pop in animation

    public override AbstractGoTween PopInAnimation()
    {
        // The popup root is reset to unit scale. All card tweens below then move toward local
        // origin under it.
        transform.localScale = Vector3.one;

        var flow = new GoTweenFlow();
        flow.autoRemoveOnComplete = true;

        // Stops any tween still running on Card, so a new pop-in does not compete with a leftover
        // one.
        Go.killAllTweensWithTarget(Card.transform);

        // The scroller's card is hidden while Card takes its place. PopOutAnimation shows it again
        // when it completes.
        sourceCard.gameObject.SetActive(false);

        // Card starts over the source card in world x and y but at its parent's depth. Its local
        // scale is the source's world scale divided by the parent's x scale. For example, a source
        // lossyScale of 0.5 under a parent scaled 2 gives local 0.25, which matches in world size
        // when the parent's own parents are unscaled.
        Card.transform.position = new Vector3(sourceCard.transform.position.x, sourceCard.transform.position.y, Card.transform.parent.position.z);
        Card.transform.localScale = sourceCard.transform.lossyScale / Card.transform.parent.localScale.x;

        Card.gameObject.SetActive(true);

        var cardAnim = new GoTweenChain();
        cardAnim.autoRemoveOnComplete = true;
        // Card moves to the centre and overshoots to 0.9 scale in 0.15s, then settles to 1 in
        // 0.1s, for 0.25s in total.
        cardAnim.append(new GoTween(Card.transform, 0.15f, new GoTweenConfig().scale(0.9f).localPosition(Vector3.zero).setEaseType(GoEaseType.QuintOut)));
        cardAnim.append(new GoTween(Card.transform, 0.1f, new GoTweenConfig().scale(1).localPosition(Vector3.zero).setEaseType(GoEaseType.QuintIn)));
        // The buttons and counters appear only after the card has landed.
        cardAnim.setOnCompleteHandler(a => UIContainer.SetActive(true));
        flow.insert(0, cardAnim);

        Go.killAllTweensWithTarget(UpgradeResultCard.transform);

        // Marks the fields that differ between Card's data and the preview's data before the
        // preview is revealed.
        highlightChangedStats(UpgradeResultCard, Card.CardData, UpgradeResultCard.CardData);

        var upgradedCardAnim = new GoTweenChain();
        upgradedCardAnim.autoRemoveOnComplete = true;

        // The preview starts at half size 0.15s into the flow. It grows to 1.5, drops to 0.9 and
        // settles at 1, and it is activated when its chain begins.
        UpgradeResultCard.transform.localScale = Vector3.one * 0.5f;

        upgradedCardAnim.append(new GoTween(UpgradeResultCard.transform, 0.2f, new GoTweenConfig().scale(1.5f).localPosition(Vector3.zero).setEaseType(GoEaseType.BackOut)));
        upgradedCardAnim.append(new GoTween(UpgradeResultCard.transform, 0.15f, new GoTweenConfig().scale(0.9f).localPosition(Vector3.zero).setEaseType(GoEaseType.QuintOut)));
        upgradedCardAnim.append(new GoTween(UpgradeResultCard.transform, 0.1f, new GoTweenConfig().scale(1).localPosition(Vector3.zero).setEaseType(GoEaseType.QuintIn)));
        upgradedCardAnim.setOnBeginHandler(a => UpgradeResultCard.gameObject.SetActive(true));
        flow.insert(0.15f, upgradedCardAnim);
        
        // The partner is taken out of the inventory by message while it is shown as Card2.
        // PopOutAnimation sends the matching add-back as long as fusionCardPairData is still set.
        if (Managers.Card.IsFusionReady(cardData) && fusionCardPairData != null)
        {
            Messenger<ServiceCardData>.Broadcast("REMOVE_CARD_FROM_INVENTORY", new ServiceCardData(fusionCardPairData));
            
            Go.killAllTweensWithTarget(Card2.transform);
            
            var card2Anim = new GoTweenChain();
            card2Anim.autoRemoveOnComplete = true;

            Card2.transform.localScale = Vector3.one * 0.5f;

            card2Anim.append(new GoTween(Card2.transform, 0.15f, new GoTweenConfig().scale(1.1f).localPosition(Vector3.zero).setEaseType(GoEaseType.QuintOut)));
            card2Anim.append(new GoTween(Card2.transform, 0.1f, new GoTweenConfig().scale(1).localPosition(Vector3.zero).setEaseType(GoEaseType.QuintIn)));
            card2Anim.setOnBeginHandler(a => Card2.gameObject.SetActive(true));
            flow.insert(0.15f, card2Anim);
        }
        return flow;
    }

    ////// Pop out animation

    public override AbstractGoTween PopOutAnimation()
    {
        var flow = new GoTweenFlow();
        flow.autoRemoveOnComplete = true;

        Go.killAllTweensWithTarget(Card.transform);

        var animation = new GoTweenChain();
        animation.autoRemoveOnComplete = true;

        // Return target worked out the same way as the pop-in start, so Card lands back exactly
        // over the source card.
        var pos = new Vector3(sourceCard.transform.position.x, sourceCard.transform.position.y, Card.transform.parent.position.z);
        var scl = sourceCard.transform.lossyScale / Card.transform.parent.localScale.x;

        // Only after Card is back in place does the source card reappear and Card hide, which
        // avoids a frame showing both or neither.
        animation.setOnCompleteHandler(a =>
        {
            sourceCard.gameObject.SetActive(true);
            Card.gameObject.SetActive(false);
        });

        // Card swells to 1.25 in 0.1s, then shrinks and moves to the source in 0.15s with a
        // BackOut ease.
        animation.append(new GoTween(Card.transform, 0.1f, new GoTweenConfig().scale(1.25f).setEaseType(GoEaseType.QuintIn)));
        animation.append(new GoTween(Card.transform, 0.15f, new GoTweenConfig().scale(scl).position(pos).setEaseType(GoEaseType.BackOut)));

        // At the start of the pop-out, the UI, partner and preview are hidden. The partner is
        // re-added only if no fusion consumed it, because FuseCards nulls fusionCardPairData.
        animation.setOnBeginHandler(a =>
        {
            UIContainer.SetActive(false);
            Card2.gameObject.SetActive(false);
            UpgradeResultCard.gameObject.SetActive(false);

            if (fusionCardPairData != null)
            {
                Messenger<ServiceCardData>.Broadcast("ADD_CARD_TO_INVENTORY", new ServiceCardData(fusionCardPairData));
            }
        });

        flow.insert(0, animation);

        return flow;
    }


    /// <summary>
    /// Recomputes everything shown from cardData and the local totals. Init calls it, and
    /// UpgradeCard and FuseCards call it after the card's level changes.
    /// </summary>
    void RefreshUpgradeDisplay()
    {
        int nextLevel = cardData.Level + 1;
        int nextFusionLevel = Managers.Card.GetNextFusionLevel(cardData.Stats.Rarity, cardData.Level, cardData.Stats.MaxLevel);

        // With maxUpgrade, level 3 and a next fusion level of 10, nextLevel is max(9, 4) = 9. If
        // GetNextFusionLevel returns 0, nextLevel is the card's max level. Mathf.Max always keeps
        // it at least one level above the current one.
        if (maxUpgrade)
        {
            if (nextFusionLevel == 0)
            {
                nextLevel = cardData.Stats.MaxLevel;
            }
            else
            {
                nextLevel = Mathf.Max(nextFusionLevel - 1, cardData.Level + 1);
            }
        }

        bool mythicCard = cardData.Stats.Rarity == 5;

        // Mythic cards (rarity 5) always upgrade one level at a time and pay both soft currency
        // and fragments; fragments come from the item count for the card id. Other cards pay
        // salvage points up to nextLevel and have their fragments zeroed.
        if (mythicCard)
        {
            cardData.Fragments = Managers.Items.GetNumItem(cardData.CardID);
            upgradeCost = Managers.Card.GetCardUpgradeSoftCurrencyCost(cardData.Stats.Rarity, cardData.Level, cardData.Level + 1);
            numFragmentsToUpgrade = Managers.Card.GetCardUpgradeCost(cardData.Stats.Rarity, cardData.Level, cardData.Level + 1);
        }
        else
        {
            cardData.Fragments = 0;
            instantUpgradeCost = Managers.Card.GetInstantCardUpgradeCost(cardData.Stats.Rarity, cardData.Level, nextLevel);
            upgradeCost = Managers.Card.GetCardUpgradeCost(cardData.Stats.Rarity, cardData.Level, nextLevel);
            numFragmentsToUpgrade = 0;
        }


        if (mythicCard)
        {
            SalvagePointsCounter.gameObject.SetActive(false);
            SoftCurrencyCounter.gameObject.SetActive(false);

            FragmentsProgress.gameObject.SetActive(true);

            // The bar's maximum is the fragment count needed, so it fills as owned fragments
            // approach that count.
            FragmentsProgress.MaxValue = numFragmentsToUpgrade;
            FragmentsProgress.Value = cardData.Fragments;

            FragmentIcon.initialize(cardData.BaseCard);
            FragmentIcon.gameObject.SetActive(true);
        }
        else
        {
            SalvagePointsCounter.gameObject.SetActive(true);

            SoftCurrencyCounter.gameObject.SetActive(true);

            FragmentsProgress.gameObject.SetActive(false);

            FragmentIcon.gameObject.SetActive(false);
        }

        // Both Card and Card2 show the current card. In fusion the partner is a card of the same
        // kind.
        Card.initialize(cardData, CardView.CardStatus.offScreen, 0);
        Card2.initialize(cardData, CardView.CardStatus.offScreen, 0);

        // The checks run in order: coins, fragments, salvage. The first that fails sets the
        // message. For example, a mythic card with enough coins but 3 of 5 fragments gets the
        // fragments message.
        _hasEnoughToUpgrade = false;
        if (mythicCard && totalSoftCurrency < upgradeCost)
        {
            _notEnoughToUpgradeMessage = LocalizationUtil.LocalizeMessage("Not enough coins to upgrade this card.", "Not Enough Coins To Upgrade Message");
        }
        else if (mythicCard && cardData.Fragments < numFragmentsToUpgrade)
        {
            _notEnoughToUpgradeMessage = LocalizationUtil.LocalizeMessage("Not enough fragments to upgrade this card.", "Not Enough Fragments To Upgrade Message");
        }
        else if (!mythicCard && totalSalvagePoints < upgradeCost)
        {
            _notEnoughToUpgradeMessage = LocalizationUtil.LocalizeMessage("Not enough Giggitywatts. Recycle some cards to get more.", "Not Enough Salvage Message");
        }
        else
        {
            _hasEnoughToUpgrade = true;
        }

        // The instant upgrade is checked against soft currency alone.
        _hasEnoughToInstantUpgrade = false;
        if (totalSoftCurrency < instantUpgradeCost)
        {
            _notEnoughToInstantUpgradeMessage = LocalizationUtil.LocalizeMessage("Not enough coins to upgrade this card.", "Not Enough Coins To Upgrade Message");
        }
        else
        {
            _hasEnoughToInstantUpgrade = true;
        }

        // At max level the preview shows the card itself, since no higher level exists.
        var resultCardData = cardData.Level == cardData.Stats.MaxLevel ? cardData : new ServiceCardData(cardData.CardID, nextLevel);

        UpgradeResultCard.initialize(resultCardData, CardView.CardStatus.offScreen, 0);
        // The upgrade and fusion overlays start with the current data, and the fusion result
        // overlay starts with the preview's data.
        CardUpgradeAnimationCard.initialize(cardData, CardView.CardStatus.offScreen, 0);
        MythicUpgradeAnimationCard.initialize(cardData, CardView.CardStatus.offScreen, 0);
        CardFusionAnimationBottomCard.initialize(cardData, CardView.CardStatus.offScreen, 0);
        CardFusionAnimationTopCard.initialize(cardData, CardView.CardStatus.offScreen, 0);
        CardFusionAnimationResultCard.initialize(resultCardData, CardView.CardStatus.offScreen, 0);

        // At max level every action button is hidden and the method returns early, so the fusion
        // and cost setup below does not run.
        if (cardData.Level == cardData.Stats.MaxLevel)
        {
            UpgradeButton.SetActive(false);
            InstantUpgradeButton.SetActive(false);
            FuseButton.SetActive(false);
            MaxLevelMessage.SetActive(true);
            UpgradeTitleText.text = LocalizationUtil.LocalizeUI("MAX", null);
            return;
        }

        UpgradeButton.SetActive(true);
        InstantUpgradeButton.SetActive(true);
        MaxLevelMessage.SetActive(false);

        // A fusion-ready card swaps the upgrade buttons for the fuse button. The button text gets
        // a 0.15 right margin and is centred, and the cost texts and currency icons are cleared.
        if (Managers.Card.IsFusionReady(cardData))
        {
            UpgradeButton.SetActive(false);
            InstantUpgradeButton.SetActive(false);
            FuseButton.SetActive(true);
            UpgradeTitleText.text = LocalizationUtil.LocalizeUI("FUSION", null);

            foreach (var buttonText in UpgradeButtonTexts)
            {
                var margins = buttonText.textContainer.margins;
                buttonText.textContainer.margins = new Vector4(margins.x, margins.y, 0.15f, margins.w);
                buttonText.alignment = TextAlignmentOptions.Center;
                buttonText.text = LocalizationUtil.LocalizeUI("Fuse Cards", null);
            }

            foreach (var costText in UpgradeCostTexts)
            {
                costText.text = string.Empty;
            }

            foreach (var icon in UpgradeButtonIcons)
            {
                icon.gameObject.SetActive(false);
            }

            foreach (var icon in InstantUpgradeButtonIcons)
            {
                icon.gameObject.SetActive(false);
            }
        }
        else
        {
            // The upgrade button appears only when the upgrade is affordable, so the handler's
            // not-enough messages are reached only through other callers.
            UpgradeButton.SetActive(_hasEnoughToUpgrade);

            // Non-mythic cards place the upgrade button at x 1.2 and mythic cards at 0. Only
            // non-mythic cards can show the instant button.
            float buttonX = !mythicCard ? 1.2f : 0f;
            UpgradeButton.transform.localPosition = new Vector3(buttonX, UpgradeButton.transform.localPosition.y, UpgradeButton.transform.localPosition.z);

            // The instant button needs three things: a non-mythic card, the instant_card_upgrade
            // feature unlocked, and enough soft currency.
            InstantUpgradeButton.SetActive(!mythicCard && Managers.Player.IsFeatureUnlocked("instant_card_upgrade") && _hasEnoughToInstantUpgrade);
            FuseButton.SetActive(false);
            UpgradeTitleText.text = LocalizationUtil.LocalizeUI("UPGRADE", null);

            foreach (var buttonText in UpgradeButtonTexts)
            {
                var margins = buttonText.textContainer.margins;
                buttonText.textContainer.margins = new Vector4(margins.x, margins.y, 1.6f, margins.w);
                // With a 1.6 right margin, the label is centred for costs under 1000 and
                // left-aligned for costs of four or more digits.
                buttonText.alignment = upgradeCost < 1000 ? TextAlignmentOptions.Center : TextAlignmentOptions.Left;
                buttonText.text = LocalizationUtil.LocalizeUI("Upgrade", null);
            }

            foreach (var costText in UpgradeCostTexts)
            {
                costText.text = upgradeCost.ToString();
                // Yellow when affordable, red otherwise. Because of the SetActive call above, the
                // button itself is hidden when red.
                costText.color = _hasEnoughToUpgrade ? Color.yellow : Color.red;
            }

            foreach (var costText in InstantUpgradeCostTexts)
            {
                costText.text = instantUpgradeCost.ToString();
                costText.color = _hasEnoughToInstantUpgrade ? Color.yellow : Color.red;
            }

            foreach (var icon in UpgradeButtonIcons)
            {
                icon.gameObject.SetActive(true);

                // The icon is offset by the number of digits in the cost. Under 10 gives -0.3,
                // under 100 gives -0.46, and anything else gives -0.72; for example, a cost of 250
                // puts it at -0.72.
                if (upgradeCost < 10)
                {
                    icon.localPosition = new Vector3(-0.3f, icon.localPosition.y, icon.localPosition.z);
                }
                else if (upgradeCost < 100)
                {
                    icon.localPosition = new Vector3(-0.46f, icon.localPosition.y, icon.localPosition.z);
                }
                else
                {
                    icon.localPosition = new Vector3(-0.72f, icon.localPosition.y, icon.localPosition.z);
                }

                // Child objects are found by name. Mythic upgrades show the soft-currency icon and
                // others the salvage icon.
                icon.Find("SalvagePointsIcon").gameObject.SetActive(!mythicCard);
                icon.Find("SoftCurrencyIcon").gameObject.SetActive(mythicCard);
            }

            foreach (var icon in InstantUpgradeButtonIcons)
            {
                icon.gameObject.SetActive(true);

                if (instantUpgradeCost < 10)
                {
                    icon.localPosition = new Vector3(-0.3f, icon.localPosition.y, icon.localPosition.z);
                }
                else if (instantUpgradeCost < 100)
                {
                    icon.localPosition = new Vector3(-0.46f, icon.localPosition.y, icon.localPosition.z);
                }
                else
                {
                    icon.localPosition = new Vector3(-0.72f, icon.localPosition.y, icon.localPosition.z);
                }

                // Instant upgrades are always paid in soft currency, so only that icon is turned
                // on here.
                icon.Find("SoftCurrencyIcon").gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Clears the view's highlights, then collects level, attack, health and skill fields that
    /// differ and highlights them, also pulsing each one when pulse is set.
    /// </summary>
    void highlightChangedStats(CardView card, ServiceCardData oldCardData, ServiceCardData newCardData, bool pulse = false)
    {
        card.unhighlightAllCardFields();

        var changedFields = new List<CardView.CardField>();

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

        // Skills are matched by SkillID and compared by display string at each card's level. A
        // skill missing from the old card compares against the noSkill placeholder and so always
        // counts as changed.
        for (int i = 0; i < newCardData.Stats.Skills.Count; i++)
        {
            string newSkill = Managers.Card.getSkillDisplay(newCardData.CardID, newCardData.Stats.Skills[i].SkillID, newCardData.Stats.Level, true);
            string oldSkill = "noSkill";

            for (int j = 0; j < oldCardData.Stats.Skills.Count; j++)
            {
                if (oldCardData.Stats.Skills[j].SkillID == newCardData.Stats.Skills[i].SkillID)
                {
                    oldSkill = Managers.Card.getSkillDisplay(oldCardData.CardID, oldCardData.Stats.Skills[j].SkillID, oldCardData.Stats.Level, true);
                }
            }

            if (newSkill != oldSkill)
            {
                // Only the first three skill positions map to a field. A fourth or later changed
                // skill is not highlighted.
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
                }
            }
        }

        foreach (var field in changedFields)
        {
            card.highlightCardField(field);

            if (pulse)
            {
                card.pulseCardField(field, 0f, null);
            }
        }
    }

    /// <summary>
    /// Uses the same per-skill comparison as highlightChangedStats but returns true at the first
    /// difference. It ignores level, attack and health.
    /// </summary>
    bool skillsChanged(ServiceCardData oldCardData, ServiceCardData newCardData)
    {
        for (int i = 0; i < newCardData.Stats.Skills.Count; i++)
        {
            string newSkill = Managers.Card.getSkillDisplay(newCardData.CardID, newCardData.Stats.Skills[i].SkillID, newCardData.Stats.Level, true);
            string oldSkill = "noSkill";

            for (int j = 0; j < oldCardData.Stats.Skills.Count; j++)
            {
                if (oldCardData.Stats.Skills[j].SkillID == newCardData.Stats.Skills[i].SkillID)
                {
                    oldSkill = Managers.Card.getSkillDisplay(oldCardData.CardID, oldCardData.Stats.Skills[j].SkillID, oldCardData.Stats.Level, true);
                }
            }

            if (newSkill != oldSkill)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// True when either attack or health differs. UpgradeCard uses this with skillsChanged to
    /// choose which Spine animation plays.
    /// </summary>
    bool attackHealthChanged(ServiceCardData oldCardData, ServiceCardData newCardData)
    {
        return oldCardData.Stats.Attack != newCardData.Stats.Attack
            || oldCardData.Stats.Health != newCardData.Stats.Health;
    }

    /// <summary>
    /// Button handler for the regular upgrade.
    /// </summary>
    public void OnNormalUpgradeCard()
    {
        OnUpgradeCard(false);
    }

    /// <summary>
    /// Button handler for the instant upgrade. Both handlers share OnUpgradeCard, and a
    /// fusion-ready card fuses whichever one is pressed.
    /// </summary>
    public void OnInstantUpgradeCard()
    {
        OnUpgradeCard(true);
    }

    void OnUpgradeCard(bool instantUpgrade)
    {
        if (Managers.Card.IsFusionReady(cardData))
        {
            // Without a partner, a message shows the required level. That level is DisplayLevel
            // followed by one asterisk per FusionLevel; for example, 10 with FusionLevel 2 gives
            // "10**", which replaces {0}.
            if (fusionCardPairData == null)
            {
                string levelText = cardData.Stats.DisplayLevel.ToString() + new string('*', cardData.Stats.FusionLevel);
                string message = LocalizationUtil.getLocalizedString("Messages/Need Card Fusion Message", string.Empty);
                message = message.Replace("{0}", levelText);
                Managers.Popup.Message(message, null, null, 4f, 0f, 600f, 208f, false);
                return;
            }

            // A confirmation popup is needed when the current deck is at or below the minimum size
            // and both cards are in deck 0. Autofill is offered only if some card is outside deck
            // 0. Either callback marks the scroller for update, starts the fusion and closes the
            // confirmation.
            if (Managers.Deck.getNumDeckCards(Managers.Deck.CurrentDeckID) <= Managers.Deck.MinDeckCards
                && Managers.Deck.IsCardInDeck(cardData.UnitIndex, 0)
                && Managers.Deck.IsCardInDeck(fusionCardPairData.UnitIndex, 0))
            {
                bool canAutofill = Managers.Deck.getNumCardsNotInDeck(0) > 0;
                FusionConfirmPopup popup = Managers.Popup.Load<FusionConfirmPopup>(null).Init(canAutofill);

                if (canAutofill)
                {
                    popup.SetOnAutofill(() =>
                    {
                        needCardScrollerUpdate = true;
                        Managers.Popup.StartCoroutine(FuseCards(true));
                        popup.Hide();
                    });
                }
                else
                {
                    popup.SetOnFuse(() =>
                    {
                        needCardScrollerUpdate = true;
                        Managers.Popup.StartCoroutine(FuseCards(true));
                        popup.Hide();
                    });
                }

                popup.Show();
            }
            else
            {
                // Otherwise the fusion starts straight away. FuseCards is always called here with
                // waitForServerResponse true.
                Managers.Popup.StartCoroutine(FuseCards(true));
            }
        }
        else
        {
            // When the chosen path cannot be afforded, a message is shown and no coroutine starts.
            if (instantUpgrade)
            {
                if (!_hasEnoughToInstantUpgrade)
                {
                    Managers.Popup.Message(_notEnoughToInstantUpgradeMessage, null, null, 4f, 0f, 600f, 208f, false);
                    return;
                }
            }
            else if (!_hasEnoughToUpgrade)
            {
                Managers.Popup.Message(_notEnoughToUpgradeMessage, null, null, 4f, 0f, 600f, 208f, false);
                return;
            }

            // Only mythic upgrades wait for the server before animating. Other upgrades animate
            // first and send the request afterwards.
            Managers.Popup.StartCoroutine(UpgradeCard(instantUpgrade, cardData.Stats.Rarity == 5));
        }
    }

    IEnumerator UpgradeCard(bool instantUpgrade, bool waitForServerResponse = false)
    {
        // Input is off for the whole upgrade. The last line restores it based on the tutorial
        // state.
        IsTouchEnabled = false;
        changesMade = true;
        isMythic = cardData.Stats.Rarity == 5;

        if (Managers.Tutorial.IsActive)
        {
            Managers.Tutorial.EventTriggered("upgradeStarted", null);
        }

        // A snapshot of the level before the change, so the old and new stats can be compared
        // after cardData advances.
        var oldCardData = new ServiceCardData(cardData.CardID, cardData.Level);

        // Same nextLevel rule as RefreshUpgradeDisplay. It is the level sent to the server and
        // used for the cost.
        int nextFusionLevel = Managers.Card.GetNextFusionLevel(cardData.Stats.Rarity, cardData.Level, cardData.Stats.MaxLevel);
        int nextLevel = cardData.Level + 1;

        if (maxUpgrade)
        {
            if (nextFusionLevel == 0)
            {
                nextLevel = cardData.Stats.MaxLevel;
            }
            else
            {
                nextLevel = Mathf.Max(nextFusionLevel - 1, cardData.Level + 1);
            }
        }

        // The cost is read before incrementCardDataLevel, because it depends on the level the card
        // is leaving.
        int previousUpgradeCost;
        if (instantUpgrade)
        {
            previousUpgradeCost = Managers.Card.GetInstantCardUpgradeCost(cardData.Stats.Rarity, cardData.Level, nextLevel);
        }
        else
        {
            previousUpgradeCost = Managers.Card.GetCardUpgradeCost(cardData.Stats.Rarity, cardData.Level, nextLevel);
        }

        // From here on, cardData holds the upgraded level, while oldCardData holds the previous
        // one.
        incrementCardDataLevel();

        // Stats one level beyond the new level, used to highlight what the next upgrade would
        // change.
        var nextLevelCardData = cardData.Level == cardData.Stats.MaxLevel ? cardData : new ServiceCardData(cardData.CardID, cardData.Level + 1);

        // Mythic path: a loading popup stays up while the server coroutine runs. On success the
        // achievement records cardData's level, which was already advanced.
        if (waitForServerResponse)
        {
            LoadingPopup loading = Managers.Popup.Loading(LocalizationUtil.getLocalizedString("UI Text/Processing", "Processing..."), null, null, true);

            if (instantUpgrade)
            {
                yield return Managers.Popup.StartCoroutine(Managers.Deck.InstantUpgradeCardAndWaitForResponse(cardData.UnitIndex, nextLevel, response =>
                {
                    if (response.Response.Result)
                    {
                        Managers.Achievement.recordCardUpgrade(cardData.Level);
                    }
                }));
            }
            else
            {
                yield return Managers.Popup.StartCoroutine(Managers.Deck.UpgradeCardAndWaitForResponse(cardData.UnitIndex, nextLevel, response =>
                {
                    if (response.Response.Result)
                    {
                        Managers.Achievement.recordCardUpgrade(cardData.Level);
                    }
                }));
            }

            loading.Hide();
        }

        Managers.Audio.PlaySound(isMythic ? "UpgradeRecycle/sfx_throwdown_mythic_upgrade" : "UpgradeRecycle/cardbabies_upgrade");

        // Card hides while the Spine overlay plays the upgrade on its own card.
        Card.gameObject.SetActive(false);

        SkeletonAnimation upgradeAnimation = isMythic ? MythicUpgradeAnimation : CardUpgradeAnimation;
        CardViewFull upgradeAnimationCard = isMythic ? MythicUpgradeAnimationCard : CardUpgradeAnimationCard;

        upgradeAnimation.gameObject.SetActive(true);

        bool newSkills = skillsChanged(oldCardData, cardData);
        bool newAttackHealth = attackHealthChanged(oldCardData, cardData);

        // When both skills and attack or health change, one full animation plays on track 0.
        // Otherwise the top-left animation plays on track 0, with a bottom-left or bottom-right
        // corner animation added on track 1.
        if (newSkills && newAttackHealth)
        {
            StartCoroutine(ScreenUtil.Play(upgradeAnimation, "Card Upgrade Full", 0));
        }
        else
        {
            StartCoroutine(ScreenUtil.Play(upgradeAnimation, "Card Upgrade Top Left Corner", 0));

            if (newSkills)
            {
                StartCoroutine(ScreenUtil.Play(upgradeAnimation, "Card Upgrade Bottom Left Corner", 1));
            }

            if (newAttackHealth)
            {
                StartCoroutine(ScreenUtil.Play(upgradeAnimation, "Card Upgrade Bottom Right Corner", 1));
            }
        }

        // The preview card bounces through 0.75, 1.5 and 0.9 scale before settling at 1, over
        // 0.55s.
        var upgradedCardAnim = new GoTweenChain();
        upgradedCardAnim.autoRemoveOnComplete = true;
        upgradedCardAnim.append(new GoTween(UpgradeResultCard.transform, 0.1f, new GoTweenConfig().scale(0.75f).localPosition(Vector3.zero).setEaseType(GoEaseType.QuintOut)));
        upgradedCardAnim.append(new GoTween(UpgradeResultCard.transform, 0.2f, new GoTweenConfig().scale(1.5f).localPosition(Vector3.zero).setEaseType(GoEaseType.QuintIn)));
        upgradedCardAnim.append(new GoTween(UpgradeResultCard.transform, 0.15f, new GoTweenConfig().scale(0.9f).localPosition(Vector3.zero).setEaseType(GoEaseType.QuintOut)));
        upgradedCardAnim.append(new GoTween(UpgradeResultCard.transform, 0.1f, new GoTweenConfig().scale(1).localPosition(Vector3.zero).setEaseType(GoEaseType.QuintIn)));
        upgradedCardAnim.play();

        // Mythic: the GetCardUpgradeCost value is taken from the fragments, upgradeCost from the
        // local coin total, and the fragment bar animates to the new value.
        if (cardData.Stats.Rarity == 5)
        {
            cardData.Fragments -= previousUpgradeCost;
            totalSoftCurrency -= upgradeCost;
            StartCoroutine(FragmentsProgress.ValueTo(cardData.Fragments, 1f, 0.1f, null));
        }
        else if (instantUpgrade)
        {
            // Instant: the broadcast also reaches this popup's own deductSoftCurrency listener,
            // which lowers the local total and updates the coin text.
            Messenger<int>.Broadcast("DEDUCT_SOFT_CURRENCY_FOR_CARD_UPGRADE", previousUpgradeCost);
        }
        else
        {
            // Normal: the local total is lowered here, so this popup's own listener is removed
            // around the broadcast to avoid subtracting twice. Other listeners still receive it,
            // and the counter then animates to the new total.
            totalSalvagePoints -= previousUpgradeCost;

            Messenger<int>.RemoveListener("DEDUCT_SALVAGE_POINTS_FOR_CARD_UPGRADE", deductSalvagePoints);
            Messenger<int>.Broadcast("DEDUCT_SALVAGE_POINTS_FOR_CARD_UPGRADE", previousUpgradeCost);
            Messenger<int>.AddListener("DEDUCT_SALVAGE_POINTS_FOR_CARD_UPGRADE", deductSalvagePoints);

            SalvagePointsCounter.AnimateCount(totalSalvagePoints, 0.1f, 1f);
        }

        // After 0.3s the display is rebuilt from the advanced cardData and the reduced totals.
        yield return new WaitForSeconds(0.3f);

        RefreshUpgradeDisplay();

        // The overlay highlights what this upgrade changed, and the preview highlights what the
        // next upgrade would change, both with a pulse.
        highlightChangedStats(upgradeAnimationCard, oldCardData, cardData, true);
        highlightChangedStats(UpgradeResultCard, cardData, nextLevelCardData, true);

        // Mythic upgrades that change skills hold for 2.3s, others for 1.3s, before Card returns
        // and the overlay hides.
        yield return new WaitForSeconds(isMythic && newSkills ? 2.3f : 1.3f);

        Card.gameObject.SetActive(true);
        upgradeAnimation.gameObject.SetActive(false);
        upgradeAnimationCard.unhighlightAllCardFields();

        // The new level may make the card fusion-ready, so the partner is looked up again. If one
        // is found, it is taken from the inventory and animated in as Card2, the preview bounces
        // again, and there is a further 0.65s wait.
        fusionCardPairData = Managers.Deck.GetFusionCardPair(cardData);

        if (fusionCardPairData != null)
        {
            RefreshUpgradeDisplay();

            Messenger<ServiceCardData>.Broadcast("REMOVE_CARD_FROM_INVENTORY", new ServiceCardData(fusionCardPairData));

            Go.killAllTweensWithTarget(Card2.transform);

            var card2Anim = new GoTweenChain();
            card2Anim.autoRemoveOnComplete = true;

            Card2.transform.localScale = Vector3.one * 0.5f;

            card2Anim.append(new GoTween(Card2.transform, 0.15f, new GoTweenConfig().scale(1.1f).localPosition(Vector3.zero).setEaseType(GoEaseType.QuintOut)));
            card2Anim.append(new GoTween(Card2.transform, 0.1f, new GoTweenConfig().scale(1).localPosition(Vector3.zero).setEaseType(GoEaseType.QuintIn)));
            card2Anim.setOnBeginHandler(a => Card2.gameObject.SetActive(true));
            card2Anim.play();

            var upgradedCardAnim2 = new GoTweenChain();
            upgradedCardAnim2.autoRemoveOnComplete = true;
            upgradedCardAnim2.appendDelay(0.1f);
            upgradedCardAnim2.append(new GoTween(UpgradeResultCard.transform, 0.1f, new GoTweenConfig().scale(0.75f).localPosition(Vector3.zero).setEaseType(GoEaseType.QuintOut)));
            upgradedCardAnim2.append(new GoTween(UpgradeResultCard.transform, 0.2f, new GoTweenConfig().scale(1.5f).localPosition(Vector3.zero).setEaseType(GoEaseType.QuintIn)));
            upgradedCardAnim2.append(new GoTween(UpgradeResultCard.transform, 0.15f, new GoTweenConfig().scale(0.9f).localPosition(Vector3.zero).setEaseType(GoEaseType.QuintOut)));
            upgradedCardAnim2.append(new GoTween(UpgradeResultCard.transform, 0.1f, new GoTweenConfig().scale(1).localPosition(Vector3.zero).setEaseType(GoEaseType.QuintIn)));
            upgradedCardAnim2.play();

            yield return new WaitForSeconds(0.65f);
        }

        // Non-mythic path: the request is sent only now, after the animation. Its callback records
        // the achievement on success and fires the tutorial event if the card became fusion-ready.
        // Both checks use cardData as it is when the callback runs.
        if (!waitForServerResponse)
        {
            Action<UpgradeCardResponse> onUpgraded = response =>
            {
                if (response.Response.Result)
                {
                    Managers.Achievement.recordCardUpgrade(cardData.Level);
                }

                if (Managers.Card.IsFusionReady(cardData))
                {
                    Managers.Tutorial.EventTriggered("cardReachedMaxLevel", null);
                }
            };

            if (instantUpgrade)
            {
                Managers.Deck.InstantUpgradeCard(cardData.UnitIndex, nextLevel, onUpgraded);
            }
            else
            {
                Managers.Deck.UpgradeCard(cardData.UnitIndex, nextLevel, onUpgraded);
            }
        }
        else if (Managers.Card.IsFusionReady(cardData))
        {
            Managers.Tutorial.EventTriggered("cardReachedMaxLevel", null);
        }

        // Non-mythic upgrades hold input off for one more second after sending the request.
        if (!waitForServerResponse)
        {
            yield return new WaitForSeconds(1f);
        }

        IsTouchEnabled = Managers.Tutorial.IsTutorialComplete(UPGRADE_TUTORIAL_2_ID);
    }

    /// <summary>
    /// Runs the fusion. The fused card id comes from the preview card, and both unit indices are
    /// captured before cardData is replaced.
    /// </summary>
    IEnumerator FuseCards(bool waitForServerResponse = false)
    {
        IsTouchEnabled = false;
        changesMade = true;

        int fusionCardID = UpgradeResultCard.CardData.CardID;
        UnitIndex card1UnitIndex = cardData.UnitIndex;
        UnitIndex card2UnitIndex = fusionCardPairData.UnitIndex;

        // Snapshot taken before the level advances, the same as in UpgradeCard.
        var oldCardData = new ServiceCardData(cardData.CardID, cardData.Level);

        incrementCardDataLevel();

        var nextLevelCardData = cardData.Level == cardData.Stats.MaxLevel ? cardData : new ServiceCardData(cardData.CardID, cardData.Level + 1);

        // Filled in by onFused on success. A value of 0 means no fused card is known, and the deck
        // handling at the end is skipped.
        int fusionResultUnitIndex = 0;

        Action<FuseCardResponse> onFused = response =>
        {
            if (response.Response.Result)
            {
                // The fusion achievement uses the fusion level of cardData as it is when the
                // callback runs.
                int fusionLevel = Managers.Card.GetFusionLevel(cardData.Stats.Rarity, cardData.Level);
                Managers.Achievement.recordFusion(fusionLevel);
                fusionResultUnitIndex = response.FusedUnitIndex;
            }
        };

        if (waitForServerResponse)
        {
            LoadingPopup loading = Managers.Popup.Loading(LocalizationUtil.getLocalizedString("UI Text/Processing", "Processing..."), null, null, true);

            // Instead of yielding on the server coroutine, a flag set by the callback is polled
            // once per frame, and the loading popup stays up until then.
            bool finished = false;

            Managers.Popup.StartCoroutine(Managers.Deck.FuseCardAndWaitForResponse(fusionCardID, card1UnitIndex, card2UnitIndex, response =>
            {
                onFused(response);
                finished = true;
            }));

            while (!finished)
            {
                yield return null;
            }

            loading.Hide();
        }

        // A fixed timeline follows: the fusion Spine clip starts, the top and bottom overlays hide
        // after 0.64s, the result overlay appears 1.415s later, the display refreshes 0.75s after
        // that, and the normal views return 0.4s later.
        Managers.Audio.PlaySound("UpgradeRecycle/sfx_throwdown_fusion");

        UIContainer.SetActive(false);
        UpgradeResultCard.gameObject.SetActive(false);
        Card.gameObject.SetActive(false);
        Card2.gameObject.SetActive(false);
        CardFusionAnimation.gameObject.SetActive(true);
        CardFusionAnimationResultCard.gameObject.SetActive(false);

        StartCoroutine(ScreenUtil.Play(CardFusionAnimation, "Card Fusion Animation Final", 0));

        yield return new WaitForSeconds(0.64f);

        CardFusionAnimationTopCard.gameObject.SetActive(false);
        CardFusionAnimationBottomCard.gameObject.SetActive(false);
        UpgradeResultCard.gameObject.SetActive(false);
        UpgradeResultCard.unhighlightAllCardFields();

        yield return new WaitForSeconds(1.415f);

        CardFusionAnimationResultCard.gameObject.SetActive(true);
        // The result overlay highlights the differences between the fused level and the level
        // after it.
        highlightChangedStats(CardFusionAnimationResultCard, cardData, nextLevelCardData, true);

        yield return new WaitForSeconds(0.75f);

        RefreshUpgradeDisplay();

        UpgradeResultCard.gameObject.SetActive(true);
        highlightChangedStats(UpgradeResultCard, cardData, nextLevelCardData, true);

        // The result overlay is reset to the current data and unhighlighted, ready for a later
        // fusion.
        CardFusionAnimationResultCard.initialize(cardData, CardView.CardStatus.offScreen, 0);
        CardFusionAnimationResultCard.unhighlightAllCardFields();

        yield return new WaitForSeconds(0.4f);

        Card.gameObject.SetActive(true);
        Card2.gameObject.SetActive(false);
        CardFusionAnimation.gameObject.SetActive(false);
        // The top and bottom overlays are turned back on while their parent animation object is
        // hidden, so the next fusion starts with them visible.
        CardFusionAnimationTopCard.gameObject.SetActive(true);
        CardFusionAnimationBottomCard.gameObject.SetActive(true);
        UIContainer.SetActive(true);
        UpgradeResultCard.gameObject.SetActive(true);

        // With waitForServerResponse false, the request is sent only at this point.
        // fusionResultUnitIndex is then read after a 1s wait.
        if (!waitForServerResponse)
        {
            Managers.Deck.FuseCard(fusionCardID, card1UnitIndex, card2UnitIndex, onFused);
        }

        yield return new WaitForSeconds(1f);

        if (fusionResultUnitIndex != 0)
        {
            InventoryCard fusedCard = Managers.Deck.GetCard(UnitIndex.FromRaw(fusionResultUnitIndex));

            // If either source card was in deck 0 and the fused card is not, the fused card is
            // added to the current deck, and the scroller is marked for update.
            if (Managers.Deck.IsCardInDeck(cardData.UnitIndex, 0) || Managers.Deck.IsCardInDeck(fusionCardPairData.UnitIndex, 0))
            {
                if (!Managers.Deck.IsCardInDeck(fusedCard.UnitIndex, 0))
                {
                    fusedCard = Managers.Deck.AddCardToDeck(Managers.Deck.CurrentDeckID, fusedCard);
                    needCardScrollerUpdate = true;
                }
            }

            // cardData still carries the original card's unit index, because
            // incrementCardDataLevel keeps it. If the fused card sits in another deck, the popup
            // closes with PopSettle and the close sound.
            int oldDeckId = Managers.Deck.GetDeckIdForUnit(cardData.UnitIndex);
            int newDeckId = Managers.Deck.GetDeckIdForUnit(fusedCard.UnitIndex);

            if (oldDeckId != newDeckId)
            {
                PopAnimation = Popup.TPopAnimation.PopSettle;
                HideSound = "UI/cardbabies_popup_close";
                needCardScrollerUpdate = true;
            }

            // From here on the popup works with the fused inventory card.
            cardData = new ServiceCardData(fusedCard);
        }

        // The partner was consumed, so PopOutAnimation must not add it back to the inventory.
        fusionCardPairData = null;

        IsTouchEnabled = Managers.Tutorial.IsTutorialComplete(UPGRADE_TUTORIAL_2_ID);
    }

    /// <summary>
    /// Replaces cardData with a new object at the next level and copies over the UID, unit index
    /// and fragments from the old object. The level is clamped to between 1 and MaxLevel.
    /// </summary>
    void incrementCardDataLevel()
    {
        int nextFusionLevel = Managers.Card.GetNextFusionLevel(cardData.Stats.Rarity, cardData.Level, cardData.Stats.MaxLevel);
        int nextLevel = cardData.Level + 1;

        // With maxUpgrade, level 9 and a next fusion level of 10, nextLevel starts at 9, equals
        // the level, and is bumped to 10. At max level with no fusion level, it stays at MaxLevel.
        if (maxUpgrade)
        {
            nextLevel = nextFusionLevel == 0 ? cardData.Stats.MaxLevel : nextFusionLevel - 1;
        }

        if (nextLevel == cardData.Level)
        {
            nextLevel = Mathf.Min(cardData.Stats.MaxLevel, nextLevel + 1);
        }

        int cardUID = cardData.CardUID;
        UnitIndex unitIndex = cardData.UnitIndex;
        int fragments = cardData.Fragments;

        cardData = new ServiceCardData(cardData.CardID, Mathf.Max(1, Mathf.Min(nextLevel, cardData.Stats.MaxLevel)));
        cardData.CardUID = cardUID;
        cardData.UnitIndex = unitIndex;
        cardData.Fragments = fragments;
    }

    /// <summary>
    /// Keeps the local total and counter in step when salvage points are added by message.
    /// </summary>
    void addSalvagePoints(int salvagePoints)
    {
        totalSalvagePoints += salvagePoints;
        SalvagePointsCounter.count = totalSalvagePoints;
    }

    /// <summary>
    /// Listener for the salvage deduction message. UpgradeCard detaches it around its own
    /// broadcast.
    /// </summary>
    void deductSalvagePoints(int salvagePoints)
    {
        totalSalvagePoints -= salvagePoints;
        SalvagePointsCounter.count = totalSalvagePoints;
    }

    /// <summary>
    /// Sets the coin text directly, without animating.
    /// </summary>
    void deductSoftCurrency(int softCurrency)
    {
        totalSoftCurrency -= softCurrency;
        SoftCurrencyCounter.QuantityText.text = totalSoftCurrency.ToString();
    }


    /// <summary>
    /// Tutorial id checked wherever input is re-enabled.
    /// </summary>
    private const int UPGRADE_TUTORIAL_2_ID = 501;
}
