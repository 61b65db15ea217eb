/*
 * Previews a card next to the same card at its max level. Awake loads one reusable card info popup
 * that hides both cards and the UI while it is open and shows them again when it closes. Init
 * fills Card with the given data, fills MaxCard with a new ServiceCardData at Stats.MaxLevel, and
 * remembers the card view that opened the preview. The pop-in flies Card from that view's spot to
 * the centre and then slams MaxCard in; the pop-out flies Card back and shows the source view
 * again. Touch handlers are added after the popup shows and removed when it hides.
 */
using UnityEngine;
using LanviMex.Utils;

public class MaxFusionPreviewPopup : Popup
{
    public PrefabProxy CardProxy;
    public PrefabProxy MaxCardProxy;

    public CardViewFull Card { get; private set; }
    public CardViewFull MaxCard { get; private set; }

    public GameObject UIContainer;

    public GameObject CardInfoPopupPrefab;

    /// <summary>
    /// The card view that was tapped to open this preview. It is hidden during the preview, and its
    /// position and scale are where Card flies from and back to, so Init must run before either
    /// animation.
    /// </summary>
    private CardViewFull sourceCard;

    private CardInfoPopup cardInfoPopup;

    void Awake()
    {
        cardInfoPopup = Managers.Popup.Load<CardInfoPopup>(CardInfoPopupPrefab);
        cardInfoPopup.ShowUpgrade = false;
        // Keeping the single loaded info popup alive on hide lets every tap reuse it.
        cardInfoPopup.DontDestroyOnHide = true;
        cardInfoPopup.setOnShow(delegate (Popup a)
        {
            Card.gameObject.SetActive(false);
            MaxCard.gameObject.SetActive(false);
            UIContainer.SetActive(false);
        });
        cardInfoPopup.setOnHide(delegate (Popup a)
        {
            Card.gameObject.SetActive(true);
            MaxCard.gameObject.SetActive(true);
            UIContainer.SetActive(true);
        });
    }

    public MaxFusionPreviewPopup Init(ServiceCardData cardData, CardViewFull SourceCard)
    {
        base.Init();

        if (Card == null)
        {
            Card = CardProxy.LoadPrefab().GetComponent<CardViewFull>();
        }

        if (MaxCard == null)
        {
            MaxCard = MaxCardProxy.LoadPrefab().GetComponent<CardViewFull>();
        }

        Card.initialize(cardData, CardView.CardStatus.offScreen);
        // The max card uses the same CardID as the given card and its Stats.MaxLevel.
        MaxCard.initialize(new ServiceCardData(cardData.CardID, cardData.Stats.MaxLevel), CardView.CardStatus.offScreen);

        sourceCard = SourceCard;

        PopAnimation = TPopAnimation.Custom;

        ShowSound = "UI/cardbabies_swipe";
        HideSound = "UI/cardbabies_swipe";

        // Everything starts hidden and only appears when the pop-in animation reveals it.
        Card.gameObject.SetActive(false);
        MaxCard.gameObject.SetActive(false);
        UIContainer.SetActive(false);

        return this;
    }

    public override void OnAfterShow()
    {
        base.OnAfterShow();

        // Each handler added here is removed in OnHide.
        Card.GetComponent<tk2dUIItem>().OnDownUIItem += OnDown;
        Card.GetComponent<tk2dUIItem>().OnUpUIItem += OnUp;
        Card.GetComponent<tk2dUIItem>().OnClickUIItem += OnTap;

        MaxCard.GetComponent<tk2dUIItem>().OnDownUIItem += OnDown;
        MaxCard.GetComponent<tk2dUIItem>().OnUpUIItem += OnUp;
        MaxCard.GetComponent<tk2dUIItem>().OnClickUIItem += OnTap;
    }

    public override void OnHide()
    {
        base.OnHide();

        Card.GetComponent<tk2dUIItem>().OnDownUIItem -= OnDown;
        Card.GetComponent<tk2dUIItem>().OnUpUIItem -= OnUp;
        Card.GetComponent<tk2dUIItem>().OnClickUIItem -= OnTap;

        MaxCard.GetComponent<tk2dUIItem>().OnDownUIItem -= OnDown;
        MaxCard.GetComponent<tk2dUIItem>().OnUpUIItem -= OnUp;
        MaxCard.GetComponent<tk2dUIItem>().OnClickUIItem -= OnTap;
    }

    public override AbstractGoTween PopInAnimation()
    {
        transform.localScale = Vector3.one;

        GoTweenFlow seq = new GoTweenFlow();
        seq.autoRemoveOnComplete = true;

        Go.killAllTweensWithTarget(Card.transform);

        sourceCard.gameObject.SetActive(false);
        // Card is placed at the source's world x and y but keeps its parent's z. Its scale is the
        // source's lossyScale divided by the parent's localScale.x, so it matches the source's
        // on-screen size; for example, 0.5 divided by 2 gives 0.25.
        Card.transform.position = new Vector3(sourceCard.transform.position.x, sourceCard.transform.position.y, Card.transform.parent.position.z);
        Card.transform.localScale = sourceCard.transform.lossyScale / Card.transform.parent.localScale.x;
        Card.gameObject.SetActive(true);

        GoTweenChain cardToMaxChain = new GoTweenChain();
        cardToMaxChain.autoRemoveOnComplete = true;

        // Card undershoots to 0.9 and settles at 1 at the centre. The UI appears only after this
        // 0.25s chain ends.
        cardToMaxChain.append(new GoTween(Card.transform, 0.15f, new GoTweenConfig().scale(0.9f).localPosition(Vector3.zero).setEaseType(GoEaseType.BackOut)));
        cardToMaxChain.append(new GoTween(Card.transform, 0.1f, new GoTweenConfig().scale(1f).localPosition(Vector3.zero).setEaseType(GoEaseType.BackIn)));

        cardToMaxChain.setOnCompleteHandler(delegate (AbstractGoTween a)
        {
            UIContainer.SetActive(true);
        });

        seq.insert(0f, cardToMaxChain);

        Go.killAllTweensWithTarget(MaxCard.transform);

        GoTweenChain maxSlamChain = new GoTweenChain();
        maxSlamChain.autoRemoveOnComplete = true;

        // MaxCard starts at half size. Its chain is inserted at 0.15s and grows it to 1.5, then
        // drops it to 0.9 and settles it at 1. The begin handler keeps it hidden until that chain
        // starts.
        MaxCard.transform.localScale = Vector3.one * 0.5f;

        maxSlamChain.append(new GoTween(MaxCard.transform, 0.2f, new GoTweenConfig().scale(1.5f).localPosition(Vector3.zero).setEaseType(GoEaseType.BackInOut)));
        maxSlamChain.append(new GoTween(MaxCard.transform, 0.15f, new GoTweenConfig().scale(0.9f).localPosition(Vector3.zero).setEaseType(GoEaseType.BackOut)));
        maxSlamChain.append(new GoTween(MaxCard.transform, 0.1f, new GoTweenConfig().scale(1f).localPosition(Vector3.zero).setEaseType(GoEaseType.BackIn)));

        maxSlamChain.setOnBeginHandler(delegate (AbstractGoTween a)
        {
            MaxCard.gameObject.SetActive(true);
        });

        seq.insert(0.15f, maxSlamChain);

        return seq;
    }

    public override AbstractGoTween PopOutAnimation()
    {
        GoTweenFlow seq = new GoTweenFlow();
        seq.autoRemoveOnComplete = true;

        Go.killAllTweensWithTarget(Card.transform);

        GoTweenChain maxToCardChain = new GoTweenChain();
        maxToCardChain.autoRemoveOnComplete = true;

        // The return target is read from the source view at pop-out time, so Card lands wherever
        // the source is now.
        Vector3 tmpPos = new Vector3(sourceCard.transform.position.x, sourceCard.transform.position.y, Card.transform.parent.position.z);
        Vector3 scale = sourceCard.transform.lossyScale / Card.transform.parent.localScale.x;

        maxToCardChain.setOnCompleteHandler(delegate (AbstractGoTween a)
        {
            sourceCard.gameObject.SetActive(true);
            Card.gameObject.SetActive(false);
        });

        // The begin handler hides the UI and MaxCard. Card swells to 1.25, then shrinks and moves
        // onto the source, and the complete handler shows the source and hides Card.
        maxToCardChain.append(new GoTween(Card.transform, 0.1f, new GoTweenConfig().scale(1.25f).setEaseType(GoEaseType.BackIn)));

        maxToCardChain.append(new GoTween(Card.transform, 0.15f, new GoTweenConfig().scale(scale).position(tmpPos).setEaseType(GoEaseType.BackInOut)));

        maxToCardChain.setOnBeginHandler(delegate (AbstractGoTween a)
        {
            UIContainer.SetActive(false);
            MaxCard.gameObject.SetActive(false);
        });

        seq.insert(0f, maxToCardChain);

        return seq;
    }

    /// <summary>
    /// Pressing either card shows its traits, and releasing hides them again.
    /// </summary>
    public void OnDown(tk2dUIItem item)
    {
        item.GetComponent<CardViewFull>().ShowTraits();
    }

    public void OnUp(tk2dUIItem item)
    {
        item.GetComponent<CardViewFull>().HideTraits();
    }

    /// <summary>
    /// Opens the shared info popup for the tapped card; its show handler hides this preview until
    /// the info popup closes.
    /// </summary>
    public void OnTap(tk2dUIItem item)
    {
        CardViewFull card = item.GetComponent<CardViewFull>();
        cardInfoPopup.Init(card.CardData, card).Show();
    }
}
