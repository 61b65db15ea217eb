/*
 * Plays the reveal of a newly discovered combo card. The two source cards flip from back to front,
 * then the combo card glows with a rarity-specific effect, and the popup closes itself. Card views
 * are created from prefab proxies on the first Init and reused after that. The index selects the
 * left or right Spine animation and the horizontal offset from which the popup slides to center.
 * OnAfterShow disables touch and runs ShowCombo, which restores touch after the reveal and hides
 * the popup 3 s later.
 */
using UnityEngine;
using Spine.Unity;
using System.Collections;

public class ResearchCompletePopup : Popup
{
	#region Properties
	/// <summary>
	/// Set only in Init, and only while still null, so each view is loaded once.
	/// </summary>
	public CardViewFull ComboCard { get; private set; }
	public CardViewFull Card1 { get; private set; }
	public CardViewFull Card2 { get; private set; }
	#endregion
	
	#region Public Variables
	public SkeletonAnimation Skeleton;
	public PrefabProxy ComboCardProxy;
	public PrefabProxy Card1Proxy;
	public PrefabProxy Card2Proxy;
	public Transform RarityEffect;
	public GameObject[] RarityPrefabs;
	#endregion
	
	#region Private Variables
	/// <summary>
	/// Values 1 and 3 pick the left reveal animation; any other value picks the right one.
	/// </summary>
	private int _index;
	/// <summary>
	/// Index 1 gives 1.05, index 2 gives zero and index 3 gives -1.4. Any other value keeps the
	/// previous offset, which is zero on first use.
	/// </summary>
	private Vector3 _offset;
	#endregion
	
	#region Init
	public ResearchCompletePopup Init(ServiceComboCardData combo, int index)
	{
		base.Init();
		
		if (ComboCard == null)
			ComboCard = ComboCardProxy.LoadPrefab().GetComponent<CardViewFull>();
		if (Card1 == null)
			Card1 = Card1Proxy.LoadPrefab().GetComponent<CardViewFull>();
		if (Card2 == null)
			Card2 = Card2Proxy.LoadPrefab().GetComponent<CardViewFull>();
		
		PopAnimation = TPopAnimation.None;
		
		ShowSound = "Research/cardbabies_discover_rarity_combo";
		HideSound = string.Empty;
		
		_index = index;
		
		Skeleton.gameObject.SetActive(false);
	
		Card1.initialize(new ServiceCardData(combo.ComboCard1ID, 1), CardView.CardStatus.offScreen); 
		Card1.gameObject.SetActive(false);
		
		Card2.initialize(new ServiceCardData(combo.ComboCard2ID, 1), CardView.CardStatus.offScreen);
		Card2.gameObject.SetActive(false);
		
		ComboCard.initialize(combo, CardView.CardStatus.offScreen);
		RarityEffect.gameObject.SetActive(false);
		
		// The array is indexed directly by rarity, so it needs an entry for each rarity value; a
		// null entry means no effect. The copy is parented under RarityEffect, which stays hidden
		// until the reveal.
		GameObject rarityPrefab = RarityPrefabs[ComboCard.CardData.Stats.Rarity];
		if (rarityPrefab != null)
		{
			rarityPrefab = (GameObject)Instantiate(rarityPrefab);
			rarityPrefab.transform.SetParent(RarityEffect, false);
		}
		
		string animationName = _index == 1 || _index == 3 ?
			"Special Combo Reveal FX for New Combo Left" : "Special Combo Reveal FX for New Combo Right";
		
		// Clearing track 0 first makes the one-shot reveal start from its beginning.
		Skeleton.state.ClearTrack(0);
		Skeleton.state.SetAnimation(0, animationName, false);
		
		switch (_index)
		{
		case 1:
			_offset = new Vector3(1.05f, 0, 0);
			break;
		case 2:
			_offset = Vector3.zero;
			break;
		case 3:
			_offset = new Vector3(-1.4f, 0, 0);
			break;
		}		
		
		return this;
	}
	#endregion
	
	#region Popup Overrides
	public override void OnAfterShow ()
	{
		base.OnAfterShow ();
		IsTouchEnabled = false;
		
		StartCoroutine(ShowCombo());
	}
	#endregion
	
	#region Animation Methods
	private IEnumerator ShowCombo()
	{		
		// Starts at the index offset and slides to center over 0.2 s.
		transform.localPosition = _offset;
		Go.addTween(new GoTween(transform, 0.2f, new GoTweenConfig().localPosition(Vector3.zero).setEaseType(GoEaseType.QuadInOut)));
		
		Skeleton.gameObject.SetActive(true);
		yield return null;
		
		Card1.gameObject.SetActive(true);
		Card2.gameObject.SetActive(true);
		
		// Show the card backs
		Card1.showCardBack();
		Card2.showCardBack();
		
		// We backface the card
		Card1.CardBack.transform.localScale = new Vector3(
			Card1.CardBack.transform.localScale.x,
			Card1.CardBack.transform.localScale.y,
			-Card1.CardBack.transform.localScale.z);
		
		Card2.CardBack.transform.localScale = new Vector3(
			Card2.CardBack.transform.localScale.x,
			Card2.CardBack.transform.localScale.y,
			-Card2.CardBack.transform.localScale.z);
		
		// Wait a while
		yield return new WaitForSeconds(0.5f);
		
		// Show the front
		Card1.showCardFront();
		Card2.showCardFront();
		
		yield return new WaitForSeconds(0.5f);
		
		ComboCard.showRarityGlow();
		RarityEffect.gameObject.SetActive(true);
		
		// Rarity above 4 waits 2 s, otherwise 1 s. Counting the two 0.5 s waits and the final 3 s,
		// the popup hides about 5 or 6 s after the cards appear.
		yield return new WaitForSeconds(ComboCard.cardRarity > 4 ? 2f : 1f);
		PopAnimation = Popup.TPopAnimation.PopSettle;
		IsTouchEnabled = true;
		
		yield return new WaitForSeconds(3f);
		
		Hide();
	}
	#endregion
}
