/*
 * Lets the player drag a combo card from a scrollable library into a single slot, see what the
 * next mastery level would cost and give, and start mastering it. Awake builds three card views
 * once from prefab proxies: the slot card, a stand-by card for a card being replaced, and the
 * result preview. Init resets them, checks the feature lock, fills three card lists and shows one
 * of them through OnTabChange. A drop over the slot runs MoveCardToSlot, and releasing the slot
 * card runs MoveCardToLibrary. Both coroutines disable touch while they animate and end in
 * UpdateDisplay, which rebuilds the panel from the slot card's ID and mastery. StartMastery hides
 * the popup and passes the card ID to the callback given to SetOnStartMastery.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using LanviMex.Utils;

/// <summary>
/// Popup for allowing the user to mastery their cards
/// </summary>
public class MasteryPopup : Popup
{
	public tk2dCameraAnchor			CloseButtonAnchor;
	public Transform				TopPanel;
	public Transform				BottomPanel;

	public tk2dUIToggleButtonGroup	Tabs;
	public ComboMasteryToken[]		MasteryTokens;
	public TMPro.TextMeshPro[]		MasteryTokenQuantityTexts;
	public GameObject				MasteryButton;
	public GameObject				DisabledMasteryButton;
	public GameObject				LockContainer;

	public CardScrollerViewNew		LibraryNew;
	public GameObject				CardSlot;
	public PrefabProxy				CardProxy;
	public PrefabProxy				ReplacedCardProxy;
	public PrefabProxy				ResultCardProxy;
	public GameObject				ResultCardGlow;
	public TMPro.TextMeshPro		MasteryTimeText;
	public GameObject				MasteryTimeTextGlow;
	public TMPro.TextMeshPro		BonusText;
	public GameObject				BonusTextGlow;
	public TMPro.TextMeshPro		OriginalBonusText;
	public GameObject				OriginalBonusTextGlow;

	public GameObject				CardFilterPopupPrefab;
	CardFilterPopup					_filterPopup						= null;

	/// <summary>
	/// Receives the slotted card's ID from StartMastery after the popup hides; when it is null,
	/// mastery starts nothing and no sound plays.
	/// </summary>
	public System.Action<int>		_OnStartMastery						= null;
	public CardViewFull	Card
	{ 
		get;
		private set;
	}
	public CardViewFull	ReplacedCard
	{
		get;
		private set;
	}
	public CardViewFull	ResultCard
	{ 
		get;
		private set;
	}
	bool _isAdLocked = false;

	private List<ServiceCardData> _combosInDeck;
	private List<ServiceCardData> _combosInInventory;
	private List<ServiceCardData> _allCombos;
	bool _locked;

	/// <summary>
	/// Whether the slot card's object is active is the only record of a filled slot; Card itself
	/// exists from Awake onward, so this returns null just when the slot is empty.
	/// </summary>
	CardView cardInSlot
	{
		get
		{
			return (Card.gameObject.activeSelf)?Card:null;
		}
	}

	void Awake()
	{
		// Init new mastery dialog
		Card = CardProxy.LoadPrefab().GetComponent<CardViewFull>();
		Card.gameObject.SetActive(false);

		ReplacedCard = ReplacedCardProxy.LoadPrefab().GetComponent<CardViewFull>();
		ReplacedCard.gameObject.SetActive(false);

		ResultCard = ResultCardProxy.LoadPrefab().GetComponent<CardViewFull>();
		ResultCard.gameObject.SetActive(false);

		// These handlers are added only here, so each is attached once however often Init runs.
		Card.GetComponent<tk2dUIItem>().OnDownUIItem += OnSlotCardDown;
		Card.GetComponent<tk2dUIItem>().OnReleaseUIItem += OnSlotCardRelease;

		// Create card filter
		_filterPopup = Managers.Popup.Load<CardFilterPopup>(CardFilterPopupPrefab);
		// The filter popup is kept across hides and reused by ShowFilterPopup; the filter the
		// player picks is written straight into the library.
		_filterPopup.DontDestroyOnHide = true;
		_filterPopup.SetOnAction((CardFilter filter) => { LibraryNew.CardFilter = filter; });

		// Drag/drop stuff
		LibraryNew.OnCardDragEnd = (CardScrollerViewNew scroller, int cardIndex, CardViewFull draggedCard) => { return OnDeckDragEnd(scroller, cardIndex, draggedCard); };
	}

	public override Popup Init()
	{
		base.Init();
		PopAnimation = Popup.TPopAnimation.Custom;
		ShowSound = "UI/cardbabies_swipe"; 
		HideSound = "UI/cardbabies_swipe";

		Card.gameObject.SetActive(false);
		ResultCard.gameObject.SetActive(false);

		LibraryNew.InfoPopup.ShowLevel = false;
		LibraryNew.OnCardDragEnd = (CardScrollerViewNew scroller, int cardIndex, CardViewFull draggedCard) => { return OnDeckDragEnd(scroller, cardIndex, draggedCard); };

		// The popup is locked while the player's level is below the level set for "combomastery";
		// UpdateDisplay then keeps the real mastery button hidden.
		_locked = (Managers.Player.Level < Managers.Player.ConfigData.FeatureLockLevel("combomastery"));
		LockContainer.SetActive(_locked);
		// Removing before adding keeps repeated Init calls from attaching ShowLockedMessage more
		// than once.
		DisabledMasteryButton.GetComponent<tk2dUIItem>().OnClick -= ShowLockedMessage;
		DisabledMasteryButton.GetComponent<tk2dUIItem>().OnClick += ShowLockedMessage;

		// Must run before OnTabChange, which returns early while any of the three lists is still
		// null.
		InitCardScroller ();
		OnTabChange();

		return this;
	}

	/// <summary>
	/// Panels start off screen (top at y 4.5, bottom at y -3.5), swing past their rest point to
	/// -0.25 and 0.25 over 0.2 s, then settle at 0.3 in 0.1 s, 0.3 s in all.
	/// </summary>
	public override AbstractGoTween PopInAnimation()
	{
		TopPanel.localPosition = new Vector3(0, 4.5f, 0);
		BottomPanel.localPosition = new Vector3(0, -3.5f, -0.1f);

		GoTweenFlow flow = new GoTweenFlow (); 
		flow.autoRemoveOnComplete = true;
		GoTween goTween1 = new GoTween(TopPanel, 0.2f, new GoTweenConfig().localPosition(new Vector3(0, -0.25f,0), false).setEaseType(GoEaseType.BackOut));
		GoTween goTween3 = new GoTween(TopPanel, 0.1f, new GoTweenConfig().localPosition (new Vector3(0, 0.3f, 0), false).setEaseType(GoEaseType.BackIn));
		flow.insert(0, goTween1);
		flow.insert(0.2f, goTween3);
		GoTween goTween2 = new GoTween(BottomPanel, 0.2f, new GoTweenConfig().localPosition(new Vector3(0, 0.25f,-0.1f), false).setEaseType(GoEaseType.BackOut));
		GoTween goTween4 = new GoTween(BottomPanel, 0.1f, new GoTweenConfig().localPosition (new Vector3(0, 0.3f, -0.1f), false).setEaseType(GoEaseType.BackIn));
		flow.insert(0, goTween2);
		flow.insert(0.2f, goTween4);
		return flow;
	}

	/// <summary>
	/// Plays the pop-in motion in reverse: 0.1 s to the overshoot points, then 0.2 s back to the
	/// off-screen start positions used by PopInAnimation.
	/// </summary>
	public override AbstractGoTween PopOutAnimation()
	{
		GoTweenFlow flow = new GoTweenFlow (); 
		flow.autoRemoveOnComplete = true;
		GoTween goTween1 = new GoTween(TopPanel, 0.1f, new GoTweenConfig().localPosition(new Vector3(0, -0.25f,0), false).setEaseType(GoEaseType.BackIn));
		GoTween goTween3 = new GoTween(TopPanel, 0.2f, new GoTweenConfig().localPosition (new Vector3(0, 4.5f, 0), false).setEaseType(GoEaseType.BackOut));
		flow.insert(0, goTween1);
		flow.insert(0.1f, goTween3);
		GoTween goTween2 = new GoTween(BottomPanel, 0.1f, new GoTweenConfig().localPosition(new Vector3(0, 0.25f,-0.1f), false).setEaseType(GoEaseType.BackIn));
		GoTween goTween4 = new GoTween(BottomPanel, 0.2f, new GoTweenConfig().localPosition (new Vector3(0, -3.5f, -0.1f), false).setEaseType(GoEaseType.BackOut));
		flow.insert(0, goTween2);
		flow.insert(0.1f, goTween4);
		return flow;
	}

	// Need to update the camera anchors to account for resolution changes
	public override void OnShow()
	{
		base.OnShow();
		CloseButtonAnchor.AnchorCamera = Managers.Popup.CurrentCamera;
	}

	// Hook method for client code to add stuff
	public void SetOnStartMastery(System.Action<int> callback)
	{
		_OnStartMastery = callback;
	}

	/// <summary>
	/// Cost is for the next level: a card at mastery 2 needs GetMasteryCost(3) tokens. If there are
	/// too few, only a message shows. Otherwise touch is disabled and the popup hides before the
	/// callback runs.
	/// </summary>
	public void StartMastery()
	{
		// The token item ID is the card ID plus 2000000; card 45 uses item 2000045.
		// InitCardScroller and UpdateDisplay use the same offset.
		int masteryCardComboToken = Card.cardID + 2000000;
		int tokensOwned = Managers.Items.GetNumItem(masteryCardComboToken);
		int numTokensRequired = Managers.Combo.GetMasteryCost(Card.mastery + 1);

		if(cardInSlot == null)
		{
			Managers.Popup.Message(LocalizationUtil.getLocalizedString("Messages/Select Combo to Master Message", string.Empty), 
				null,
				null,
				4, 0, 600, 208);
			return;
		}

		// Can we fuse?
		if(tokensOwned < numTokensRequired)
		{
			Managers.Popup.Message(LocalizationUtil.getLocalizedString("Messages/Need More Mastery Tokens Message", string.Empty), 
				null,
				null,
				4, 0, 600, 208);
		}
		else
		{
			IsTouchEnabled = false;
			Hide();

			if(_OnStartMastery != null)
			{
				_OnStartMastery(cardInSlot.cardID);
				Managers.Audio.PlaySound("Research/cardbabies_start_research");
			}
		}
	}

	/// <summary>
	/// Opens the filter popup seeded with the library's current filter, so it shows the active
	/// settings.
	/// </summary>
	private void ShowFilterPopup()
	{
		_filterPopup.Init(LibraryNew.CardFilter).Show();
	}

	/*** Slot card events ***/
	void OnSlotCardDown(tk2dUIItem item)
	{
		// Dragging is allowed only while the slot card is held; the tween lifts it 0.5 toward the
		// camera (relative move) and enlarges it to 1.1 in 0.05 s.
		item.GetComponent<tk2dUIDragItem>().enabled = true;

		// Visual
		Go.addTween(new GoTween(item.transform, 
			0.05f, 
			new GoTweenConfig()
			.position(new Vector3(0, 0, -0.5f), true)
			.scale(1.1f)));
	}

	// This is the main driver of moving a card around the deck
	void OnSlotCardRelease(tk2dUIItem item)
	{
		// Any release sends the card back to the library, wherever it was let go.
		item.GetComponent<tk2dUIDragItem>().enabled = false;
		StartCoroutine(MoveCardToLibrary(item.GetComponent<CardViewFull>()));
	}

	#region Drag and drop
	/// <summary>
	/// Clears the cost panel, flies the slot card to the library over 0.25 s, then adds its data
	/// back. UpdateDisplay then finds the slot empty. Touch stays off for the whole move.
	/// </summary>
	IEnumerator MoveCardToLibrary(CardViewFull card)
	{
		// Clear the text while the card animates
		MasteryTimeText.text = string.Empty;
		MasteryTimeTextGlow.SetActive(false);
		BonusText.text = string.Empty;
		BonusTextGlow.SetActive(false);

		// Hide the combo tokens
		foreach(ComboMasteryToken token in MasteryTokens)
		{
			token.gameObject.SetActive(false);
		}
		foreach(TMPro.TextMeshPro tokenText in MasteryTokenQuantityTexts)
		{
			tokenText.text = string.Empty;
		}
		MasteryButton.SetActive(false);
		DisabledMasteryButton.SetActive(true);
		ResultCard.gameObject.SetActive(false);
		ResultCardGlow.SetActive(false);

		IsTouchEnabled = false;

		// Little hack to handle different camera (scroller doesn't use Transition...)
		{
			card.transform.localScale = 1.2f * Vector3.one;
			card.transform.localPosition += new Vector3(0, 0, -0.5f);
			Go.addTween(new GoTween(card.transform, 
				0.25f, 
				new GoTweenConfig().scale(1)
				.position(LibraryNew.transform.position + new Vector3(0, 0, -0.5f), false)
				.setEaseType(GoEaseType.BackOut)));
			// The wait equals the tween time, so the card reaches the library before its data is
			// added and its object hidden.
			yield return new WaitForSeconds(0.25f);
		}

		LibraryNew.Add(card.CardData, true);
		card.gameObject.SetActive(false);
		UpdateDisplay();

		IsTouchEnabled = true;
	}

	// Dragging cards into the slot
	bool OnDeckDragEnd(CardScrollerViewNew scroller, int cardIndex, CardViewFull draggedCard)
	{
		// Read before any move starts, so it records whether a card already sat in the slot when
		// the drop happened.
		bool replace = Card.gameObject.activeSelf;

		// A drop away from the slot returns false and leaves the slot unchanged.
		if(!ObjectIsOver(draggedCard.gameObject, CardSlot))
		{
			return false;
		}

		StartCoroutine(MoveCardToSlot(draggedCard, replace));
		return true;
	}

	/// <summary>
	/// On a replace, the old card's data moves to ReplacedCard, which flies to the library. Card is
	/// refilled with the dropped data and slides into the slot. After the wait, the old data goes
	/// back into the library.
	/// </summary>
	IEnumerator MoveCardToSlot(CardViewFull source, bool replace)
	{
		IsTouchEnabled = false;

		// Doing a replace? We need to move the existing card out first
		{
			// A replace waits 0.25 s so the outgoing card's tween can finish. An empty slot needs
			// only the 0.125 s slot tween.
			float animDuration = replace?0.25f:0.125f;

			if(replace)
			{
				// Clear the text while the card animates
				MasteryTimeText.text = string.Empty;
				MasteryTimeTextGlow.SetActive(false);
				BonusText.text = string.Empty;
				BonusTextGlow.SetActive(false);

				// Hide the combo tokens
				foreach(ComboMasteryToken token in MasteryTokens)
				{
					token.gameObject.SetActive(false);
				}
				foreach(TMPro.TextMeshPro tokenText in MasteryTokenQuantityTexts)
				{
					tokenText.text = string.Empty;
				}
				MasteryButton.SetActive(false);
				DisabledMasteryButton.SetActive(true);
				ResultCard.gameObject.SetActive(false);
				ResultCardGlow.SetActive(false);

				// The outgoing data must be copied here, before Card.initialize below overwrites
				// Card with the dropped card.
				ReplacedCard.initialize(Card.CardData, CardView.CardStatus.offScreen, 0);
				ReplacedCard.gameObject.SetActive(true);
				ReplacedCard.transform.localScale = Vector3.one * 1.1f;
				ReplacedCard.transform.localPosition = new Vector3(0, 0, -0.5f);
				{
					// Little hack to handle different camera (scroller doesn't use Transition...)
					{
						// Move the replaced card to the deck.
						Go.addTween(new GoTween(ReplacedCard.transform, 
							animDuration, 
							new GoTweenConfig().position(LibraryNew.transform.position + new Vector3(0, 0, -0.6f), false)
							.setEaseType(GoEaseType.BackOut)
							.onComplete((AbstractGoTween a) => {ReplacedCard.transform.localScale = Vector3.one; })));
					}
				}
			}

			// Move the source card into the slot
			Card.initialize(source.CardData, CardView.CardStatus.offScreen, 0);
			Card.gameObject.SetActive(true);
			// Starts the slot card where the dragged card is, at depth -0.5 so it draws in front.
			Card.transform.position = source.transform.position;
			Card.transform.localPosition = new Vector3(Card.transform.localPosition.x, Card.transform.localPosition.y, -0.5f);
			// Matches the dragged card's on-screen size: if the dragged card's world scale is 0.8
			// and Card's is 1.0, localScale is multiplied by 0.8, then tweened back to 1.
			Card.transform.localScale *= source.transform.lossyScale.x / Card.transform.lossyScale.x;
			{
				Go.addTween(new GoTween(Card.transform, 
					0.125f, 
					new GoTweenConfig().localPosition(new Vector3(0, 0, -0.5f), false)
					.scale(1)
					.setEaseType(GoEaseType.BackIn)));
			}

			yield return new WaitForSeconds(animDuration);
			// Snaps to the slot origin after the tween, which ended at depth -0.5.
			Card.transform.localPosition = Vector3.zero;

			// Move the replaced card back
			if(replace)
			{
				ReplacedCard.transform.localScale = Vector3.one;
				ReplacedCard.transform.localPosition = Vector3.zero;
				{
					LibraryNew.Add(ReplacedCard.CardData, true);
				}
				ReplacedCard.gameObject.SetActive(false);
			}
			UpdateDisplay();
		}

		IsTouchEnabled = true;
	}

	// Is one object within the other?
	bool ObjectIsOver(GameObject obj, GameObject container)
	{
		BoxCollider collider = container.GetComponent<BoxCollider>();

		if (collider == null)
		{	return false;	}

		Bounds bounds = collider.bounds;
		// Expand grows the size, so the box reaches 1 unit further each way in depth; cards lifted
		// to -0.5 still count as over the slot.
		bounds.Expand(new Vector3(0, 0, 2));
		return bounds.Contains(obj.transform.position);
	}
	#endregion

	/// <summary>
	/// Re-sorts the library by token count each time, then either clears the panel for an empty
	/// slot or fills it with next-level time, boost, token count and a preview card.
	/// </summary>
	void UpdateDisplay()
	{
		// Sorting
		LibraryNew.SortBy(CardScrollerViewNew.SortOrder.ComboMasteryTokenCount);

		if(cardInSlot == null)
		{
			MasteryTimeText.text = string.Empty;
			MasteryTimeTextGlow.SetActive(false);
			BonusText.text = string.Empty;
			BonusTextGlow.SetActive(false);
			OriginalBonusText.text = string.Empty;
			OriginalBonusTextGlow.SetActive(false);

			// Hide the combo tokens
			foreach(ComboMasteryToken token in MasteryTokens)
			{
				token.gameObject.SetActive(false);
			}
			foreach(TMPro.TextMeshPro tokenText in MasteryTokenQuantityTexts)
			{
				tokenText.text = string.Empty;
			}
			MasteryButton.SetActive(false);
			DisabledMasteryButton.SetActive(true);
			ResultCard.gameObject.SetActive(false);
			ResultCardGlow.SetActive(false);
		}
		else
		{
			// Show time to master
			int masteryCardComboToken = Card.cardID + 2000000;
			int tokensOwned = Managers.Items.GetNumItem(masteryCardComboToken);
			int numTokensRequired = Managers.Combo.GetMasteryCost(Card.mastery + 1);

			float masteryTime = Managers.Combo.GetMasteryTime(Card.mastery + 1);
			// The next level's time is rounded to a whole number before the countdown text is
			// drawn.
			ScreenUtil.ShowCountdown(MasteryTimeText, Mathf.RoundToInt(Managers.Combo.GetMasteryTime(Card.mastery + 1)), string.Empty, string.Empty);
			MasteryTimeTextGlow.SetActive(true);

			// The boost fraction becomes a percentage: 0.15 gives 15 and the text "+15%".
			int boost = Mathf.RoundToInt(Managers.Combo.GetMasteryBoost(Card.mastery + 1) * 100);
			BonusText.text = LocalizationUtil.LocalizeUI("Boost:") + "+" + boost + "%";
			// A required cost of 0 is treated as max level, so no next-level boost text is shown.
			if(numTokensRequired == 0)
			{
				BonusText.text = string.Empty;
			}
			BonusTextGlow.SetActive(true);

			// The current level's boost, shown next to the next level's so the two can be
			// compared.
			boost = Mathf.RoundToInt(Managers.Combo.GetMasteryBoost(Card.mastery) * 100);
			OriginalBonusText.text = LocalizationUtil.LocalizeUI("Boost:") + "+" + boost + "%";
			OriginalBonusTextGlow.SetActive(true);

			// Combo tokens
			foreach(ComboMasteryToken token in MasteryTokens)
			{
				token.initialize(Managers.Card.GetCardByID(Card.cardID));
				token.gameObject.SetActive(true);
			}
			// For example, 3 owned of 5 needed shows "3/5" in red. At max level the cost is 0, so
			// the text reads Max Level and is never red.
			string tokenString = tokensOwned + "/" + numTokensRequired;
			if(numTokensRequired == 0)
			{
				tokenString = LocalizationUtil.LocalizeUI("Max Level");
			}
			foreach(TMPro.TextMeshPro tokenText in MasteryTokenQuantityTexts)
			{
				tokenText.text = tokenString;
				tokenText.color = (tokensOwned < numTokensRequired)?Color.red:Color.yellow;
			}

			// Only the lock decides which button shows here. A shortage of tokens is caught later
			// by StartMastery.
			MasteryButton.SetActive ((true && !_locked));
			DisabledMasteryButton.SetActive((false || _locked));

			// Show result spinner of mastered level
			ServiceCardData currentLevel = Managers.Combo.GetNextMasteryStats(Card.cardID);
			// The returned data's MasteryLevel is raised by one before it is shown as the result
			// card.
			currentLevel.MasteryLevel++;

			// At max level the preview uses the slotted card's own data, so no stat is
			// highlighted.
			if (numTokensRequired == 0)
			{
				// representing max level; we'll just show no upgrade
				currentLevel = Card.CardData;
			}

			ResultCard.initialize(currentLevel, CardView.CardStatus.offScreen, 0);
			ResultCard.gameObject.SetActive(true);
			ResultCardGlow.SetActive(true);
			// Highlights on the preview card only the fields that differ between the slotted card
			// and the result.
			highlightChangedStats(ResultCard, Card.CardData, currentLevel);
		}
	}

	private void InitCardScroller()
	{
		// Fills the three tab lists: deck, not in deck, and whole inventory. Each card's Stats is
		// set to its MaxStats, and its owned tokens and a ready flag are stored; 4 tokens against
		// a next-level cost of 5 gives false.
		_combosInDeck = Managers.Combo.GetMaxMasteryStatsInDeck();
		foreach(ServiceComboCardData card in _combosInDeck)
		{
			card.Stats = card.MaxStats;
			card.ComboMasteryTokens = Managers.Items.GetNumItem(2000000 + card.CardID);
			card.ComboMasteryReady = card.ComboMasteryTokens >= Managers.Combo.GetMasteryCost(card.MasteryLevel + 1);
		}

		_combosInInventory = Managers.Combo.GetMaxMasteryStatsNotInDeck();
		foreach(ServiceComboCardData card in _combosInInventory)
		{
			card.Stats = card.MaxStats;
			card.ComboMasteryTokens = Managers.Items.GetNumItem(2000000 + card.CardID);
			card.ComboMasteryReady = card.ComboMasteryTokens >= Managers.Combo.GetMasteryCost(card.MasteryLevel + 1);
		}

		_allCombos = Managers.Combo.GetMaxMasteryStatsInInventory();
		foreach(ServiceComboCardData card in _allCombos)
		{
			card.Stats = card.MaxStats;
			card.ComboMasteryTokens = Managers.Items.GetNumItem(2000000 + card.CardID);
			card.ComboMasteryReady = card.ComboMasteryTokens >= Managers.Combo.GetMasteryCost(card.MasteryLevel + 1);
		}
	}

	private void OnTabChange()
	{
		// Returns without change if the lists are not built yet.
		if((_combosInDeck == null) || (_combosInInventory == null) || (_allCombos == null))
		{
			return;
		}

		// Tab 0 shows deck combos and tab 1 combos not in the deck; any other index shows the
		// whole inventory.
		if(Tabs.SelectedIndex == 0)
		{
			LibraryNew.Init(_combosInDeck, true);
		}
		else if(Tabs.SelectedIndex == 1)
		{
			LibraryNew.Init(_combosInInventory, true);
		}
		else
		{
			LibraryNew.Init(_allCombos, true);
		}
		UpdateDisplay();
	}

	public void ShowLockedMessage()
	{
		// Fills the {x} placeholder with the unlock level and {y} with the localized mode name.
		string tooltip = LocalizationUtil.LocalizeMessage("Complete Quests to reach Level {x} and unlock the {y} Mode.", "Feature Locked Message");

		tooltip = tooltip.Replace("{x}", Managers.Player.ConfigData.FeatureLockLevel("combomastery").ToString());
		var modeString = LocalizationUtil.LocalizeUI("combomastery"); 
		tooltip = tooltip.Replace("{y}", modeString);

		Managers.Popup.Message(tooltip, 
			null,
			null,
			4, 0, 600, 208);
	}

	public void ShowInfo()
	{		
		// Opens an info popup with a message, a button label and a URL from config. AutoHidePopup
		// is given 5 to close it.
		var gwipopup = Managers.Popup.Load<GuildWarInfoPopup>(null);
		gwipopup.Init(LocalizationUtil.LocalizeMessage(string.Empty, "Combo Mastery Info Message"),   LocalizationUtil.LocalizeUI("Learn More"),Managers.Player.ConfigData.ComboMasteryForumPostURL);
		gwipopup.Show();
		StartCoroutine(Managers.Popup.AutoHidePopup(gwipopup,5));

	}

	/// <summary>
	/// Clears all highlights, then marks level, attack and health where they differ, and skills by
	/// their position in the new card's list.
	/// </summary>
	private void highlightChangedStats(CardView card, ServiceCardData oldCardData, ServiceCardData newCardData)
	{
		card.unhighlightAllCardFields();

		List<CardView.CardField> changedFields = new List<CardView.CardField>();
		if (oldCardData.Stats.Level != newCardData.Stats.Level)
		{
			changedFields.Add (CardView.CardField.level);
		}

		if (oldCardData.Stats.Attack != newCardData.Stats.Attack)
		{
			changedFields.Add (CardView.CardField.attack);
		}

		if (oldCardData.Stats.Health != newCardData.Stats.Health)
		{
			changedFields.Add (CardView.CardField.health);
		}
			
		// Check skills
		for (int i = 0; i < newCardData.Stats.Skills.Count; i++)
		{
			// On some cards, the skills are the same id but the value of the skills is changing
			string newSkill = newCardData.Stats.Skills [i].SkillID + " " + newCardData.Stats.Skills[i].X;
			// If no old skill shares the ID, this marker never equals a real skill string, so a
			// newly gained skill is always highlighted.
			string oldSkill = "noSkill";

			for (int j = 0; j < oldCardData.Stats.Skills.Count; j++)
			{
				// When several old skills share an ID, the last match is the one compared.
				if (oldCardData.Stats.Skills [j].SkillID == newCardData.Stats.Skills [i].SkillID)
				{
					oldSkill = oldCardData.Stats.Skills [j].SkillID + " " + oldCardData.Stats.Skills[j].X;
				}
			}

			if (newSkill != oldSkill)
			{
				// Only the first three positions map to highlight fields; a fourth or later
				// changed skill is skipped.
				switch(i + 1)
				{
				case 1:
					changedFields.Add (CardView.CardField.skill1);
					break;
				case 2:
					changedFields.Add (CardView.CardField.skill2);
					break;
				case 3:
					changedFields.Add (CardView.CardField.skill3);
					break;
				default:
					break;
				}
			}
		}

		for(int i = 0; i < changedFields.Count; i++)
		{
			card.highlightCardField(changedFields[i]);
		}
	}



}
