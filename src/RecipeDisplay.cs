/*
 * Shows a combo's two ingredient cards, enabling each card that is in the deck inventory and
 * disabling the other. It also shows a needs-research banner when both cards are owned but the
 * combo is not, and a check when the combo is owned. Init creates each card view once from its
 * PrefabProxy and hooks press and release to show and hide that card's traits. Later Init calls
 * reuse those views, and OnDestroy unhooks them.
 */
using UnityEngine;
using LanviMex.Data;
using LanviMex.Utils;

public class RecipeDisplay : MonoBehaviour
{
	private CardViewFull _Card1;
	public CardViewFull Card1 { get { return _Card1; } private set { _Card1 = value; } }
	private CardViewFull _Card2;
	public CardViewFull Card2 { get { return _Card2; } private set { _Card2 = value; } }
	public PrefabProxy CardProxy1;
	public PrefabProxy CardProxy2;
	public GameObject NeedsResearchBanner;
	public GameObject ResearchedCheck;

	private void OnDestroy()
	{
		if (Card1 != null)
		{
			Card1.GetComponent<tk2dUIItem>().OnDownUIItem -= OnDown;
			Card1.GetComponent<tk2dUIItem>().OnReleaseUIItem -= OnUp;
		}
		if (Card2 != null)
		{
			Card2.GetComponent<tk2dUIItem>().OnDownUIItem -= OnDown;
			Card2.GetComponent<tk2dUIItem>().OnReleaseUIItem -= OnUp;
		}
	}

	public void Init(Combo combo)
	{

		// Each card is loaded and subscribed only once, so repeated Init calls add no duplicate
		// handlers.
		if (Card1 == null)
		{
			Card1 = CardProxy1.LoadPrefab().GetComponent<CardViewFull>();
			Card1.GetComponent<tk2dUIItem>().OnDownUIItem += OnDown;
			Card1.GetComponent<tk2dUIItem>().OnReleaseUIItem += OnUp;
		}

		if (Card2 == null)
		{
			Card2 = CardProxy2.LoadPrefab().GetComponent<CardViewFull>();
			Card2.GetComponent<tk2dUIItem>().OnDownUIItem += OnDown;
			Card2.GetComponent<tk2dUIItem>().OnReleaseUIItem += OnUp;
		}

		initRecipeDisplay(combo, Card1, Card2);
	}

	private void initRecipeDisplay(Combo combo, CardViewFull card1, CardViewFull card2)
	{
		card1.initialize(Managers.Card.GetCardByID(combo.comboCard1ID));
		bool card1mastered = Managers.Deck.IsCardInInventory(combo.comboCard1ID);
		bool card2mastered = Managers.Deck.IsCardInInventory(combo.comboCard2ID);
		if (card1mastered)
		{
			card1.enable();
		}
		else
		{
			card1.disable();
		}

		card2.initialize(Managers.Card.GetCardByID(combo.comboCard2ID));

		if (card2mastered)
		{
			card2.enable();
		}
		else
		{
			card2.disable();
		}

		NeedsResearchBanner.SetActive(!Managers.Combo.IsComboInInventory(combo) && card1mastered && card2mastered);
		ResearchedCheck.SetActive(Managers.Combo.IsComboInInventory(combo));
	}

	/// <summary>
	/// item is the card's tk2dUIItem, which sits on the same object as its CardViewFull.
	/// </summary>
	private void OnDown(tk2dUIItem item)
	{
		item.GetComponent<CardViewFull>().ShowTraits();
	}

	private void OnUp(tk2dUIItem item)
	{
		item.GetComponent<CardViewFull>().HideTraits();
	}
}
