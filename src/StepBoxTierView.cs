/*
 * Fills one tier panel of a step box from store item data, greying the title, cost and panels when
 * the tier has been passed. Init chooses between two layouts: when the tier's first card has a
 * positive ID it fills the half-width scroller and instantiates a card view beside it that opens a
 * card info popup on click; otherwise it fills the full-width scroller. The popup is loaded on
 * first use and reused afterwards.
 */
using UnityEngine;
using LanviMex.Utils;

/// <summary>
/// View class for a step box tier.
/// 
/// Goal is to make this prefab work in 2 contexts:
///		1) Currently Playing - Use full width and display content list
///		2) View Rewards - Use only half width and display a guaranteed card
/// </summary>
public class StepBoxTierView : MonoBehaviour 
{
	[Header("Prefabs")]
	[SerializeField] GameObject GuaranteedCardPrefab;
	[SerializeField] GameObject CardInfoPopupPrefab;

	[Header("References")]
	[SerializeField] TMPro.TextMeshPro TierTitleLabel;
	[SerializeField] tk2dSlicedSprite TitlePanel;
	[SerializeField] tk2dSlicedSprite MainPanel;
	[SerializeField] BundleContentScroller FullContentScroller;
	[SerializeField] BundleContentScroller HalfContentScroller;
	[SerializeField] ShopCostDisplay CostDisplay;

	[Header("Sprites")]
	[SerializeField] Texture2D NormalPanelSprite;
	[SerializeField] Texture2D GreyPanelSprite;

	private CardInfoPopup _InfoPopup;
	
	private ServiceStoreItemData model;
		
	public CardInfoPopup InfoPopup
	{
		get
		{
			// The first access loads the popup and turns off its upgrade option; later accesses
			// return that same instance.
			if(_InfoPopup == null)
			{
				_InfoPopup = Managers.Popup.Load<CardInfoPopup>(CardInfoPopupPrefab );
				_InfoPopup.ShowUpgrade = false;
			}
			return _InfoPopup;
		}
		private set{ _InfoPopup = value; }
	}
	
	public void Init(ServiceStoreItemData storeItem, int tier, bool isTierSurpassed)
	{
		model = storeItem;

		// tier is counted from 1: tier 1 reads StepBoxTiers[0], and 0 or a value above the tier
		// count throws.
		StepBoxTierData tierData = model.StepBoxTiers[tier-1];
		// With an empty tier name the label keeps its existing text and colour.
		if(!string.IsNullOrEmpty(tierData.TierName))
		{
			TierTitleLabel.text = tierData.TierName;
			TierTitleLabel.color = (isTierSurpassed ? Color.grey : Color.white);
		}
		CostDisplay.ShowCost(tierData.HardCurrencyCost.ToString(),true , 0, true);

		CostDisplay.CostText.color = (isTierSurpassed ? Color.grey : Color.white);

		// Both panels are loaded by the referenced textures' names, so the sprite manager must
		// know sprites under those names.
		Managers.Sprite.LoadSprite(TitlePanel, isTierSurpassed ? GreyPanelSprite.name : NormalPanelSprite.name);
		Managers.Sprite.LoadSprite(MainPanel, isTierSurpassed ? GreyPanelSprite.name : NormalPanelSprite.name);

		//if first pull item is a valid card then we are in 'View Rewards' mode
		if( !AssetUtils.IsNullOrEmpty(tierData.Contents.Cards) && tierData.Contents.Cards[0].ID > 0  )
		{
			HalfContentScroller.Init(model);
			HalfContentScroller.RefreshStepBoxContent(tier);

			// SetParent keeps the card's world position while placing it under the scroller's
			// parent, next to the half scroller.
			GameObject card = (GameObject)GameObject.Instantiate( GuaranteedCardPrefab );
			card.SetActive( true );
			card.transform.SetParent( HalfContentScroller.transform.parent );

			CardViewFull cardView = card.GetComponentInChildren<CardViewFull>();
			LanviMex.Data.Card d = Managers.Card.GetCardByID( tierData.Contents.Cards[0].ID );
			cardView.initialize( d, tierData.Contents.Cards[0].Level, false, false );
			// OnCardClick reads CardViewFull from the clicked item, so the handler works only
			// because it is attached to the tk2dUIItem on the CardViewFull's own object.
			cardView.GetComponent<tk2dUIItem>().OnClickUIItem += OnCardClick;

			FullContentScroller.gameObject.SetActive(false);
			HalfContentScroller.gameObject.SetActive(true);
		}
		else
		{
			FullContentScroller.Init(model);
			FullContentScroller.RefreshStepBoxContent(tier);

			FullContentScroller.gameObject.SetActive(true);
			HalfContentScroller.gameObject.SetActive(false);
		}
	}

	void OnCardClick(tk2dUIItem item)
	{
		CardViewFull card = item.GetComponent<CardViewFull>();
		// The popup gets a new ServiceCardData built from the card ID with level 1, not the tier's
		// card level.
		ServiceCardData sData = new ServiceCardData( card.cardID, 1 );
		InfoPopup.Init( sData, card, null, null ).Show();
	}
}
