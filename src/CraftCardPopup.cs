/*
 * Crafts a card on the server and plays its reveal. Init loads the card view once, rebuilds a
 * child named "RarityEffect", and picks the pop animation. With a source card, the card flies from
 * the source's position and scale and back; otherwise it pops and settles. OnAfterShow sends the
 * craft request under a loading popup. Success sets cardCrafted and runs AnimateCardCrafting,
 * while failure just hides.
 */
using System.Collections;
using LanviMex.Data;
using LanviMex.Utils;
using TMPro;
using UnityEngine;

public class CraftCardPopup : Popup
{
    public TextMeshPro TitleText;
    public PrefabProxy CardProxy;
    public CardFragment FragmentIcon;
    public Animator CraftingAnimation;
    public GameObject ContinueButton;
    public GameObject[] CardRarityPrefabs;

    private CardViewFull _sourceCard;
    private ServiceCardData _cardData;

    public CraftCardPopup()
    {
    }

    /// <summary>
    /// Created lazily from CardProxy and reused across Init calls.
    /// </summary>
    public CardViewFull Card { get; private set; }

    /// <summary>
    /// Reset to false by Init; set true only when the craft response reports success.
    /// </summary>
    public bool cardCrafted { get; private set; }

    public CraftCardPopup Init(ServiceCardData cardData, CardViewFull SourceCard = null)
    {
        base.Init();

        if (Card == null)
        {
            Card = CardProxy.LoadPrefab().GetComponent<CardViewFull>();
        }

        _cardData = cardData;
        _sourceCard = SourceCard;
        cardCrafted = false;


        TitleText.gameObject.SetActive(false);
        ContinueButton.SetActive(false);

        if (SourceCard == null)
        {
            PopAnimation = TPopAnimation.PopSettle;
            Card.gameObject.SetActive(true);
        }
        else
        {
            // With a source card, the popup card starts hidden; PopInAnimation shows it at the
            // source's position.
            PopAnimation = TPopAnimation.Custom;
            ShowSound = "UI/cardbabies_swipe";
            HideSound = "UI/cardbabies_swipe";

            Card.gameObject.SetActive(false);
        }

        Card.initialize(_cardData, CardView.CardStatus.offScreen);
        FragmentIcon.initialize(_cardData.BaseCard);
        // Removes any effect from a previous Init, so the card keeps a single "RarityEffect"
        // child.
        foreach (Transform child in Card.transform)
        {
            if (child.name == "RarityEffect")
            {
                Destroy(child.gameObject);
            }
        }
        // Rarity indexes CardRarityPrefabs; a null entry means that rarity gets no effect.
        if (CardRarityPrefabs[_cardData.Stats.Rarity] != null)
        {
            var obj = Instantiate(CardRarityPrefabs[_cardData.Stats.Rarity]);
            obj.name = "RarityEffect";
            obj.transform.SetParent(Card.transform, false);
            obj.transform.localPosition = new Vector3(0f, 0f, -0.1f);

            // The effect stays inactive until AnimateCardCrafting turns it on.
            obj.SetActive(false);
        }

        return this;
    }

    public override AbstractGoTween PopInAnimation()
    {
        GoTweenFlow tween = new GoTweenFlow();
        tween.autoRemoveOnComplete = true;

        // Stops tweens still running on the card, so a new pop-in does not fight a previous
        // pop-out.
        Go.killAllTweensWithTarget(Card.transform);

        if (_sourceCard != null)
        {
            _sourceCard.gameObject.SetActive(false);

            // Takes world x/y from the source and z from the card's parent, keeping the popup's
            // depth. The source's world scale becomes the card's starting local scale.
            Card.transform.position = new Vector3(
                _sourceCard.transform.position.x,
                _sourceCard.transform.position.y,
                Card.transform.parent.position.z
            );
            Card.transform.localScale = _sourceCard.transform.lossyScale;
        }
        else
        {
            // Without a source, the card grows from half size at the centre to 1.1, then settles
            // at 1 over 0.25s.
            Card.transform.localPosition = Vector3.zero;
            Card.transform.localScale = Vector3.one * 0.5f;
        }

        Card.gameObject.SetActive(true);

        GoTweenChain tweenIn = new GoTweenChain();
        tweenIn.autoRemoveOnComplete = true;

        tweenIn.append(new GoTween(
            Card.transform,
            0.15f,
            new GoTweenConfig()
                .scale(1.1f)
                .localPosition(Vector3.zero)
                .setEaseType(GoEaseType.QuadIn)
        ));

        tweenIn.append(new GoTween(
            Card.transform,
            0.1f,
            new GoTweenConfig()
                .scale(1f)
                .localPosition(Vector3.zero)
                .setEaseType(GoEaseType.QuadOut)
        ));

        tween.insert(0.0f, tweenIn);

        return tween;
    }

    public override AbstractGoTween PopOutAnimation()
    {
        GoTweenFlow tween = new GoTweenFlow();
        tween.autoRemoveOnComplete = true;

        Go.killAllTweensWithTarget(Card.transform);

        GoTweenChain tweenOut = new GoTweenChain();
        tweenOut.autoRemoveOnComplete = true;

        // Without a source, the target is the card's own position at half scale, so the card
        // shrinks in place.
        bool hasSource = _sourceCard != null && _sourceCard.transform != null;
        Vector3 sourcePosition = hasSource
            ? new Vector3(_sourceCard.transform.position.x, _sourceCard.transform.position.y,
                Card.transform.parent.position.z)
            : Card.transform.position;

        Vector3 sourceScale = hasSource ? _sourceCard.transform.lossyScale : Vector3.one * 0.5f;


        // Reverses PopInAnimation's swap once the shrink ends: the source is shown again and the
        // popup card hidden.
        tweenOut.setOnCompleteHandler(
            (a) =>
            {
                if (_sourceCard != null)
                    _sourceCard.gameObject.SetActive(true);
                Card.gameObject.SetActive(false);
            }
        );
        tweenOut.append(new GoTween(
            Card.transform,
            0.1f,
            new GoTweenConfig()
                .scale(1.1f)
                .setEaseType(GoEaseType.QuadOut)
        ));

        tweenOut.append(new GoTween(
            Card.transform,
            0.15f,
            new GoTweenConfig()
                .scale(sourceScale)
                .position(sourcePosition)
                .setEaseType(GoEaseType.QuadInOut)
        ));

        // Hides the glow, the effect, the title and the button before the card starts shrinking.
        tweenOut.setOnBeginHandler(
            (a) =>
            {
                Card.hideRarityGlow();
                var rarity = Card.transform.Find("RarityEffect");
                if (rarity != null)
                    rarity.gameObject.SetActive(false);
                TitleText.gameObject.SetActive(false);
                ContinueButton.SetActive(false);
            }
        );

        tween.insert(0.0f, tweenOut);

        return tween;
    }

    public override void OnAfterShow()
    {
        base.OnAfterShow();

        // The loading popup covers the request and is hidden on both outcomes.
        LoadingPopup loading = Managers.Popup.Loading(LocalizationUtil.LocalizeUI("Processing...", "Processing"));
        Managers.Deck.CraftMythic(_cardData.CardID, delegate(CraftMythicResponse response)
        {
            loading.Hide();
            if (response.Response.Result)
            {
                cardCrafted = true;
                StartCoroutine(AnimateCardCrafting());
            }
            else
            {
                // Crafting failed: the popup closes and cardCrafted stays false.
                Hide();
            }
        });
    }

    /// <summary>
    /// Timeline: touch off, card and fragment set clear, "craft" animation and sound. At 1s the
    /// fragment fades to white over 1s; at 2.2s the card turns white. At 2.35s the glow and effect
    /// appear and a 0.3s colour tween to clear starts. At 2.5s the title and button return with
    /// touch.
    /// </summary>
    private IEnumerator AnimateCardCrafting()
    {
        IsTouchEnabled = false;
        Card.color = Color.clear;
        FragmentIcon.color = Color.clear;
        CraftingAnimation.Play("craft");
        Managers.Audio.PlaySound("UpgradeRecycle/sfx_throwdown_mythic_crafting");

        yield return new WaitForSeconds(1.00f);

        Go.addTween(new GoTween(
            FragmentIcon,
            1f,
            new GoTweenConfig()
                .colorProp("color", Color.white)
        ));

        yield return new WaitForSeconds(1.20f);

        Card.color = Color.white;

        yield return new WaitForSeconds(0.15f);

        Card.isUncrafted = false;
        Card.showRarityGlow();
        var rarity = Card.transform.Find("RarityEffect");
        if (rarity != null)
            rarity.gameObject.SetActive(true);
        Go.addTween(new GoTween(
            Card,
            0.3f,
            new GoTweenConfig()
                .colorProp("color", Color.clear)
        ));


        yield return new WaitForSeconds(0.15f);


        TitleText.gameObject.SetActive(true);
        ContinueButton.SetActive(true);
        IsTouchEnabled = true;
    }
}
