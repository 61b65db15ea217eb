/*
 * Shows the progress of researching one combo, chosen by an index: its two cards, a countdown, a
 * finish-now cost and a horizontal strip of research boost items. Init loads the two card views
 * once, hides the character and chalkboard, and calls Refresh, which rebuilds the item strip from
 * the item manager. Update then fetches the remaining time lazily and counts it down locally each
 * frame. The custom pop animations slide the character and chalkboard in and out and hide them
 * between shows. Finish-now taps go to a callback set through setOnFinishNow, while boost taps use
 * an item and then call Refresh again.
 */
using UnityEngine;
using System;
using LanviMex;
using LanviMex.Utils;

public class ResearchProgressPopup : Popup
{
	public PrefabProxy Card1Proxy;
	public PrefabProxy Card2Proxy;
	
	public GameObject Timer;
	public GameObject CompleteText;
	public TMPro.TextMeshPro TimerText;
	public GameObject FinishNowButton;
	public TMPro.TextMeshPro[] CostTexts;
	public Transform[] CostIcons;
	
	// Item scroller stuff
	public Transform Character;
	public Transform Chalkboard;
	public tk2dUIScrollableArea ItemsScroller;
	public tk2dUILayoutContainerSizer ItemsContainer;
	public GameObject ItemPrefab;
	
	// Finish now event
	private Action<int> _onFinishNow;
	/// <summary>
	/// A value of -1 means "not fetched yet", so the next Update asks the combo manager; 0 means
	/// the research is complete.
	/// </summary>
	private float researchTimeRemaining;
	/// <summary>
	/// Recomputed every frame while time remains, and forced to 0 while the tutorial is active.
	/// </summary>
	private int finishNowCost;
	
	// Properties
	public CardViewFull Card1 {
		get; 
		private set;
	}
	
	public CardViewFull Card2 {
		get; 
		private set;
	}
	
	public int Index {
		get;
		private set;
	}
	
	public ResearchProgressPopup Init(int index)
	{
		base.Init();
		
		// Card views are loaded only on the first Init, so a reused popup keeps its existing cards
		// instead of loading another pair.
		if (Card1 == null) {
			Card1 = Card1Proxy.LoadPrefab().GetComponent<CardViewFull>();
		}
		
		if (Card2 == null) {
			Card2 = Card2Proxy.LoadPrefab().GetComponent<CardViewFull>();
		}
		
		PopAnimation = Popup.TPopAnimation.Custom;
		ShowSound = "UI/cardbabies_swipe";
		HideSound = "UI/cardbabies_swipe";
		
		this.Index = index;
		
		// Kept hidden until the begin handler of PopInAnimation offsets them and turns them on.
		Character.gameObject.SetActive(false);
		Chalkboard.gameObject.SetActive(false);
		
		Refresh();
		return this;
	}
	
	private void Refresh()
	{
		// Makes Update fetch a fresh time, for example after a boost has shortened the research.
		researchTimeRemaining = -1f;
		
		LanviMex.Data.Combo combo = Managers.Combo.GetResearchedCombo(Index);
		Card1.initialize(new ServiceCardData(combo.comboCard1ID, 1), CardView.CardStatus.offScreen);
		Card2.initialize(new ServiceCardData(combo.comboCard2ID, 1), CardView.CardStatus.offScreen);

		var boosts = Managers.Items.Items.FindAll(x => x.IsResearchBoost);
		// Emptied first so each Refresh rebuilds the strip from the current item counts.
		ItemsContainer.Clear();
		for (int i = 0; i < boosts.Count; i ++) {
			int count = Managers.Items.GetNumItem(boosts[i].ItemID);
			// The prefab carries at least two ItemView components. Only the first is added to the
			// layout and has its button toggled, while both get the item and the quantity text.
			ItemView[] itemViews = GameObject.Instantiate(ItemPrefab).GetComponents<ItemView>();
			itemViews[0].gameObject.SetActive(true);
			ItemsContainer.AddLayout(itemViews[0].GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
			
			// Setup Items
			itemViews[0].initialize(boosts[i]);
			itemViews[1].initialize(boosts[i]);
			itemViews[0].QuantityText.text = "x" + count;
			itemViews[1].QuantityText.text = "x" + count;
			
			// With a count of zero, the collider and button are switched off and the button is
			// left showing its down state, so it reads as unavailable.
			if (count > 0) {
				itemViews[0].GetComponent<BoxCollider>().enabled = true;
				itemViews[0].GetComponent<tk2dUIUpDownButton>().enabled = true;
			} else {
				// disable button if none left
				itemViews[0].GetComponent<BoxCollider>().enabled = false;
				itemViews[0].GetComponent<tk2dUIUpDownButton>().enabled = false;
				itemViews[0].GetComponent<tk2dUIUpDownButton>().upStateGO.SetActive(false);
				itemViews[0].GetComponent<tk2dUIUpDownButton>().downStateGO.SetActive(true);
			}
		}
		
		// Must run after the loop, because the scroll length is the container's width once every
		// item has been added.
		ItemsScroller.ContentLength = ItemsContainer.GetInnerSize().x;
	}

	public override AbstractGoTween PopInAnimation() {
		GoTweenFlow flow = new GoTweenFlow();
		flow.autoRemoveOnComplete = true;
		
		// Show character
		Go.killAllTweensWithTarget(Character);
		GoTweenChain showCharacter = new GoTweenChain();
		showCharacter.autoRemoveOnComplete = true;
		// The moves are relative: +5 then -1 gives a net +4, which undoes the -4 applied in the
		// begin handler with an overshoot-and-settle. The chalkboard's -12 then +1 likewise undoes
		// its +11.
		showCharacter.append(new GoTween(Character, 0.15f, new GoTweenConfig().localPosition(new Vector3(5f, 0f, 0f), true).setEaseType(GoEaseType.QuadIn)))
			.append(new GoTween(Character, 0.1f, new GoTweenConfig().localPosition(new Vector3(-1f, 0f, 0f), true).setEaseType(GoEaseType.QuadOut)));
		// The chalkboard starts at 0s and the character follows 0.1s later.
		flow.insert(0.1f, showCharacter);
		
		// Show chalkboard
		Go.killAllTweensWithTarget(Chalkboard);
		GoTweenChain showChalkboard = new GoTweenChain();
		showChalkboard.autoRemoveOnComplete = true;
		showChalkboard.append(new GoTween(Chalkboard, 0.25f, new GoTweenConfig().localPosition(new Vector3(-12f, 0f, 0f), true).setEaseType(GoEaseType.QuadIn)))
		    .append(new GoTween(Chalkboard, 0.1f, new GoTweenConfig().localPosition(new Vector3(1f, 0f, 0f), true).setEaseType(GoEaseType.QuadOut)));
		flow.insert(0f, showChalkboard);
		
		// Runs as the flow starts: it pushes both objects off their rest positions before showing
		// them, so the tweens bring them back.
		flow.setOnBeginHandler((a) => {
			Character.localPosition += new Vector3(-4f, 0f, 0f);
			Chalkboard.localPosition += new Vector3(11f, 0f, 0f);
			Character.gameObject.SetActive(true);
			Chalkboard.gameObject.SetActive(true);
		});
		
		return flow;
	}
	
	public override AbstractGoTween PopOutAnimation() {
		GoTweenFlow flow = new GoTweenFlow();
		flow.autoRemoveOnComplete = true;
		
		// Hide character
		Go.killAllTweensWithTarget(Character);
		GoTweenChain showCharacter = new GoTweenChain();
		showCharacter.autoRemoveOnComplete = true;
		// These are the reverse moves: the character goes +1 then -5 (net -4) and the chalkboard
		// -1 then +12 (net +11). The complete handler then shifts them by +4 and -11, restoring
		// their rest positions for the next pop-in.
		showCharacter.append(new GoTween(Character, 0.1f, new GoTweenConfig().localPosition(new Vector3(1f, 0f, 0f), true).setEaseType(GoEaseType.QuadOut)))
			.append(new GoTween(Character, 0.15f, new GoTweenConfig().localPosition(new Vector3(-5f, 0f, 0f), true).setEaseType(GoEaseType.QuadIn)));
		flow.insert(0, showCharacter);
		
		// Hide chalkboard
		Go.killAllTweensWithTarget(Chalkboard);
		GoTweenChain showChalkboard = new GoTweenChain();
		showChalkboard.autoRemoveOnComplete = true;
		showChalkboard.append(new GoTween(Chalkboard, 0.1f, new GoTweenConfig().localPosition(new Vector3(-1f, 0f, 0f), true).setEaseType(GoEaseType.QuadOut)))
			.append(new GoTween(Chalkboard, 0.25f, new GoTweenConfig().localPosition(new Vector3(12f, 0f, 0f), true).setEaseType(GoEaseType.QuadIn)));
		flow.insert(0f, showChalkboard);
		
		flow.setOnCompleteHandler((a) => {
			Character.gameObject.SetActive(false);
			Chalkboard.gameObject.SetActive(false);
			
			Character.localPosition += new Vector3(4f, 0f, 0f);
			Chalkboard.localPosition += new Vector3(-11f, 0f, 0f);
		});
		
		return flow;
	}
	
	private void Update() {
		// Fetched only when the value is negative. A negative answer from the manager is clamped
		// to 0, so the fetch is not repeated.
		if (researchTimeRemaining < 0f) {
			researchTimeRemaining = Managers.Combo.GetResearchTimeLeft(Index);
			if (researchTimeRemaining < 0f) {
				researchTimeRemaining = 0f;
			}
		}
		
		// Indicate that this combo is still researching
		if (researchTimeRemaining > 0f) {
			// Counts down locally with the frame time instead of asking the manager every frame.
			// Max keeps the value at exactly 0, so the equality test below can match.
			researchTimeRemaining = Mathf.Max(0f, researchTimeRemaining - Time.deltaTime);
			Timer.SetActive(true);
			CompleteText.SetActive(false);
			FinishNowButton.SetActive(true);
		}
		
		if (researchTimeRemaining == 0f) {
			Timer.SetActive(false);
			CompleteText.SetActive(true);
			FinishNowButton.SetActive(false);
		} else {
			// The countdown is rounded, so for example 12.6s shows as 13.
			ScreenUtil.ShowCountdown(this.TimerText, Mathf.RoundToInt(researchTimeRemaining), string.Empty);
			finishNowCost = Managers.Tutorial.IsActive ? 0 : Managers.Store.GetFinishNowCost(researchTimeRemaining);
			foreach (TMPro.TextMeshPro costText in CostTexts) {
				costText.text = finishNowCost.ToString();
			}
			foreach (Transform costIcon in CostIcons) {
				// Single-digit costs put the icon at x 1.31 and larger costs at 1.15; for example,
				// a cost of 9 gives 1.31 and a cost of 10 gives 1.15.
				costIcon.localPosition = new Vector3(finishNowCost < 10 ? 1.31f : 1.15f, costIcon.localPosition.y, costIcon.localPosition.z);
			}
		}
	}
	
	public void setOnFinishNow(Action<int> action) {
		_onFinishNow = action;
	}
	
	public void OnFinishNow() {
		if (_onFinishNow != null) {
			// The index tells the handler which research slot to finish.
			_onFinishNow(this.Index);
		}
	}
	
	public override void OnShow ()
	{
		base.OnShow ();
		if (Managers.Tutorial.IsActive) {
			Managers.Tutorial.EventTriggered("researchProgressOpened");
		}
	}
	
	private void OnBoostTap(tk2dUIItem button) {
		// Taps are ignored once the research has no time left.
		if (Managers.Combo.GetResearchTimeLeft(Index) <= 0) {
			return;
		}
		
		// Touch stays off and a loading popup is shown until the callback runs. The callback then
		// re-enables touch and calls Refresh to rebuild the counts and refetch the timer, whatever
		// the response holds.
		IsTouchEnabled = false;
		LoadingPopup loading = Managers.Popup.Loading(LanviMex.Utils.LocalizationUtil.LocalizeUI("Processing..."));
		Managers.Items.UseResearchSpeedUpItem(button.GetComponent<ItemView>().itemID, this.Index, response => {
			loading.Hide();
			IsTouchEnabled = true;
			Refresh();
		});
	}
}
