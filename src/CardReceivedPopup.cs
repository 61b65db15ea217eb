/*
 * Shows one received card that pops in with the whole popup and, on close, flies back to an
 * optional source card view. Init loads the card view once from a proxy, fills it without touch
 * and registers it with the tutorial. PopOutAnimation targets the source card's position and
 * scale, or shrinks the card in place when there is no source card; when it finishes, it
 * re-enables the source card and hides its own card. While a tutorial is active, OnShow turns off
 * touch on the popup.
 */
using static DorvaDex.AbstractManagers;
using UnityEngine;
using LanviMex.Data;

public class CardReceivedPopup : Popup {
    
    public CardViewFull Card {get; private set;}
    public PrefabProxy CardProxy;
    
    private CardViewFull _sourceCard;
    private ServiceCardData _cardData;
    
    public CardReceivedPopup Init( ServiceCardData cardData, CardViewFull SourceCard = null ){
        base.Init();
        // The card view is created only on the first Init, and later calls refill the same view.
        if( Card == null )
			  Card = CardProxy.LoadPrefab().GetComponent<CardViewFull>();
		
		_cardData = cardData;
		_sourceCard = SourceCard;

			Card.initialize(_cardData, CardView.CardStatus.offScreen, 0);
			Card.touchEnabled = false;
	        Card.unhighlightAllCardFields();
	        Managers.Tutorial.SetHighlightable(Card.gameObject);
		
		PopAnimation = TPopAnimation.Custom;
		HideSound = "UI/cardbabies_swipe";
		
		return this;
    }
    
    public override AbstractGoTween PopInAnimation(){
        GoTweenChain tweenIn = new GoTweenChain();
        tweenIn.autoRemoveOnComplete = true;

        // The pop-in scales the whole popup, not just the card: from 0.5 to 1.1 in 0.1 s, then to
        // 1 in 0.075 s.
        transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);

        GoTween tweenAppear = new GoTween( transform, 0.1f,
            new GoTweenConfig()
            .scale(new Vector3(1.1f, 1.1f, 1.1f))
            .setEaseType(GoEaseType.BackOut), null );

        GoTween tweenStop = new GoTween( transform, 0.075f,
            new GoTweenConfig()
            .scale(new Vector3(1, 1, 1))
            .setEaseType(GoEaseType.QuadIn), null );

        tweenIn.append( tweenAppear ).append( tweenStop );

		return tweenIn;
    }

    public override AbstractGoTween PopOutAnimation()
    {
        GoTweenFlow tweenOut = new GoTweenFlow();
        tweenOut.autoRemoveOnComplete = true;

        // Other tweens still running on the card are stopped so they don't fight the exit tween
        // over position and scale.
        Go.killAllTweensWithTarget(Card.transform);

        GoTweenChain chain2 = new GoTweenChain();
        chain2.autoRemoveOnComplete = true;

        // Without a source card, the card shrinks to scale 0.5 where it is instead of moving.
        bool isValidCardSource = _sourceCard != null && _sourceCard.transform != null;
        Vector3 tickPos = isValidCardSource ? new Vector3(_sourceCard.transform.position.x, _sourceCard.transform.position.y, Card.transform.parent.position.z)
                                          : Card.transform.position;
        Vector3 tickScale = isValidCardSource ? _sourceCard.transform.lossyScale : Vector3.one * 0.5f;
        // The source card is re-enabled only after the card has reached its position, which keeps
        // the hand-off from showing two cards.
        chain2.setOnCompleteHandler(a => {
            if (_sourceCard != null)
            {
                _sourceCard.gameObject.SetActive(true);
            }
            Card.gameObject.SetActive(false);
        });
        
        var chaintween5 = new GoTween(Card.transform, 0.1f,
            new GoTweenConfig().scale(1.1f).setEaseType(GoEaseType.QuadIn), null);
        chain2.append(chaintween5);

        var chaintween6 = new GoTween(Card.transform, 0.15f,
            new GoTweenConfig().scale(tickScale).position(tickPos).setEaseType(GoEaseType.BackIn), null);
        chain2.append(chaintween6);

        tweenOut.insert(0.0f,chain2);

        return tweenOut;
    }
    
    public override void OnShow() {
      base.OnShow();
      // Touch on the popup is turned off while a tutorial is active.
      if( Managers.Tutorial.IsActive )
        IsTouchEnabled = false;
    }
}
