using System.Collections;
using TMPro;
using UnityEngine;
using LanviMex.Data;

public class MythicFragmentReward : MonoBehaviour
{
	public PrefabProxy CardProxy;	// A Card prefab
	public CardFragment Fragment;	// The card fragment
	public tk2dUIProgressBar Progress;	// A progress bar for fragments
	public TextMeshPro Text;	// Description of event

	public CardViewFull Card { get; private set; }	// The card view

    ServiceCardData cardData;
    int numFragments;

	/// Inits the view with the given fragments
	public void Init(Card card, int quantity)
	{
		Initialize(card, quantity);

		// Start with progress bar at the last value
		Progress.Value = numFragments - quantity;
	}

	/// Inits the view with all the given fragments; without animating it
	public void InitWithoutAnimation(Card card, int quantity)
	{
		Initialize(card, quantity);

		// Start with progress bar at the current value
        Progress.Value = numFragments;
	}
   
	/// <summary>
	/// The bar's maximum is the cost to craft from level 0 to 1 when the card isn't owned,
	/// otherwise the cost from the current level to the next.
	/// </summary>
	void Initialize(Card card, int quantity)
	{
		// Initialize card
		if(Card == null)
		{
			Card = CardProxy.LoadPrefab().GetComponent<CardViewFull>();
		}
		if(Text != null)
		{
			Text.text = "+" + quantity;
		}

		InventoryCard invCard = Managers.Deck.GetMythicCardById(card.ID);
		if(invCard == null)
		{
            cardData = new ServiceCardData(card.ID, 1);
            cardData.IsUncrafted = true;
            Progress.MaxValue = Managers.Card.GetCardUpgradeCost(cardData.Stats.Rarity, 0, 1);
		}
		else
		{
			cardData = new ServiceCardData(invCard);
            cardData.IsUncrafted = false;
            Progress.MaxValue = Managers.Card.GetCardUpgradeCost(cardData.Stats.Rarity, cardData.Level, cardData.Level+1);
		}
		Card.initialize(cardData, CardView.CardStatus.offScreen, 0);
        
		Fragment.initialize(card);
		// Init assumes this count already includes the granted quantity.
		numFragments = Managers.Items.GetNumItem(cardData.CardID);
	}

	public IEnumerator AnimateRoutine() {
		yield return StartCoroutine(Progress.ValueTo(this.numFragments, 1f));

		// The pulse plays only when the bar reaches MaxValue; the 0.4 s wait covers both 0.2 s
		// tweens.
		if( Progress.Value >= Progress.MaxValue) {
			// Pulse the progress bar if we finish the card
			GoTweenChain pulse = new GoTweenChain();
			pulse.append(new GoTween(Progress.transform, 0.2f, new GoTweenConfig().scale(1.65f).setEaseType(GoEaseType.QuadOut)));
			pulse.append(new GoTween(Progress.transform, 0.2f, new GoTweenConfig().scale(1.5f).setEaseType(GoEaseType.QuadInOut)));
			pulse.play();
			yield return new WaitForSeconds(0.4f);
		}
	}
}
