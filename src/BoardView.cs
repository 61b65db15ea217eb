/*
 * Runs the screen side of a card battle. It lays out the player's hand, both boards, the leader
 * portraits and the HUD, and animates dealing, playing, combining, removing and end-of-game
 * clearing of cards. Touches and drags become Messenger broadcasts such as COMBAT_CARD_PICKED,
 * COMBAT_CARD_PLAY and COMBAT_COMBO_SELECTED. Other code calls back into the public coroutines to
 * show results. One UID dictionary, two slot-keyed board dictionaries and an ordered hand list
 * index every card object, and most public methods resolve cards through the UID dictionary.
 * Animation coroutines wrap their work in a shared counter that broadcasts VIEW_READY when it
 * drops to zero. Two combo modes are handled, picked by Managers.Player.UsingBattlefieldCombos: a
 * slot UI where two hand cards are placed left and right, and a battlefield mode where a hand card
 * is dropped onto a board card.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using LanviMex.Data;
using LanviMex.Utils;

/// <summary>
/// Needs a CombatAnimator on the same GameObject, fetched in Awake and used by CardAction.
/// initialize must run after Awake and before cards are dealt or played, because it registers the
/// portraits, the effect strip and the hero squad button in allCards.
/// </summary>
public class BoardView : MonoBehaviour {

	/// <summary>
	/// BoardDrop scales this transform to zoom in, and expects a child named "Overlay" holding a
	/// tk2dSlicedSprite whose color it darkens.
	/// </summary>
	public Transform Background;
	public MapBackground mapBackground;
	public MapCampaignView mapIsland;
	public tk2dSlicedSprite mapSky;
	/// <summary>
	/// Holds the board cards. Its contentContainer x is the scroll offset: 0 shows slot 0 at the
	/// left edge, and more negative values reveal higher slots.
	/// </summary>
	public tk2dUIScrollableArea Scroller;
	public Transform CardsInHandContainer;
	/// <summary>
	/// Drop zone for dragged cards in battlefield mode. Update raises the hand while a dragged card
	/// is inside its BoxCollider, and ShowComboUI/HideComboUI switch it on and off.
	/// </summary>
	public GameObject CardsInHandCollider;
	public Transform CardsOnBoardContainer;
	public ComboThumbnail ComboThumbnail;
	public Transform ComboTooltip;
	public Transform RightButtonsPanel;
	/// <summary>
	/// Awake pushes each of these up by 1.5. BoardDrop slides them down by the same amount and
	/// EndGame slides them back up.
	/// </summary>
	public Transform[] TopButtonPanels;
	public tk2dUIToggleButton AutoPlayButton;
	public tk2dUIUpDownButton SurrenderButton;
	public tk2dUIUpDownButton SkipButton;
	public tk2dUIUpDownButton SpeedButton;
	public TextMeshPro SpeedButtonUpIcon;
	public TextMeshPro SpeedButtonDownIcon;
	public GameObject HeroSquadButton;
	public Transform StarsPanel;
	public Transform PlayerSkillsPanel;
	public GameObject PlayerPortrait;
	public LeaderIsland PlayerIslandGuide;
	public GameObject PlayerDeckCount;
	public tk2dSprite PlayerTurnPromt;
	public DeckDisplay PlayerDeckDisplay;
	public GameObject PlayerCommanderMessage;	
	public Transform OpponentSkillsPanel;
	public GameObject OpponentPortrait;
	public LeaderIsland OpponentIslandGuide;
	public GameObject OpponentDeckCount;
	public tk2dSprite OpponentTurnPrompt;
	public DeckDisplay OpponentDeckDisplay;
	public GameObject OpponentCommanderMessage;
	public GameObject OpponentNameFrame;
	public TextMeshPro OpponentNameText;
	public GameObject OpponentGuildFrame;
	public tk2dSprite OpponentGuildIcon;
	public TextMeshPro OpponentGuildNameText;
	public Trophy PlayerTrophy;
	public Trophy OpponentTrophy;
	public GameObject OptionsUI;
	public GameObject ComboUI;
	/// <summary>
	/// Drop targets in slot mode. OnCardRelease tests a released card's position against their
	/// BoxCollider bounds to choose slot 1 or slot 2.
	/// </summary>
	public GameObject LeftCardSlot;
	public GameObject RightCardSlot;
	public GameObject ComboCardSlot;
	public GameObject ComboResultCard;
	public GameObject PlayButton;
	public GameObject PlayUI;
	public GameObject PlayLeftCard;
	public GameObject PlayRightCard;
	public GameObject PlayResultCard;
	/// <summary>
	/// Must have states named "Off", "NoCombo" and "Combo", which ResetPlayUI and
	/// PlayComboResultCard play by name.
	/// </summary>
	public Animator PlayComboAnimator;
	/// <summary>
	/// Edge zones tested in Update. While a dragged card is inside one, ScrollBoard runs every
	/// frame toward that side.
	/// </summary>
	public GameObject LeftScrollHoverArea;
	public GameObject RightScrollHoverArea;
	/// <summary>
	/// Source and sink for every card object: CreateCard takes from it and DestroyCard returns to
	/// it, so a card object can come back later with a different UID.
	/// </summary>
	public CardObjectPool CardPool;
	public GameObject CardPrefab;
	public GameObject FXLandingDust;
	public GameObject FXCardDeath;
	public GameObject CardInfoPopupPrefab;
	public BattlegroundEffectStripView BgeStrip;

	/// <summary>
	/// Deck counts shown in PlayerDeckCount and OpponentDeckCount. The player's drops by one as
	/// each dealt card finishes its flip; the opponent's drops in ShowOpponentDraw.
	/// </summary>
	private int playerNumCardsRemaining;
	private int opponentNumCardsRemaining;
	/// <summary>
	/// Hand card objects in display order. A card's index here sets its fan position, rotation and
	/// stacking through the CardInHand* helpers, so removing an entry shifts the layout of every
	/// later card.
	/// </summary>
	private List<GameObject> hand;
	/// <summary>
	/// Board cards keyed by slot number, starting at 0. The key feeds CardOnBoardPosition and the
	/// largest key sets scroll extents.
	/// </summary>
	private Dictionary<int, GameObject> playerBoard;
	private Dictionary<int, GameObject> oppBoard;
	/// <summary>
	/// UID to object map for everything addressable by UID. After initialize it also holds both
	/// leader portraits under their card UIDs, BgeStrip under 0 and HeroSquadButton under -100.
	/// </summary>
	private Dictionary<int, GameObject> allCards;
	/// <summary>
	/// Occupants of the left and right combo slots, null when empty. OnCardDown, MoveCardToSlot,
	/// ComboUIUpdated and PlayCard read or change them.
	/// </summary>
	private GameObject card1;
	private GameObject card2;
	/// <summary>
	/// First card placed into an empty slot pair. MoveCardToSlot uses it to decide whether a new
	/// card also evicts the other slot's card, and it is cleared when that card goes back to hand.
	/// </summary>
	private GameObject firstSelectedCard;
	/// <summary>
	/// Index into the tutorial card's skill list for the skill-info popup. -1 means none, and it is
	/// reset after the popup has shown.
	/// </summary>
	private int tutorialSkillIndex = -1;
	private int PlayerUID;
	private int OpponentUID;
	private bool comboUIActive;
	/// <summary>
	/// Hand container position recorded on the first LowerHand call. Vector3.zero means not yet
	/// recorded, and RaiseHand tweens back to it.
	/// </summary>
	private Vector3 startHandPosition;
	private tk2dUIItem draggedCard;
	private bool isHandLowered;
	/// <summary>
	/// Signed per-frame scroll step added to the content x. It is positive while scrolling left,
	/// negative while scrolling right, changes by 0.02 a frame and is capped at ±0.3 by
	/// ScrollBoard.
	/// </summary>
	private float scrollSpeed;
	/// <summary>
	/// Tracks a press on the scroller while no card is dragged. Update lowers the hand offscreen
	/// once the press lasts past 0.25 s and raises it on release.
	/// </summary>
	private bool isTouching;
	private float touchStartTime;
	private bool _handEnabled;
	/// <summary>
	/// Number of tracked animations still running. Every onAnimationStarted must be matched by
	/// exactly one onAnimationComplete, or isReady never returns true and VIEW_READY is never
	/// broadcast.
	/// </summary>
	private int _animationCount;
	private CardInfoPopup cardInfoPopup;
	private CardRarityInfoPopup cardRarityInfoPopup;
	
	public bool HandEnabled
	{
		get { 
			return _handEnabled; 
		}
		// Setting this also switches the scroller's tk2dUIItem and passes the same value to
		// DisableSkipButton. The skip button is therefore disabled while the hand accepts input
		// and enabled while it does not.
		set { 
			_handEnabled = value; 
			Scroller.GetComponent<tk2dUIItem>().enabled = _handEnabled; 
			DisableSkipButton(_handEnabled);
		}
	}

	/// <summary>
	/// When true, the play, combo, draw and action coroutines skip their tweens and only apply end
	/// state: board placement, card removal and status updates.
	/// </summary>
	[HideInInspector]
	public bool skipActions = false;

	public GameObject selectedCard { get; private set; }

	/// <summary>
	/// True while the slot combo UI is open (battlefield mode excluded), the play animation UI is
	/// showing, any popup is open, or the options panel is hidden, as it is throughout the
	/// tutorial.
	/// </summary>
	public bool SurrenderDisabled
	{
		get {
			return 
				(IsComboUIActive() && !Managers.Player.UsingBattlefieldCombos) ||
				PlayUI.activeSelf || 
				Managers.Popup.popupIsOpen ||
				!OptionsUI.activeSelf;
		}
	}

	/// <summary>
	/// Card whose play triggered a rarity or skill tutorial. It is set in ShowCardPlay, read by the
	/// tutorial popups and cleared once a popup has shown.
	/// </summary>
	private CardViewFull tutorialCard;
	/// <summary>
	/// Set by DragCard and cleared by ReleaseCard. While set, OnCardDown lifts the card but skips
	/// the enlarge tween.
	/// </summary>
	private bool simulatingTouchForTutorial;
	private CombatAnimator combatAnimator;
	
	/// <summary>
	/// Builds the empty card indexes, then moves the HUD panels off their resting spots. The right
	/// panel goes 2 right, the top panels 1.5 up and the stars to x = -4, so that BoardDrop can
	/// bring them in with matching relative tweens.
	/// </summary>
	private void Awake()
	{
		hand = new List<GameObject>();
		allCards = new Dictionary<int, GameObject>();
		playerBoard = new Dictionary<int, GameObject>();
		oppBoard = new Dictionary<int, GameObject>();
		
		selectedCard = null;
		card1 = null;
		card2 = null;
		firstSelectedCard = null;
		
		combatAnimator = GetComponent<CombatAnimator>();

		RightButtonsPanel.localPosition += new Vector3(2f, 0f, 0f);

		foreach (Transform pnl in TopButtonPanels) {
			pnl.localPosition += new Vector3(0f, 1.5f, 0f);
		}

		StarsPanel.localPosition = new Vector3(-4, StarsPanel.localPosition.y, StarsPanel.localPosition.z);
		
		isHandLowered = false;
		
		scrollSpeed = 0f;
		isTouching = false;
		touchStartTime = 0f;

		// One card info popup is loaded and kept alive on hide, and is reused by OnCardClick and
		// the skills tutorial. ShowLevel is off for every use.
		cardInfoPopup = Managers.Popup.Load<CardInfoPopup>(CardInfoPopupPrefab);
		cardInfoPopup.DontDestroyOnHide = true;
		cardInfoPopup.ShowLevel = false;

		// The combo result preview opens the same info popup as any other card when clicked.
		ComboResultCard.GetComponent<tk2dUIItem>().OnClickUIItem += OnCardClick;

		Messenger.AddListener("PLAYER_SETTING_UPDATED", OnPlayerSettingsUpdated);
		
		var tutMan = Managers.Tutorial;
		
		// In the tutorial, the combo panel, left slot and play button are registered as
		// highlightable, the options panel is hidden (which also makes SurrenderDisabled true) and
		// auto combo is forced on.
		if (tutMan.IsActive) {
			tutMan.SetHighlightable(ComboUI.transform.Find("PlayCardsPanel").gameObject);
			tutMan.SetHighlightable(LeftCardSlot);
			tutMan.SetHighlightable(PlayButton);
			OptionsUI.SetActive(false);
			Managers.Player.AutoComboSetting = true;
		}
		else {
			// Outside the tutorial, options are shown unless tutorial missions are still running
			// and the player is below the battle speed unlock level.
			OptionsUI.SetActive(!Managers.Mission.TutorialMissionsActive || Managers.Player.Level >= Managers.Player.ConfigData.BattleSpeedUnlockLevel);
		}
		
		AutoPlayButton.IsOn = Managers.Player.AutoPilotSetting;
		updateBattleSpeedButton(Managers.Player.CombatSpeedSetting);
		OpponentCommanderMessage.SetActive(false);
		PlayerCommanderMessage.SetActive(false);
		
		// Provisional visible width from the screen aspect. For 16:9, 1.778 × 6.75 − 5.5 ≈ 6.5
		// units. initialize replaces it with a value taken from the hover area layout.
		Scroller.VisibleAreaLength = Camera.main.aspect * 6.75f - 5.5f;
		
		// Cache rarity drop
		ResourceCache.Load<GameObject>("Prefabs/rare_cardDrop");
		ResourceCache.Load<GameObject>("Prefabs/superRare_cardDrop");
		ResourceCache.Load<GameObject>("Prefabs/epic_cardDrop");
	}
	
	/// <summary>
	/// The map views may be objects that initialize adopted from elsewhere in the scene, so they
	/// are destroyed explicitly along with this view.
	/// </summary>
	private void OnDestroy()
	{
		Messenger.RemoveListener("PLAYER_SETTING_UPDATED", OnPlayerSettingsUpdated);
		
		Destroy(mapIsland.gameObject);
		Destroy(mapBackground.gameObject);
		Destroy(mapSky.gameObject);
	}

	/// <summary>
	/// Fills both leaders' HUD (skills, portraits, deck counts and displays, guides, names,
	/// trophies) and sets up the map background, island and sky. It then registers the fixed UID
	/// entries in allCards. Trophies are applied only when passed, and the map image arguments
	/// matter only when no reusable view exists and campaign is null.
	/// </summary>
	public void initialize(ServiceCombatCardMapData playerModel, ServiceCombatCardMapData opponentModel, int playerDeckSize, int opponentDeckSize, Campaign campaign, int terrainBundleID = 0, string terrainImage = null, string backgroundImage = null, string skyImage = null, TrophyData playerTrophy = null, TrophyData opponentTrophy = null) {
		updateSkillsDisplay(PlayerSkillsPanel, playerModel.BaseStats.Skills);
		updateSkillsDisplay(OpponentSkillsPanel, opponentModel.BaseStats.Skills);
		
		PlayerPortrait.GetComponent<LeaderPortrait>().initialize(playerModel);
		PlayerDeckCount.GetComponent<TextMeshPro>().text = playerDeckSize.ToString();
		PlayerTurnPromt.SetSprite("turn_arrow_off");
		
		OpponentPortrait.GetComponent<LeaderPortrait>().initialize(opponentModel);
		OpponentDeckCount.GetComponent<TextMeshPro>().text = opponentDeckSize.ToString();
		OpponentTurnPrompt.SetSprite("turn_arrow_off");
		
		// Starting values for the counters that DealCards and ShowOpponentDraw later decrement and
		// show.
		playerNumCardsRemaining = playerDeckSize;
		opponentNumCardsRemaining = opponentDeckSize;
		
		PlayerDeckDisplay.Initialize(playerDeckSize, playerModel.BaseCard.Type);
		OpponentDeckDisplay.Initialize(opponentDeckSize, opponentModel.BaseCard.Type);

		PlayerIslandGuide.Init(Managers.Card.GetCardByID(playerModel.CardID), playerModel.Level);
		OpponentIslandGuide.Init(Managers.Card.GetCardByID(opponentModel.CardID), opponentModel.Level);

		// The name frame appears only when EnemyID is above 0. Inside it, the guild frame, name
		// and icon appear only when the guild name is not empty.
		OpponentNameFrame.SetActive(Managers.Combat.CombatData.EnemyID > 0);
		if (OpponentNameFrame.activeSelf) {
			OpponentNameText.text = Managers.Combat.CombatData.EnemyName;
			OpponentGuildFrame.SetActive(Managers.Combat.CombatData.EnemyGuildName != string.Empty);
			if (OpponentGuildFrame.activeSelf) {
				OpponentGuildNameText.text = Managers.Combat.CombatData.EnemyGuildName;
				OpponentGuildIcon.SetSprite(Managers.Guild.GetIcon(Managers.Combat.CombatData.EnemyGuildIcon).Name);
			}
		}
				
		if (playerTrophy != null) {
			PlayerTrophy.Init(playerTrophy);
		}
		
		if (opponentTrophy != null) {
			OpponentTrophy.Init(opponentTrophy);
		}
		
		// Since we salvage the background and sky views, we need to handle re-initializations specially.
		
		var mapBackgrounds = FindObjectsOfType<MapBackground>();
		var availableBackground = mapBackgrounds.FirstOrDefault(x => x != mapBackground);
		
		if (availableBackground != null) {
			availableBackground.transform.SetParent(mapBackground.transform.parent, false);
			availableBackground.transform.localPosition = mapBackground.transform.localPosition;
			Destroy(mapBackground.gameObject);
			mapBackground = availableBackground;
		}
		else if (campaign != null) {
			mapBackground.Init(campaign);
		}
		else {
			mapBackground.Init(backgroundImage, terrainBundleID);
		}
		
		// Same reuse rule for the island view. Nodes are hidden and the lock is cleared whichever
		// instance ends up in use.
		var mapCampaignViews = FindObjectsOfType<MapCampaignView>();
		var availableCampaignView = mapCampaignViews.FirstOrDefault(x => x != mapIsland);
		
		if (availableCampaignView != null) {
			availableCampaignView.transform.SetParent(mapIsland.transform.parent, false);
			availableCampaignView.transform.localPosition = mapIsland.transform.localPosition;
			Destroy(mapIsland.gameObject);
			mapIsland = availableCampaignView;
		}
		else if (campaign != null) {
			mapIsland.Initialize(campaign);
		}
		else {
			mapIsland.Initialize(terrainImage, terrainBundleID);
		}
		
		mapIsland.HideNodes();
		mapIsland.IsLocked = false;
		
		var mapBackgroundViews = FindObjectsOfType<tk2dSlicedSprite>();
		// Only root-level sliced sprites (no parent) count as a reusable sky. Sliced sprites
		// parented anywhere, including under this view, are ignored.
		var availableSky = mapBackgroundViews.FirstOrDefault(x => x != mapSky && x.transform.parent == null);
		
		if (availableSky != null) {
			availableSky.transform.SetParent(mapSky.transform.parent, false);
			availableSky.transform.localPosition = mapSky.transform.localPosition;
			Destroy(mapSky.gameObject);
			mapSky = availableSky;
		}
		else if (!string.IsNullOrEmpty(skyImage)) {
			var resourceBundleID = terrainBundleID;
			// The sky name has its first letter lowercased before use. "Default" becomes
			// "default", which also switches the load to bundle 1; any other name such as "Forest"
			// loads "sky_forest" from terrainBundleID. The IsNullOrEmpty test above keeps
			// Substring(0,1) from running on an empty string.
			if ((skyImage.Substring(0,1).ToLower() + skyImage.Substring(1)).Equals("default")) {
				resourceBundleID = 1;
			}
			Managers.Sprite.LoadSprite<tk2dSlicedSprite>(mapSky, "sky_" + skyImage.Substring(0,1).ToLower() + skyImage.Substring(1), resourceBundleID);
		}
		
		PlayerUID = playerModel.CardUID;
		OpponentUID = opponentModel.CardUID;
		
		// Dictionary.Add throws on an existing key, so each fixed key is removed first. This lets
		// initialize run again without failing.
		allCards.Remove(OpponentUID);
		allCards.Remove(PlayerUID);
		allCards.Add(OpponentUID, OpponentPortrait);
		allCards.Add(PlayerUID, PlayerPortrait);
		allCards.Remove(0);
		allCards.Remove(-100);
		allCards.Add(0, BgeStrip.gameObject);
		allCards.Add(-100, HeroSquadButton);
		
		// Final visible width: twice the x of the hover areas' parent minus the scroller's x. For
		// example, 7 × 2 − (−1) = 15.
		Scroller.VisibleAreaLength = RightScrollHoverArea.transform.parent.localPosition.x * 2f - Scroller.transform.localPosition.x;
	}

	private void OnPlayerSettingsUpdated() {
		CombatAnimator.OnCombatSpeedUpdated();
	}

	/// <summary>
	/// Hides all three skill slots, then fills up to three from the list. Reverse works in place on
	/// the caller's list, so the model's Skills are left in reversed order. The slots show what
	/// were the last three entries, last first.
	/// </summary>
	private void updateSkillsDisplay(Transform skillsPanel, List<ServiceSkillData> skills) {
		
		// hide all skills first
		skillsPanel.Find("Skill1").gameObject.SetActive(false);
		skillsPanel.Find("Skill2").gameObject.SetActive(false);
		skillsPanel.Find("Skill3").gameObject.SetActive(false);
		
		skills.Reverse();
		var count = 0;
		
		foreach (var skill in skills)
		{
			count++;
			// Entries past the third are skipped because only Skill1 to Skill3 exist under the
			// panel.
			if (count > 3) { continue; }
			
			var skillDisplay = skillsPanel.Find("Skill"+count);
			skillDisplay.gameObject.SetActive(true);
			Managers.Sprite.LoadSprite<tk2dSprite>(skillDisplay.Find("Image").GetComponent<tk2dSprite>(), Managers.Card.getSkillIcon(skill.SkillID), 1);
			skillDisplay.Find("Modifier").gameObject.SetActive(skill.HasTraitModifier);
			skillDisplay.Find("IPModifier").gameObject.SetActive(skill.HasIPModifier);
		
		}
	}
	
	public void updateBGEffects(List<ServiceCombatBattlegroundEffectData> effects) {
		BgeStrip.Init(effects);
	}

	/// <summary>
	/// Needs tutorialCard set by ShowCardPlay. If the shared popup is already visible, the new
	/// content is set up in its onHide callback so the visible popup is not changed under the user;
	/// otherwise it is set up and shown at once.
	/// </summary>
	public void ShowCardInfoForSkillsTutorial()
	{
		if (cardInfoPopup.IsVisible) {
			cardInfoPopup.setOnHide(p => {
				cardInfoPopup.Init(tutorialCard.CardData, tutorialCard);
				SetUpCardInfoPopupForSkillsTutorialOnShow();
				SetUpCardInfoPopupForSkillsTutorialOnHide();
				cardInfoPopup.ShowOrQueue();
			});
		}
		else {
			cardInfoPopup.Init(tutorialCard.CardData, tutorialCard);
			SetUpCardInfoPopupForSkillsTutorialOnShow();
			SetUpCardInfoPopupForSkillsTutorialOnHide();
			cardInfoPopup.ShowOrQueue();
		}
	}

	/// <summary>
	/// Tutorial view: touch off, only the chosen skill highlightable, details off, clear
	/// background. After showing, the tutorial state is cleared and "cardInfoShown" is sent so the
	/// tutorial can move on.
	/// </summary>
	private void SetUpCardInfoPopupForSkillsTutorialOnShow()
	{
		cardInfoPopup.IsTouchEnabled = false;
		cardInfoPopup.SetCardSkillHighlightableForTutorial(tutorialSkillIndex);
		cardInfoPopup.ShowDetails = false;
		cardInfoPopup.Background = Color.clear;
			
		cardInfoPopup.setOnAfterShow(p => {
			tutorialCard = null;
			tutorialSkillIndex = -1;
			Managers.Tutorial.EventTriggered("cardInfoShown");
		});
	}

	private void SetUpCardInfoPopupForSkillsTutorialOnHide()
	{
		// Before hiding, every skill icon is renamed "Icon", undoing any renaming done by
		// SetCardSkillHighlightableForTutorial.
		cardInfoPopup.setOnBeforeHide(p => {
			foreach (var icon in cardInfoPopup.Card.SkillIcons)
			{
				icon.name = "Icon";
			}
		});

		// The onAnimationComplete here balances the start that ShowCardPlay left open when the
		// tutorial fired. The popup's normal settings are restored and both callbacks cleared, so
		// later normal uses of the shared popup do not repeat this.
		cardInfoPopup.setOnHide(p => {
			onAnimationComplete();
			cardInfoPopup.IsTouchEnabled = true;
			cardInfoPopup.ShowDetails = true;
			cardInfoPopup.Background = new Color(0f, 0f, 0f, 0.8f);
			cardInfoPopup.setOnAfterShow(null);
			cardInfoPopup.setOnHide(null);
		});
	}

	public void HideCardInfoForSkillsTutorial()
	{
		cardInfoPopup.Hide();
	}

	/// <summary>
	/// Builds the rarity sample list in a fixed order. The first or last entry depends on whether
	/// the mythic rarity tutorial is enabled. A new popup is loaded on every call, and its onHide
	/// closes the animation that ShowCardPlay left open.
	/// </summary>
	public void ShowRarityInfoForTutorial() 
	{
		var cards = new List<Card>();

		if (!Managers.Player.ConfigData.MythicRarityTutorialEnabled) {
			cards.Add(Managers.Card.GetCardByID(10006));
		}

		cards.Add(Managers.Card.GetCardByID(30007));
		cards.Add(Managers.Card.GetCardByID(50019));
		cards.Add(Managers.Card.GetCardByID(40004));

		if (Managers.Player.ConfigData.MythicRarityTutorialEnabled) {
			cards.Add(Managers.Card.GetCardByID(60098));
		}

		cardRarityInfoPopup = Managers.Popup.Load<CardRarityInfoPopup>(null).Init(cards, tutorialCard);
		
		cardRarityInfoPopup.setOnAfterShow(p => {
			tutorialCard = null;
			tutorialSkillIndex = -1;
			Managers.Tutorial.EventTriggered("rarityInfoShown");
		});
		
		cardRarityInfoPopup.setOnHide(p => {
			onAnimationComplete();
		});
		
		cardRarityInfoPopup.Show();
	}

	public void HideRarityInfoForTutorial()
	{
		cardRarityInfoPopup.Hide();
	}

	/// <summary>
	/// Takes a pooled object and initializes it as an in-hand card named after its UID. It is not
	/// registered in any index here; callers add it to allCards and the hand or a board.
	/// </summary>
	private GameObject CreateCard(ServiceCardData data) {
		GameObject cardObj = CardPool.GetAvailableCard ();
		CardViewFull card = cardObj.GetComponent<CardViewFull> ();
		card.initialize(data, CardView.CardStatus.inHand);
		
		// WARNING: Do not add pickup event handlers here, only do them when the card explicitly gets added to the hand
		card.name = "Card " + data.CardUID;
		
		return cardObj;
	}

	/// <summary>
	/// Unregisters the card from every index, undoes state left by other methods, and returns it to
	/// the pool. Alpha is reset because EndGame fades hand cards to 0. Handlers are removed because
	/// DealCards and ShowCardPlay add them, and a pooled object that kept them would fire twice
	/// when reused. Unknown UIDs only log a warning.
	/// </summary>
	private void DestroyCard(int UID){
		if (!allCards.ContainsKey(UID))
		{
			Debug.LogWarning("DestroyCard on a card that's not in allCards dictionary: UID="+UID);
			return;
		}
		
		var card = allCards[UID];
		
		// Remove card from indexes
		if (playerBoard.ContainsValue(card))
			playerBoard.Remove(playerBoard.First(x => x.Value == card).Key);
		
		if (oppBoard.ContainsValue(card))
			oppBoard.Remove(oppBoard.First(x => x.Value == card).Key);
		
		if (hand.Contains(card))
			hand.Remove(card);
		
		allCards.Remove(UID);
		
		// Clean up event handlers and animations, if any
		card.GetComponent<Fader>().alpha = 1f;
		tk2dUIItem control = card.GetComponent<tk2dUIItem>();
		control.OnDownUIItem -= OnCardDown;
		control.OnReleaseUIItem -= OnCardRelease;
		control.OnClickUIItem -= OnCardClick;
		card.GetComponent<tk2dUIDragItem>().enabled = false;
		
		CardPool.ReturnCard(card);
	}

	/// <summary>
	/// Reverse lookup by scanning allCards for the object, then delegates to the UID overload.
	/// </summary>
	private void DestroyCard(GameObject card){
		var pair = allCards.First(x => x.Value == card);
		
		if (pair.Value == null)
		{
			Debug.LogWarning("DestroyCard on a card that's not in allCards dictionary: " + card.name);
			return;
		}
		
		DestroyCard(pair.Key);
	}

	/// <summary>
	/// Public removal by UID. Unknown UIDs are ignored silently, unlike the warning in DestroyCard.
	/// </summary>
	public void RemoveCard(int CardUID)
	{
		if (!allCards.ContainsKey(CardUID))
			return;
		
		DestroyCard(allCards[CardUID]);
	}
	
	/// <summary>
	/// Content length covers the furthest occupied slot on either board plus 1.75 slots of margin,
	/// at 2.15 units per slot. Example: highest key 3 gives (3 + 1.75) × 2.15 = 10.2125. Empty
	/// boards count as 0, giving 3.7625.
	/// </summary>
	private void UpdateBoardSize()
	{
		int maxPosition = Mathf.Max((playerBoard.Count > 0 ? playerBoard.Keys.Max() : 0), (oppBoard.Count > 0 ? oppBoard.Keys.Max() : 0));
		Scroller.ContentLength = ((float)maxPosition + 1.75f) * 2.15f;
	}

	/// <summary>
	/// Overloads taking a tween let the counter be hooked directly as a GoKit start or complete
	/// handler.
	/// </summary>
	private void onAnimationStarted(AbstractGoTween tween) {
		onAnimationStarted();
	}

	private void onAnimationStarted()
	{
		_animationCount++;
	}

	private void onAnimationComplete(AbstractGoTween tween) {
		onAnimationComplete();
	}

	/// <summary>
	/// When the last running animation finishes, VIEW_READY is broadcast with this view as sender.
	/// </summary>
	private void onAnimationComplete() {
		_animationCount--;
		
		if (this._animationCount == 0)
		{
			Messenger<MonoBehaviour>.Broadcast("VIEW_READY", this);
		}
	}

	public bool isReady {
		get {
			return (this._animationCount == 0);
		}
	}

	/// <summary>
	/// Shows traits for any pressed card, but only hand cards are picked up. The card is lifted 0.5
	/// toward negative z and, unless the press is simulated, grown to 1.25× hand scale (0.4 × 1.25
	/// = 0.5 outside the combo UI). COMBAT_CARD_PICKED goes out only when both slots are empty. In
	/// battlefield mode, board cards that combo with it are marked and the hand slides down.
	/// </summary>
	private void OnCardDown(tk2dUIItem item)
	{
		item.GetComponent<CardViewFull>().ShowTraits();

		if (hand.Contains(item.gameObject)) {
			
			// Slide card up off hand
			Go.addTween(new GoTween(item.transform, 0.05f, new GoTweenConfig().position(new Vector3(0f, 0f, -0.5f), true)));
			if (!simulatingTouchForTutorial) {
				Go.addTween(new GoTween(item.transform, 0.05f, new GoTweenConfig().scale(CardInHandScale(hand.IndexOf(item.gameObject), -1) * 1.25f, false)));
			}

			Managers.Audio.PlaySound("Combat/cardbabies_select_card");			
			selectedCard = item.gameObject;
			if (card1 == null && card2 == null) {
				Messenger<int>.Broadcast("COMBAT_CARD_PICKED", item.GetComponent<CardView>().cardUID);
			}
			draggedCard = item;
			
			if (Managers.Player.UsingBattlefieldCombos) {
				HighlightComboCards(item.GetComponent<CardView>().cardID);
				LowerHand();
			}
		}
	}

	/// <summary>
	/// Board cards only hide traits. For hand cards the checks run in this order. A card already in
	/// a slot is re-placed if the info popup is open, otherwise sent back to hand. Next come the
	/// left slot area, then the right slot area. In battlefield mode the drop is resolved by
	/// HandleCardRelease; otherwise the card returns to hand. The hand is raised last in every hand
	/// case.
	/// </summary>
	private void OnCardRelease(tk2dUIItem item)
	{
		item.GetComponent<CardViewFull>().HideTraits();

		if (!hand.Contains(item.gameObject)) {
			return;
		}
		
		selectedCard = null;
		UnhighlightComboCards();
		draggedCard = null;
		ComboThumbnail.HideCard();
		
		if (item.gameObject == card1 || item.gameObject == card2) {
			if (cardInfoPopup.IsVisible) {
				StartCoroutine(SelectCard(item.GetComponent<CardView>().cardUID, item.gameObject == card1 ? 1 : 2));
			}
			else {
				StartCoroutine(MoveCardToHand(item.gameObject));
			}
		}
		else if (ComponentContainsItem(LeftCardSlot, item)) {
			StartCoroutine(SelectCard(item.GetComponent<CardView>().cardUID, 1));
		}
		else if (ComponentContainsItem(RightCardSlot, item)) {
			StartCoroutine(SelectCard(item.GetComponent<CardView>().cardUID, 2));
		}
		else if (Managers.Player.UsingBattlefieldCombos) {
			isTouching = false;
			HandleCardRelease(item);
		}
		else {
			StartCoroutine(MoveCardToHand(item.gameObject));
		}

		RaiseHand();
	}

	/// <summary>
	/// Does nothing during the tutorial or for cards with health at or below 0 or marked dead. A
	/// card with a banner gets a comment naming the card it was checked against, and an image
	/// matching the banner type.
	/// </summary>
	public void OnCardClick(tk2dUIItem item)
	{
		if (Managers.Tutorial.IsActive) {
			return;
		}
		
		// Avoid popping up info for dead cards
		if (item.GetComponent<CardViewFull>().GetCombatStatus("health") <= 0 || item.GetComponent<CardViewFull>().status == CardView.CardStatus.dead) {
			return;
		}
	
		string comment = null;
		string commentImage = null;
		
		// The partner named in the comment: the first selected card if any, otherwise whichever
		// slot is filled. When none is found, a generic localized phrase is used.
		var otherCard = firstSelectedCard ? firstSelectedCard : (card1 == null ? card2 : card1);
		
		if (item.GetComponent<CardViewFull>().banner != CardView.Banner.none) {
			comment = item.GetComponent<CardViewFull>().banner == CardView.Banner.noCombo ? LocalizationUtil.LocalizeUI("Does not combo with") : LocalizationUtil.LocalizeUI("Requires research with");
			comment += (otherCard == null ? "\n" + LocalizationUtil.LocalizeUI("the other card") + "." : "\n" + otherCard.GetComponent<CardViewFull>().cardName + ".");
			
			switch (item.GetComponent<CardViewFull>().banner) {
			case CardView.Banner.noCombo:
				commentImage = "banner_stop";
				break;
			case CardView.Banner.needsResearch:
				commentImage = "banner_research";
				break;
			}
		}
		
		// Opponent status is decided by membership in oppBoard, so hand and player board cards
		// count as the player's.
		cardInfoPopup.IsOpponentCard = oppBoard.ContainsValue(item.gameObject);
		cardInfoPopup.Init(item.GetComponent<CardViewFull>().CardData, item.GetComponent<CardViewFull>(), comment, commentImage).Show();
	}

	/// <summary>
	/// Tests the item's x and y against the container's BoxCollider bounds, using the container's
	/// own z so depth differences never fail the test. A container without a BoxCollider never
	/// contains anything.
	/// </summary>
	private bool ComponentContainsItem(GameObject container, tk2dUIItem item)
	{
		var collider = container.GetComponent<BoxCollider>();
		if (collider == null)
			return false;
		
		var colliderBounds = collider.bounds;
		return colliderBounds.Contains( new Vector3(item.transform.position.x, item.transform.position.y, container.transform.position.z));
	}

	/// <summary>
	/// Battlefield drop. If the hand was not lowered, the card returns to hand. Dropped on a board
	/// card: a researched combo plays both UIDs, a known but unresearched combo sends the card
	/// back, and no combo plays the card alone with 0 as the second UID. Dropped elsewhere, it
	/// plays alone.
	/// </summary>
	private void HandleCardRelease(tk2dUIItem item) {

		ComboThumbnail.HideCard();
		HideComboTooltip();

		var cardUID = item.GetComponent<CardView>().cardUID;
		var cardID = item.GetComponent<CardView>().cardID;
		var pickedCard = GetBattlefieldComboCard(item);

		if (!isHandLowered) {
			StartCoroutine(MoveCardToHand(item.gameObject));
		}
		else if (pickedCard != null) {
			if (IsResearchedCombo(cardID, pickedCard.cardID)) {
				Messenger<int, int, bool>.Broadcast("COMBAT_CARD_PLAY", cardUID, pickedCard.cardUID, false);
				if (Managers.Tutorial.IsActive) {
					Managers.Tutorial.EventTriggered("cardSelected");
				}
			}
			else if (HasCombo(cardID, pickedCard.cardID)) {
				StartCoroutine(MoveCardToHand(item.gameObject));
			}
			else {
				Messenger<int, int, bool>.Broadcast("COMBAT_CARD_PLAY", cardUID, 0, false);
				if (Managers.Tutorial.IsActive) {
					Managers.Tutorial.EventTriggered("cardSelected");
				}
			}
		}
		else {
			Messenger<int, int, bool>.Broadcast("COMBAT_CARD_PLAY", cardUID, 0, false);
			if (Managers.Tutorial.IsActive) {
				Managers.Tutorial.EventTriggered("cardSelected");
			}
		}
	}

	/// <summary>
	/// First player board card whose collider bounds contain the dragged card's position, in
	/// dictionary enumeration order. A null item, as in Update when nothing is dragged, returns
	/// null.
	/// </summary>
	private CardViewFull GetBattlefieldComboCard(tk2dUIItem item) {
		if (item == null) return null;
		var cardID = item.GetComponent<CardView>().cardID;

		foreach (var obj in playerBoard.Values) {
			if (item.gameObject == obj) continue;
			var otherCard = obj.gameObject.GetComponent<CardViewFull>();
			if (ComponentContainsItem(obj, item)) {
				return otherCard;
			}
		}

		return null;
	}

	/// <summary>
	/// Same hit test against the other cards in the hand, used by Update only when no board card is
	/// under the dragged card.
	/// </summary>
	private CardViewFull GetHandComboCard(tk2dUIItem item) {
		if (item == null) return null;
		var cardID = item.GetComponent<CardViewFull>().cardID;

		foreach (var obj in hand) {
			if (obj == item.gameObject) continue;
			var otherCard = obj.gameObject.GetComponent<CardViewFull>();
			if (ComponentContainsItem(obj, item)) {
				return otherCard;
			}
		}

		return null;
	}

	/// <summary>
	/// Marks each player board card for the given card ID. A researched combo gets the looping
	/// highlight effect, a known but unresearched combo gets the needs-research banner, and a card
	/// with no combo has its banner cleared. UnhighlightComboCards undoes this.
	/// </summary>
	private void HighlightComboCards(int card_id) {
		foreach (var obj in playerBoard.Values) {
			var otherCard = obj.gameObject.GetComponent<CardView>();
			if (HasCombo(card_id, otherCard.cardID)) {
				if (IsResearchedCombo(card_id, otherCard.cardID)) {
					otherCard.showEffect("Prefabs/comboHighlightLoop", string.Empty, "comboHighlight", true);
				} else {
					otherCard.banner = CardView.Banner.needsResearch;
				}
			}
			else {
				otherCard.banner = CardView.Banner.none;
			}
		}
	}

	/// <summary>
	/// False when the pair has no combo at all, so callers check HasCombo separately to tell
	/// "unresearched" from "none".
	/// </summary>
	private bool IsResearchedCombo(int card_id1, int card_id2) {
		Combo combo = Managers.Combo.GetComboResult(card_id1, card_id2);
		return combo != null ? Managers.Combo.IsComboInInventory(combo) : false;
	}

	private bool HasCombo(int card_id1, int card_id2) {
		Combo combo = Managers.Combo.GetComboResult(card_id1, card_id2);
		return combo != null;
	}

	private void UnhighlightComboCards() {
		foreach (var obj in playerBoard.Values) {
			var otherCard = obj.gameObject.GetComponent<CardView>();
			otherCard.stopEffect("comboHighlight");
			otherCard.banner = CardView.Banner.none;
		}
	}
	
	/// <summary>
	/// Sends both slot cards back. Each MoveCardToHand ends with ComboUIUpdated, which resets the
	/// combo UI once both slots are empty.
	/// </summary>
	private void ClearComboUI()
	{
		if (card1 != null)
		{
			StartCoroutine(MoveCardToHand(card1));
		}
		
		if (card2 != null)
		{
			StartCoroutine(MoveCardToHand(card2));
		}
	}

	/// <summary>
	/// Clears the slots and result preview, re-enables every hand card, clears banners and
	/// broadcasts COMBAT_CARD_UNSELECTED. firstSelectedCard is left unchanged.
	/// </summary>
	private void ResetComboUI()
	{
		card1 = null;
		card2 = null;
		ComboResultCard.SetActive(false);
		
		EnableAllCardsInHand();
		RemoveAllComboStatusBanners();
		
		Messenger.Broadcast("COMBAT_CARD_UNSELECTED");
	}

	/// <summary>
	/// Returns the play animation to its "Off" state and makes the three display cards fully
	/// transparent until PlayComboResultCard fades them in.
	/// </summary>
	private void ResetPlayUI() {
		DorvaDex.MilaNex.Assert(PlayComboAnimator.runtimeAnimatorController != null, "Combo animator has no controller");
		PlayComboAnimator.Play("Off");
		PlayResultCard.GetComponent<CardView>().color = Color.clear;
		PlayLeftCard.GetComponent<CardView>().color = Color.clear;
		PlayRightCard.GetComponent<CardView>().color = Color.clear;
	}

	/// <summary>
	/// Undoes DealCards' hidden state: each hand card is active, clickable, face up and back on the
	/// Default layer.
	/// </summary>
	private void ResetHand() {
		foreach (var obj in hand) {
			obj.SetActive(true);
			obj.GetComponent<BoxCollider>().enabled = true;
			obj.GetComponent<CardViewFull>().showCardFront();
			ScreenUtil.SetLayer(obj.gameObject, "Default", true);
		}
	}
	
	/// <summary>
	/// comboUIActive also switches CardInHandPosition, CardInHandRotation and CardInHandScale to
	/// the straight combo layout. Battlefield mode shows the hand drop zone instead of the slot
	/// panel.
	/// </summary>
	private void ShowComboUI()
	{
		comboUIActive = true;
		if (Managers.Player.UsingBattlefieldCombos) {
			CardsInHandCollider.SetActive(true);
		} else {
			ComboUI.SetActive(true);
		}
	}

	private void HideComboUI()
	{
		comboUIActive = false;
		if (Managers.Player.UsingBattlefieldCombos) {
			CardsInHandCollider.SetActive(false);
		} else {
			ComboUI.SetActive(false);
		}
	}
	
	private bool IsComboUIActive()
	{
		return comboUIActive;
	}
	
	/// <summary>
	/// Runs only in battlefield mode with no popup open. With touch enabled and no card dragged, it
	/// tracks a plain press on the hand and returns. While dragging, it raises or lowers the hand
	/// and scrolls at the screen edges. It then previews the combo under the dragged card. With
	/// touch disabled the drag block is skipped, and a null draggedCard finds no target, so the
	/// preview is hidden.
	/// </summary>
	private void Update()
	{
		if (!Managers.Player.UsingBattlefieldCombos || Managers.Popup.popupIsOpen) return;
		
		if (Managers.Screen.TouchEnabled) {
			if (draggedCard == null) {
				if (HandEnabled) {
					// Canceled stands for "no event this frame". The first touch wins; otherwise
					// mouse button 0 down or up is mapped to Began or Ended.
					var touchEvent = TouchPhase.Canceled;
					if (Input.touchCount > 0) {
						touchEvent = Input.touches[0].phase;
					}
					else {
						if (Input.GetMouseButtonDown(0)) {
							touchEvent = TouchPhase.Began;
						}
						else if (Input.GetMouseButtonUp(0)) {
							touchEvent = TouchPhase.Ended;
						}
					}
					
					if (touchEvent == TouchPhase.Began) {
						touchStartTime = Time.time;
						isTouching = true;
					}
					else if (touchEvent == TouchPhase.Ended) {
						if (isTouching) {
							if (!Managers.Tutorial.IsActive){
								RaiseHand();
							}
						}
						isTouching = false;
					}
					
					// Example: pressed at t = 10.0, so from any frame after t = 10.25 the hand is
					// pushed 3 units down until release. LowerHand's guard keeps this from
					// restarting the slide each frame.
					if (isTouching && Time.time - touchStartTime > 0.25f) {
						if (!Managers.Tutorial.IsActive) {
							LowerHandOffscreen();
						}
					}
				}
				
				return;
			}

			// Inside the hand drop zone the card is being taken back, so the hand comes up and no
			// combo preview shows. Outside it the hand goes down and, if the card sits in an edge
			// zone, the board scrolls; otherwise any scroll momentum decays.
			if (ComponentContainsItem(CardsInHandCollider, draggedCard)) {
				RaiseHand();
				ComboThumbnail.HideCard();
				HideComboTooltip();
			}
			else {
				LowerHand();
				
				if (ComponentContainsItem(LeftScrollHoverArea, draggedCard)) {
					ScrollBoard(true);
				} else if (ComponentContainsItem(RightScrollHoverArea, draggedCard)) {
					ScrollBoard(false);
				} else {
					EndScroll();
				}
			}
		}
		
		// Preview for the card under the drag. A researched combo shows a thumbnail of the result
		// computed by Managers.Combat from the two UIDs. A known but unresearched combo shows the
		// research tooltip. Anything else hides both.
		CardViewFull pickedCard = GetBattlefieldComboCard(draggedCard);
		if (pickedCard == null) {
			pickedCard = GetHandComboCard(draggedCard);
		}
		if (pickedCard == null) {
			ComboThumbnail.HideCard();
			HideComboTooltip();
		} else if (HasCombo(draggedCard.GetComponent<CardView>().cardID, pickedCard.cardID)) {
			if (IsResearchedCombo(draggedCard.GetComponent<CardView>().cardID, pickedCard.cardID)) {
				HideComboTooltip();
				ServiceComboCardData mockCardData = Managers.Combat.GetComboResult(draggedCard.GetComponent<CardView>().cardUID, pickedCard.cardUID);
				ComboThumbnail.SetCard(mockCardData, pickedCard, draggedCard.transform);
			} else {
				ComboThumbnail.HideCard();
				ShowComboTooltip(LocalizationUtil.LocalizeUI("Research This Combo"), "banner_research", draggedCard.transform);
			}
		} else {
			ComboThumbnail.HideCard();
			HideComboTooltip();
		}
	}
	
	/// <summary>
	/// Parents the tooltip to the card and counters the card's scale so the tooltip keeps a fixed
	/// size whatever the card's scale. For a card at 0.5 scale, invScale is 2: the tooltip starts
	/// at local scale 2.5 and tweens to 2 over 0.15 s.
	/// </summary>
	private void ShowComboTooltip(string msg, string bannerImage, Transform activeCard) {
		ComboTooltip.SetParent(activeCard.transform, false);
		Vector3 invScale = new Vector3(1f / activeCard.localScale.x, 1f / activeCard.localScale.y, 1f / activeCard.localScale.z);
		ComboTooltip.localPosition = new Vector3(0f, 3.6f, -1f);
		ComboTooltip.localScale = 1.25f * invScale;
		ComboTooltip.GetComponentInChildren<TextMeshPro>().text = msg;
		ComboTooltip.GetComponentInChildren<tk2dSprite>().SetSprite(bannerImage);
		ComboTooltip.gameObject.SetActive (true);
		Go.addTween(new GoTween(ComboTooltip, 0.15f, new GoTweenConfig().scale(invScale, false).setEaseType(GoEaseType.QuadInOut)));
	}
	
	/// <summary>
	/// Detaches the tooltip from the card it was parented to by ShowComboTooltip.
	/// </summary>
	private void HideComboTooltip() {
		ComboTooltip.gameObject.SetActive(false);
		ComboTooltip.SetParent(null);
	}

	/// <summary>
	/// Pushes the hand further down than a drag does (3 units instead of 2), used for a long press
	/// in Update.
	/// </summary>
	private void LowerHandOffscreen()
	{
		LowerHand(3f);
	}
	
	/// <summary>
	/// Battlefield mode only. Repeat calls while lowered do nothing, so repeated calls from Update
	/// do not restart the slide. The container position recorded on the first call is the base for
	/// both the lowered target and RaiseHand's return. A nonzero selectedCardUID must be in
	/// allCards; that card then gets a 0.2 upward nudge.
	/// </summary>
	public void LowerHand(float offset = 2f, int selectedCardUID = 0)
	{
		if (!Managers.Player.UsingBattlefieldCombos) return;
		
		// Avoid queuing multiple slides
		if (isHandLowered) { 
			return;
		}

		isHandLowered = true;
		
		if (startHandPosition == Vector3.zero) {
			startHandPosition = CardsInHandContainer.position;
		}
		
		Vector3 pos = startHandPosition;
		pos.y -= offset;
		
		Go.killAllTweensWithTarget(CardsInHandContainer);
		Go.addTween(new GoTween(CardsInHandContainer, 0.1f, new GoTweenConfig().localPosition(pos).setEaseType(GoEaseType.QuadOut)));
		
		if (selectedCardUID != 0) {
			var selectedCard = allCards[selectedCardUID];
			
			if (selectedCard != null) {
				var wiggle = selectedCard.transform.position + new Vector3(0f, 0.2f, 0f);
				GoTweenChain wiggleChain = new GoTweenChain();
				wiggleChain.autoRemoveOnComplete = true;
				wiggleChain.append(new GoTween(selectedCard.transform, 0.1f, new GoTweenConfig().position(wiggle).setEaseType(GoEaseType.QuadOut)));
				wiggleChain.play();
			}
		}
	}
	
	/// <summary>
	/// Mirror of LowerHand: only in battlefield mode and only when lowered. Existing container
	/// tweens are killed so the two slides never run together.
	/// </summary>
	private void RaiseHand()
	{
		if (!Managers.Player.UsingBattlefieldCombos) return;
		
		// Avoid queuing multiple slides
		if (!isHandLowered) {
			return;
		}
		
		isHandLowered = false;
		
		Go.killAllTweensWithTarget(CardsInHandContainer);
		Go.addTween(new GoTween(CardsInHandContainer, 0.1f, new GoTweenConfig().localPosition(startHandPosition).setEaseType(GoEaseType.QuadOut)));
	}
	
	/// <summary>
	/// Opens the slot combo UI. It needs HandEnabled and at least one card. Combo state and hand
	/// appearance are reset before ShowComboUI so the layout helpers already return combo
	/// positions. The container collider is turned off while open, and every card tweens together
	/// in 0.1 s and becomes draggable. In the tutorial, "handShown" fires when the flow completes.
	/// </summary>
	public void ExpandHand()
	{
		if (!HandEnabled) {
			return;
		}
		
		if (hand.Count == 0) {
			return;
		}
		
		ResetComboUI();
		ResetHand();
		ShowComboUI();

		CardsInHandContainer.GetComponent<Collider>().enabled = false;
		
		GoTweenFlow cardsFlow = new GoTweenFlow();
		
		Managers.Audio.PlaySound("Combat/cardbabies_combo_menu");
		
		for (int i = 0; i < hand.Count; i++) {
			Go.killAllTweensWithTarget(hand[i].transform);
			
			GoTween smallToLarge = new GoTween(hand[i].transform, 0.1f, new GoTweenConfig().scale(CardInHandScale(i), false)
			                                                                               .localPosition(CardInHandPosition(i))
				                                                                           .localEulerAngles(CardInHandRotation(i))
				                                                                           .setEaseType(GoEaseType.QuadOut));
			cardsFlow.insert(0f, smallToLarge);
			hand[i].GetComponent<tk2dUIDragItem>().enabled = true;
		}
		
		if (Managers.Tutorial.IsActive) {
			cardsFlow.setOnCompleteHandler(a => {
				Managers.Tutorial.EventTriggered("handShown");
			});
		}
		
		cardsFlow.play();
	}
	
	/// <summary>
	/// Closes the combo UI and tweens cards back to the fanned layout with dragging off. The
	/// container collider is re-enabled only after the 0.1 s tween, so taps during the tween do not
	/// reach it.
	/// </summary>
	public IEnumerator MinimizeHand()
	{
		ResetComboUI();
		HideComboUI();
		
		for (int i = 0; i < hand.Count; i++) {
			Go.addTween(new GoTween(hand[i].transform, 0.1f, new GoTweenConfig().scale(CardInHandScale(i), false)
			                                                                    .localPosition(CardInHandPosition(i))
			                                                                    .localEulerAngles(CardInHandRotation(i))
				                                                                .setEaseType(GoEaseType.QuadOut)));
			hand[i].GetComponent<tk2dUIDragItem>().enabled = false;
		}
		
		yield return new WaitForSeconds(0.1f);
		CardsInHandContainer.GetComponent<Collider>().enabled = true;
	}
	
	/// <summary>
	/// Only acts while the combo UI is open and the UID is in the hand. Slot 0 means "next free":
	/// left if empty, else right. A card with a banner cannot combo. A timed popup names the
	/// partner in place of {x} (a generic name when that slot is empty), and the card goes back to
	/// hand. Otherwise it is placed, the tutorial is told, and listeners get the new selection.
	/// </summary>
	public IEnumerator SelectCard(int CardUID, int slot = 0)
	{
		if (!IsComboUIActive()) {
			yield break;
		}
		
		GameObject card = hand.Find(x => x.GetComponent<CardView>().cardUID == CardUID);
		
		if (card == null) {
			yield break;
		}
		
		if (slot == 0) {
			slot = (card1 == null) ? 1 : 2;
		}
		
		if (card.GetComponent<CardViewFull>().banner != CardView.Banner.none) {
			var otherCard = (slot == 1 ? card2 : card1);
			var msg = (card.GetComponent<CardViewFull>().banner == CardView.Banner.noCombo) ? LocalizationUtil.getLocalizedString("Messages/No Combo Battle Message") : LocalizationUtil.getLocalizedString("Messages/Research Combo Message");
			var cardName = (otherCard == null) ? LocalizationUtil.getLocalizedString("Messages/Other Card") : otherCard.GetComponent<CardViewFull>().cardName;
			msg = msg.Replace("{x}", cardName);
			Managers.Popup.Message(msg, null, null, 4f, 0f, 600f, 208f, false);
			
			yield return StartCoroutine(MoveCardToHand(card));
		}
		else {
			yield return StartCoroutine(MoveCardToSlot(card, slot));
			
			if (Managers.Tutorial.IsActive) {
				Managers.Tutorial.EventTriggered("cardSelected");
			}
			
			ComboUIUpdated();
		}
	}
	
	private IEnumerator MoveCardToHand(GameObject card)
	{
		// Slot and first-selected references are cleared before the tween, so ComboUIUpdated at
		// the end sees the card as already back.
		if (card == card1) {
			card1 = null;
		}
		
		if (card == card2) {
			card2 = null;
		}
		
		if (firstSelectedCard == card) {
			firstSelectedCard = null;
		}
		
		int index = hand.IndexOf(card);
		// A card no longer in the hand, such as one just played, is left alone, and ComboUIUpdated
		// is not called for it.
		if (index < 0) {
			yield break;
		}
		
		Vector3 position = CardInHandPosition(index);
		float scale = CardInHandScale(index);
		
		Go.addTween(new GoTween(card.transform, 0.125f, new GoTweenConfig().localPosition(position).scale(scale).setEaseType(GoEaseType.QuadOut)));
		
		yield return new WaitForSeconds(0.125f);
		ComboUIUpdated();
	}
	
	/// <summary>
	/// Puts the card in a slot and sends displaced cards back. Example: A went in first (left), B
	/// right, then C goes left: B is sent back because A was first selected, then A is sent back,
	/// leaving C alone on the left. If B had been first instead, only A would be replaced. A card
	/// moved from one slot to the other is cleared from its old slot.
	/// </summary>
	private IEnumerator MoveCardToSlot(GameObject card, int slot)
	{
		if (slot == 1) {
			if (card1 && card2 && card1 == firstSelectedCard && card != card2 && card != card1) {
				StartCoroutine(MoveCardToHand(card2));
			}
			if (card1 && card1 != card) {
				StartCoroutine(MoveCardToHand(card1));
			}
			if (card2 == card) {
				card2 = null;
			}
			card1 = card;
		}
		else {	
			if (card1 && card2 && card2 == firstSelectedCard && card != card1 && card != card2) {
				StartCoroutine(MoveCardToHand(card1));
			}
			if (card2 != null && card2 != card) {
				StartCoroutine(MoveCardToHand(card2));
			}
			if (card1 == card) {
				card1 = null;
			}
			card2 = card;
		}

		if (firstSelectedCard == null) {
			firstSelectedCard = card;
		}
		
		// Slot 2 means the right slot; any other value uses the left. The card takes the slot's
		// world position and world scale.
		Vector3 position = (slot == 2) ? RightCardSlot.transform.position : LeftCardSlot.transform.position;
		Vector3 scale = (slot == 2) ? RightCardSlot.transform.lossyScale : LeftCardSlot.transform.lossyScale;

		Go.addTween(new GoTween(card.transform, 0.125f, new GoTweenConfig().position(position).scale(scale).setEaseType(GoEaseType.QuadOut)));

		yield return new WaitForSeconds(0.125f);
	}

	/// <summary>
	/// Tells listeners the current slot state: both filled sends both UIDs, one filled sends that
	/// UID, and none resets the combo UI.
	/// </summary>
	private void ComboUIUpdated() {
		if (card1 != null && card2 != null) {
			Messenger<int, int>.Broadcast("COMBAT_COMBO_SELECTED", card1.GetComponent<CardView>().cardUID, card2.GetComponent<CardView>().cardUID);
		}
		else {
			var aloneCard = card1 == null ? card2 : card1;
			if (aloneCard != null) {
				Messenger<int>.Broadcast("COMBAT_CARD_SELECTED", aloneCard.GetComponent<CardView>().cardUID);
			}
			else {
				ResetComboUI();
			}
		}
	}

	/// <summary>
	/// Sets each hand card's banner and highlight from server-style UID lists, skipping cards in
	/// slots. The first rule that matches wins: the reference card itself gets nothing; a learned
	/// partner gets the highlight loop, but only in battlefield mode; an unlearned one gets
	/// needs-research; an invalid one gets no-combo in slot mode and nothing in battlefield mode.
	/// </summary>
	public void ShowComboStatusBannerForCardsInHand(int cardUID, List<int> learnedCardUIDs, List<int> unlearnedCardUIDs, List<int> invalidCardUIDs) {
		for (int i = 0; i < hand.Count; i++) {
			if (hand[i] == card1 || hand[i] == card2) {
				continue;
			}

			CardView cardView = hand[i].GetComponent<CardView>();
			if (cardView.cardUID == cardUID) {
				cardView.banner = CardView.Banner.none;
				cardView.stopEffect("comboHighlight");
			} else if (Managers.Player.UsingBattlefieldCombos && learnedCardUIDs.Contains(cardView.cardUID)) {
				cardView.banner = CardView.Banner.none;
				cardView.stopEffect("comboHighlight");
				cardView.showEffect("Prefabs/comboHighlightLoop", string.Empty, "comboHighlight", true);
			} else if (unlearnedCardUIDs.Contains(cardView.cardUID)) {
				cardView.banner = CardView.Banner.needsResearch;
				cardView.stopEffect("comboHighlight");
			} else if (invalidCardUIDs.Contains(cardView.cardUID)) {
				cardView.banner = (Managers.Player.UsingBattlefieldCombos ? CardView.Banner.none : CardView.Banner.noCombo);
				cardView.stopEffect("comboHighlight");
			} else {
				cardView.banner = CardView.Banner.none;
				cardView.stopEffect("comboHighlight");
			}
		}
	}

	/// <summary>
	/// A null card hides the result preview; otherwise the preview is filled as an in-slot card and
	/// shown.
	/// </summary>
	public void DisplayComboResult(ServiceCardData card) {
		if (card == null) {
			ComboResultCard.SetActive(false);
		} else {
			ComboResultCard.GetComponent<CardViewFull>().initialize(card, CardView.CardStatus.inSlot);
			ScreenUtil.SetSortingLayer(ComboResultCard, ScreenUtil.GetSortingLayer(ComboUI), true);	// make sure this shows up behind the play button
			ComboResultCard.SetActive(true);
		}
	}

	public void RemoveAllComboStatusBanners() {
		foreach (var obj in hand) {
			obj.GetComponent<CardView>().banner = CardView.Banner.none;
			obj.GetComponent<CardView>().stopEffect("comboHighlight");
		}
	}

	/// <summary>
	/// Listed UIDs are enabled and unlisted ones disabled, except that battlefield mode enables
	/// every card. The selected and slotted cards are left as they are.
	/// </summary>
	public void EnableCardsInHand(List<int> cardUIDs)
	{
		for (int i = 0; i < hand.Count; i++) {
			if (hand[i] == selectedCard || hand[i] == card1 || hand[i] == card2) {
				continue;
			}
			
			var handCard = hand[i].GetComponent<CardView>();
			
			if (cardUIDs.Contains(handCard.cardUID)) {
				EnableCard(handCard.gameObject);
			}
			else if (Managers.Player.UsingBattlefieldCombos) {
				EnableCard(handCard.gameObject);
			}
			else {
				DisableCard(handCard.gameObject);
			}
		}
	}

	/// <summary>
	/// Enabling also turns dragging on. Disabling only calls disable on the view and leaves the
	/// drag item as it was.
	/// </summary>
	private void EnableCard(GameObject o)
	{
		o.GetComponent<CardView>().enable();
		o.GetComponent<tk2dUIDragItem>().enabled = true;
	}
	
	private void DisableCard(GameObject o)
	{
		o.GetComponent<CardView>().disable();
	}
	
	public void EnableAllCardsInHand()
	{
		foreach (var obj in hand) {
			EnableCard(obj);
		}
	}
	
	/// <summary>
	/// Sends the two slot UIDs, 0 for an empty slot. Unity's implicit bool also treats a destroyed
	/// object as empty. Nothing is sent when both are empty.
	/// </summary>
	public void PlayCard() {
		var UID1 = (card1 ? card1.GetComponent<CardView>().cardUID : 0);
		var UID2 = (card2 ? card2.GetComponent<CardView>().cardUID : 0);
		
		if (UID1 == 0 && UID2 == 0) {
			return;
		}

		Messenger<int, int, bool>.Broadcast("COMBAT_CARD_PLAY", UID1, UID2, false);
	}

	/// <summary>
	/// Both the Clear and Cancel buttons are ignored during the tutorial.
	/// </summary>
	public void ClearCard()	{
		if (Managers.Tutorial.IsActive) {
			return;
		}
		
		ClearComboUI ();
	}

	public void CancelCard() {
		if (Managers.Tutorial.IsActive) {
			return;
		}
		
		StartCoroutine (MinimizeHand ());
	}
	
	/// <summary>
	/// Opening animation, counted as one tracked animation. After 0.5 s, the leader guides are
	/// centred on their portraits and hidden, the background zooms to 1.4 then settles at 1.25, and
	/// the overlay darkens to 50% black. The stars slide +4, the right buttons −2 and the top
	/// panels −1.5 (reversing Awake's offsets), and the deck displays drop in at 0.5 s. The
	/// coroutine finishes when the whole flow's duration has passed.
	/// </summary>
	public IEnumerator BoardDrop() {
		
		onAnimationStarted();

		yield return new WaitForSeconds(0.5f);
		
		GoTweenFlow boardDropAnim = new GoTweenFlow();
		boardDropAnim.autoRemoveOnComplete = true;
		
		// Move conversation bubbles back to the center position
		var PGBounds = PlayerIslandGuide.Portrait.GetBounds();
		var HPBounds = PlayerPortrait.GetComponent<LeaderPortrait>().portrait.GetBounds();
		// The offset between the two bounds centres moves the guide so its portrait centre lines
		// up with the leader portrait's centre, with z pushed back to 10.
		PlayerIslandGuide.transform.localPosition = new Vector3(HPBounds.center.x - PGBounds.center.x, HPBounds.center.y - PGBounds.center.y, 10f);
		PlayerIslandGuide.gameObject.SetActive(false);
		
		var OGBounds = OpponentIslandGuide.Portrait.GetBounds();
		var OPBounds = OpponentPortrait.GetComponent<LeaderPortrait>().portrait.GetBounds();
		OpponentIslandGuide.transform.localPosition = new Vector3(OPBounds.center.x - OGBounds.center.x, OPBounds.center.y - OGBounds.center.y, 10f);
		OpponentIslandGuide.gameObject.SetActive(false);
		
		// Zoom in on the center like a camera
		GoTweenChain zoomInAnim = new GoTweenChain();
		zoomInAnim.autoRemoveOnComplete = true;
		zoomInAnim.append(new GoTween(Background, 0.5f, new GoTweenConfig().scale(1.4f).setEaseType(GoEaseType.QuadIn)));
		zoomInAnim.append(new GoTween(Background, 0.2f, new GoTweenConfig().scale(1.25f).setEaseType(GoEaseType.QuadOut)));
		boardDropAnim.insert(0f, zoomInAnim);
		
		// Darken screen
		var overlay = Background.Find("Overlay").GetComponent<tk2dSlicedSprite>();
		boardDropAnim.insert(0f, new GoTween(overlay, 0.5f, new GoTweenConfig().colorProp("color", new Color(0f, 0f, 0f, 0.5f)).setEaseType(GoEaseType.QuadInOut)));

		// Animate hero stars in
		GoTweenChain popInAnim = new GoTweenChain();
		popInAnim.autoRemoveOnComplete = true;
		popInAnim.append(new GoTween(StarsPanel, 0.4f, new GoTweenConfig().localPosition(new Vector3(4, 0f, 0f), true).scale(new Vector3(1.35f, 1f, 1f)).setEaseType(GoEaseType.QuadIn)));
		popInAnim.append(new GoTween(StarsPanel, 0.2f, new GoTweenConfig().scale(1f).setEaseType(GoEaseType.QuadOut)));
		boardDropAnim.insert(0.15f, popInAnim);
		
		// Animate buttons in
		GoTweenFlow buttonsInAnim = new GoTweenFlow();
		buttonsInAnim.autoRemoveOnComplete = true;
		buttonsInAnim.insert(0f, new GoTween(RightButtonsPanel, 0.4f, new GoTweenConfig().localPosition(new Vector3(-2, 0f, 0f), true).scale(new Vector3(1.35f, 1f, 1f)).setEaseType(GoEaseType.QuadIn)));
		buttonsInAnim.insert(0.4f, new GoTween(RightButtonsPanel, 0.2f, new GoTweenConfig().scale(1f).setEaseType(GoEaseType.QuadOut)));
		foreach (Transform pnl in TopButtonPanels) {
			buttonsInAnim.insert(0f, new GoTween(pnl, 0.2f, new GoTweenConfig().localPosition(new Vector3(0f, -1.5f, 0f), true).scale(new Vector3(1f, 1.35f, 1f)).setEaseType(GoEaseType.QuadIn)));
			buttonsInAnim.insert(0.2f, new GoTween(pnl, 0.1f, new GoTweenConfig().scale(1f).setEaseType(GoEaseType.QuadOut)));
		}
		boardDropAnim.insert(0.15f, buttonsInAnim);
		
		// Slide in deck displays
		boardDropAnim.insert(0.5f, PlayerDeckDisplay.DeckDropInTween());
		boardDropAnim.insert(0.5f, OpponentDeckDisplay.DeckDropInTween());
		
		boardDropAnim.play();
		
		yield return new WaitForSeconds(boardDropAnim.duration);
		
		onAnimationComplete();
	}
	
	/// <summary>
	/// Sprite swaps only, so the animation counter rises and falls in the same frame; this still
	/// broadcasts VIEW_READY if nothing else is running.
	/// </summary>
	public IEnumerator ShowPlayerTurnPrompt() {
		onAnimationStarted();
		PlayerTurnPromt.SetSprite("turn_arrow_on");
		OpponentTurnPrompt.SetSprite("turn_arrow_off");
		onAnimationComplete();
		yield break;
	}
	
	public IEnumerator ShowOpponentTurnPrompt() {
		onAnimationStarted();
		PlayerTurnPromt.SetSprite("turn_arrow_off");
		OpponentTurnPrompt.SetSprite("turn_arrow_on");
		onAnimationComplete();
		yield break;
	}

	/// <summary>
	/// Slots are 2.15 apart starting at x = 0. Opponent cards sit at y 1.65 and player cards at y
	/// −1.35. Example: player slot 2 is (4.3, −1.35, 0).
	/// </summary>
	private Vector3 CardOnBoardPosition(int position, bool isOpponent) {
		var xOffset = position * 2.15f;
		var yOffset = isOpponent ? 1.65f : -1.35f;
		var zOffset = 0f;
		return new Vector3(xOffset, yOffset, zOffset);
	}

	/// <summary>
	/// Centres the hand on its middle index. Fanned example, 5 cards, index 0: offset −2, x = −2 ×
	/// 3.5 / 5 + 0.5 = −0.9, y = −1.6 − 4 × 0.05 = −1.8, an arc that drops toward the ends. In the
	/// combo UI the same card is at x = −2 × 10.2 / 5 = −4.08, y 0, so cards are 2.04 apart. Each
	/// later card sits 0.01 further toward negative z. An empty hand returns the origin.
	/// </summary>
	private Vector3 CardInHandPosition(int position, int total = -1) {
		if (total < 0) total = hand.Count;
		if (total == 0) return Vector3.zero; // nothing in the hand - put the card offscreen

		var comboUI = IsComboUIActive();
		
		var dXperPos = position - (total-1) / 2f;
		var xTotal = comboUI ? total * 2.04f : 3.5f;
		var xOffset = comboUI ? dXperPos * xTotal / total : dXperPos * xTotal / total + 0.5f;

		var yOffset = comboUI ? 0f : -1.6f - dXperPos*dXperPos*0.05f;

		var zOffset = -position*0.01f;

		return new Vector3(xOffset, yOffset, zOffset);
	}

	/// <summary>
	/// The fan tilts from +15° toward −15° across the hand: with 5 cards, index 0 gets (0 − 2) ×
	/// (−6) = 12° and index 4 gets −12°. The combo UI uses 0°. If the card's current angle minus
	/// the target exceeds 180, 360 is added so the tween takes the short way; e.g. a current 350°
	/// with target 12° becomes a target of 372°.
	/// </summary>
	private Vector3 CardInHandRotation(int position, int total = -1)
	{
		if (total < 0) total = hand.Count;
		var comboUI = IsComboUIActive();
		
		if (total == 0) return Vector3.zero; // nothing in the hand - put the card offscreen

		var degrees = comboUI ? 0f : (position - (total-1) / 2f) * (-30f / total);
		if (position < hand.Count) {
			if ((hand[position].transform.localEulerAngles.z - degrees) > 180f) {
				// prevent any spins
				degrees += 360f;
			}
		}
		
		return new Vector3(0f, 0f, degrees);
	}

	/// <summary>
	/// Position and total are ignored; the scale is 0.5 in the combo UI and 0.4 otherwise.
	/// </summary>
	private float CardInHandScale(int position, int total = -1)
	{
		var comboUI = IsComboUIActive();
		return comboUI ? 0.5f : 0.4f;
	}
	
	/// <summary>
	/// Re-targets every current hand card for a hand of totalCount cards. DealCards passes the
	/// count including cards not yet shown, so room opens before they arrive. Moves start 0.1 s
	/// apart at combat speed.
	/// </summary>
	public IEnumerator ShiftCardsInHand(int totalCount = -1)
	{	
		if (totalCount < 0) totalCount = hand.Count;

		for (int i = 0; i < hand.Count; i++)
		{
			var updatedPos = CardInHandPosition(i, totalCount);
			var updatedRot = CardInHandRotation(i, totalCount);
			Go.addTween(new CombatAnimator.CombatGoTween(hand[i].transform, 0.25f, new GoTweenConfig().localPosition(updatedPos).localEulerAngles(updatedRot).setEaseType(GoEaseType.QuadInOut)));

			yield return CombatAnimator.CombatWait(0.1f);
		}
	}

	/// <summary>
	/// Deals new hand cards as one tracked animation. Each card is registered in allCards and the
	/// hand first, but kept hidden, unclickable and on the Effects layer. Existing cards then make
	/// room and the deck shows the draw. Each card then flies 1.5 s along a spline from off the
	/// left edge through the centre to its slot. It rotates upright, scales from 0.75 s and flips
	/// at 0.95 s, with 0.35 s between cards. A final 1.2 s wait precedes ResetHand.
	/// </summary>
	public IEnumerator DealCards(List<ServiceCombatCardMapData> cards) {
		onAnimationStarted();
		var currentCount = hand.Count;
		var totalCount = hand.Count + cards.Count;
		var newCards = new List<GameObject>();

		for (int i = 0; i < cards.Count; i++) {
			GameObject playerCard = CreateCard(cards[i]);
			playerCard.GetComponent<tk2dUIItem>().OnDownUIItem += OnCardDown;
			playerCard.GetComponent<tk2dUIItem>().OnReleaseUIItem += OnCardRelease;
			playerCard.GetComponent<tk2dUIItem>().OnClickUIItem += OnCardClick;
			Managers.Tutorial.SetHighlightable(playerCard);
			ScreenUtil.SetLayer(playerCard, "Effects", true);
			playerCard.GetComponent<Collider>().enabled = false;
			playerCard.SetActive(false);
			allCards.Add(playerCard.GetComponent<CardView>().cardUID, playerCard);
			hand.Add(playerCard);
			newCards.Add(playerCard);
		}
		
		yield return StartCoroutine(ShiftCardsInHand(totalCount));

		PlayerDeckDisplay.DrawCardsTween(cards.Count, false).play();
		
		yield return CombatAnimator.CombatWait(0.4f);

		for (int i = 0; i < newCards.Count; i++) {
		
			GoTweenFlow dealCardsAnim = new GoTweenFlow();

		
			GameObject playerCard = newCards[i];

			Vector3 playerCardTargetRot = CardInHandRotation(currentCount + i, totalCount);
			Vector3 playerCardTargetPos = CardsInHandContainer.TransformPoint(CardInHandPosition(currentCount + i, totalCount));
			float playerCardTargetScale = CardInHandScale(currentCount + i, totalCount);
		
			// Start and middle points sit 0.8 in front of the target in z, so the card flies over
			// the cards already in the hand.
			Vector3 startPos = new Vector3(-10f, 0f, playerCardTargetPos.z - 0.8f);
			Vector3 startRot = new Vector3(0f, 0f, -100f);
			Vector3 midPos = new Vector3(0f, 0f, playerCardTargetPos.z - 0.8f);
			Vector3 midRot = new Vector3(0f, 0f, 0f);

			playerCard.transform.localScale = Vector3.one * 0.5f;
			playerCard.transform.position = startPos;
			playerCard.transform.eulerAngles = startRot;
			playerCard.transform.SetParent(CardsInHandContainer, true);
			playerCard.SetActive(true);
			playerCard.GetComponent<CardViewFull>().showCardBack();
			// The reverse of the spin guard in CardInHandRotation: a fan angle above 180° is taken
			// 360° lower, e.g. 348° becomes −12°, so the flip from upright turns the short way.
			if (playerCardTargetRot.z - midRot.z > 180f) {
				// prevent any spins
				playerCardTargetRot -= new Vector3(0f, 0f, 360f);
			}

			Vector3[] path = new Vector3[] { startPos, midPos, playerCardTargetPos };
			GoSpline splinePath = new GoSpline( path );
			
			var movePlayerCard = new GoTween(playerCard.transform, 1.5f, new GoTweenConfig().positionPath(splinePath, false).setEaseType(GoEaseType.QuadInOut));
			var rotatePlayerCard = new GoTween(playerCard.transform, 0.75f, new GoTweenConfig().localEulerAngles(midRot).setEaseType(GoEaseType.QuadIn));
			var scalePlayerCard = new GoTween(playerCard.transform, 0.75f, new GoTweenConfig().scale(playerCardTargetScale).setEaseType(GoEaseType.QuadIn));
			var flipPlayerCard = new GoTween(playerCard.transform, 0.25f, new GoTweenConfig().localEulerAngles(playerCardTargetRot).setEaseType(GoEaseType.QuadIn).onComplete(x => {
				// When the flip ends, y rotation is forced to 0, the card becomes clickable and
				// the deck counter drops by one. Counting per card means the displayed number
				// falls as each card lands.
				var t = ((GoTween)x).target as Transform;
				t.localEulerAngles = new Vector3(t.localEulerAngles.x, 0f, t.localEulerAngles.z);
				t.GetComponent<BoxCollider>().enabled = true;
				playerNumCardsRemaining--;
				PlayerDeckCount.GetComponent<TextMeshPro>().text = playerNumCardsRemaining.ToString();
				Managers.Audio.PlaySound("Combat/cardbabies_dealing_cards");
			}).onBegin(x => {
				// The flip start is where the card moves back to the Default layer and turns face
				// up at the current combat speed.
				var t = ((GoTween)x).target as Transform;
				ScreenUtil.SetLayer(t.gameObject, "Default", true);
				t.GetComponent<CardViewFull>().flipCard(Managers.Player.CombatSpeedSetting);
			}));
			
			dealCardsAnim.insert(0f, movePlayerCard)
				.insert(0f, rotatePlayerCard)
				.insert(0.75f, scalePlayerCard)
				.insert(0.95f, flipPlayerCard);

			CombatAnimator.UpdateTween(dealCardsAnim).play();
			

			yield return CombatAnimator.CombatWait(0.35f);
		}
		
		if (cards.Count > 0) {
			yield return CombatAnimator.CombatWait(1.2f);
		}
		
		ResetHand();
		onAnimationComplete();
	}

	/// <summary>
	/// Bobs the card 0.1 up and down in a 100-iteration ping-pong loop, turns on its rarity glow
	/// and plays its card animation. The coroutine itself waits only 0.5 s.
	/// </summary>
	private IEnumerator HoverCard(GameObject card)
	{
		// Wiggle card
		Go.addTween(new CombatAnimator.CombatGoTween(card.transform, 0.5f, new GoTweenConfig().localPosition(new Vector3(0f, 0.1f, 0f), true).setEaseType(GoEaseType.QuadInOut).setIterations(100, GoLoopType.PingPong)));
		card.GetComponent<CardView>().showRarityGlow();
		card.GetComponent<CardView>().playCardAnimation();
		
		yield return CombatAnimator.CombatWait(0.5f);
	}

	private IEnumerator ShowOpponentDraw(GameObject playedCard)
	{
		// When the opponent plays their leader's defense card, no deck draw is counted or shown.
		var numCardsDrawn = 1;
		if (playedCard.GetComponent<CardViewFull>().cardID == OpponentPortrait.GetComponent<LeaderPortrait>().card.DefenseCardID) {
			numCardsDrawn = 0;
		}

		// The deck counter below is updated even when skipActions skips the animation.
		if (!skipActions) {
			playedCard.SetActive(false);
			ScreenUtil.SetLayer(playedCard, "Effects", true);
			
			if (numCardsDrawn > 0) {
				OpponentDeckDisplay.DrawCardsTween(numCardsDrawn, true).play();
			}
			
			yield return CombatAnimator.CombatWait(0.4f);
			playedCard.SetActive(true);
			playedCard.GetComponent<CardViewFull>().showCardBack();
			playedCard.transform.SetParent(CardsOnBoardContainer, true);
			playedCard.transform.localScale = Vector3.one * 0.5f;
			
			Vector3 startPos = new Vector3(-12f, 2f, -4f);
			Vector3 startRot = new Vector3(0f, 0f, 260f);
			Vector3 midPos = new Vector3(-1f, 1f, -4f);
			Vector3 midRot = new Vector3(0f, 0f, 360f);
			Vector3 midRot2 = new Vector3(0f, 0f, 0f);
			playedCard.transform.position = startPos;
			playedCard.transform.eulerAngles = startRot;
			Vector3 playedCardTargetRot = Vector3.zero;
			// The card lands on the play result spot at z −5. Its scale is chosen so its world
			// size matches PlayResultCard despite being parented under the board container.
			Vector3 playedCardTargetPos = new Vector3(PlayResultCard.transform.position.x, PlayResultCard.transform.position.y, -5f);
			float playedCardTargetScale = PlayResultCard.transform.lossyScale.x / CardsOnBoardContainer.lossyScale.x;
			
			Vector3[] path = new Vector3[] { startPos, midPos, playedCardTargetPos };
			GoSpline splinePath = new GoSpline( path );
			
			Go.addTween(new CombatAnimator.CombatGoTween(playedCard.transform, 1f, new GoTweenConfig().positionPath(splinePath, false).scale(playedCardTargetScale).setEaseType(GoEaseType.QuadInOut)));
			Go.addTween(new CombatAnimator.CombatGoTween(playedCard.transform, 0.5f, new GoTweenConfig().localEulerAngles(midRot).setEaseType(GoEaseType.QuadIn)));
			
			yield return CombatAnimator.CombatWait(0.75f);
			
			StartCoroutine(Managers.Audio.PlaySoundWithDelay("Combat/cardbabies_card_opponent_flip", false, 0.31f));
			
			// The card has spun to 360°. Snapping to 0 is the same visual pose, so the final tween
			// toward 0 does not turn it a full circle.
			playedCard.transform.eulerAngles = midRot2;
			
			Go.addTween(new CombatAnimator.CombatGoTween(playedCard.transform, 0.25f, new GoTweenConfig().localEulerAngles(playedCardTargetRot).setEaseType(GoEaseType.QuadIn)));
			playedCard.GetComponent<CardViewFull>().flipCard(Managers.Player.CombatSpeedSetting);
			
			yield return CombatAnimator.CombatWait(0.25f);
			
			ScreenUtil.SetLayer(playedCard, "Default", true);
			
			yield return StartCoroutine(HoverCard(playedCard));
		}
		
		opponentNumCardsRemaining -= numCardsDrawn;
		OpponentDeckCount.GetComponent<TextMeshPro>().text = opponentNumCardsRemaining.ToString();
	}

	/// <summary>
	/// Tutorial drivers that replay a press or release on the card with this UID. The UID must be
	/// in allCards.
	/// </summary>
	public void DragCard(int UID) {
		var card = allCards[UID];
		simulatingTouchForTutorial = true;
		OnCardDown(card.GetComponent<tk2dUIItem>());
	}

	public void ReleaseCard(int UID) {
		var card = allCards[UID];
		simulatingTouchForTutorial = false;
		OnCardRelease(card.GetComponent<tk2dUIItem>());
	}

	/// <summary>
	/// Raises the card to (0, 4) at 0.625 scale, then tells the tutorial a card was selected.
	/// </summary>
	public IEnumerator MoveSelectedCardToCenter(int UID) {
		var card = allCards[UID];
		Go.addTween(new CombatAnimator.CombatGoTween(card.transform, 0.25f, new GoTweenConfig().localPosition(new Vector3(0f, 4f, 0f)).scale(0.625f).setEaseType(GoEaseType.QuadInOut)));
		yield return CombatAnimator.CombatWait(0.25f);
		if (Managers.Tutorial.IsActive) {
			Managers.Tutorial.EventTriggered("cardSelected");
		}
	}

	/// <summary>
	/// Shows a card being played, combined or not, as one tracked animation. The consumed cards
	/// leave the hand list at once so the hand can close around the gap. With both UIDs set, the
	/// real cards fly onto the play display copies and the "Combo" animation runs; with one or
	/// none, the single card flies to the result spot and "NoCombo" plays. Consumed cards return to
	/// the pool either way; ShowCardPlay then creates the board card.
	/// </summary>
	public IEnumerator PlayComboResultCard(ServiceCardData card, int UID1 = 0, int UID2 = 0, bool autoplay = false) {
		
		if (!allCards.ContainsKey(card.CardUID)) {
			yield return null;
		}
		
		onAnimationStarted();
		
		HideComboUI();
		PlayUI.SetActive(true);
		ResetPlayUI();
		
		PlayResultCard.GetComponent<CardViewFull>().initialize(card, CardView.CardStatus.offScreen);
		
		// Calculate stat buffs due to combo - this is useful to show for targeted attacks
		if (UID1 != 0 && UID2 != 0) {
			// Moves the two cards' status deviation from base onto the result card. Example: card
			// A base health 10, current 12 gives −2; card B base 5, current 5 gives 0. The
			// result's base 20 becomes 20 − (−2) = 22. Attack is handled the same way.
			var card1 = allCards[UID1].GetComponent<CardViewFull>();
			var buffedHealth = card1.baseHealth - card1.GetCombatStatus("health");
			var buffedAttack = card1.baseAttack - card1.GetCombatStatus("attack");
			
			var card2 = allCards[UID2].GetComponent<CardViewFull>();
			buffedHealth += card2.baseHealth - card2.GetCombatStatus("health");
			buffedAttack += card2.baseAttack - card2.GetCombatStatus("attack");
			
			var resultCard = PlayResultCard.GetComponent<CardViewFull>();
			resultCard.SetCombatStatus("health", resultCard.baseHealth - buffedHealth);
			resultCard.SetCombatStatus("attack", resultCard.baseAttack - buffedAttack);
		}
		
		// remove used cards from the hand
		if (UID1 != 0 && hand.Contains(allCards[UID1])) {
			hand.Remove(allCards[UID1]);
		}
		if (UID2 != 0 && hand.Contains(allCards[UID2])) {
			hand.Remove(allCards[UID2]);
		}
		if (card.CardUID != 0 && allCards.ContainsKey(card.CardUID) && hand.Contains(allCards[card.CardUID])) {
			hand.Remove(allCards[card.CardUID]);
		}
		
		// Runs alongside the play animation. The hand list has already lost the played cards, so
		// the rest close the gap.
		StartCoroutine(MinimizeHand());
		
		if (!skipActions) {
		
			// With no UIDs given, the played card's own UID stands in as the first, so it is the
			// card moved and then returned to the pool.
			if (UID1 == 0 && UID2 == 0 && card.CardUID > 0) {
				UID1 = card.CardUID;
			}
			
			// At least one UID is missing, so this is a single play. The card object is reparented
			// under PlayUI, keeping its world position, and tweened onto the result card's spot
			// and scale. Its z rotation goes to 360 or 0 depending on which is nearer.
			if (UID1 == 0 || UID2 == 0) {
				GameObject c = allCards[card.CardUID];
				c.transform.SetParent(PlayUI.transform, true);
				c.transform.localPosition = new Vector3(c.transform.localPosition.x, c.transform.localPosition.y, -0.02f);
				Vector3 targetPos = PlayResultCard.transform.position;
				float targetScale = (c.transform.localScale.x * PlayResultCard.transform.lossyScale.x / c.transform.lossyScale.x);
				float targetZRot = (c.transform.eulerAngles.z > 180f) ? 360 : 0;
				
				Go.addTween(new CombatAnimator.CombatGoTween(c.transform, 0.25f, new GoTweenConfig().position(targetPos).scale(targetScale).eulerAngles(new Vector3(0f, 0f, targetZRot)).setEaseType(GoEaseType.QuadInOut)));

				yield return CombatAnimator.CombatWait(0.25f);
				
				PlayComboAnimator.Play("NoCombo");

				if (UID1 != 0) {
					DestroyCard(allCards[UID1]);
				}
				if (UID2 != 0) {
					DestroyCard(allCards[UID2]);
				}
			}
			else {
				// Combo play: the display copies take over the look and scale of the two real
				// cards, which then fly onto them. The real cards go back to the pool once the
				// animation starts, and only the copies stay visible. At combat speed the copies
				// fade to white, then the result card is set white and fades to clear over 0.5 s.
				var c1 = allCards[UID1];
				var c2 = allCards[UID2];
				
				PlayLeftCard.GetComponent<CardViewFull>().initialize(c1.GetComponent<CardViewFull>());
				PlayLeftCard.GetComponent<CardViewFull>().cardScale = c1.GetComponent<CardViewFull>().cardScale;
				PlayRightCard.GetComponent<CardViewFull>().initialize(c2.GetComponent<CardViewFull>());
				PlayRightCard.GetComponent<CardViewFull>().cardScale = c2.GetComponent<CardViewFull>().cardScale;
				
				c1.transform.SetParent(PlayUI.transform, true);
				c1.transform.localPosition = new Vector3(c1.transform.localPosition.x, c1.transform.localPosition.y, -0.02f);
				var c1TargetScale = PlayLeftCard.transform.lossyScale.x;
				var c1TargetPos = PlayLeftCard.transform.position;
				
				c2.transform.SetParent(PlayUI.transform, true);
				c2.transform.localPosition = new Vector3(c2.transform.localPosition.x, c2.transform.localPosition.y, -0.12f);
				var c2TargetScale = PlayRightCard.transform.lossyScale.x;
				var c2TargetPos = PlayRightCard.transform.position;
				
				Go.addTween(new CombatAnimator.CombatGoTween(c1.transform, 0.25f, new GoTweenConfig().scale(c1TargetScale).position(c1TargetPos).setEaseType(GoEaseType.QuadInOut)));
				Go.addTween(new CombatAnimator.CombatGoTween(c2.transform, 0.25f, new GoTweenConfig().scale(c2TargetScale).position(c2TargetPos).setEaseType(GoEaseType.QuadInOut)));
				
				yield return CombatAnimator.CombatWait(0.25f);
				
				PlayComboAnimator.speed = Managers.Player.CombatSpeedSetting;
				PlayComboAnimator.Play("Combo");
				
				DestroyCard(c1);
				DestroyCard(c2);
				
				Managers.Audio.PlaySound("Combat/cardbabies_card_combine");
				
				yield return CombatAnimator.CombatWait(0.6667f);
				Go.addTween(new CombatAnimator.CombatGoTween(PlayLeftCard.GetComponent<CardView>(), 0.1667f, new GoTweenConfig().colorProp("color", Color.white)));
				Go.addTween(new CombatAnimator.CombatGoTween(PlayRightCard.GetComponent<CardView>(), 0.1667f, new GoTweenConfig().colorProp("color", Color.white)));
				yield return CombatAnimator.CombatWait(0.1667f);
				
				PlayResultCard.GetComponent<CardView>().color = Color.white;
				Go.addTween(new CombatAnimator.CombatGoTween(PlayResultCard.GetComponent<CardView>(), 0.5f, new GoTweenConfig().colorProp("color", Color.clear)));
				yield return CombatAnimator.CombatWait(0.5f);
			}
			yield return StartCoroutine(HoverCard(PlayResultCard));
		}
		else {
			// Skip mode only returns the consumed cards to the pool; no animation plays.
			if (UID1 != 0) {
				DestroyCard(allCards[UID1]);
			}
			if (UID2 != 0) {
				DestroyCard(allCards[UID2]);
			}
		}
		
		onAnimationComplete();
	}

	/// <summary>
	/// Puts a new card on a board. It is created from the service data, registered under its UID,
	/// given a slot and animated in by rarity. A negative position picks the lowest free slot. In
	/// battlefield mode a slot already in use is taken over: the player's old card is removed at
	/// once, while the opponent's stays until the landing ends. If the play triggers a rarity or
	/// skill tutorial, the animation counter is left raised for the tutorial popup to close.
	/// </summary>
	public IEnumerator ShowCardPlay(ServiceCombatCardMapData card, bool IsOpponentCard = false, int position = -1)
	{
		onAnimationStarted();

		yield return StartCoroutine(ScrollBoardToPosition(0));

		GameObject playCard = CreateCard(card);
		
		playCard.GetComponent<CardViewFull>().SetCombatStatus(card.Status.Values.ToList());
		
		playCard.transform.SetParent(CardsOnBoardContainer, true);
		
		// Any earlier object under this UID is dropped from the index only; Add would throw on a
		// duplicate key.
		allCards.Remove(card.CardUID);
		allCards.Add(card.CardUID, playCard);
		
		if (position < 0)
		{
			// Example: occupied slots {0, 1, 3} give position 2.
			position = 0;
			while ((IsOpponentCard ? oppBoard : playerBoard).ContainsKey(position)) position++;
		}
		
		CardViewFull comboCardToRemove = null;
		
		if (IsOpponentCard) {
			if (oppBoard.ContainsKey(position) && Managers.Player.UsingBattlefieldCombos) {
				comboCardToRemove = oppBoard[position].GetComponent<CardViewFull>();
				var removedUID = comboCardToRemove.cardUID;
				oppBoard.Remove(position);
			}
			oppBoard.Add(position, playCard);
			yield return StartCoroutine(ShowOpponentDraw(playCard));
		}
		else {
			if (playerBoard.ContainsKey(position) && Managers.Player.UsingBattlefieldCombos) {
				var removedUID = playerBoard[position].GetComponent<CardView>().cardUID;
				playerBoard.Remove(position);
				RemoveCard(removedUID);
			}
			playerBoard.Add(position, playCard);
			playCard.transform.position = PlayResultCard.transform.position;
			// The card starts at the play result spot, scaled so its world size equals
			// PlayResultCard's.
			playCard.transform.localScale *= (PlayResultCard.transform.lossyScale.x / playCard.transform.lossyScale.x);
			// Make sure we can highlight the player cards in the tutorial
			Managers.Tutorial.SetHighlightable(playCard);
		}
		
		UpdateBoardSize();
		
		// Stops any tweens still running on the new card before the landing tweens are added.
		Go.killAllTweensWithTarget(playCard.transform);

		PlayUI.SetActive(false);
		
		yield return StartCoroutine(ScrollBoardToPosition(position));
		
		var targetScale = Vector3.one * 0.5f;
		var targetPos = CardOnBoardPosition(position, IsOpponentCard);
		
		if (!skipActions) {
			if (comboCardToRemove != null)
			{
				Managers.Audio.PlaySound("Combat/cardbabies_card_combine");
				playCard.GetComponent<CardViewFull>().showEffect("Prefabs/comboHighlightLoop", string.Empty, "comboHighlight", true);
			}
			
			// Every card first rises to 1.5× scale, 6 units in front of its slot. Cards with
			// rarity below 2 then drop straight in; rarer cards go on to their tier's longer
			// sequence.
			Go.addTween(new CombatAnimator.CombatGoTween(playCard.transform, 0.30f, 
			                                  new GoTweenConfig().localPosition(targetPos + new Vector3(0f, 0f, -6f))
			                                                     .scale(targetScale * 1.5f)
			                                                     .localEulerAngles(new Vector3(0f, 0f, 0f))
			                                                     .setEaseType(GoEaseType.QuadInOut)));
			
			yield return CombatAnimator.CombatWait(0.30f);

			if (playCard.GetComponent<CardView>().cardRarity < 2) {
				Go.addTween(new CombatAnimator.CombatGoTween(playCard.transform, 0.2f, new GoTweenConfig().scale((targetScale * 1.0f)).localPosition(targetPos).setEaseType(GoEaseType.QuadIn)));
				yield return CombatAnimator.CombatWait(0.2f);
			}

			// The card is made clickable and given the same handlers DealCards adds. DestroyCard
			// later removes them before pooling.
			playCard.GetComponent<CardView>().isActivated = false;
			playCard.GetComponent<Collider>().enabled = true;
			playCard.GetComponent<tk2dUIItem>().OnDownUIItem += OnCardDown;
			playCard.GetComponent<tk2dUIItem>().OnReleaseUIItem += OnCardRelease;
			playCard.GetComponent<tk2dUIItem>().OnClickUIItem += OnCardClick;
			
			if (comboCardToRemove != null)
			{
				playCard.GetComponent<CardViewFull>().stopEffect("comboHighlight");
				RemoveCard(comboCardToRemove.cardUID);
			}
			
			if (playCard.GetComponent<CardView>().cardRarity < 2) {
				Managers.Audio.PlaySound("Combat/Basic_Drop");
			}

			// Rarity tiers 2, 3, 4 and 5+ each pulse the card (with a twirl from tier 3), play
			// their own sound, and spawn their own drop effect at the card, destroyed after 4 s.
			// The camera shakes harder as the tier rises: 0.1, 0.2, then 0.5.
			if (playCard.GetComponent<CardView>().cardRarity == 2) {
				StartCoroutine(Managers.Audio.PlaySoundWithDelay("Combat/Rare_Drop", false, 0.3f));
				Go.addTween(new CombatAnimator.CombatGoTween(playCard.transform, 0.10f, new GoTweenConfig().scale(targetScale * 1.0f).setEaseType(GoEaseType.QuadInOut)));
				yield return CombatAnimator.CombatWait(0.1f);
				Go.addTween(new CombatAnimator.CombatGoTween(playCard.transform, 0.4f, new GoTweenConfig().scale(targetScale * 1.25f).setEaseType(GoEaseType.QuadInOut)));
				yield return CombatAnimator.CombatWait(0.4f);
				Go.addTween(new CombatAnimator.CombatGoTween(playCard.transform, 0.2f, new GoTweenConfig().scale(targetScale * 1f).setEaseType(GoEaseType.QuadInOut)));
				yield return CombatAnimator.CombatWait(0.2f);
				
				var cardDrop = ResourceCache.Instantiate<GameObject>("Prefabs/rare_cardDrop");
				Camera.main.GetComponent<CameraShake>().Shake(0.1f, 0.2f);
				cardDrop.transform.SetParent(CardsOnBoardContainer, false);
				cardDrop.transform.localPosition = new Vector3(playCard.transform.localPosition.x, playCard.transform.localPosition.y, -0.1f);
				Destroy(cardDrop, 4f);
			}
			
			if (playCard.GetComponent<CardView>().cardRarity == 3) {
				Managers.Audio.PlaySound("Combat/Super_Rare_Drop");
				Go.addTween(new CombatAnimator.CombatGoTween(playCard.transform, 0.10f, new GoTweenConfig().scale(targetScale * 1.0f).setEaseType(GoEaseType.QuadInOut)));
				yield return CombatAnimator.CombatWait(0.1f);
				Go.addTween(new CombatAnimator.CombatGoTween(playCard.transform, 0.4f, new GoTweenConfig().scale(targetScale * 1.25f).setEaseType(GoEaseType.QuadInOut)));
				playCard.GetComponent<CardViewFull>().twirlCard(Managers.Player.CombatSpeedSetting);
				yield return CombatAnimator.CombatWait(0.4f);
				Go.addTween(new CombatAnimator.CombatGoTween(playCard.transform, 0.2f, new GoTweenConfig().scale(targetScale * 1f).setEaseType(GoEaseType.QuadInOut)));
				yield return CombatAnimator.CombatWait(0.2f);
				
				var cardDrop = ResourceCache.Instantiate<GameObject>("Prefabs/superRare_cardDrop");
				Camera.main.GetComponent<CameraShake>().Shake(0.2f, 0.2f);
				cardDrop.transform.SetParent(CardsOnBoardContainer, false);
				cardDrop.transform.localPosition = new Vector3(playCard.transform.localPosition.x, playCard.transform.localPosition.y, -0.1f);
				Destroy(cardDrop, 4f);
			}
			
			if (playCard.GetComponent<CardView>().cardRarity == 4) {
				Managers.Audio.PlaySound("Combat/Epic_Drop");
				Go.addTween(new CombatAnimator.CombatGoTween(playCard.transform, 0.10f, new GoTweenConfig().scale(targetScale * 1f).setEaseType(GoEaseType.QuadInOut)));
				yield return CombatAnimator.CombatWait(0.1f);
				Go.addTween(new CombatAnimator.CombatGoTween(playCard.transform, 0.4f, new GoTweenConfig().scale(targetScale * 1.5f).setEaseType(GoEaseType.QuadInOut)));
				playCard.GetComponent<CardViewFull>().twirlCard(Managers.Player.CombatSpeedSetting);
				yield return CombatAnimator.CombatWait(0.4f);
				Go.addTween(new CombatAnimator.CombatGoTween(playCard.transform, 0.2f, new GoTweenConfig().scale(targetScale * 1f).setEaseType(GoEaseType.QuadInOut)));
				yield return CombatAnimator.CombatWait(0.2f);
				
				var cardDrop = ResourceCache.Instantiate<GameObject>("Prefabs/epic_cardDrop");
				Camera.main.GetComponent<CameraShake>().Shake(0.5f, 0.2f);
				cardDrop.transform.SetParent(CardsOnBoardContainer, false);
				cardDrop.transform.localPosition = new Vector3(playCard.transform.localPosition.x, playCard.transform.localPosition.y, -0.1f);
				Destroy(cardDrop, 4f);
			}
			
			if (playCard.GetComponent<CardView>().cardRarity >= 5) {
				Managers.Audio.PlaySound("Combat/Epic_Drop");
				Go.addTween(new CombatAnimator.CombatGoTween(playCard.transform, 0.10f, new GoTweenConfig().scale(targetScale * 1f).setEaseType(GoEaseType.QuadInOut)));
				yield return CombatAnimator.CombatWait(0.1f);
				Go.addTween(new CombatAnimator.CombatGoTween(playCard.transform, 0.4f, new GoTweenConfig().scale(targetScale * 1.5f).setEaseType(GoEaseType.QuadInOut)));
				playCard.GetComponent<CardViewFull>().twirlCard(Managers.Player.CombatSpeedSetting);
				yield return CombatAnimator.CombatWait(0.4f);
				Go.addTween(new CombatAnimator.CombatGoTween(playCard.transform, 0.2f, new GoTweenConfig().scale(targetScale * 1f).setEaseType(GoEaseType.QuadInOut)));
				yield return CombatAnimator.CombatWait(0.2f);

				var cardDrop = ResourceCache.Instantiate<GameObject>("Prefabs/mythic_cardDrop");
				Camera.main.GetComponent<CameraShake>().Shake(0.5f, 0.2f);
				cardDrop.transform.SetParent(CardsOnBoardContainer, false);
				cardDrop.transform.localPosition = new Vector3(playCard.transform.localPosition.x, playCard.transform.localPosition.y, -0.1f);
				Destroy(cardDrop, 4f);
			}

			// The leader's happy animation uses the rarity from the service data, not the view's
			// cardRarity used by the tiers above.
			if (card.Stats.Rarity > 2) {
				var charPortrait = IsOpponentCard ? OpponentPortrait : PlayerPortrait;
				var animDuration = CombatAnimator.CombatTime(2f);
				charPortrait.GetComponent<LeaderPortrait>().playAnimation("happy", animDuration);
			}

			playCard.GetComponent<CardView>().showRarityGlow();
			
			GameObject dust = GameObject.Instantiate(FXLandingDust) as GameObject;
			dust.transform.SetParent(CardsOnBoardContainer, false);
			dust.transform.localPosition = new Vector3(playCard.transform.localPosition.x, playCard.transform.localPosition.y, 1f);
			dust.transform.localScale = Vector3.one * 3f;
			dust.GetComponent<ParticleSystem>().playbackSpeed = Managers.Player.CombatSpeedSetting;
			Destroy(dust , 4f);
			
			Go.addTween(new CombatAnimator.CombatGoTween(playCard.transform, 0.1f, new GoTweenConfig().scale(targetScale).setEaseType(GoEaseType.QuadOut)));
			
			yield return CombatAnimator.CombatWait(0.30f);
		}
		else
		{
			// Skip mode does the same bookkeeping as the animated path, with no movement, sound or
			// effects.
			if (comboCardToRemove != null)
			{
				RemoveCard(comboCardToRemove.cardUID);
			}
			
			playCard.GetComponent<CardView>().isActivated = false;
			playCard.GetComponent<Collider>().enabled = true;
			playCard.GetComponent<tk2dUIItem>().OnDownUIItem += OnCardDown;
			playCard.GetComponent<tk2dUIItem>().OnReleaseUIItem += OnCardRelease;
			playCard.GetComponent<tk2dUIItem>().OnClickUIItem += OnCardClick;
			playCard.GetComponent<CardView>().showRarityGlow();
		}
		
		// The final slot position and scale are set directly, so the animated and skipped paths
		// end in the same state.
		playCard.transform.localScale = targetScale;
		playCard.transform.localPosition = targetPos;

		

		// A rarity tutorial is checked first and a skill tutorial only if none fired; for skills
		// the first matching index is kept. When one fires, this animation stays counted and
		// isReady stays false until the tutorial popup's onHide calls onAnimationComplete.
		var tutorialActivated = false;
		
		// Tutorials for special rarities
		if (playCard.GetComponent<CardViewFull>().CardData.Stats.Rarity > 1) {
			
			if (Managers.Tutorial.EventTriggered("rarityPlayed", playCard.GetComponent<CardViewFull>().CardData.Stats.Rarity.ToString())) {
				tutorialActivated = true;
				tutorialCard = playCard.GetComponent<CardViewFull>();
			}
		}
		
		// Tutorials for special skills
		if (!tutorialActivated && playCard.GetComponent<CardViewFull>().CardData.Stats.Skills.Count > 0) {
			
			for (int i = 0; i < playCard.GetComponent<CardViewFull>().CardData.Stats.Skills.Count; i++)
			{
				var skill = playCard.GetComponent<CardViewFull>().CardData.Stats.Skills[i].SkillID;

				if (Managers.Tutorial.EventTriggered("skillPlayed", skill)) {
					tutorialActivated = true;
					tutorialCard = playCard.GetComponent<CardViewFull>();
					tutorialSkillIndex = i;
					break;
				}
			}
		}
		
		if (!tutorialActivated) {
			onAnimationComplete();
		}
	}

	/// <summary>
	/// Flags the listed board or hand cards as activated; UIDs not in allCards are skipped.
	/// </summary>
	public void activateCards(List<int> cards) {
		for (int i=0; i<cards.Count; i++) {
			if (allCards.ContainsKey(cards[i])) {
				allCards[cards[i]].GetComponent<CardView>().isActivated = true;
			}
		}
	}

	/// <summary>
	/// Tidies both boards as one tracked animation. Tweens are killed and scale and row height
	/// reset, then dead cards leave the slot dictionaries (their objects are not returned to the
	/// pool here). Survivors can slide left, the view returns to slot 0 and the scroll length is
	/// recomputed.
	/// </summary>
	public IEnumerator ArrangeBoard(bool slideCardsOver = true)	{
		
		onAnimationStarted();

		resetCardScaleAndPosition(true);
		resetCardScaleAndPosition(false);
		
		removeDeadCardsFromBoard(true);
		removeDeadCardsFromBoard(false);
		
		if (slideCardsOver) {
			slideCardsLeft(true, 0f);
			slideCardsLeft(false, 0f);
		}
		
		yield return StartCoroutine(ScrollBoardToPosition(0));
		
		UpdateBoardSize();
		
		onAnimationComplete();
	}

	/// <summary>
	/// Edge scroll for one frame. Speed moves by 0.02 toward the chosen side and is capped at 0.3.
	/// Scrolling left stops at x = 0; scrolling right stops at the larger of −ContentLength +
	/// VisibleAreaLength and the player-board-only limit. Example: content 10.2125, visible 6.5
	/// gives a limit of −3.7125.
	/// </summary>
	private void ScrollBoard(bool scrollLeft)
	{
		float maxScrollSpeed = 0.3f;
		float scrollAccel = 0.02f;
		scrollSpeed = (scrollLeft) ? Mathf.Min(scrollSpeed + scrollAccel, maxScrollSpeed) : Mathf.Max(scrollSpeed - scrollAccel, -maxScrollSpeed);
		
		int maxPosition = (playerBoard.Count > 0 ? playerBoard.Keys.Max() : 0);
		
		float maxDX = (scrollLeft) ? -Scroller.ContentLength + Scroller.VisibleAreaLength : -((float)maxPosition + 1.75f) * 2.15f + Scroller.VisibleAreaLength;
		float newX = Scroller.contentContainer.transform.localPosition.x + scrollSpeed;
		newX = Mathf.Min(Mathf.Max(newX, maxDX), 0f);

		// When scrolling right, the content is moved only if x actually decreases, so a clamp that
		// would push it back toward 0 is ignored.
		if ((Scroller.contentContainer.transform.localPosition.x > newX) || scrollLeft) {
			Scroller.contentContainer.transform.localPosition = new Vector3(newX, Scroller.contentContainer.transform.localPosition.y, Scroller.contentContainer.transform.localPosition.z);
		}
	}

	/// <summary>
	/// Slows any leftover scroll by 0.02 a frame, snapping to 0 once below 0.02. It moves the
	/// content with the same limits as ScrollBoard, using the direction from before the slowdown.
	/// </summary>
	private void EndScroll() {
		if (scrollSpeed == 0f) {
			return;
		}

		bool scrollLeft = scrollSpeed > 0f;
		
		float scrollAccel = 0.02f;
		scrollSpeed = (scrollSpeed < 0f) ? scrollSpeed + scrollAccel : scrollSpeed - scrollAccel;
		if (Mathf.Abs(scrollSpeed) < scrollAccel) {
			scrollSpeed = 0f;
		}
		
		int maxPosition = (playerBoard.Count > 0 ? playerBoard.Keys.Max() : 0);
		
		float maxDX = (scrollLeft) ? -Scroller.ContentLength + Scroller.VisibleAreaLength : -((float)maxPosition + 1.75f) * 2.15f + Scroller.VisibleAreaLength;
		float newX = Scroller.contentContainer.transform.localPosition.x + scrollSpeed;
		newX = Mathf.Min(Mathf.Max(newX, maxDX), 0f);

		if ((Scroller.contentContainer.transform.localPosition.x > newX) || scrollLeft) {
			Scroller.contentContainer.transform.localPosition = new Vector3(newX, Scroller.contentContainer.transform.localPosition.y, Scroller.contentContainer.transform.localPosition.z);
		}
	}

	/// <summary>
	/// Only cards directly under the board container are scrolled to; others are ignored.
	/// </summary>
	public IEnumerator ScrollBoardToCard(GameObject card) {
		if (card.transform.parent != CardsOnBoardContainer) {
			yield break;
		}
		var deltaX = card.transform.localPosition.x;
		yield return StartCoroutine(ScrollBoardToX(deltaX));
	}

	public IEnumerator ScrollBoardToPosition(int position)
	{
		var deltaX = CardOnBoardPosition(position, false).x;
		yield return StartCoroutine(ScrollBoardToX(deltaX));
	}

	/// <summary>
	/// Scrolls by the smallest amount that brings cardX inside the visible window [offset, offset +
	/// length]; it does nothing while the user is pressing the scroller. Example: offset 0, length
	/// 6.5 and a card at 8.6 give a move of −2.1 over 0.25 s. A card already inside gives 0 and no
	/// tween.
	/// </summary>
	private IEnumerator ScrollBoardToX(float cardX) {
		
		if (Scroller.GetComponent<tk2dUIItem>().IsPressed) {
			yield break;
		}
		
		float scrollerOffset = -Scroller.contentContainer.transform.localPosition.x;
		float scrollerLength = Scroller.VisibleAreaLength;
		
		float deltaX = 0f;
		if (cardX > scrollerLength + scrollerOffset) {
			deltaX = -(cardX - scrollerLength - scrollerOffset);
		}
		else if (cardX < scrollerOffset) {
			deltaX = (scrollerOffset - cardX);
		}
		
		if (deltaX != 0f) {
			Go.addTween(new CombatAnimator.CombatGoTween(Scroller.contentContainer.transform, 0.25f, new GoTweenConfig().localPosition(new Vector3(deltaX, 0f, 0f), true).setEaseType(GoEaseType.QuadInOut)));
			yield return CombatAnimator.CombatWait(0.25f);
		}
	}
	
	/// <summary>
	/// Plays the end-of-battle clear-out with touch blocked and the hand disabled. Open popups are
	/// closed first, then the view returns to slot 0. Hand cards fade out, board cards fall off to
	/// the left with staggered timing, and the stars and buttons leave. Touch comes back only after
	/// the whole flow's duration.
	/// </summary>
	public IEnumerator EndGame(bool isWinner)
	{
		Managers.Screen.TouchEnabled = false;
		HandEnabled = false;
		
		if (Managers.Popup.popupIsOpen) {
			Managers.Popup.HideAllPopups();
			yield return new WaitForSeconds(0.25f);
		}
		
		yield return StartCoroutine(ScrollBoardToPosition(0));
		
		GoTweenFlow endGameAnim = new GoTweenFlow();
		endGameAnim.autoRemoveOnComplete = true;
		
		// Fade out player's hand
		foreach (var card in hand) {
			card.GetComponent<CardView>().hideRarityGlow();
			endGameAnim.insert(0f, new GoTween(card.GetComponent<Fader>(), 0.5f, new GoTweenConfig().floatProp("alpha", 0f)));
			endGameAnim.insert(0f, new GoTween(card.GetComponent<CardView>(), 0.5f, new GoTweenConfig().colorProp("color", Color.clear)));
		}
		
		// Clean up board
		
		int maxPosition = Mathf.Max((playerBoard.Count > 0 ? playerBoard.Keys.Max() : 0), (oppBoard.Count > 0 ? oppBoard.Keys.Max() : 0));
		float cardSlideDuration = 0.1f;
		float cardSlideDistance = -1.95f;
		
		// Aggregate a series of tweens for each card that causes it to fall off the board
		foreach (var position in playerBoard.Keys.ToList())
		{
			var card = playerBoard[position];
			// Cards in lower slots are nudged nearer in z and start later. Example: with highest
			// slot 3, a card in slot 1 gets z −0.02 and a 0.2 s delay. It then steps left one slot
			// width per slot it is from 0 (here once), then 6 more units.
			card.transform.localPosition = new Vector3(card.transform.localPosition.x, card.transform.localPosition.y, card.transform.localPosition.z + -0.01f*(maxPosition - position));
			var delay = cardSlideDuration * (maxPosition - position);
			
			var scaleDown = new Vector3(card.transform.localScale.x * 0.8f, card.transform.localScale.y, card.transform.localScale.z);
			endGameAnim.insert(delay, new GoTween(card.transform, 0.1f, new GoTweenConfig().scale(scaleDown).setEaseType(GoEaseType.Linear)));
			
			GoTweenChain fallOffBoard = new GoTweenChain();
			fallOffBoard.autoRemoveOnComplete = true;
			fallOffBoard.appendDelay(delay);
			for (int i = position; i > 0; i--)
			{
				fallOffBoard.append(new GoTween(card.transform, cardSlideDuration, new GoTweenConfig().localPosition(new Vector3(cardSlideDistance, 0f, 0f), true).setEaseType(GoEaseType.QuadIn)));
			}
			fallOffBoard.append(new GoTween(card.transform, cardSlideDuration * 3f, new GoTweenConfig().localPosition(new Vector3(-6f, 0f, 0f), true).setEaseType(GoEaseType.QuadIn)));
			endGameAnim.insert(0f, fallOffBoard);
		}
		foreach (var position in oppBoard.Keys.ToList())
		{
			var card = oppBoard[position];
			card.transform.localPosition = new Vector3(card.transform.localPosition.x, card.transform.localPosition.y, card.transform.localPosition.z + -0.01f*(maxPosition - position));
			var delay = cardSlideDuration * (maxPosition - position);
			
			var scaleDown = new Vector3(card.transform.localScale.x * 0.8f, card.transform.localScale.y, card.transform.localScale.z);
			endGameAnim.insert(delay, new GoTween(card.transform, 0.1f, new GoTweenConfig().scale(scaleDown).setEaseType(GoEaseType.Linear)));
			
			GoTweenChain fallOffBoard = new GoTweenChain();
			fallOffBoard.autoRemoveOnComplete = true;
			fallOffBoard.appendDelay(delay);
			for (int i = position; i > 0; i--)
			{
				// Opponent cards take 0.125 s per step instead of 0.1, so their row falls slightly
				// slower.
				fallOffBoard.append(new GoTween(card.transform, 0.125f, new GoTweenConfig().localPosition(new Vector3(cardSlideDistance, 0f, 0f), true).setEaseType(GoEaseType.QuadIn)));
			}
			fallOffBoard.append(new GoTween(card.transform, cardSlideDuration * 3f, new GoTweenConfig().localPosition(new Vector3(-6f, 0f, 0f), true).setEaseType(GoEaseType.QuadIn)));
			endGameAnim.insert(0f, fallOffBoard);
		}
		
		// The HUD exit starts after the board animation, or after 0.5 s if that is shorter, such
		// as with an empty board.
		float animDelay = Mathf.Max(endGameAnim.duration, 0.5f);
		
		// Animate hero stars out
		GoTweenChain popOutAnim = new GoTweenChain();
		popOutAnim.autoRemoveOnComplete = true;
		popOutAnim.append(new GoTween(StarsPanel, 0.1f, new GoTweenConfig().scale(new Vector3(1.1f, 1f, 1f)).setEaseType(GoEaseType.QuadOut)));
		popOutAnim.append(new GoTween(StarsPanel, 0.2f, new GoTweenConfig().localPosition(new Vector3(-4, 0f, 0f), true).scale(1f).setEaseType(GoEaseType.QuadIn)));
		endGameAnim.insert(animDelay, popOutAnim);
		
		// Animate buttons out
		GoTweenFlow buttonsOutAnim = new GoTweenFlow();
		buttonsOutAnim.autoRemoveOnComplete = true;
		buttonsOutAnim.insert(0f, new GoTween(RightButtonsPanel, 0.1f, new GoTweenConfig().scale(new Vector3(1.1f, 1f, 1f)).setEaseType(GoEaseType.QuadOut)));
		buttonsOutAnim.insert(0.1f, new GoTween(RightButtonsPanel, 0.2f, new GoTweenConfig().localPosition(new Vector3(2, 0f, 0f), true).scale(1f).setEaseType(GoEaseType.QuadIn)));
		foreach (Transform pnl in TopButtonPanels) {
			buttonsOutAnim.insert(0f, new GoTween(pnl, 0.1f, new GoTweenConfig().scale(new Vector3(1f, 1.1f, 1f)).setEaseType(GoEaseType.QuadOut)));
			buttonsOutAnim.insert(0.1f, new GoTween(pnl, 0.2f, new GoTweenConfig().localPosition(new Vector3(0f, 1.5f, 0f), true).scale(1f).setEaseType(GoEaseType.QuadIn)));
		}
		endGameAnim.insert(animDelay, buttonsOutAnim);
		
		endGameAnim.play();
		
		yield return new WaitForSeconds(endGameAnim.duration);
		
		Managers.Screen.TouchEnabled = true;
	}

	/// <summary>
	/// Plays one combat action as a tracked animation. SkillID "0" is a card attack,
	/// "commanderMessage" shows a leader speech bubble, and any other value plays a skill effect.
	/// With skipActions, only the action's status list is applied, to every card it names.
	/// </summary>
	public IEnumerator CardAction(ServiceCombatActionData action, ServiceCombatActionData previousAction)
	{
		onAnimationStarted();
		
		if (!skipActions)
		{
			switch (action.SkillID) {
			case "0":
				yield return combatAnimator.CardAttackTween(action);
				break;

			case "commanderMessage":
				yield return CommanderMessageSkillTween(action);
				break;

			default:
				yield return combatAnimator.PlaySkillEffect(action);
				break;
			}
		}
		else
		{
			UpdateCardStatus(action.Status, 0);
		}
		
		onAnimationComplete();
	}

	/// <summary>
	/// Applies status entries through the objects' ICombatEntity components, so portraits and other
	/// registered objects can receive them too. CardUID 0 means no filter; entries for UIDs not in
	/// allCards are skipped.
	/// </summary>
	public void UpdateCardStatus(List<ServiceCombatStatusData> statusData, int CardUID = 0) {
		foreach (var s in statusData) {
			if (CardUID != 0 && s.CardUID != CardUID) continue;
			if (allCards.ContainsKey(s.CardUID)) {
				allCards[s.CardUID].GetComponent<ICombatEntity>().SetCombatStatus(s.StatusFlag, s.StatusValue, s.StatusString);
			}
		}
	}

	public IEnumerator HeroDeath(int HeroID)
	{
		onAnimationStarted();
		GoTweenChain heroAnim = new GoTweenChain();
		heroAnim.append(HeroDeathTween(HeroID));
		heroAnim.play();
		yield return new WaitForSeconds(heroAnim.duration);
		onAnimationComplete();
	}

	/// <summary>
	/// Any UID other than the opponent's picks the player portrait.
	/// </summary>
	public IEnumerator HeroVictory(int heroID)
	{
		var FX_Happy = (heroID == OpponentUID) ? OpponentPortrait : PlayerPortrait;
		FX_Happy.GetComponent<LeaderPortrait>().playAnimation("happy", 0f);
		yield break;
	}
	
	/// <summary>
	/// Builds a shake for the portrait of the given UID (any UID other than the opponent's picks
	/// the player). The dead animation starts at the chain's start. After 0.5 s the portrait moves
	/// up 0.15, down 0.15, up again, then back. The positions are captured when the tween is built,
	/// not when it runs.
	/// </summary>
	private AbstractGoTween HeroDeathTween(int HeroID)
	{
		var FX_Dead = (HeroID == OpponentUID) ? OpponentPortrait : PlayerPortrait;
		float damageDelay = 0.5f;
		
		GoTweenChain heroAnim = new GoTweenChain();
		heroAnim.autoRemoveOnComplete = true;
		heroAnim.setOnBeginHandler(x => {
			FX_Dead.GetComponent<LeaderPortrait>().playAnimation("dead", 0f);
		});
		
		Vector3 FX_DeadPos_A = new Vector3(FX_Dead.transform.localPosition.x, FX_Dead.transform.localPosition.y + 0.15f, FX_Dead.transform.localPosition.z);
		Vector3 FX_DeadPos_B = new Vector3(FX_Dead.transform.localPosition.x, FX_Dead.transform.localPosition.y - 0.15f, FX_Dead.transform.localPosition.z);
		Vector3 FX_DeadPos_C = new Vector3(FX_Dead.transform.localPosition.x, FX_Dead.transform.localPosition.y + 0.15f, FX_Dead.transform.localPosition.z);		
		
		var damageA = new GoTween(FX_Dead.transform, 0.1f, new GoTweenConfig().localPosition(FX_DeadPos_A).setEaseType(GoEaseType.QuadOut));
		var damageB = new GoTween(FX_Dead.transform, 0.1f, new GoTweenConfig().localPosition(FX_DeadPos_B).setEaseType(GoEaseType.QuadIn));
		var damageC = new GoTween(FX_Dead.transform, 0.1f, new GoTweenConfig().localPosition(FX_DeadPos_C).setEaseType(GoEaseType.QuadOut));
		var damageD = new GoTween(FX_Dead.transform, 0.1f, new GoTweenConfig().localPosition(FX_Dead.transform.localPosition).setEaseType(GoEaseType.QuadInOut));
		
		heroAnim.appendDelay(damageDelay).append(damageA).append(damageB).append(damageC).append(damageD);
		
		return heroAnim;
	}

	/// <summary>
	/// Shows a leader's speech bubble for an action. Value 1 plays happy and 2 hurt on the
	/// speaker's portrait; any other value plays nothing. The bubble pops in, holds for two seconds
	/// of combat time, pops out and hides. The coroutine returns after 0.5 s while the bubble keeps
	/// running.
	/// </summary>
	private IEnumerator CommanderMessageSkillTween(ServiceCombatActionData action)
	{
		var go = (action.CardUID == OpponentUID) ? OpponentCommanderMessage : PlayerCommanderMessage;
		
		string anim = null;
		switch (action.Value) {
		case 1:
			anim = "happy";
			break;
		case 2:
			anim = "hurt";
			break;
		}
		
		if (anim != null) {
			var charPortrait = (action.CardUID == OpponentUID) ? OpponentPortrait : PlayerPortrait;
			var animDuration = CombatAnimator.CombatTime(2f);
			charPortrait.GetComponent<LeaderPortrait>().playAnimation(anim, animDuration);
		}
		
		var messageText = go.GetComponentInChildren<TextMeshPro>();
		var bubble = go.GetComponentInChildren<tk2dSlicedSprite>();
		
		messageText.text = action.Message;
		go.SetActive(true);
		
		// Bubble height comes from the text's top and bottom margins plus each line's height.
		// Example: margins 0.2 and two lines of 0.8 give 1.8, so the text box is 1.8 high (at
		// least 1.6) and the bubble sprite 180 high (at least 160).
		float textHeight = messageText.textContainer.margins.y + messageText.textContainer.margins.w;
		for (int i = 0; i < messageText.textInfo.lineInfo.Length; i++) {
			textHeight += (messageText.textInfo.lineInfo[i].lineExtents.max.y - messageText.textInfo.lineInfo[i].lineExtents.min.y);
		}
		
		messageText.textContainer.height = Mathf.Max(1.6f, textHeight);
		messageText.ForceMeshUpdate();
		bubble.dimensions = new Vector2(bubble.dimensions.x, Mathf.Max(160f, textHeight * 100));
		
		go.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
		
		GoTweenChain chain = new GoTweenChain();
		chain.append(new CombatAnimator.CombatGoTween(go.transform, 0.1f, new GoTweenConfig().scale(new Vector3(1.1f, 1.1f, 1.1f)).setEaseType(GoEaseType.QuadIn)));
		chain.append(new CombatAnimator.CombatGoTween(go.transform, 0.075f, new GoTweenConfig().scale(new Vector3(1f, 1f, 1f)).setEaseType(GoEaseType.QuadOut)));
		
		chain.appendDelay(CombatAnimator.CombatTime(2f));
		
		chain.append(new CombatAnimator.CombatGoTween(go.transform, 0.075f, new GoTweenConfig().scale(new Vector3(1.1f, 1.1f, 1.1f)).setEaseType(GoEaseType.QuadIn)));
		chain.append(new CombatAnimator.CombatGoTween(go.transform, 0.1f, new GoTweenConfig().scale(new Vector3(0.5f, 0.5f, 1f)).setEaseType(GoEaseType.QuadOut)));
		
		chain.setOnCompleteHandler(x => go.SetActive(false));
		chain.play();
		
		yield return CombatAnimator.CombatWait(0.5f);
	}

	/// <summary>
	/// Moves each card to slots 0, 1, 2 … in dictionary enumeration order and stores that order in
	/// CardView.index. The dictionary keys are not changed. Moves start 0.1 s apart. The return
	/// value is the stagger plus the last move's length: 3 cards give 0.3 + 0.5 = 0.8. An empty
	/// board returns 0 without touching the animation counter.
	/// </summary>
	private float slideCardsLeft(bool forOpponent, float delay)
	{
		var c = (forOpponent) ? oppBoard.Values.ToList() : playerBoard.Values.ToList();
		
		if (c.Count == 0) {
			return 0f;
		}
		
		onAnimationStarted();
		
		for (int i = 0; i < c.Count; i++) {
			c[i].GetComponent<CardView>().index = i;
		}
		
		// An aggregator that tweens runtime between cards
		float delayMax = 0f;
		
		GoTweenFlow shiftCardsAnim = new GoTweenFlow();
		shiftCardsAnim.autoRemoveOnComplete = true;
		
		for (int i = 0; i < c.Count; i++) {
			int card = i;
			Vector3 pos = CardOnBoardPosition(card, forOpponent);
			var shift = new CombatAnimator.CombatGoTween(c[card].transform, 0.5f, new GoTweenConfig().localPosition(pos).setEaseType(GoEaseType.QuadInOut));
			shiftCardsAnim.insert(delay + delayMax, shift);
			delayMax += 0.1f;
			if (i == c.Count - 1) {
				delayMax += shift.duration;
			}
		}
		
		shiftCardsAnim.setOnCompleteHandler(onAnimationComplete);
		shiftCardsAnim.play();
		
		return delayMax;
	}

	/// <summary>
	/// Removes every card whose status is dead from the chosen board dictionary; the objects stay
	/// in allCards.
	/// </summary>
	private void removeDeadCardsFromBoard(bool forOpponent)
	{
		var c = (forOpponent) ? oppBoard.Values.ToList() : playerBoard.Values.ToList();
		
		int i = 0;
		while (i < c.Count) {
			if (c[i].GetComponent<CardView>().status == CardView.CardStatus.dead) {
				var board = (forOpponent) ? oppBoard : playerBoard;
				var deadCard = c[i];
				board.Remove(board.First(x => x.Value == deadCard).Key);
				c.RemoveAt(i);
			}
			else {
				i++;
			}
		}
		
		c = c.OrderBy(x => x.GetComponent<CardView>().index).ToList();
	}

	/// <summary>
	/// Kills tweens on every card on the chosen board and resets its scale (1 for objects without
	/// CardViewFull, 0.5 otherwise) and its row height. x and z are kept.
	/// </summary>
	private void resetCardScaleAndPosition(bool forOpponent)
	{
		var c = (forOpponent) ? oppBoard.Values.ToList() : playerBoard.Values.ToList();
		
		foreach (var card in c)
		{
			Go.killAllTweensWithTarget(card.transform);
			card.transform.localScale = Vector3.one * ((card.GetComponent<CardViewFull>() == null) ? 1.0f : 0.5f);
			float yPos = forOpponent ? 1.65f : -1.35f;
			card.transform.localPosition = new Vector3(card.transform.localPosition.x, yPos, card.transform.localPosition.z);
		}
	}
	
	/// <summary>
	/// Pulses a turn prompt. It shrinks to half, then tweens to 1.25×, 0.75×, 1.25× and back to its
	/// size within 0.7 s. On the player's side each hand card also pulses, starting 0.1 s after the
	/// one before. The callback runs when the flow completes, if one was given.
	/// </summary>
	private void pulseTurnPrompt(bool forOpponent, Action callback)
	{
		GoTweenFlow pulseTurnPromptTween = new GoTweenFlow();
		pulseTurnPromptTween.autoRemoveOnComplete = true;

		Transform prompt = forOpponent ? OpponentTurnPrompt.transform : PlayerTurnPromt.transform;
		Vector3 targetScale = prompt.localScale;
		prompt.localScale = targetScale * 0.5f;

		var scaleUp = new GoTween(prompt, 0.2f, new GoTweenConfig().scale(targetScale * 1.25f).setEaseType(GoEaseType.QuadIn));
		var scaleDownA = new GoTween(prompt, 0.2f, new GoTweenConfig().scale(targetScale * 0.75f).setEaseType(GoEaseType.QuadOut));
		var scaleUpA = new GoTween(prompt, 0.2f, new GoTweenConfig().scale(targetScale * 1.25f).setEaseType(GoEaseType.QuadIn));
		var scaleDownB = new GoTween(prompt, 0.1f, new GoTweenConfig().scale(targetScale).setEaseType(GoEaseType.QuadOut));

		pulseTurnPromptTween.insert(0f, scaleUp).insert(0.2f, scaleDownA).insert(0.4f, scaleUpA).insert(0.6f, scaleDownB);
		
		if (!forOpponent) {
			for (int i = 0; i < hand.Count; i++) {
				Vector3 cardTargetScale = hand[i].transform.localScale;
				var cardScaleUp = new GoTween(hand[i].transform, 0.2f, new GoTweenConfig().scale(cardTargetScale * 1.25f).setEaseType(GoEaseType.QuadIn));
				var cardScaleDownA = new GoTween(hand[i].transform, 0.2f, new GoTweenConfig().scale(cardTargetScale * 0.75f).setEaseType(GoEaseType.QuadOut));
				var cardScaleUpA = new GoTween(hand[i].transform, 0.2f, new GoTweenConfig().scale(cardTargetScale * 1.25f).setEaseType(GoEaseType.QuadIn));
				var cardScaleDownB = new GoTween(hand[i].transform, 0.1f, new GoTweenConfig().scale(cardTargetScale).setEaseType(GoEaseType.QuadOut));
				
				float pulseDelay = 0.10f * i;
				pulseTurnPromptTween.insert(pulseDelay, cardScaleUp).insert(pulseDelay + 0.2f, cardScaleDownB);
			}
		}

		pulseTurnPromptTween.setOnCompleteHandler(a => {
			if (callback != null) {
				callback();
			}
		});

		pulseTurnPromptTween.play();
	}

	/// <summary>
	/// The same label, such as "x2", goes on both button states.
	/// </summary>
	public void updateBattleSpeedButton(int battleSpeed) {
		string speedText = "x" + battleSpeed;
		SpeedButtonUpIcon.text = SpeedButtonDownIcon.text = speedText;
	}

	/// <summary>
	/// Disabling the skip, speed or surrender button switches off both the button and its
	/// tk2dUIItem and shows the frame sprite with the "_dis" suffix; enabling restores both.
	/// </summary>
	public void DisableSkipButton(bool isDisabled) {
		SkipButton.enabled = !isDisabled;
		SkipButton.GetComponent<tk2dUIItem>().enabled = !isDisabled;
		SkipButton.upStateGO.transform.Find("Frame").GetComponent<tk2dSlicedSprite>().SetSprite(!isDisabled ? "btn_green" : "btn_green_dis");
	}

	public void DisableSpeedButton(bool isDisabled) {
		SpeedButton.enabled = !isDisabled;
		SpeedButton.GetComponent<tk2dUIItem>().enabled = !isDisabled;
		SpeedButton.upStateGO.transform.Find("Frame").GetComponent<tk2dSlicedSprite>().SetSprite(!isDisabled ? "btn_blue" : "btn_blue_dis");
	}

	/// <summary>
	/// Only the collider is switched, so the toggle keeps its look but cannot be pressed.
	/// </summary>
	public void DisableAutoPlayButton(bool isDisabled) {
		AutoPlayButton.GetComponent<BoxCollider>().enabled = !isDisabled;
	}

	public void DisableSurrenderButton(bool isDisabled) {
		SurrenderButton.enabled = !isDisabled;
		SurrenderButton.GetComponent<tk2dUIItem>().enabled = !isDisabled;
		SurrenderButton.upStateGO.transform.Find("Frame").GetComponent<tk2dSlicedSprite>().SetSprite(!isDisabled ? "btn_red" : "btn_red_dis");
	}

	/// <summary>
	/// The hero squad button is hidden outright rather than greyed; its allCards entry under −100
	/// is unaffected.
	/// </summary>
	public void DisableHeroSquadButton(bool isDisabled) {
		HeroSquadButton.SetActive(!isDisabled);
	}

	/// <summary>
	/// Returns null for UIDs not registered. After initialize, 0 returns the effect strip and −100
	/// the hero squad button.
	/// </summary>
	public GameObject GetGameObjectByUID(int uid) {
		var uidCardObject = allCards.ContainsKey(uid) ? allCards[uid] : null;
		return uidCardObject;
	}

	/// <summary>
	/// Opponent board cards and the opponent portrait count; hand cards and player board cards
	/// never do.
	/// </summary>
	public bool IsOpponent(GameObject obj) {
		return oppBoard.ContainsValue(obj) || obj == OpponentPortrait;
	}

	public bool IsLeader(GameObject obj) {
		return (obj == PlayerPortrait || obj == OpponentPortrait);
	}

}
