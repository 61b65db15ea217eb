/*
 * Shows a list of cards, and optionally items, in two-row horizontal scrollers inside a tabbed
 * popup. An Init overload stores the id lists and sizes each scroller's content, creating a fixed
 * pool of twelve views per scroller the first time. OnAfterShow then hides the loading indicator
 * and fills the views. OnScrollCardScroller and OnScrollItemScroller recycle the pooled views:
 * each view is mapped to one list index near the current scroll offset, and views mapped outside
 * the list are hidden. Clicking a card opens a lazily loaded CardInfoPopup, which is kept across
 * clicks and destroyed when this popup hides.
 */
using System.Collections.Generic;
using LanviMex.Data;
using static DorvaDex.AbstractManagers;
using UnityEngine;
using LanviMex.Utils;

public class CardListPopup : Popup {
	[Header("References")]
	[SerializeField] private tk2dUIToggleButtonGroup Tabs;
	[SerializeField] private GameObject Loading;
	[SerializeField] private TMPro.TextMeshPro CardTabLabel;
	[SerializeField] private GameObject CardPanel;
	[SerializeField] private GameObject ItemPanel;
	[SerializeField] private tk2dUIScrollableArea CardScroller;
	[SerializeField] private tk2dUIScrollableArea ItemScroller;
	[SerializeField] private GameObject CardTab;
	[SerializeField] private GameObject ItemTab;
	[Header("Prefabs")]
	[SerializeField] private GameObject NewTagPrefab;
	[SerializeField] private GameObject CardPrefab;
	[SerializeField] private GameObject ItemPrefab;
	[SerializeField] private GameObject CardInfoPopupPrefab;

	/// <summary>
	/// cardViews and newTags are filled together, so newTags[i] is always the badge that sits over
	/// cardViews[i].
	/// </summary>
	private List<int> cardIds;
	private List<CardViewFull> cardViews;
	private List<GameObject> newTags;
	
	private List<int> itemIds;
	private List<StepBoxItemView> itemViews;

	/// <summary>
	/// Loads the info popup from its prefab on first use and keeps it after it hides, so later
	/// clicks reuse the same instance.
	/// </summary>
	public CardInfoPopup InfoPopup {
		get{
			if( _InfoPopup == null ) {
  		  _InfoPopup = Managers.Popup.Load<CardInfoPopup>(CardInfoPopupPrefab);
  		  _InfoPopup.ShowUpgrade = false;
  		  _InfoPopup.DontDestroyOnHide = true;
			}
			return _InfoPopup;
		}
		private set => _InfoPopup = value;
	}
	private CardInfoPopup _InfoPopup;


	/// <summary>
	/// Single-tab setup: only the card panel and card tab are active, and itemIds stays unset
	/// unless an earlier call filled it.
	/// </summary>
	public CardListPopup Init(List<int> cards){
		base.Init();
		Loading.SetActive(true);
		CardPanel.gameObject.SetActive(true);
		ItemPanel.gameObject.SetActive(false);
		CardTab.gameObject.SetActive(true);
		ItemTab.gameObject.SetActive(false);
		CardScroller.gameObject.SetActive(false);
		CardTabLabel.text = LanviMex.Utils.LocalizationUtil.LocalizeUI("Chance Pool");
		LoadCardScroller(cards);
		
		return this;
	}
	
	/// <summary>
	/// Two-tab setup: both tabs are shown, and showCardsTabFirst picks which panel is visible at
	/// start.
	/// </summary>
	public CardListPopup Init(List<int> cards, List<int> items, bool showCardsTabFirst){
		base.Init();
		Loading.SetActive(true);
		CardPanel.gameObject.SetActive(showCardsTabFirst);
		ItemPanel.gameObject.SetActive(!showCardsTabFirst);
		CardTab.gameObject.SetActive(true);
		ItemTab.gameObject.SetActive(true);
		CardScroller.gameObject.SetActive(false);
		ItemScroller.gameObject.SetActive(false);
		CardTabLabel.text = LanviMex.Utils.LocalizationUtil.LocalizeUI("Cards");
		
		// Index 0 is the cards tab and 1 is the items tab, the same mapping OnTabChange uses.
		Tabs.SelectedIndex = showCardsTabFirst ? 0 : 1;
		LoadCardScroller(cards);
		LoadItemScroller(items);
		
		return this;
	}
	
	/// <summary>
	/// Stores the ids and sizes the scroll content. The view pool is built only on the first call,
	/// so calling Init again reuses the existing views.
	/// </summary>
	private void LoadCardScroller(List<int> cardIDs){
	    cardIds = cardIDs;
        if( cardViews == null ){
            cardViews = new List<CardViewFull>();
            newTags = new List<GameObject>();
            
            // Twelve views fill six columns of two rows, and the scroll handler cycles this window
            // through the whole list.
            for( int i = 0; i < 12; i++ ){
                CardViewFull card = Instantiate(CardPrefab).GetComponent<CardViewFull>();
                card.gameObject.SetLayer(base.gameObject.layer);
                card.transform.SetParent(CardScroller.contentContainer.transform, false);
				        card.transform.localScale = 0.5f * Vector3.one;
				        card.GetComponent<tk2dUIItem>().OnClickUIItem += OnCardClick;
			         cardViews.Add(card);

                GameObject newtag = Instantiate(NewTagPrefab);
                newtag.SetLayer(base.gameObject.layer);
                newtag.transform.SetParent(CardScroller.contentContainer.transform, false);
                newTags.Add(newtag);
            }
        }
		
		// Each column is 2.1 wide and holds two cards, plus 0.3 of padding; for example, 5 cards
		// give ceil(2.5) = 3 columns, so 3 * 2.1 + 0.3 = 6.6.
		CardScroller.ContentLength = (Mathf.CeilToInt(cardIds.Count / 2.0f) * 2.1f) + 0.3f;
	}
	
	private void LoadItemScroller(List<int> items){
	    itemIds = items;
		if( itemViews == null ){
			itemViews = new List<StepBoxItemView>();
			
			for( int i = 0; i < 12; i++ ){
				StepBoxItemView item = Instantiate(ItemPrefab).GetComponent<StepBoxItemView>();
				item.gameObject.SetLayer(base.gameObject.layer);
				item.transform.SetParent(ItemScroller.contentContainer.transform, false);
				item.transform.localScale = 0.5f * Vector3.one;
			    itemViews.Add(item);
			}
		}
		
		ItemScroller.ContentLength = (Mathf.CeilToInt(itemIds.Count / 2.0f) * 2.1f) + 0.3f;
	}

  /// <summary>
  /// Views are filled only now, after the show animation, and the loading indicator is hidden at
  /// the same moment. The item pass is skipped when no items were given.
  /// </summary>
  public override void OnAfterShow() {
		  base.OnAfterShow();
		  Loading.SetActive(false);
		  CardScroller.gameObject.SetActive(true);
		  ItemScroller.gameObject.SetActive(true);
		  OnScrollCardScroller();
		  if (itemIds != null && itemIds.Count > 0)
		  {
			  OnScrollItemScroller();
		  }
	}
  
  /// <summary>
  /// Unity's overloaded null check treats the destroyed popup as null, so the InfoPopup getter
  /// loads a new one the next time it is used.
  /// </summary>
  public override void OnHide() {
		if (_InfoPopup != null)
		{
			Destroy(_InfoPopup.gameObject);
		}
		base.OnHide();
	}
	
	/// <summary>
	/// Reads the clicked view's cardID and shows it in the shared info popup, passing the view
	/// along.
	/// </summary>
	private void OnCardClick( tk2dUIItem item ){
	    CardViewFull card =  item.GetComponent<CardViewFull>();
        
        ServiceCardData cardData = new ServiceCardData(card.cardID, 1);
        InfoPopup.Init(cardData,cardView: card).Show();
	    
	}
	
	
	
    private void OnScrollCardScroller(){
        float size = 2.1f; //Card height(2)+offset(0.1).
        
        // Turns the scroll offset into a column index about 1.5 columns to the left of the
        // content's current offset. For example, x = -10.5 gives floor((10.5 - 3.15) / 2.1) = 3.
        int middle = Mathf.FloorToInt((-CardScroller.contentContainer.transform.localPosition.x - (size * 1.5f))/size);

        // This is the number of columns in the pool: 12 views / 2 rows = 6.
        int cardLength = cardViews.Count / 2;
        
        for( int i = 0; i < cardViews.Count; i++ ){
            
            int between = middle + cardLength - (i / 2 );
            // Keeps column i / 2 (mod 6) for each view and chooses which block of 12 it shows.
            // With middle = 3, view 0 maps to 12 and view 10 maps to 10, so together the views
            // cover columns 4 to 9. C#'s % keeps the sign, so a negative between is rounded toward
            // zero.
            int position = ((between - (between % cardLength)) * 2) + i;
            
            if( position < 0 || position >= cardIds.Count ){
                cardViews[i].gameObject.SetActive(false);
                newTags[i].gameObject.SetActive(false);
            } else {
                cardViews[i].gameObject.SetActive(true);
                Card serviceCard = Managers.Card.GetCardByID(cardIds[position]);
                
                // The badge shows when fewer than 14 * 24 * 3600 = 1,209,600 have passed between
                // ReleaseTime and GameTime.seconds. It is updated before the skip below, so it is
                // refreshed on every pass.
                newTags[i].gameObject.SetActive(GameTime.seconds - serviceCard.ReleaseTime < (14 * 24 * 3600));

                // A view that already shows this card is left as it is, so scrolling rebuilds only
                // the views whose index changed.
                if( cardViews[i].cardID == cardIds[position] )
				{
					continue;
				}
				
				// Even indices go in the top row and odd ones in the bottom row; for example,
				// index 5 is column 2, placed at x = 1.2 + 4.2 = 5.4, y = -1.5.
				cardViews[i].transform.localPosition = new Vector3( 1.2f + (((position / 2) * size)), ((position % 2) == 0) ? 1.5f : -1.5f, 0 );
				cardViews[i].initialize(serviceCard, quantity: 1, showCardCount: false, showButtons: false);
				cardViews[i].ShowTraits();
				
				newTags[i].transform.localPosition = cardViews[i].transform.localPosition;
            }
        }
    }
    
    private void OnScrollItemScroller(){
		float size = 2.1f; //Card height(2)+offset(0.1).
        
        int middle = Mathf.FloorToInt((-ItemScroller.contentContainer.transform.localPosition.x - (size * 1.5f))/size);

        int cardLength = itemViews.Count / 2;
        
        for( int i = 0; i < itemViews.Count; i++ ){
            
            int between = middle + cardLength - (i / 2);
            int position = ((between - (between % cardLength)) * 2) + i;
            
            if( position < 0 || position >= itemIds.Count ){
                itemViews[i].gameObject.SetActive(false);
            } else {
                itemViews[i].gameObject.SetActive(true);
                ServiceItemData item = Managers.Items.GetItem(itemIds[position]);

                // model is checked for null first because a fresh view has not been initialized
                // yet.
                if (itemViews[i].model != null && itemViews[i].model.ItemID == itemIds[position] )
				{
					continue;
				}
				
				itemViews[i].transform.localPosition = new Vector3( 1.2f + (((position / 2) * size)), ((position % 2) == 0) ? 1.5f : -1.5f, 0 );
				itemViews[i].initialize(item);

                // The text is fixed when the view is bound. A view skipped above keeps the tap
                // handler from its earlier binding, which is for the same item id.
                string itemDesc = $"{item.NamePlural} +{item.Quantity}\n\n{item.Description}";
                itemViews[i].SetOnTap(() =>
                {
                    Managers.Popup.Message(itemDesc, duration: 4.0f);
                });
            }
        }
    }
    
    /// <summary>
    /// Switches between the two panels; any index other than 0 or 1 leaves both panels unchanged.
    /// </summary>
    private void OnTabChange(){
        switch( Tabs.SelectedIndex ){
            case 0:
                CardPanel.SetActive(true);
                ItemPanel.SetActive(false);
                break;
            case 1:
                ItemPanel.SetActive(true);
                CardPanel.SetActive(false);
                break;
        }
    }
}
