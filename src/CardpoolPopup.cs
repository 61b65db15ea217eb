/*
 * Shows one store box as a popup: its name, price, countdown, card pool with collection progress,
 * and an optional highlighted bonus card. Init stores the item through SetItem, which lays out the
 * buttons, sizes the title frame and starts the countdown. OnAfterShow then fills the card list
 * from the item's pool. Purchases and card-info requests come in through Messenger listeners
 * registered in Awake and removed in OnDestroy. The loadCards flag links the popup's own hide and
 * show calls, so returning from the card info popup does not rebuild the list.
 */
using System.Collections.Generic;
using System.Linq;
using LanviMex;
using LanviMex.Data;
using LanviMex.Utils;
using static DorvaDex.AbstractManagers;
using TMPro;
using UnityEngine;

/// <summary>
/// Popup for one store item whose contents are a pool of cards the player collects toward a
/// completion bonus.
/// </summary>
public class CardpoolPopup : Popup
{
	[SerializeField]
	private CardpoolPopup.CardpoolDisplay _cardPool;

	public GameObject DiscountButton;
	public Transform BuyButton;
	public ShopCostDisplay[] CostDisplays;
	public GameObject MultiBuyButton;
	public TextMeshPro[] MultiBuyText;
	public ShopCostDisplay[] MultiBuyCostDisplays;
	public tk2dSlicedSprite TitleFrame;
	public TextMeshPro TitleText;
	public TextMeshPro TotalProgressText;
	public TextMeshPro TimeRemainingText;
	public tk2dUIToggleButtonGroup Tabs;
	public GameObject[] Scrollers;
	public CardpoolItemList NewCombos;
	public AssetPrefab Prefab;
	public GameObject PrizeCardPopupPrefab;
	public GameObject CardPreviewPopupPrefab;
	public GameObject CardInfoPopupPrefab;
	private string originTracking;
	/// <summary>
	/// Item currently on display; SetItem replaces it, including when a matching store purchase is
	/// broadcast.
	/// </summary>
	public ServiceStoreItemData model { get; private set; }

	/// <summary>
	/// Whole seconds until the item's EndTime; Update counts it down only while it is above zero.
	/// </summary>
	private int timeRemaining;
	private float elapsedTime;
	/// <summary>
	/// Created once in Awake and kept across hides; OnDestroy destroys its GameObject.
	/// </summary>
	private CardInfoPopup cardInfoPopup;
	/// <summary>
	/// When false, OnAfterShow does not rebuild the card list.
	/// </summary>
	private bool loadCards = true;

	/// <summary>
	/// Recomputes the countdown from EndTime about once per second instead of subtracting from it,
	/// so frame timing cannot make it drift.
	/// </summary>
	private new void Update()
	{
		if (this.gameObject.activeSelf && this.timeRemaining > 0)
		{
			this.elapsedTime += Time.deltaTime;
			if (this.elapsedTime > 1f)
			{
				this.timeRemaining = (int)((double)this.model.EndTime - DorvaDex.AbstractManagers.GameTime.seconds);
				// Subtracting one keeps the leftover fraction, so 1.02 seconds becomes 0.02 and
				// the next tick is not delayed.
				this.elapsedTime--;
				this.showTimeRemaining();
			}
		}
	}

	/// <summary>
	/// shopTabName is kept as the analytics origin for every nav event and purchase. The highlight
	/// item is set after SetItem because it reads the stored model.
	/// </summary>
	public CardpoolPopup Init(ServiceStoreItemData item, string shopTabName = "")
	{
		base.Init();
		this.originTracking = shopTabName;
		this.SetItem(item);
		this._cardPool.SetHighlightItem(this.model.MythicBonusItem);
		return this;
	}

	private void Awake()
	{
		Messenger<ServiceStoreItemData>.AddListener("STORE_PURCHASE", updateItem);
		Messenger<CardViewFull>.AddListener("SHOW_CARD_INFO", ShowInfoPopup);
		this.cardInfoPopup = Managers.Popup.Load<CardInfoPopup>(this.CardInfoPopupPrefab);
		this.cardInfoPopup.DontDestroyOnHide = true;
		// Loads the highlight card prefab, which SetHighlightItem and ShowHighlightCardDetails use
		// later.
		this._cardPool.Init();
	}

	private void OnDestroy()
	{
		Messenger<ServiceStoreItemData>.RemoveListener("STORE_PURCHASE", updateItem);
		Messenger<CardViewFull>.RemoveListener("SHOW_CARD_INFO", ShowInfoPopup);
		UnityEngine.Object.Destroy(this.cardInfoPopup.gameObject);
	}

	public override void OnAfterShow()
	{
		base.OnAfterShow();
		// Later reshows skip the pop animation until HidePopup or ShowDiscountBoxPopup sets it
		// back to PopSettle.
		this.PopAnimation = Popup.TPopAnimation.None;
		this.loadCardPool();
	}

	/// <summary>
	/// Builds per-card owned and required counts from BoxPool and BoxProgress, then hands them to
	/// whichever pool list is active.
	/// </summary>
	private void loadCardPool()
	{
		if (this.loadCards)
		{
			List<ServiceCardData> poolCards = new List<ServiceCardData>();
			Dictionary<int, int> progressByCard = new Dictionary<int, int>();
			Dictionary<int, int> countByCard = new Dictionary<int, int>();
			int collected = 0;
			int total = 0;
			foreach (ServiceBoxPoolData current in this.model.BoxPool)
			{
				int cardID = current.ID;
				int level = current.Level;
				// Dictionary.Add throws on a repeated key, so each card ID may appear only once in
				// BoxPool.
				poolCards.Add(new ServiceCardData(cardID, level));
				countByCard.Add(cardID, current.Count);
				total += current.Count;
				// Cards with no progress entry count as zero collected. For example, counts 3 and
				// 2 with progress {first: 1} show "Collected: 1/5".
				if (this.model.BoxProgress.ContainsKey(cardID))
				{
					progressByCard.Add(cardID, this.model.BoxProgress[current.ID]);
					collected += this.model.BoxProgress[current.ID];
				}
				else
				{
					progressByCard.Add(cardID, 0);
				}
			}
			this._cardPool.CurrentPool.SetItems(this.model.BoxPool, progressByCard, countByCard);
			// The progress line is hidden when the pool is empty or every count is zero.
			if (total > 0)
			{
				this.TotalProgressText.text = LocalizationUtil.LocalizeUI("Collected:", null) + " " + collected + "/" + total;
				this.TotalProgressText.gameObject.SetActive(true);
			}
			else
			{
				this.TotalProgressText.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Handles the STORE_PURCHASE broadcast. Only a purchase of this same item refreshes it, and
	/// the fresh copy is fetched from the store manager, not taken from the message.
	/// </summary>
	private void updateItem(ServiceStoreItemData item)
	{
		if (item != null && item.ItemID == this.model.ItemID)
		{
			this.SetItem(Managers.Store.GetStoreItemByID(item.ItemID));
		}
	}

	private void SetItem(ServiceStoreItemData item)
	{
		this.model = item;
		// A discount moves the buy button right by 0.55 to make room for the discount or multi-buy
		// button beside it.
		this.BuyButton.localPosition = new Vector3((item.BoxDiscount != null) ? 0.55f : 0f, this.BuyButton.localPosition.y, this.BuyButton.localPosition.z);
		// At most one of these two buttons is active: BuyMultiple picks multi-buy, otherwise a
		// plain discount button.
		this.DiscountButton.SetActive(item.BoxDiscount != null && !item.BoxDiscount.BuyMultiple);
		this.MultiBuyButton.SetActive(item.BoxDiscount != null && item.BoxDiscount.BuyMultiple);
		if (item.BoxDiscount && item.BoxDiscount.BuyMultiple)
		{
			for (int i = 0; i < this.MultiBuyText.Length; i++)
			{
				TextMeshPro textMeshPro = this.MultiBuyText[i];
				textMeshPro.text = LocalizationUtil.LocalizeUI("Buy", null) + " x" + item.BoxDiscount.MultiAmount;
			}
			for (int i = 0; i < this.MultiBuyCostDisplays.Length; i++)
			{
				ShopCostDisplay shopCostDisplay = this.MultiBuyCostDisplays[i];
				shopCostDisplay.ShowCost(item.BoxDiscount);
			}
		}
		// Hidden here and turned back on by loadCardPool once the pool totals are known.
		this.TotalProgressText.gameObject.SetActive(false);
		for (int i = 0; i < this.CostDisplays.Length; i++)
		{
			ShopCostDisplay shopCostDisplay = this.CostDisplays[i];
			shopCostDisplay.ShowCost(this.model);
		}
		if (this.model.PopupBannerAssetPrefab != null)
		{
			this.Prefab.LoadAsset(this.model.PopupBannerAssetPrefab, "Prefabs/", "Prefabs/LoadWheel");
		}

		this.TitleText.text = this.model.Name;
		// The first mesh update fills textInfo for the new name so the line widths can be
		// measured; the second applies the new container width.
		this.TitleText.ForceMeshUpdate();
		// Width is the left plus right margins plus every line's width. The container is at least
		// 5 wide, and the frame is 100 times that, at least 500. For example, a width of 3.6 gives
		// container 5 and frame 500; a width of 7 gives 7 and 700.
		float titleWidth = this.TitleText.textContainer.margins.x + this.TitleText.textContainer.margins.z;
		for (int j = 0; j < this.TitleText.textInfo.lineCount; j++)
		{
			titleWidth += this.TitleText.textInfo.lineInfo[j].lineExtents.max.x - this.TitleText.textInfo.lineInfo[j].lineExtents.min.x;
		}
		this.TitleText.textContainer.width = Mathf.Max(titleWidth, 5f);
		this.TitleText.ForceMeshUpdate();
		this.TitleFrame.dimensions = new Vector2(Mathf.Max(500f, titleWidth * 100f), this.TitleFrame.dimensions.y);
		this.elapsedTime = 0f;
		// Clamped so that an item already past its EndTime starts at zero, which also keeps Update
		// from ticking.
		this.timeRemaining = Mathf.Max(0, (int)((double)this.model.EndTime - DorvaDex.AbstractManagers.GameTime.seconds));
		this.showTimeRemaining();
		this.trackNavAction("navigate");
	}

	private void showTimeRemaining()
	{
		// An EndTime of zero or less hides the countdown entirely.
		this.TimeRemainingText.gameObject.SetActive(this.model.EndTime > 0L);
		ScreenUtil.ShowCountdown(this.TimeRemainingText, this.timeRemaining, LocalizationUtil.LocalizeUI("Ended", null), string.Empty, true, true);
	}

	/// <summary>
	/// Shows the scroller whose index matches the selected tab and hides all the others.
	/// </summary>
	public void OnTabChange()
	{
		for (int i = 0; i < this.Scrollers.Length; i++)
		{
			this.Scrollers[i].SetActive(i == this.Tabs.SelectedIndex);
		}
	}

	/// <summary>
	/// With no reward card ID, only the item's description is shown as a message.
	/// </summary>
	public void ShowBonusCardPopup()
	{
		if (this.model.BoxRewardCardID == 0)
		{
			Managers.Popup.Message(this.model.Desc);
		}
		else
		{
			string title = LocalizationUtil.getLocalizedString("Messages/Completion Bonus Title", "Completion Bonus");
			string message = LocalizationUtil.getLocalizedString("Messages/Completion Bonus Message", "Complete your collection and receive this bonus card!");
			Managers.Popup.Load<PrizeCardPopup>(this.PrizeCardPopupPrefab).Init(this.model.BoxRewardCardID, title, message).Show();
		}
	}

	/// <summary>
	/// Checks that the player holds enough of the ticket currency before buying. Touch stays off
	/// until the purchase callback hides the popup.
	/// </summary>
	public void OnBuyItem()
	{
		if (this.model.ItemCostID != 0)
		{
			ServiceItemData item = Managers.Items.GetItem(this.model.ItemCostID);
			int numItem = Managers.Items.GetNumItem(this.model.ItemCostID);
			if (Managers.Items.GetNumItem(this.model.ItemCostID) < this.model.ItemCostAmount)
			{
				string text = LocalizationUtil.LocalizeMessage("Not enough tickets to buy this. Complete challenges to earn more.", "Not Enough Challenge Currency Shop Message");
				// The localized text may contain {x}, which is replaced with the currency's plural
				// name.
				text = text.Replace("{x}", item.NamePlural);
				Managers.Popup.Message(text);
				return;
			}
		}
		this.IsTouchEnabled = false;
		this.trackNavAction("activate");
		Managers.Store.BuyItem(this.model, this.originTracking, new System.Action<PurchasableItemResponse>((response) =>{
			this.Hide();
		}));
	}

	/// <summary>
	/// Same check as OnBuyItem, against the discount offer's cost. Here the popup hides before the
	/// purchase starts and the callback does nothing. BoxDiscount must be non-null, which SetItem
	/// ensures by only activating the multi-buy button when it exists.
	/// </summary>
	public void OnMultiBuyItem()
	{
		if (this.model.BoxDiscount.ItemCostID != 0)
		{
			ServiceItemData item = Managers.Items.GetItem(this.model.BoxDiscount.ItemCostID);
			int numItem = Managers.Items.GetNumItem(this.model.BoxDiscount.ItemCostID);
			if (Managers.Items.GetNumItem(this.model.BoxDiscount.ItemCostID) < this.model.BoxDiscount.ItemCostAmount)
			{
				string text = LocalizationUtil.LocalizeMessage("Not enough tickets to buy this. Complete challenges to earn more.", "Not Enough Challenge Currency Shop Message");
				text = text.Replace("{x}", item.NamePlural);
				Managers.Popup.Message(text);
				return;
			}
		}
		this.IsTouchEnabled = false;
		Hide();
		this.trackNavAction("buyMulti");
		Managers.Store.BuyItem(this.model.BoxDiscount, this.originTracking, new System.Action<PurchasableItemResponse>((response) => { }));
	}

	/// <summary>
	/// Opens the discount offer as a bundle list or a single sale popup. Touch on this popup is
	/// restored when that popup hides.
	/// </summary>
	public void ShowDiscountBoxPopup()
	{
		this.PopAnimation = Popup.TPopAnimation.PopSettle;
		this.loadCards = true;
		Popup popup;
		if (this.model.DisplayRewardList)
		{
			popup = Managers.Popup.Load<SaleBundleListPopup>(null).Init(this.model.BoxDiscount, "Box Discount");
		}
		else
		{
			popup = Managers.Popup.Load<SaleItemPopup>(null).Init(this.model.BoxDiscount, "Box Discount");
		}
		popup.setOnHide(delegate(Popup a)
		{
			this.IsTouchEnabled = true;
		});
		popup.Show();
	}

	/// <summary>
	/// Handles SHOW_CARD_INFO from any sender. Clearing loadCards stops the list from being rebuilt
	/// when this popup shows again afterward.
	/// </summary>
	public void ShowInfoPopup(CardViewFull card)
	{
		this.PopAnimation = Popup.TPopAnimation.None;
		this.loadCards = false;
		this.cardInfoPopup.Init(card.CardData, card, null, null).Show();
	}

	/// <summary>
	/// Combines help text and drop rates, with a blank line between them only when both are
	/// present; if neither exists the message is empty.
	/// </summary>
	public void ShowHelpMessage()
	{		
		var tmMessage = string.Empty;
		bool hasDropRateData = !string.IsNullOrEmpty(this.model.DropRateData);

		if (!string.IsNullOrEmpty(this.model.HelpText))
		{
			tmMessage += this.model.HelpText;

			if (hasDropRateData)
			{
				tmMessage += "\n\n";
			}
		}

		if (hasDropRateData)
		{
			tmMessage += this.model.DropRateData;
		}

		Managers.Popup.Message(tmMessage);
	}

	/// <summary>
	/// Positive item IDs identify the item in analytics; otherwise its name is used.
	/// </summary>
	private string getNavIdentifier()
	{
		if (this.model.ItemID > 0)
		{
			return "item_id=" + this.model.ItemID;
		}
		return this.model.Name;
	}

	private void trackNavAction(string actionStr)
	{
		Managers.Analytics.SendBasicEvent("nav_actions", new Dictionary<string, object>
		{
			{
				"nav_element_name",
				"event_box_popup"
			},
			{
				"sub_nav_element_name",
				this.getNavIdentifier()
			},
			{
				"origin",
				this.originTracking
			},
			{
				"result",
				actionStr
			}
		});
	}

	/// <summary>
	/// Restores the pop animation and list reload so the next opening behaves like a fresh one.
	/// </summary>
	public void HidePopup()
	{
		this.PopAnimation = Popup.TPopAnimation.PopSettle;
		this.loadCards = true;
		Hide();
	}

	/// <summary>
	/// Goes through the same broadcast as other cards, so ShowInfoPopup handles it.
	/// </summary>
	public void ShowHighlightCardDetails()
	{
		Messenger<CardViewFull>.Broadcast("SHOW_CARD_INFO", this._cardPool.HighlightCard);
	}

	[System.Serializable]
	private class CardpoolDisplay
	{
		[ReadOnly, SerializeField] private bool _showHighlightCard;
		[Header("Full Display"), SerializeField, Tooltip("The root object for the full card scroll panel. This object will be enabled when there is no highlight card being displayed.")] private GameObject _fullDisplayRoot;
		[SerializeField] private CardpoolItemList _fullCardPool;
		[Header("Highlight Card Display"), SerializeField, Tooltip("The root object for the highlight card display. This object will be enabled when there is a highlight card being displayed.")] private GameObject _highlightDisplayRoot;
		[SerializeField] private PrefabProxy _highlightCardPrefab;
		[SerializeField] private CardFragment _fragmentIcon;
		[SerializeField] private tk2dUIProgressBar _progressBar;
		[SerializeField] private CardpoolItemList _highlightCardPool;
		private CardViewFull _highlightCard;

		/// <summary>
		/// The list loadCardPool fills: the highlight layout's own list when a highlight card is
		/// shown, the full list otherwise.
		/// </summary>
		public CardpoolItemList CurrentPool
		{
			get
			{
				if (!_showHighlightCard)
				{
					return _fullCardPool;
				}
				return _highlightCardPool;
			}
		}

		public CardViewFull HighlightCard
		{
			get { return _highlightCard; }
		}

		public void Init()
		{
			this._highlightCard = this._highlightCardPrefab.LoadPrefab().GetComponent<CardViewFull>();
		}

		/// <summary>
		/// A null item shows the full display and stops. Otherwise the item ID is looked up as a
		/// card ID, and the bar shows owned fragments against the cost of the next level.
		/// </summary>
		public void SetHighlightItem(ServiceItemData hightlighItem)
		{
			this._showHighlightCard = !(hightlighItem == null);

			this._fullDisplayRoot.SetActive(!this._showHighlightCard);
			this._highlightDisplayRoot.SetActive(this._showHighlightCard);

			if (hightlighItem == null)
			{
				return;
			}

			Card card = Managers.Card.GetCardByID(hightlighItem.ItemID);

			this._fragmentIcon.initialize(card);

			InventoryCard card2 = Managers.Deck.GetMythicCardById(card.ID);
			// For an owned card at level 2, the maximum is the cost from 2 to 3; an unowned card
			// uses the cost from 0 to 1 and is shown at level 1.
			if (card2 != null)
			{
				this._progressBar.MaxValue = Managers.Card.GetCardUpgradeCost(card.Rarity, card2.Level, (card2.Level + 1));
				this._highlightCard.initialize(card2.UnitIndex, CardView.CardStatus.offScreen, 0);
			}
			else
			{
				this._progressBar.MaxValue = Managers.Card.GetCardUpgradeCost(card.Rarity, 0, 1);
				this._highlightCard.initialize(card, 1, false, false);
			}
			this._progressBar.Value = Managers.Items.GetNumItem(hightlighItem.ItemID);
		}
	}
}
