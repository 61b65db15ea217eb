/*
 * Shows a title and message before revealing a list of cards, then hands the cards to a reward
 * popup. Init stores the card IDs and the optional store item and registers a before-hide hook, so
 * hiding this popup opens a RewardPopup. When that reward popup hides, the callback set with
 * setOnAfterRewards receives this popup.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using LanviMex;
using LanviMex.Utils;

public class RevealCardsPopup : Popup 
{
	// Properties
	public TMPro.TextMeshPro TitleText;
	public TMPro.TextMeshPro MessageText;
	public Transform Contents;
	
	// Show rewards
	private ServiceStoreItemData _storeItem;
	private List<int> _cardIDs;
	private Action<RevealCardsPopup> _onAfterRewards;

	public RevealCardsPopup Init(string title, string message, List<int> cardIDs, ServiceStoreItemData item = null) {
		base.Init();
		
		this.HideSound = string.Empty;
		
		this.TitleText.text = title;
		this.MessageText.text = message;
		
		_storeItem = item;
		_cardIDs = cardIDs;
		
		// Hiding is what triggers the reward reveal.
		this.setOnBeforeHide(x => ShowRewards());
		
		return this;
	}
	
	public override AbstractGoTween PopOutAnimation(){
		GoTweenChain popOut = new GoTweenChain();
		// Grows Contents to 1.1 over 0.075s, then shrinks it to 0.5 over 0.1s.
		GoTween grow = new GoTween(Contents, 0.075f, new GoTweenConfig()
            .scale(new Vector3(1.1f, 1.1f, 1.1f))
            .setEaseType(GoEaseType.QuadOut));
		GoTween shrink = new GoTween(Contents, 0.1f, new GoTweenConfig()
            .scale(new Vector3(0.5f, 0.5f, 0.5f))
            .setEaseType(GoEaseType.QuadIn));
		popOut.append(grow).append(shrink);
		return popOut;
	}
	
	public override void OnShow() {
		base.OnShow();
		// The stock settle animation is used for showing. OnAfterShow switches to Custom, so
		// hiding uses PopOutAnimation.
		PopAnimation = Popup.TPopAnimation.PopSettle;
	}
	
	public override void OnAfterShow() {
		base.OnAfterShow();
		PopAnimation = Popup.TPopAnimation.Custom;
	}
	
	private void ShowRewards() {
		RewardPopup popup = Managers.Popup.Load<RewardPopup>();
		popup.Init(_cardIDs, _storeItem, false, null, string.Empty, true, true);
		popup.setOnHide(x => {
			if (_onAfterRewards != null) {
				_onAfterRewards(this);
			}
		});
		popup.ShowNext();
	}
	
	public void setOnAfterRewards(Action<RevealCardsPopup> action) {
		_onAfterRewards = action;
	}
}
