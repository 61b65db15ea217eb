/*
 * Shows a row of cards, one per rarity, growing out of a source card view. Init fills pooled views
 * so that slot Rarity-1 holds a fresh copy of the source card and the other slots hold the given
 * cards. The MythicRarityTutorialEnabled flag shifts the cards one slot to the right and moves the
 * row. PopInAnimation hides the source card and grows its copy from the source's place, while the
 * other cards drop in from above; the rarity labels animate once the tween ends. PopOutAnimation
 * reverses this and re-enables the source card when the copy has flown back.
 */
using System.Collections.Generic;
using static DorvaDex.AbstractManagers;
using UnityEngine;
using LanviMex.Data;

public class CardRarityInfoPopup : Popup {
    
    public PrefabProxy[] CardProxies;
    public CardViewFull[] Cards {get; private set;}
    public Animator[] RarityTexts;
    public GameObject RarityScroller;
    
    private CardViewFull _sourceCard;
    
    public CardRarityInfoPopup Init( List<Card> cards, CardViewFull SourceCard ){
        base.Init();
        if (Cards == null)
		{
			// The views are created from the proxies only once and then reused by later Init
			// calls.
			Cards = new CardViewFull[CardProxies.Length];
			for( int i = 0; i < CardProxies.Length; i++ ){
				Cards[i] = CardProxies[i].LoadPrefab().GetComponent<CardViewFull>();
				// Each label is parented under its card so that it moves with the card's tweens.
				// This assumes RarityTexts has at least as many entries as CardProxies.
				RarityTexts[i].transform.SetParent(Cards[i].transform);
			}
		}
		
		_sourceCard = SourceCard;
		
		// In tutorial mode, cards[i] goes into Cards[i + 1], leaving slot 0 empty.
		int offset = 0;
		if (Managers.Player.ConfigData.MythicRarityTutorialEnabled)
		{
		    offset = 1;
		}
		
		for( int i = 0; i < Cards.Length; i++ ){
		    if( i < cards.Count ){
		        // The entry whose slot matches the source card's rarity is replaced with a fresh
		        // copy of the source card. For example, rarity 3 with offset 1 gives i = 1, which
		        // fills Cards[2], the slot PopInAnimation reads as Cards[Rarity - 1].
		        if( i != _sourceCard.CardData.Stats.Rarity-1-offset ){
				    Cards[i+offset].initialize(cards[i],quantity:1,showCardCount:false,showButtons:false);
				} else {
				    Cards[i+offset].initialize(Managers.Card.GetCardByID(SourceCard.CardData.CardID),quantity:1,showCardCount:false,showButtons:false);
				}
			}
				
			// Every view is hidden here, and the pop-in tween turns on only the ones it animates.
			Cards[i].gameObject.SetActive(false);
		}

		if (Managers.Player.ConfigData.MythicRarityTutorialEnabled)
		{
		    RarityScroller.transform.localPosition = new Vector3(-2.4f,0,0);
		}
		
		PopAnimation = TPopAnimation.Custom;
		ShowSound = "UI/cardbabies_swipe";
		HideSound = "UI/cardbabies_swipe";


    // The labels stay hidden until the pop-in tween's completion handler shows them.
    foreach (var anim in RarityTexts)
    {
        anim.gameObject.SetActive(false);
    }
		
		return this;
    }
    
    public override AbstractGoTween PopInAnimation(){
        GoTweenFlow tween = new GoTweenFlow();
		tween.autoRemoveOnComplete = true;

        // The copy in slot Rarity-1 takes the source card's place on screen while the popup is
        // open.
        _sourceCard.gameObject.SetActive(false);

        CardViewFull replacementCard = Cards[_sourceCard.CardData.Stats.Rarity - 1];

		replacementCard.transform.position = new Vector3(_sourceCard.transform.position.x, _sourceCard.transform.position.y, replacementCard.transform.parent.position.z);
		// Dividing by the parent's scale makes the copy appear the same size on screen as the
		// source card before it grows.
		replacementCard.transform.localScale = _sourceCard.transform.lossyScale / replacementCard.transform.parent.localScale.x;
		replacementCard.gameObject.SetActive(true);
		replacementCard.showRarityGlow();

		GoTweenChain chain2 = new GoTweenChain();
		chain2.autoRemoveOnComplete = true;

		var chaintween5 = new GoTween( replacementCard.transform, 0.15f,
			new GoTweenConfig().scale( 1.1f ).localPosition( Vector3.zero).setEaseType( GoEaseType.BackOut ), null);
		chain2.append( chaintween5 );

		var chaintween6 = new GoTween( replacementCard.transform, 0.1f,
			new GoTweenConfig().scale( 1f ).localPosition( Vector3.zero ).setEaseType( GoEaseType.QuadIn ), null);
		chain2.append( chaintween6 );

        // The copy starts growing at 0.25 s, overshooting to 1.1 in 0.15 s and settling to 1 in
        // 0.1 s, all at local zero.
        tween.insert(0.25f,chain2);
		
		for( int i = 0; i < Cards.Length; i++ ){
		    // Slot 0 is skipped in tutorial mode and the last slot otherwise, so the unused slot
		    // never animates in.
		    if (i == 0 && Managers.Player.ConfigData.MythicRarityTutorialEnabled)
		    {
		        continue;
		    }
		    if (i == Cards.Length-1 && Managers.Player.ConfigData.MythicRarityTutorialEnabled == false)
		    {
		        continue;
		    }
		    if( i != _sourceCard.CardData.Stats.Rarity - 1 ){
    			Cards[i].transform.localPosition = new Vector3(0,10,0);
    			Cards[i].gameObject.SetActive(true);
    			Cards[i].showRarityGlow();
    
    			GoTweenChain chain = new GoTweenChain();
    			chain.autoRemoveOnComplete = true;
    
    			var chaintween3 = new GoTween( Cards[i].transform, 0.2f,
    				new GoTweenConfig().localPosition( new Vector3(0,-0.5f,0) ).setEaseType( GoEaseType.BackOut ), null );
    			chain.append( chaintween3 );
    
    			var chaintween4 = new GoTween( Cards[i].transform, 0.1f,
    				new GoTweenConfig().localPosition( Vector3.zero ).setEaseType( GoEaseType.QuadIn ), null );
    			chain.append( chaintween4 );
    			
    			// The other cards start at 0.5 s: each drops from y = 10, overshoots to -0.5 in
    			// 0.2 s and settles at 0 in 0.1 s.
    			tween.insert(0.5f,chain);
			}
		    
		}

        // The labels start their "tutorial" animation only after every card has landed.
        tween.setOnCompleteHandler(a => 
        {
           foreach (var anim in RarityTexts)
            {
                anim.gameObject.SetActive(true);
                anim.Play("tutorial");
            }
        });

		return tween;
    }

    public override AbstractGoTween PopOutAnimation(){
        GoTweenFlow tween = new GoTweenFlow();
		tween.autoRemoveOnComplete = true;

        // The labels are hidden at once so they don't show while the cards leave.
        foreach (var anim in RarityTexts)
        {
            anim.gameObject.SetActive(false);
        }

        CardViewFull replacementCard = Cards[_sourceCard.CardData.Stats.Rarity - 1];

		GoTweenChain chain2 = new GoTweenChain();
		chain2.autoRemoveOnComplete = true;
		
		// The source card's place and scale are captured once, when the tween is built, using the
		// same parent-scale correction as the pop-in.
		Vector3 sourcePos = new Vector3(_sourceCard.transform.position.x, _sourceCard.transform.position.y,
		    replacementCard.transform.parent.position.z);
		Vector3 sourceScale = _sourceCard.transform.lossyScale / replacementCard.transform.parent.localScale.x;
		// Hands the screen back to the source card (if it still exists) only after the copy has
		// reached it.
		chain2.setOnCompleteHandler(a => {
		    if (_sourceCard != null)
		    {
		        _sourceCard.gameObject.SetActive(true);
		    }
           
            replacementCard.gameObject.SetActive(false);
        });
		var chaintween5 = new GoTween( replacementCard.transform, 0.1f,
			new GoTweenConfig().scale( 0.9f).setEaseType( GoEaseType.QuadIn ), null);
		chain2.append( chaintween5 );

		var chaintween6 = new GoTween( replacementCard.transform, 0.15f,
			new GoTweenConfig().scale( sourceScale).position( sourcePos).setEaseType( GoEaseType.BackIn ), null);
		chain2.append( chaintween6 );

        tween.insert(0.25f,chain2);
		
		for( int i = 0; i < Cards.Length; i++ ){
		    if (i == 0 && Managers.Player.ConfigData.MythicRarityTutorialEnabled)
		    {
		        continue;
		    }
		    if (i == Cards.Length-1 && Managers.Player.ConfigData.MythicRarityTutorialEnabled == false)
		    {
		        continue;
		    }
		    if( i != _sourceCard.CardData.Stats.Rarity - 1 ){
    			GoTweenChain chain = new GoTweenChain();
    			chain.autoRemoveOnComplete = true;
    
    			var chaintween3 = new GoTween( Cards[i].transform, 0.1f,
    				new GoTweenConfig().localPosition( new Vector3(0, -0.5f, 0) ).setEaseType( GoEaseType.BackOut ), null );
    			chain.append( chaintween3 );
    
    			var chaintween4 = new GoTween( Cards[i].transform, 0.2f,
    				new GoTweenConfig().localPosition( new Vector3(0,10,0) ).setEaseType( GoEaseType.QuadIn ), null );
    			chain.append( chaintween4 );
    			
    			// The other cards start at 0, dipping to -0.5 in 0.1 s and rising to y = 10 in 0.2
    			// s, while the copy begins shrinking at 0.25 s.
    			tween.insert(0,chain);
			}
		    
		}
		
		return tween;
    }
}
