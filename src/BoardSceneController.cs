/*
 * Runs the card-battle scene: it builds the local model of both leaders and the cards in hand and
 * on the board from the combat data, then replays the server's turn log through a coroutine phase
 * machine while keeping the board view animated to match. RunPhaseLoop calls DoCurrentPhase every
 * frame unless a popup is open, the loop is paused or the view isn't ready. Each phase either
 * advances with NextPhase or stays put to be run again. On the player's latest turn the Play phase
 * pauses and waits for a card play: the player's own (OnCardPlay), an autopilot pick, or a skip.
 * The play goes to the combat service, and OnUpdateCombat swaps in the returned data and unpauses.
 * _combatData, Entities and the three card lists are shared by every phase, so the
 * Begin→Draw→Prompt→Play→Action→End order matters.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using LanviMex.Data;
using LanviMex.Utils;

/// <summary>
/// Scene controller bound to a board object carrying a BoardView; it talks to the rest of the game
/// through Managers and string-keyed Messenger events.
/// </summary>
public class BoardSceneController : MonoBehaviour
{
	/// <summary>
	/// Phases of one turn. End loops back to Begin; Outcome is reached only by a direct jump from
	/// DoPhaseEnd or a surrender, and Exit ends RunPhaseLoop.
	/// </summary>
	public enum TCombatPhase
	{
		Init,
		Begin,
		Draw,
		Prompt,
		Play,
		Action,
		End,
		Outcome,
		Exit
	}

	/// <summary>
	/// onViewReady unpauses the loop only while this is true; RunPhaseLoop clears it on start.
	/// </summary>
	private bool _isWaitingForView = false;

	public GameObject board;
	public GameObject CallToActionPopupPrefab;
	public GameObject OptionsPopupPrefab;
	public GameObject HeroSquadBattlePopupPrefab;
	public LeaderInfoPopup LeaderInfoPopup;

	private BoardView boardView;

	private Hashtable cardMap;
	private Vector2 startTouchPos;
	private Vector2 lastTouchPos;
	private bool isDragging = false;

	/// <summary>
	/// Latest battle snapshot. OnUpdateCombat replaces it after every server response, so
	/// CurrentTurn and LastTurn always read the newest turn list.
	/// </summary>
	private ServiceCombatData _combatData;
	/// <summary>
	/// Absolute turn number as the server numbers it, not a list index; see CurrentTurn for the
	/// mapping.
	/// </summary>
	private int _currentTurn = 0;
	private TCombatPhase _currentPhase = TCombatPhase.Init;
	/// <summary>
	/// Position within CurrentTurn.Actions during the Action phase. DoPhaseAction plays one action
	/// per pass and NextPhase resets this to 0.
	/// </summary>
	private int _currentPhaseIndex = 0;
	/// <summary>
	/// Set by OnCardPlay so IsWaitingForPlayer turns false at once; NextPhase clears it.
	/// </summary>
	private bool _cardPlayedInCurrentPhase = false;
	/// <summary>
	/// While true RunPhaseLoop idles. Set when waiting for input, for a tutorial or during a
	/// surrender; cleared by responses, popup closes and the autopilot toggle.
	/// </summary>
	private bool _paused = false;
	/// <summary>
	/// True from sending a play, skip or forfeit until OnUpdateCombat runs. Popup hide handlers
	/// copy it into _paused so closing a popup can't restart the loop early.
	/// </summary>
	private bool _responsePending = false;

	

	// used for clicking
	HeroSquadBattlePopup _heroSquadBattlePopup;

	/// <summary>
	/// Every card and leader known to the scene, keyed by card UID. Hand and board lists hold these
	/// same objects, so stat updates written here show up everywhere.
	/// </summary>
	private Dictionary<int, ServiceCombatCardMapData> Entities;
	private ServiceCombatCardMapData PlayerEntity;
	private ServiceCombatCardMapData OpponentEntity;
	private List<ServiceCombatCardMapData> PlayerHand;
	private List<ServiceCombatCardMapData> PlayerBoard;
	private List<ServiceCombatCardMapData> OpponentBoard;
	/// <summary>
	/// Hand card auto-selected as the combo partner of the selected card; 0 means none.
	/// OnCardSelected only auto-picks while it is 0.
	/// </summary>
	private int AutoPlayCardUID;

	private bool isResumeBattle = false;
	private bool surrendered = false;

	/// <summary>
	/// Tutorial IDs handled as one group by EndTutorial.
	/// </summary>
	private const int RARITY_TUTORIAL_1_ID = 900;
	private const int RARITY_TUTORIAL_2_ID = 901;
	private const int RARITY_TUTORIAL_3_ID = 902;

	private static Dictionary<string, int> awt = new Dictionary<string, int>() { { "OVER_TIMER_COOLDOWN", 0 } };

	/// <summary>
	/// Pass-through to the global screen touch flag, so disabling it here blocks input for the
	/// whole screen.
	/// </summary>
	public bool touchEnabled
	{
		get { return Managers.Screen.TouchEnabled; }
		set { Managers.Screen.TouchEnabled = value; }
	}
	/// <summary>
	/// Maps the absolute turn number to a list index by subtracting the first listed turn: if
	/// Turns[0].Turn is 5 and _currentTurn is 7, entry 2 is returned. _currentTurn must lie within
	/// the listed range or List indexing throws.
	/// </summary>
	private ServiceCombatTurnData CurrentTurn
	{
		get
		{
			int combatDataTurn = _currentTurn - _combatData.Turns[0].Turn;
			return _combatData.Turns[combatDataTurn];
		}
	}

	/// <summary>
	/// The newest turn the server has sent. When _currentTurn reaches it, the client has caught up
	/// and may need player input.
	/// </summary>
	private ServiceCombatTurnData LastTurn
	{
		get
		{
			return _combatData.Turns[_combatData.Turns.Count - 1];
		}
	}

	/// <summary>
	/// The attacker owns odd turns and the defender even ones: with PlayerIsAttacker on turn 3,
	/// (3+2)%2 is 1, so it is the player's turn. Adding 2 keeps the left operand non-negative for
	/// turns down to -2, so C#'s sign-keeping % still gives 0 or 1.
	/// </summary>
	public bool IsPlayerTurn
	{
		get
		{
			return (PlayerIsAttacker && (_currentTurn + 2) % 2 != 0)
				|| (!PlayerIsAttacker && (_currentTurn + 2) % 2 == 0);
		}
	}

	public bool IsEnemyTurn
	{
		get { return !IsPlayerTurn; }
	}

	/// <summary>
	/// True when the player is host and the host attacks, or when the player is guest and the host
	/// defends.
	/// </summary>
	public bool PlayerIsAttacker
	{
		get { return PlayerIsHost == _combatData.HostIsAttacker; }
	}

	public bool PlayerIsHost
	{
		//deprecated for PlayerIsAttacker
		get { return _combatData.HostID.ToString() == Managers.Authentication.UserID; }
	}

	/// <summary>
	/// Leader UIDs are fixed by role: the attacker's leader is always -1 and the defender's -2,
	/// whichever side the player is on.
	/// </summary>
	private int PlayerUID { get { return PlayerIsAttacker ? -1 : -2; } }
	private int OpponentUID { get { return PlayerIsAttacker ? -2 : -1; } }

	/// <summary>
	/// The board of whichever side owns the current turn. It re-evaluates IsPlayerTurn on every
	/// read, so it follows _currentTurn as Begin advances it.
	/// </summary>
	private List<ServiceCombatCardMapData> CurrentPlayerBoard
	{
		get { return IsPlayerTurn ? PlayerBoard : OpponentBoard; }
	}

	/// <summary>
	/// True only in manual mode, during the player's Play phase, before a card has been played.
	/// </summary>
	public bool IsWaitingForPlayer
	{
		get
		{
			return !Managers.Player.AutoPilotSetting && IsPlayerTurn && _currentPhase == TCombatPhase.Play && !_cardPlayedInCurrentPhase;
		}
	}

	/// <summary>
	/// Subscriptions here must mirror the removals in OnDestroy; a handler left registered would
	/// keep calling into a destroyed scene.
	/// </summary>
	private void Awake()
	{
		Managers.Player.SkipCombatActions = false;

		Managers.Popup.Add<LeaderInfoPopup>(LeaderInfoPopup.gameObject);
		Messenger.AddListener("SCREEN_INITIALIZED", OnScreenInitialized);
		Messenger.AddListener("SCREEN_LOADED", OnScreenLoaded);
		Messenger<MonoBehaviour>.AddListener("VIEW_READY", onViewReady);
		Messenger<int>.AddListener("COMBAT_CARD_SELECTED", OnCardSelected);
		Messenger.AddListener("COMBAT_CARD_UNSELECTED", OnComboReset);
		Messenger<int>.AddListener("COMBAT_CARD_PICKED", OnCardPicked);
		Messenger<int, int>.AddListener("COMBAT_COMBO_SELECTED", OnComboSelected);
		Messenger<int, int, bool>.AddListener("COMBAT_CARD_PLAY", OnCardPlay);

		Messenger.AddListener("TUTORIAL_DEACTIVATED", EndTutorial);
		Messenger<TutorialAction>.AddListener("TUTORIAL_ACTION", OnTutorialAction);
		Messenger.AddListener("BACK_BUTTON_PRESSED", ShowSurrenderPopup);
		Messenger.AddListener("PLAYER_SETTING_UPDATED", OnBattleSpeedUpdated);
	}

	/// <summary>
	/// Besides unsubscribing, clears both skip flags so the next battle doesn't start in skip mode,
	/// and unloads the two battle sprite sheets.
	/// </summary>
	void OnDestroy()
	{
		Messenger.RemoveListener("SCREEN_INITIALIZED", OnScreenInitialized);
		Messenger.RemoveListener("SCREEN_LOADED", OnScreenLoaded);
		Messenger<MonoBehaviour>.RemoveListener("VIEW_READY", onViewReady);
		Messenger<int>.RemoveListener("COMBAT_CARD_SELECTED", OnCardSelected);
		Messenger.RemoveListener("COMBAT_CARD_UNSELECTED", OnComboReset);
		Messenger<int>.RemoveListener("COMBAT_CARD_PICKED", OnCardPicked);
		Messenger<int, int>.RemoveListener("COMBAT_COMBO_SELECTED", OnComboSelected);
		Messenger<int, int, bool>.RemoveListener("COMBAT_CARD_PLAY", OnCardPlay);

		Messenger.RemoveListener("TUTORIAL_DEACTIVATED", EndTutorial);
		Messenger<TutorialAction>.RemoveListener("TUTORIAL_ACTION", OnTutorialAction);
		Messenger.RemoveListener("BACK_BUTTON_PRESSED", ShowSurrenderPopup);
		Messenger.RemoveListener("PLAYER_SETTING_UPDATED", OnBattleSpeedUpdated);
		boardView.skipActions = false;

		if (Managers.Player != null)
		{
			Managers.Player.SkipCombatActions = false;
		}
		if (Managers.Sprite != null)
		{
			Managers.Sprite.UnloadSpriteSheet("UI_Battle1");
			Managers.Sprite.UnloadSpriteSheet("Characters1");
		}
	}

	// Use this for initialization
	void Start()
	{
		boardView = board.GetComponent<BoardView>();

		// Restoring the previous battle must happen before CombatData is read on the next line, so
		// the resumed snapshot is the one used.
		if (Managers.Combat.PrevBattleData != null)
		{
			Managers.Combat.ResumePreviousBattle();
			isResumeBattle = true;
		}

		_combatData = Managers.Combat.CombatData;

		// Despite the names, the first pair holds the player's commander ID and level and the
		// second pair the opponent's, chosen by the player's role.
		int attackerCommanderId = PlayerIsAttacker ? _combatData.AttackCommanderID : _combatData.DefendCommanderID;
		int attackerCommanderLevel = PlayerIsAttacker ? _combatData.AttackCommanderLevel : _combatData.DefendCommanderLevel;
		int defenderCommanderId = PlayerIsAttacker ? _combatData.DefendCommanderID : _combatData.AttackCommanderID;
		int defenderCommanderLevel = PlayerIsAttacker ? _combatData.DefendCommanderLevel : _combatData.AttackCommanderLevel;

		Entities = new Dictionary<int, ServiceCombatCardMapData>();
		// Leader entities get the role-based UIDs -1/-2, so action targets that name a leader
		// resolve through Entities like any card.
		PlayerEntity = new ServiceCombatCardMapData(PlayerUID, attackerCommanderId, attackerCommanderLevel, _combatData.PlayerMaxHealth, Managers.Player.PlayerName);
		OpponentEntity = new ServiceCombatCardMapData(OpponentUID, defenderCommanderId, defenderCommanderLevel, _combatData.EnemyMaxHealth, _combatData.EnemyName);
		PlayerHand = new List<ServiceCombatCardMapData>();
		PlayerBoard = new List<ServiceCombatCardMapData>();
		OpponentBoard = new List<ServiceCombatCardMapData>();

		Entities.Add(PlayerEntity.CardUID, PlayerEntity);
		Entities.Add(OpponentEntity.CardUID, OpponentEntity);
		// Placeholder entries for UIDs 0 and -100 let lookups such as Entities[action.CardUID]
		// with CardUID 0, or OnCardPlay with both UIDs 0, find an entry instead of throwing
		// KeyNotFoundException.
		Entities.Add(0, new ServiceCombatCardMapData(0, 0, 0));
		Entities.Add(-100, new ServiceCombatCardMapData(0, 0, 0));

		Managers.Achievement.SetProgressCheckpointForAllAchievements();

		int playerDeckSize = PlayerIsAttacker ? _combatData.AttackerDeckSize : _combatData.DefenderDeckSize;

		// Find background for this battle
		Campaign campaign = (_combatData.MissionID == 0) || (_combatData.BattleType == 9) || (_combatData.BattleType == 10) || (_combatData.BattleType == 11) ? null : Managers.Mission.GetCampaign(Managers.Mission.UnlockedMissionData(_combatData.MissionID).CampaignID);

		boardView.initialize(PlayerEntity, OpponentEntity, playerDeckSize, _combatData.EnemySize, campaign, _combatData.TerrainBundleID, _combatData.TerrainImage, _combatData.BackgroundImage, _combatData.SkyImage, _combatData.PlayerTrophies.FirstOrDefault(), _combatData.EnemyTrophies.FirstOrDefault());
		// The hand stays locked until DoPhasePlay enables it on a manual player turn.
		boardView.HandEnabled = false;
		boardView.updateBGEffects(_combatData.BattlegroundEffects);

		// A resumed battle starts mid-fight, so both leaders' health is taken from the stored
		// attacker/defender health by role instead of the max-health values used in the
		// constructors.
		if (isResumeBattle)
		{
			// set the initial card/hero health
			List<ServiceCombatStatusData> playerLeaderStatuses = new List<ServiceCombatStatusData>();
			playerLeaderStatuses.Add(new ServiceCombatStatusData(PlayerEntity.CardUID, "health", PlayerIsAttacker ? _combatData.AttackerHealth : _combatData.DefenderHealth, string.Empty));
			boardView.UpdateCardStatus(playerLeaderStatuses, PlayerEntity.CardUID);

			playerLeaderStatuses = new List<ServiceCombatStatusData>();
			playerLeaderStatuses.Add(new ServiceCombatStatusData(OpponentEntity.CardUID, "health", PlayerIsAttacker ? _combatData.DefenderHealth : _combatData.AttackerHealth, string.Empty));
			boardView.UpdateCardStatus(playerLeaderStatuses, OpponentEntity.CardUID);
		}

		// In manual mode the skip button starts disabled.
		if (!Managers.Player.AutoPilotSetting)
		{
			boardView.DisableSkipButton(true);
		}

		// Starts loading the terrain bundle in the background; a bundle ID of 0 or less means
		// none.
		if (_combatData.TerrainBundleID > 0)
		{
			StartCoroutine(PreloadBundle(_combatData.TerrainBundleID));
		}

		// The hero squad button works only when a squad event is running, the squad is unlocked
		// and this battle has the squad bonus.
		if (Managers.Events.CurrentHeroSquadEvent == null || !Managers.HeroTraining.IsSquadUnlocked() || !_combatData.HeroSquadBonusActive)
		{
			boardView.DisableHeroSquadButton(true);
		}
	}

	void OnScreenInitialized()
	{
	}

	/// <summary>
	/// Entry point of the combat flow: runs once the screen reports it has loaded. It turns off
	/// achievement auto-popups for the battle and announces the scene as ready before starting the
	/// phase loop.
	/// </summary>
	void OnScreenLoaded()
	{
		Managers.Achievement.AutoShowCompleted = false;
		Messenger.Broadcast("SCENE_READY");

		StartCoroutine(StartRoutine());
	}

	/// <summary>
	/// Locks touch before StartCombat, which unlocks it again unless a tutorial is running.
	/// </summary>
	private IEnumerator StartRoutine()
	{
		touchEnabled = false;

		StartCombat();

		yield break;
	}

	// Update is called once per frame
	void Update()
	{
	}

	/// <summary>
	/// Reacts only to the board view, and only while _isWaitingForView is set; any other view's
	/// ready event is ignored.
	/// </summary>
	private void onViewReady(MonoBehaviour view)
	{
		if ((object)view != boardView || !_isWaitingForView)
		{
			return;
		}

		_isWaitingForView = false;
		StartPhaseLoop();
	}

	/// <summary>
	/// Once any one of the three rarity tutorials is complete, all three are auto-completed so the
	/// rest don't trigger later.
	/// </summary>
	private void EndTutorial()
	{
		if (Managers.Tutorial.IsTutorialComplete(RARITY_TUTORIAL_1_ID) || Managers.Tutorial.IsTutorialComplete(RARITY_TUTORIAL_2_ID) || Managers.Tutorial.IsTutorialComplete(RARITY_TUTORIAL_3_ID))
		{
			Managers.Tutorial.AutoCompleteTutorial(RARITY_TUTORIAL_1_ID);
			Managers.Tutorial.AutoCompleteTutorial(RARITY_TUTORIAL_2_ID);
			Managers.Tutorial.AutoCompleteTutorial(RARITY_TUTORIAL_3_ID);
		}
	}

	/// <summary>
	/// Executes scripted tutorial steps by name; unknown names are ignored. The uid values are
	/// parsed with int.Parse, which throws on a missing or non-numeric value.
	/// </summary>
	private void OnTutorialAction(TutorialAction action)
	{
		switch (action.Name)
		{
			case "showHand":
				boardView.ExpandHand();
				break;
			case "dragCard":
				StartCoroutine(OnTutorialDragCard(action));
				break;
			case "selectCard":
				StartCoroutine(OnTutorialSelectCard(action));
				break;
			case "playSelectedCard":
				// With battlefield combos, a second UID of 0 plays the first card alone through
				// the same COMBAT_CARD_PLAY event a player would raise; otherwise the first card
				// is released on the view to finish the combo gesture.
				if (Managers.Player.UsingBattlefieldCombos)
				{
					int cardUID1 = int.Parse(action["uid1"]);
					int cardUID2 = int.Parse(action["uid2"]);
					if (cardUID2 == 0)
					{
						Messenger<int, int, bool>.Broadcast("COMBAT_CARD_PLAY", cardUID1, cardUID2, false);
					}
					else
					{
						boardView.ReleaseCard(cardUID1);
					}
				}
				else
				{
					boardView.PlayCard();
				}
				break;
			// Pause and resume only flip _paused; the running loop notices on its next frame.
			case "pauseCombat":
				PausePhaseLoop();
				break;
			case "resumeCombat":
				StartPhaseLoop();
				break;
			case "showCardInfo":
				boardView.ShowCardInfoForSkillsTutorial();
				break;
			case "hideCardInfo":
				boardView.HideCardInfoForSkillsTutorial();
				break;
			case "showRarityInfo":
				boardView.ShowRarityInfoForTutorial();
				break;
			case "hideRarityInfo":
				boardView.HideRarityInfoForTutorial();
				break;
			case "enableTouch":
				touchEnabled = true;
				break;
			case "disableTouch":
				touchEnabled = false;
				break;
		}
	}

	/// <summary>
	/// Which selection call is used follows the same combo-mode switch as playSelectedCard; the
	/// non-combo path passes 0 as the second argument.
	/// </summary>
	private IEnumerator OnTutorialSelectCard(TutorialAction action)
	{
		if (Managers.Player.UsingBattlefieldCombos)
		{
			yield return StartCoroutine(boardView.MoveSelectedCardToCenter(int.Parse(action["uid"])));
		}
		else
		{
			yield return StartCoroutine(boardView.SelectCard(int.Parse(action["uid"]), 0));
		}
	}

	/// <summary>
	/// Lowers the hand, waits 0.1 s before starting the drag, then notifies the tutorial that
	/// dragging has begun.
	/// </summary>
	private IEnumerator OnTutorialDragCard(TutorialAction action)
	{
		int uid = int.Parse(action["uid"]);
		boardView.LowerHand(2f, uid);

		yield return new WaitForSeconds(0.1f);
		boardView.DragCard(uid);
		Managers.Tutorial.EventTriggered("draggingCard");
	}

	/// <summary>
	/// DoPhaseBegin increments _currentTurn before reading CurrentTurn, so the first turn processed
	/// is one past the value set here: with a first listed turn of 0, the first Begin works on turn
	/// 1, list index 1.
	/// </summary>
	private void StartCombat()
	{
		_currentPhase = TCombatPhase.Init;
		_currentTurn = _combatData.Turns[0].Turn;

		// A positive resumeTurn replaces the starting turn so a resumed battle continues from its
		// saved point.
		if (_combatData.resumeTurn > 0)
		{
			_currentTurn = _combatData.resumeTurn;
		}

		if (!Managers.Tutorial.IsActive)
		{
			touchEnabled = true;
		}
		StartCoroutine(RunPhaseLoop());
	}


	/// <summary>
	/// Shared callback for plays, skips and forfeits; all three return a full battle snapshot.
	/// </summary>
	private void OnPlayCardResponse(PlayCardResponse response)
	{
		OnUpdateCombat(response.BattleData);
	}

	/// <summary>
	/// Swaps in the new snapshot but only copies attack, health and skills into entities already
	/// known, so the objects referenced by the hand and board lists stay the same. Unknown UIDs are
	/// skipped here; Draw and Play add them later via GetCombatCardData. Clearing _paused last
	/// restarts the loop, which then re-runs the waiting phase against the new data.
	/// </summary>
	private void OnUpdateCombat(ServiceCombatData combatData)
	{
		_combatData = combatData;

		// update attack, health and skills of known entities
		foreach (ServiceCombatCardMapData combatCard in _combatData.CardMap)
		{
			if (Entities.ContainsKey(combatCard.CardUID))
			{
				Entities[combatCard.CardUID].Stats.Attack = combatCard.Stats.Attack;
				Entities[combatCard.CardUID].Stats.Health = combatCard.Stats.Health;
				Entities[combatCard.CardUID].Stats.Skills = combatCard.Stats.Skills;
			}
		}

		_responsePending = false;
		_paused = false;
	}

	/// <summary>
	/// Clears the auto-picked partner when the selected card is deselected.
	/// </summary>
	private void OnComboReset()
	{
		AutoPlayCardUID = 0;
	}

	/// <summary>
	/// A UID of 0 just clears the auto partner. Otherwise every other hand card is sorted by the
	/// catalog combo result with the selected card: owned combo (comboable), combo exists but not
	/// owned (uncomboable), or no combo (not available). Only comboable cards stay enabled.
	/// </summary>
	private void OnCardSelected(int cardUID)
	{
		if (cardUID == 0)
		{
			AutoPlayCardUID = 0;
		}
		else
		{
			ServiceCombatCardMapData mainCard = Entities[cardUID];
			List<int> comboableCards = new List<int>();
			List<int> uncomboableCards = new List<int>();
			List<int> notAvailableCards = new List<int>();
			foreach (ServiceCombatCardMapData card2 in PlayerHand)
			{
				if (mainCard.CardUID == card2.CardUID)
				{
					continue;
				}
				Combo potentialCombo = Managers.Combo.GetComboResult(mainCard.CardID, card2.CardID);
				if (potentialCombo != null)
				{
					if (Managers.Combo.IsComboInInventory(potentialCombo))
					{
						comboableCards.Add(card2.CardUID);
					}
					else
					{
						uncomboableCards.Add(card2.CardUID);
					}
				}
				else
				{
					notAvailableCards.Add(card2.CardUID);
				}
			}

			// Clears any combo preview left from an earlier selection.
			boardView.DisplayComboResult(null);
			boardView.EnableCardsInHand(comboableCards);
			boardView.ShowComboStatusBannerForCardsInHand(cardUID, comboableCards, uncomboableCards, notAvailableCards);

			// The auto-combo pick runs only while no partner is chosen yet, so the SelectCard it
			// starts can't chain into a second pick.
			if (AutoPlayCardUID == 0 && Managers.Player.AutoComboSetting)
			{
				// calculate highest power
				int powerHighestIdnex = 0;
				int autoPlayCardUID = 0;
				// Keeps the combo with the highest Power that includes the selected card and takes
				// the other card as partner. For combos (A,B) power 5 and (C,A) power 8 with A
				// selected, C wins. Ties keep the first found, and combos of power 0 or less are
				// never picked.
				foreach (ServiceComboCardData serviceCombo2 in _combatData.AvailableCombos)
				{
					if (serviceCombo2.ComboCard1UID == cardUID || serviceCombo2.ComboCard2UID == cardUID)
					{
						if (serviceCombo2.Stats.Power > powerHighestIdnex)
						{
							powerHighestIdnex = serviceCombo2.Stats.Power;
							autoPlayCardUID = (serviceCombo2.ComboCard1UID == cardUID) ? serviceCombo2.ComboCard2UID : serviceCombo2.ComboCard1UID;
						}
					}
				}

				if (autoPlayCardUID > 0)
				{
					AutoPlayCardUID = autoPlayCardUID;
					StartCoroutine(boardView.SelectCard(autoPlayCardUID, 0));
				}
			}
		}
	}

	/// <summary>
	/// Same sorting as OnCardSelected, but the picked card itself is put first in the comboable
	/// list so it stays enabled, and no auto-combo is attempted.
	/// </summary>
	private void OnCardPicked(int cardUID)
	{
		ServiceCombatCardMapData mainCard = Entities[cardUID];

		List<int> comboableCards = new List<int>();
		List<int> uncomboableCards = new List<int>();
		List<int> notAvailableCards = new List<int>();
		comboableCards.Add(mainCard.CardUID);

		foreach (ServiceCombatCardMapData card2 in PlayerHand)
		{
			if (mainCard.CardUID == card2.CardUID)
			{
				continue;
			}
			Combo potentialCombo = Managers.Combo.GetComboResult(mainCard.CardID, card2.CardID);
			if (potentialCombo != null)
			{
				if (Managers.Combo.IsComboInInventory(potentialCombo))
				{
					comboableCards.Add(card2.CardUID);
				}
				else
				{
					uncomboableCards.Add(card2.CardUID);
				}
			}
			else
			{
				notAvailableCards.Add(card2.CardUID);
			}
		}

		boardView.EnableCardsInHand(comboableCards);
		boardView.ShowComboStatusBannerForCardsInHand(cardUID, comboableCards, uncomboableCards, notAvailableCards);
	}

	/// <summary>
	/// Previews the combo result on the view; nothing is played.
	/// </summary>
	private void OnComboSelected(int cardUID, int cardUID2)
	{
		ServiceCardData serviceComboCard = null;
		serviceComboCard = Managers.Combat.GetComboResult(cardUID, cardUID2);

		boardView.DisplayComboResult(serviceComboCard);
	}

	/// <summary>
	/// Locks the hand and marks the phase as played before anything else, so IsWaitingForPlayer
	/// turns false at once. The view animates the resulting card right away while the server call
	/// runs.
	/// </summary>
	private void OnCardPlay(int cardUID, int cardUID2, bool autoplay)
	{
		AutoPlayCardUID = 0;
		boardView.HandEnabled = false;
		_cardPlayedInCurrentPhase = true;

		ServiceCardData serviceComboCard;
		// Two non-zero UIDs form a combo whose result card comes from the combat manager.
		// Otherwise the non-zero one is played alone; if both are 0, the placeholder entity for
		// UID 0 is used.
		if (cardUID != 0 && cardUID2 != 0)
		{
			serviceComboCard = Managers.Combat.GetComboResult(cardUID, cardUID2);
		}
		else
		{
			serviceComboCard = (cardUID != 0 ? Entities[cardUID] : Entities[cardUID2]);
		}

		StartCoroutine(boardView.PlayComboResultCard(serviceComboCard, cardUID, cardUID2, false));
		// Set before the request so any popup closing before the reply keeps the loop paused.
		_responsePending = true;
		Managers.Combat.PlayCard(cardUID, cardUID2, OnPlayCardResponse);
	}

	private void NavigateTo(TScreen nextScreen, Dictionary<string, string> screenParams = null, bool force = false)
	{
		Managers.Screen.NavigateTo(nextScreen, screenParams, force);
	}

	/// <summary>
	/// Plays the server's suggested cards. AutoplayCardIds must have at least two entries; a 0 in
	/// either slot means a single-card play, as in OnCardPlay.
	/// </summary>
	private void AutoPlay()
	{
		OnCardPlay(_combatData.AutoplayCardIds[0], _combatData.AutoplayCardIds[1], true);
	}

	/// <summary>
	/// Runs until the phase becomes Exit. A phase that doesn't call NextPhase is simply run again
	/// on a later pass, which is how the Action phase steps through its list and how Play waits for
	/// input.
	/// </summary>
	private IEnumerator RunPhaseLoop()
	{
		_paused = false;
		_isWaitingForView = false;
		while (true)
		{
			if (_currentPhase == TCombatPhase.Exit)
			{
				break;
			}

			if (!Managers.Popup.popupIsOpen && !_paused && boardView.isReady)
			{
				// handles case when the phase functions finishes immediately 
				yield return StartCoroutine(DoCurrentPhase());
			}
			else
			{
				yield return null;
			}
		}

		yield break;
	}

	/// <summary>
	/// Loads a bundle only when its ID is positive and not yet loaded, then waits for the asset
	/// manager to finish.
	/// </summary>
	private IEnumerator PreloadBundle(int BundleID)
	{
		if (BundleID > 0 && !Managers.Assets.IsBundleLoaded(BundleID))
		{
			Debug.Log("Preloading Bundle " + BundleID);
			Managers.Assets.LoadBundle(BundleID);
			yield return StartCoroutine(Managers.Assets.WaitForLoading(true));
		}
	}

	/// <summary>
	/// Loads, one at a time, the bundles of every card drawn or played this turn and of every
	/// available combo. Each drawn or played UID must be in CardMap, as Find returns null
	/// otherwise.
	/// </summary>
	private IEnumerator Preload()
	{
		// Preload assets needed this phase
		if (CurrentTurn.HasDraws)
		{
			foreach (ServiceCombatDrawData draw in CurrentTurn.Draws)
			{
				int BundleID = _combatData.CardMap.Find(x => x.CardUID == draw.CardUID).BaseCard.BundleID;
				yield return StartCoroutine(PreloadBundle(BundleID));
			}
		}

		if (CurrentTurn.HasPlays)
		{
			foreach (ServiceCombatPlayData play in CurrentTurn.Plays)
			{
				int BundleID = _combatData.CardMap.Find(x => x.CardUID == play.CardUID).BaseCard.BundleID;
				yield return StartCoroutine(PreloadBundle(BundleID));
			}
		}

		foreach (ServiceComboCardData combo in _combatData.AvailableCombos)
		{
			int BundleID = combo.BaseCard.BundleID;
			yield return StartCoroutine(PreloadBundle(BundleID));
		}
	}

	void StartPhaseLoop()
	{
		_paused = false;
	}

	void PausePhaseLoop()
	{
		_paused = true;
	}

	/// <summary>
	/// Fixed transition table; Exit maps to itself. Resetting the index and the played flag here
	/// means every phase starts from its first action and with no card played.
	/// </summary>
	void NextPhase()
	{
		switch (_currentPhase)
		{
			case TCombatPhase.Init:
				_currentPhase = TCombatPhase.Begin;
				break;
			case TCombatPhase.Begin:
				_currentPhase = TCombatPhase.Draw;
				break;
			case TCombatPhase.Draw:
				_currentPhase = TCombatPhase.Prompt;
				break;
			case TCombatPhase.Prompt:
				_currentPhase = TCombatPhase.Play;
				break;
			case TCombatPhase.Play:
				_currentPhase = TCombatPhase.Action;
				break;
			case TCombatPhase.Action:
				_currentPhase = TCombatPhase.End;
				break;
			case TCombatPhase.End:
				_currentPhase = TCombatPhase.Begin;
				break;
			case TCombatPhase.Outcome:
				_currentPhase = TCombatPhase.Exit;
				break;
			case TCombatPhase.Exit:
				break;
		}
		_currentPhaseIndex = 0;
		_cardPlayedInCurrentPhase = false;
	}

	/// <summary>
	/// A completed surrender overrides whatever phase was current, so the next pass goes straight
	/// to Outcome.
	/// </summary>
	public IEnumerator DoCurrentPhase()
	{
		if (surrendered)
		{
			_currentPhase = TCombatPhase.Outcome;
		}

		switch (_currentPhase)
		{
			case TCombatPhase.Init:
				yield return StartCoroutine(DoPhaseInit());
				break;
			case TCombatPhase.Begin:
				yield return StartCoroutine(DoPhaseBegin());
				break;
			case TCombatPhase.Prompt:
				yield return StartCoroutine(DoPhasePrompt());
				break;
			case TCombatPhase.Draw:
				yield return StartCoroutine(DoPhaseDraw());
				break;
			case TCombatPhase.Play:
				yield return StartCoroutine(DoPhasePlay());
				break;
			case TCombatPhase.Action:
				yield return StartCoroutine(DoPhaseAction());
				break;
			case TCombatPhase.End:
				yield return StartCoroutine(DoPhaseEnd());
				break;
			case TCombatPhase.Outcome:
				yield return StartCoroutine(DoPhaseOutcome());
				break;
		}

		yield break;
	}

	/// <summary>
	/// If a start-of-battle tutorial fires, the loop pauses without advancing, so Init runs again
	/// once the tutorial resumes it.
	/// </summary>
	IEnumerator DoPhaseInit()
	{
		//check if battle start tutorial should be triggered
		bool tutorialTriggered = Managers.Tutorial.EventTriggered("missionStarted", Managers.Mission.LastMissionID.ToString());

		if (tutorialTriggered)
		{
			PausePhaseLoop();
			yield return null;
		}
		else
		{
			// Surrender stays disabled while the board drops in and resumed cards are placed.
			boardView.DisableSurrenderButton(true);

			// Adds a half-second delay unless the player came from the map screen.
			if (Managers.Screen.PreviousScreen != TScreen.Map)
			{
				yield return new WaitForSeconds(0.5f);
			}

			yield return StartCoroutine(boardView.BoardDrop());

			if (isResumeBattle)
			{
				yield return StartCoroutine(ResumeBattleAddCards());
			}

			boardView.DisableSurrenderButton(false);
			NextPhase();
		}
	}

	IEnumerator DoPhaseBegin()
	{
		// Incremented first, so every CurrentTurn read below and in later phases refers to the new
		// turn.
		_currentTurn++;
		yield return StartCoroutine(Preload());

		if (CurrentTurn.HasBeginData)
		{
			boardView.UpdateCardStatus(CurrentTurn.BeginData, 0);
		}

		// Health boosts, attack boosts and skill values are animated one by one as card actions;
		// the statuses of all other upkeep actions are collected and applied in one update.
		if (CurrentTurn.HasUpkeepData)
		{
			List<ServiceCombatStatusData> upkeepStatuses = new List<ServiceCombatStatusData>();
			foreach (ServiceCombatActionData action in CurrentTurn.UpkeepData)
			{
				if (action.SkillID == "healthboost")
				{
					yield return StartCoroutine(boardView.CardAction(action, null));
				}
				else if (action.SkillID == "attackboost")
				{
					yield return StartCoroutine(boardView.CardAction(action, null));
				}
				else if (action.SkillID == "skill_value")
				{
					yield return StartCoroutine(boardView.CardAction(action, null));
				}
				else
				{
					upkeepStatuses.AddRange(action.Status);
				}

			}

			boardView.UpdateCardStatus(upkeepStatuses, 0);
		}

		// Counts down "wait" only for cards of the side whose turn it is; a card reaching 0 is
		// activated. A card with wait 2 goes to 1 on its side's next Begin and becomes active on
		// the one after. Every board card needs a "wait" status, which DoPhasePlay and
		// ResumeBattleAddCards set.
		List<int> activateCards = new List<int>();

		foreach (ServiceCombatCardMapData card in CurrentPlayerBoard)
		{
			if (card.Status["wait"].StatusValue > 0)
			{
				card.Status["wait"].StatusValue--;

				if (card.Status["wait"].StatusValue == 0)
				{
					activateCards.Add(card.CardUID);
				}
			}
		}
		if (activateCards.Count > 0)
		{
			boardView.activateCards(activateCards);
		}

		NextPhase();
		yield break;
	}

	IEnumerator DoPhaseDraw()
	{
		string msg = "Draw: ";
		foreach (ServiceCombatDrawData draw in CurrentTurn.Draws)
		{
			msg += draw.CardUID + ", ";
		}

		// A new manual player turn turns off any skip mode left from before.
		if (IsPlayerTurn && !Managers.Player.AutoPilotSetting)
		{
			boardView.skipActions = false;
			Managers.Player.SkipCombatActions = false;
		}

		// Only the player's draws are dealt into the hand; opponent draws are not shown.
		// Entities.Add throws on a UID already present, so drawn UIDs must be new.
		if (CurrentTurn.HasDraws && IsPlayerTurn)
		{
			List<ServiceCombatCardMapData> cards = new List<ServiceCombatCardMapData>();
			foreach (ServiceCombatDrawData draw in CurrentTurn.Draws)
			{
				ServiceCombatCardMapData card = Managers.Combat.GetCombatCardData(draw.CardUID);
				Entities.Add(card.CardUID, card);
				PlayerHand.Add(card);
				cards.Add(card);
			}
			yield return StartCoroutine(boardView.DealCards(cards));
			NextPhase();
		}
		else if (IsPlayerTurn)
		{
			yield return StartCoroutine(boardView.ShiftCardsInHand(-1));
			yield return new WaitForSeconds(1.0f);
			NextPhase();
		}
		else
		{
			NextPhase();
		}
	}

	IEnumerator DoPhasePrompt()
	{
		Debug.Log("Turn: " + _currentTurn);

		// The turn banner is shown only for turns with draws, plays or actions, or for the newest
		// turn, which may be waiting for input.
		if (CurrentTurn.HasDraws || CurrentTurn.HasPlays || CurrentTurn.HasActions || _currentTurn == LastTurn.Turn)
		{
			if (IsPlayerTurn)
			{
				yield return StartCoroutine(boardView.ShowPlayerTurnPrompt());
			}
			else
			{
				yield return StartCoroutine(boardView.ShowOpponentTurnPrompt());
			}
			NextPhase();
		}
		else
		{
			NextPhase();
		}
	}

	IEnumerator DoPhasePlay()
	{
		string msg = "Play ";
		foreach (ServiceCombatPlayData play in CurrentTurn.Plays)
		{
			msg += "UID=" + play.CardUID + " Pos=" + play.FieldOrder + ", ";
		}

		// A turn that already has plays is replayed from the log: the known entity is reused when
		// present so list references stay shared.
		if (CurrentTurn.HasPlays)
		{
			foreach (ServiceCombatPlayData play in CurrentTurn.Plays)
			{
				ServiceCombatCardMapData card = Managers.Combat.GetCombatCardData(play.CardUID);

				if (!Entities.ContainsKey(card.CardUID))
				{
					Entities.Add(card.CardUID, card);
				}
				else
				{
					card = Entities[card.CardUID];
				}

				card.SetStatus(play.Status);
				CurrentPlayerBoard.Add(card);

				// A new card waits its "slow" value plus one turn unless the play gives a cooldown
				// of 0 or more: slow 2 gives wait 3, while cooldown 0 makes the card ready at once
				// and it is activated right after it appears.
				int Slow = Managers.Card.getCardSkillValue(card, "slow");
				card.Status["wait"] = new ServiceCombatStatusData(card.CardUID, "wait", Slow + 1);
				if (play.Cooldown >= 0)
				{
					card.Status["wait"].StatusValue = play.Cooldown;
				}

				yield return StartCoroutine(boardView.ShowCardPlay(card, IsEnemyTurn, play.FieldOrder));

				if (card.Status["wait"].StatusValue == 0)
				{
					boardView.activateCards(new List<int>(new int[] { card.CardUID }));
				}
			}
			NextPhase();
		}
		else if (IsPlayerTurn && !_combatData.HasOutcome && _currentTurn == LastTurn.Turn)
		{
			// set paused during idle animation
			_paused = true;

			// Autopilot skips through the service when skip mode is on, else plays the suggested
			// cards; either way the reply arrives through OnPlayCardResponse.
			if (Managers.Player.AutoPilotSetting)
			{
				if (boardView.skipActions)
				{
					_responsePending = true;
					Managers.Combat.SkipPlayCard(OnPlayCardResponse);
				}
				else
				{
					boardView.HandEnabled = false;
					AutoPlay();
				}
			}
			else
			{
				// play option set on manual mode
				boardView.HandEnabled = true;
				boardView.ExpandHand();

				if (Managers.Tutorial.IsActive)
				{
					yield return new WaitForSeconds(0.2f);
					Managers.Tutorial.EventTriggered("playerTurn");
				}
			}
		}
		else
		{
			NextPhase();
		}
	}

	/// <summary>
	/// Each pass plays at most one action and bumps the index; once the index passes the list, the
	/// phase advances.
	/// </summary>
	IEnumerator DoPhaseAction()
	{
		if (_currentPhaseIndex < CurrentTurn.Actions.Count)
		{
			ServiceCombatActionData action = CurrentTurn.Actions[_currentPhaseIndex];
			ServiceCombatActionData previousAction = _currentPhaseIndex == 0 ? null : CurrentTurn.Actions[_currentPhaseIndex - 1];
			ServiceCombatCardMapData card = Entities[action.CardUID];

			//Hide slow card to be activated
			if (!(action.SkillID == "slow" || action.SkillID == "fast") || CurrentPlayerBoard.Contains(card))
			{
				ServiceCombatCardMapData TrampleEntity = Entities[IsEnemyTurn ? PlayerUID : OpponentUID];

				foreach (int targetCardUID in action.Targets)
				{
					ServiceCombatCardMapData cardToConfigure = Entities[targetCardUID];

					switch (action.SkillID)
					{
						// Fast clears the wait on each target and activates it at once.
						case "fast":
							cardToConfigure.Status["wait"].StatusValue = 0;
							boardView.activateCards(new List<int>(new int[] { targetCardUID }));
							break;
					}
				}

				//HACK: This is a special case to fix action ordering.
				if (action.SkillID == "0")
				{
					StartCoroutine(boardView.CardAction(action, previousAction));
					bool waitForAnimation = true;

					foreach (ServiceCombatActionData instantAction in CurrentTurn.Actions)
					{
						if (instantAction.CardUID == action.CardUID && instantAction.Instant)
						{
							if (waitForAnimation)
							{
								waitForAnimation = false;
								yield return StartCoroutine(boardView.CardAction(instantAction, null));
							}
							else
							{
								StartCoroutine(boardView.CardAction(instantAction, null));
							}
						}
					}
				}
				else if (!action.Instant || action.CardUID == 0)
				{
					yield return StartCoroutine(boardView.CardAction(action, previousAction));
				}

			}
			_currentPhaseIndex++;
		}
		else
		{
			NextPhase();
		}
	}

	/// <summary>
	/// Removes cards killed as attackers or defenders from whichever board holds them and from the
	/// view; a UID on neither board is still removed from the view.
	/// </summary>
	IEnumerator DoPhaseEnd()
	{
		foreach (int CardUID in CurrentTurn.AttackRemovals)
		{
			ServiceCombatCardMapData CardMap = Entities[CardUID];
			if (OpponentBoard.Contains(CardMap))
			{
				OpponentBoard.Remove(CardMap);
			}
			else if (PlayerBoard.Contains(CardMap))
			{
				PlayerBoard.Remove(CardMap);
			}
			boardView.RemoveCard(CardUID);
		}

		foreach (int CardUID in CurrentTurn.DefendRemovals)
		{
			ServiceCombatCardMapData CardMap = Entities[CardUID];
			if (OpponentBoard.Contains(CardMap))
			{
				OpponentBoard.Remove(CardMap);
			}
			else if (PlayerBoard.Contains(CardMap))
			{
				PlayerBoard.Remove(CardMap);
			}
			boardView.RemoveCard(CardUID);
		}

		// The outcome is checked only on the newest turn, or at once when skipping. The loser's
		// death is awaited, the victory animation is left running, and the phase jumps to Outcome
		// directly, skipping end-of-turn statuses and board arrangement.
		if (_currentTurn == LastTurn.Turn || boardView.skipActions)
		{
			if (_combatData.HasOutcome)
			{
				yield return StartCoroutine(boardView.HeroDeath(_combatData.IsWinner ? OpponentUID : PlayerUID));
				StartCoroutine(boardView.HeroVictory(_combatData.IsWinner ? PlayerUID : OpponentUID));
				_currentPhase = BoardSceneController.TCombatPhase.Outcome;
				yield break;
			}
		}

		if (CurrentTurn.HasEndData)
		{
			boardView.UpdateCardStatus(CurrentTurn.EndData, 0);
		}

		// The board is rearranged with the configured auto-shift setting before NextPhase wraps
		// back to Begin.
		yield return StartCoroutine(boardView.ArrangeBoard(Managers.Player.ConfigData.CombatAutoShift));
		NextPhase();
	}

	IEnumerator DoPhaseOutcome()
	{
		// With no rewards an empty reward object stands in, so the checks below don't need a null
		// test.
		ServiceRewardData rewards = _combatData.HasRewards ? _combatData.Rewards[0] : new ServiceRewardData();

		// Both results stop the music after 0.6 s, play the result track, and bring back the
		// default music after 5.1 s.
		if (_combatData.IsWinner)
		{
			StartCoroutine(Managers.Audio.StopMusicAfterDelay(0.6f));
			StartCoroutine(Managers.Audio.PlaySoundWithDelay("Music/stg_kongregate_card_babies_win", false, 0.6f));
			StartCoroutine(Managers.Audio.PlayDefaultMusicWithDelay(5.1f));
		}
		else
		{
			StartCoroutine(Managers.Audio.StopMusicAfterDelay(0.6f));
			StartCoroutine(Managers.Audio.PlaySoundWithDelay("Music/stg_kongregate_card_babies_lose", false, 0.6f));
			StartCoroutine(Managers.Audio.PlayDefaultMusicWithDelay(5.1f));
		}

		yield return StartCoroutine(boardView.EndGame(_combatData.IsWinner));

		// The base target is the map during tutorials and home otherwise; the checks below
		// override it in order, so BattleType 10 wins over 11, then ChallengeType 4, event
		// missions and arena battles.
		TScreen nextScreen = Managers.Tutorial.IsActive || Managers.Mission.TutorialMissionsActive || Managers.Mission.IsTutorialMission(_combatData.MissionID) ? TScreen.Map : TScreen.Home;

		if (_combatData.BattleType == 10)
		{
			nextScreen = TScreen.GuildWar;
		}
		else if (_combatData.BattleType == 11)
		{
			nextScreen = TScreen.GuildSiege;
		}
		else if (_combatData.ChallengeType == 4)
		{
			nextScreen = TScreen.BurgerBoss;
		}
		else if (Managers.Events.IsEventMission(_combatData.MissionID))
		{
			if (_combatData.HeroSquadBonusActive)
			{
				nextScreen = TScreen.HeroSquad;
			}
			else
			{
				nextScreen = TScreen.Home;
			}

		}
		else if (_combatData.IsArenaBattle)
		{
			// An arena battle of BattleType 8 started from the home screen returns home; other
			// arena battles go to the PvP screen.
			if (Managers.Screen.PreviousScreen == TScreen.Home && _combatData.BattleType == 8)
			{
				nextScreen = TScreen.Home;
			}
			else
			{
				nextScreen = TScreen.PvP;
			}

		}

		Dictionary<string, string> screenParams = new Dictionary<string, string>();
		string suggestion = PostBattleSuggestion(_combatData.IsWinner, rewards, _combatData.IsPVP, Managers.Events.IsEventMission(_combatData.MissionID), surrendered);
		// COMBAT_WON is sent only together with a suggestion prompt.
		if (suggestion != null)
		{
			screenParams.Add("POPUP_PROMPT", suggestion);
			if (_combatData.IsWinner)
			{
				screenParams.Add("COMBAT_WON", "won");
			}
		}
		if (_combatData.BattleType == 9)
		{
			screenParams.Add("SHOW_CHALLENGES", _combatData.MissionID.ToString());
		}
		if (_combatData.BattleType == 8)
		{
			screenParams.Add("SHOW_GUILD_POPUP", null);
		}
		// When several ad-crate items are rewarded, the last one's ID is the one kept.
		if (rewards.Items != null)
		{
			foreach (ServiceUserItemData item in rewards.Items)
			{
				if (Managers.Items.GetItem(item.ItemID).IsAdCrate)
				{
					screenParams["SHOW_AD_CRATE"] = item.ItemID.ToString();
				}
			}
		}

		//show battle result popup here
		yield return BattleResultsPopup.Show(_combatData);

		// NextPhase then moves Outcome to Exit, which ends RunPhaseLoop.
		NavigateTo(nextScreen, screenParams);

		NextPhase();
	}

	IEnumerator ResumeBattleAddCards()
	{
		List<int> activateCards = new List<int>();

		// On resume, restored field cards are placed on the side matching the player's role. Their
		// field order is looked up by the UID as a string, and they are all activated; a card with
		// no wait status gets a wait count of 0.
		foreach (int CardUID in _combatData.AttackerFieldUIDs)
		{
			ServiceCombatCardMapData card = Managers.Combat.GetCombatCardData(CardUID);

			if (!Entities.ContainsKey(card.CardUID))
			{
				Entities.Add(card.CardUID, card);
			}
			else
			{
				card = Entities[card.CardUID];
			}

			// Attacker field cards go to the player's board when the player attacks, otherwise to
			// the opponent's; the defender loop below does the opposite, and the second
			// ShowCardPlay argument marks the enemy side to match.
			if (PlayerIsAttacker)
			{
				PlayerBoard.Add(card);
			}
			else
			{
				OpponentBoard.Add(card);
			}

			if (!card.Status.ContainsKey("wait"))
			{
				card.Status["wait"] = new ServiceCombatStatusData(card.CardUID, "wait", 0);
			}
			activateCards.Add(card.CardUID);
			int fieldOrder = int.Parse(_combatData.AttackerFieldOrder[CardUID.ToString()]);

			yield return StartCoroutine(boardView.ShowCardPlay(card, !PlayerIsAttacker, fieldOrder));
		}

		foreach (int CardUID in _combatData.DefenderFieldUIDs)
		{
			ServiceCombatCardMapData card = Managers.Combat.GetCombatCardData(CardUID);

			if (!Entities.ContainsKey(card.CardUID))
			{
				Entities.Add(card.CardUID, card);
			}
			else
			{
				card = Entities[card.CardUID];
			}

			if (PlayerIsAttacker)
			{
				OpponentBoard.Add(card);
			}
			else
			{
				PlayerBoard.Add(card);
			}

			if (!card.Status.ContainsKey("wait"))
			{
				card.Status["wait"] = new ServiceCombatStatusData(card.CardUID, "wait", 0);
			}
			activateCards.Add(card.CardUID);
			int fieldOrder = int.Parse(_combatData.DefenderFieldOrder[CardUID.ToString()]);

			yield return StartCoroutine(boardView.ShowCardPlay(card, PlayerIsAttacker, fieldOrder));
		}

		// Saved statuses are applied after every card is placed, so each status finds its card on
		// the view.
		foreach (List<ServiceCombatStatusData> cardStatuses in _combatData.AttackerCardStatuses)
		{
			boardView.UpdateCardStatus(cardStatuses, 0);
		}

		foreach (List<ServiceCombatStatusData> cardStatuses in _combatData.DefenderCardStatuses)
		{
			boardView.UpdateCardStatus(cardStatuses, 0);
		}

		if (activateCards.Count > 0)
		{
			boardView.activateCards(activateCards);
		}

		yield return StartCoroutine(ResumeBattleDrawCards());
	}

	/// <summary>
	/// Deals the player's saved hand by role; as in DoPhaseDraw, a UID already in Entities makes
	/// Add throw.
	/// </summary>
	IEnumerator ResumeBattleDrawCards()
	{
		List<ServiceCombatCardMapData> cards = new List<ServiceCombatCardMapData>();
		foreach (int draw in (PlayerIsAttacker ? _combatData.AttackerHand : _combatData.DefenderHand))
		{
			ServiceCombatCardMapData card = Managers.Combat.GetCombatCardData(draw);
			Entities.Add(card.CardUID, card);
			PlayerHand.Add(card);
			cards.Add(card);
		}
		yield return StartCoroutine(boardView.DealCards(cards));
	}

	/// <summary>
	/// The clicked item's name picks the leader: "PlayerPortrait" means the player and any other
	/// name the opponent. The portrait is hidden while the popup is open and shown again on close.
	/// </summary>
	public void ShowLeaderInfoPopup(tk2dUIItem item)
	{
		ServiceCombatCardMapData leader = item.name == "PlayerPortrait" ? PlayerEntity : OpponentEntity;
		LeaderIsland sourceIsland = item.name == "PlayerPortrait" ? boardView.PlayerIslandGuide : boardView.OpponentIslandGuide;
		GameObject leaderPortrait = item.name == "PlayerPortrait" ? boardView.PlayerPortrait : boardView.OpponentPortrait;
		LeaderInfoPopup.DontDestroyOnHide = true;
		LeaderInfoPopup.ShowLevel = false;
		// The defense card is shown only for battles with MissionID 0.
		LeaderInfoPopup.ShowDefenseCard = _combatData.MissionID == 0;
		LeaderInfoPopup.ShowSourceIslandOnClose = false;
		LeaderInfoPopup.setOnShow((Popup popup) =>
		{
			leaderPortrait.SetActive(false);
		});
		LeaderInfoPopup.setOnHide((Popup popup) =>
		{
			leaderPortrait.SetActive(true);
		});
		LeaderInfoPopup
			.Init(new ServiceCardData(Managers.Card.GetCardByID(leader.CardID), leader.Level), sourceIsland)
			.Show();
	}

	/// <summary>
	/// The popup is created once and kept after hiding, so later calls just show it again.
	/// </summary>
	public void ShowSquadPopup()
	{
		if (_heroSquadBattlePopup == null)
		{
			_heroSquadBattlePopup = Managers.Popup.Load<HeroSquadBattlePopup>(HeroSquadBattlePopupPrefab);
			int challengeLevel = 0;

			if (Managers.Events.CurrentHeroSquadEvent != null)
			{
				// The challenge level is read from player prefs under a key per event; a stored 0
				// or missing value falls back to the event's own challenge level.
				challengeLevel = PlayerPrefs.GetInt("ChallengeLevel_" + Managers.Events.CurrentHeroSquadEvent.EventID, 0);
				if (challengeLevel == 0)
				{
					challengeLevel = Managers.Events.CurrentHeroSquadEvent.ChallengeData.Level;
				}
			}

			_heroSquadBattlePopup.Init(_combatData.EnemyName, challengeLevel);
			_heroSquadBattlePopup.setOnHide((Popup x) =>
			{
				// Closing the popup unpauses the loop unless a response is pending, and leaves the
				// hand disabled.
				boardView.HandEnabled = false;
				_paused = _responsePending;
			});
			_heroSquadBattlePopup.DontDestroyOnHide = true;
		}

		_heroSquadBattlePopup.Show();
	}

	/// <summary>
	/// A new options popup is loaded on every call; closing it applies the same hand and pause rule
	/// as the squad popup.
	/// </summary>
	public void ShowOptionsPopup()
	{
		OptionsPopup optionsPopup = Managers.Popup.Load<OptionsPopup>(OptionsPopupPrefab);
		optionsPopup.Init(true);
		optionsPopup.setOnHide((Popup x) =>
		{
			boardView.HandEnabled = false;
			_paused = _responsePending;
		});
		optionsPopup.Show();
	}

	/// <summary>
	/// Ignored while surrender is disabled. On confirm, touch is locked and the loop paused before
	/// the forfeit is sent; the reply sets surrendered before OnPlayCardResponse unpauses, so the
	/// next pass jumps to Outcome.
	/// </summary>
	public void ShowSurrenderPopup()
	{
		if (boardView.SurrenderDisabled)
		{
			return;
		}

		string title = LocalizationUtil.getLocalizedString("Messages/Are You Sure?");
		string message = LocalizationUtil.getLocalizedString("Messages/Surrender Message");
		string buttonText = LocalizationUtil.getLocalizedString("UI Text/Surrender");
		CallToActionPopup surrenderPopup = Managers.Popup.Load<CallToActionPopup>(CallToActionPopupPrefab);
		surrenderPopup.Init(title, message, buttonText);
		surrenderPopup.setOnAction((CallToActionPopup x) =>
		{
			touchEnabled = false;
			_paused = true;
			x.Hide();

			_responsePending = true;
			Managers.Combat.ForfeitBattle((PlayCardResponse response) =>
			{
				surrendered = true;
				OnPlayCardResponse(response);
			});
		});
		surrenderPopup.Show();
	}

	/// <summary>
	/// During tutorial missions below the unlock level, turning autopilot on is refused and the
	/// toggle reset. Otherwise the setting flips and the loop is unpaused so a waiting Play phase
	/// re-runs under the new mode. The skip button is disabled while the hand is enabled.
	/// </summary>
	public void toggleAutoPilot(tk2dUIToggleButton btn)
	{
		if (Managers.Mission.TutorialMissionsActive && btn.IsOn && Managers.Player.Level < Managers.Player.ConfigData.BattleSpeedUnlockLevel)
		{
			Managers.Popup.Message(LocalizationUtil.getLocalizedString("Messages/Keep player Adventure"), null, null, 4f, 0f, 600f, 208f);
			btn.IsOn = false;
			return;
		}

		Managers.Player.AutoPilotSetting = !Managers.Player.AutoPilotSetting;
		btn.IsOn = Managers.Player.AutoPilotSetting;
		_paused = false;
		boardView.DisableSkipButton(boardView.HandEnabled);
	}

	/// <summary>
	/// Speed doubles and wraps past 4: 1→2→4→1 (4×2 = 8 &gt; 4 gives 1). The button stays disabled
	/// until PLAYER_SETTING_UPDATED is handled by OnBattleSpeedUpdated.
	/// </summary>
	public void toggleBattleSpeed()
	{
		if (Managers.Mission.TutorialMissionsActive && Managers.Player.Level < Managers.Player.ConfigData.BattleSpeedUnlockLevel)
		{
			Managers.Popup.Message(LocalizationUtil.getLocalizedString("Messages/Keep player Adventure"), null, null, 4f, 0f, 600f, 208f);
			return;
		}

		int speed = Managers.Player.CombatSpeedSetting * 2;
		if (speed > 4)
		{
			speed = 1;
		}

		boardView.updateBattleSpeedButton(speed);
		boardView.DisableSpeedButton(true);
		Managers.Player.CombatSpeedSetting = speed;
	}

	private void OnBattleSpeedUpdated()
	{
		boardView.DisableSpeedButton(false);
	}

	/// <summary>
	/// Skip mode makes DoPhaseEnd check the outcome at once and makes autopilot skip plays in
	/// DoPhasePlay; DoPhaseDraw turns it off again on the next manual player turn.
	/// </summary>
	public void skipTurn()
	{
		if (!boardView.SkipButton.enabled)
		{
			return;
		}

		if (Managers.Mission.TutorialMissionsActive && Managers.Player.Level < Managers.Player.ConfigData.BattleSpeedUnlockLevel)
		{
			Managers.Popup.Message(LocalizationUtil.getLocalizedString("Messages/Keep player Adventure"), null, null, 4f, 0f, 600f, 208f);
			return;
		}

		boardView.skipActions = true;
		Managers.Player.SkipCombatActions = true;
		boardView.DisableSkipButton(true);

		// Under autopilot the other battle controls are locked too while skipping.
		if (Managers.Player.AutoPilotSetting)
		{
			boardView.DisableAutoPlayButton(true);
			boardView.DisableSpeedButton(true);
			boardView.DisableSurrenderButton(true);
		}
	}

	/// <summary>
	/// The effect's parent's index among its siblings selects the effect description; an index past
	/// the list shows an empty message.
	/// </summary>
	public void touchBattlegroundEffect(tk2dUIItem effect)
	{
		string message = string.Empty;
		int popupIndex = effect.transform.parent.GetSiblingIndex();

		if (_combatData.BattlegroundEffects.Count > popupIndex)
		{
			message = _combatData.BattlegroundEffects[popupIndex].Description;
		}

		Managers.Popup.Message(message, null, null, 4f, 0f, 600f, 208f);
	}

	/// <summary>
	/// Picks at most one follow-up prompt key, or null. Each "non…AchievementCheck" is true when
	/// none of its listed achievements is active, and prompts require it false, so at least one
	/// listed achievement must be active. A prompt already recorded as a session event is not
	/// offered again.
	/// </summary>
	private string PostBattleSuggestion(bool isWin, ServiceRewardData rewards, bool isPVP, bool isLTE, bool isSurrender)
	{
		int level = Managers.Player.Level;
		bool nonShopAchievementCheck = !Managers.Achievement.IsAchievementActive(4) && !Managers.Achievement.IsAchievementActive(3) && !Managers.Achievement.IsAchievementActive(2) && !Managers.Achievement.IsAchievementActive(1001);
		bool nonArenaAchievementCheck = !Managers.Achievement.IsAchievementActive(9) && !Managers.Achievement.IsAchievementActive(2) && !Managers.Achievement.IsAchievementActive(1001);
		bool nonEditAchievementCheck = !Managers.Achievement.IsAchievementActive(116) && !Managers.Achievement.IsAchievementActive(4) && !Managers.Achievement.IsAchievementActive(3) && !Managers.Achievement.IsAchievementActive(2) && !Managers.Achievement.IsAchievementActive(1001);
		bool nonResearchAchievementCheck = !Managers.Achievement.IsAchievementActive(4) && !Managers.Achievement.IsAchievementActive(3) && !Managers.Achievement.IsAchievementActive(2) && !Managers.Achievement.IsAchievementActive(1001);
		bool nonUpgradeAchievementCheck = !Managers.Achievement.IsAchievementActive(116) && !Managers.Achievement.IsAchievementActive(4) && !Managers.Achievement.IsAchievementActive(3) && !Managers.Achievement.IsAchievementActive(2) && !Managers.Achievement.IsAchievementActive(1001);

		//VALIDATED STRINGS
		if (level < 20)
		{
			// After a non-PvP win, the checks run in this order: arena, shop, upgrade (only when
			// cards were rewarded), research.
			if (isWin && !isPVP)
			{
				if (Managers.Player.Energy == 0 && Managers.Player.Stamina > 0 && !Managers.Player.SessionEventExists("ARENA_PROMPT") && !nonArenaAchievementCheck)
				{
					return "ARENA_PROMPT";
				}
				else if (Managers.Player.SoftCurrency >= Managers.Store.MinimumItemCost() && !Managers.Player.SessionEventExists("SHOP_PROMPT") && !nonShopAchievementCheck)
				{
					return "SHOP_PROMPT";
				}
				else if (rewards.Cards.Count > 0 && !Managers.Player.SessionEventExists("UPGRADE_PROMPT") && !nonUpgradeAchievementCheck)
				{
					return "UPGRADE_PROMPT";
				}
				else if (Managers.Combo.ResearchSlotsAvailable() > 0 && Managers.Combo.IsResearchAvailable() && !Managers.Player.SessionEventExists("RESEARCH_PROMPT") && !nonResearchAchievementCheck)
				{
					return "RESEARCH_PROMPT";
				}
			}

			// Loss branches require no surrender, so a surrendered loss falls through to null.
			if (!isWin && !isPVP && !isSurrender)
			{
				if (Managers.Player.SoftCurrency >= Managers.Store.MinimumItemCost() && !Managers.Player.SessionEventExists("SHOP_PROMPT") && !nonShopAchievementCheck)
				{
					return "SHOP_PROMPT";
				}
				else if (Managers.Combo.ResearchSlotsAvailable() > 0 && Managers.Combo.IsResearchAvailable() && !Managers.Player.SessionEventExists("RESEARCH_PROMPT") && !nonResearchAchievementCheck)
				{
					return "RESEARCH_PROMPT";
				}
				else if (Managers.Player.Energy == 0 && Managers.Player.Stamina > 0 && !Managers.Player.SessionEventExists("ARENA_PROMPT") && !nonArenaAchievementCheck)
				{
					return "ARENA_PROMPT";
				}
				else if (!Managers.Player.SessionEventExists("EDIT_DECK_PROMPT") && !nonEditAchievementCheck)
				{
					return "EDIT_DECK_PROMPT";
				}
			}

			if (!isWin && isPVP && !isSurrender)
			{
				if (Managers.Player.SoftCurrency >= Managers.Store.MinimumItemCost() && !Managers.Player.SessionEventExists("SHOP_PROMPT") && !nonShopAchievementCheck)
				{
					return "SHOP_PROMPT";
				}
				else if (Managers.Combo.ResearchSlotsAvailable() > 0 && Managers.Combo.IsResearchAvailable() && !Managers.Player.SessionEventExists("RESEARCH_PROMPT") && !nonResearchAchievementCheck)
				{
					return "RESEARCH_PROMPT";
				}
				else if (!Managers.Player.SessionEventExists("EDIT_DECK_PROMPT") && !nonEditAchievementCheck)
				{
					return "EDIT_DECK_PROMPT";
				}
			}
		}
		else
		{
			// From level 20 up the branches match the lower levels except that a non-PvP loss
			// always ends in EDIT_DECK_PROMPT, a PvP win offers a PvP fight while stamina remains,
			// and a PvP loss falls back to that prompt too.
			if (isWin && !isPVP)
			{
				if (Managers.Player.Energy == 0 && Managers.Player.Stamina > 0 && !Managers.Player.SessionEventExists("ARENA_PROMPT") && !nonArenaAchievementCheck)
				{
					return "ARENA_PROMPT";
				}
				else if (Managers.Player.SoftCurrency >= Managers.Store.MinimumItemCost() && !Managers.Player.SessionEventExists("SHOP_PROMPT") && !nonShopAchievementCheck)
				{
					return "SHOP_PROMPT";
				}
				else if (rewards.Cards.Count > 0 && !Managers.Player.SessionEventExists("UPGRADE_PROMPT") && !nonUpgradeAchievementCheck)
				{
					return "UPGRADE_PROMPT";
				}
				else if (Managers.Combo.ResearchSlotsAvailable() > 0 && Managers.Combo.IsResearchAvailable() && !Managers.Player.SessionEventExists("RESEARCH_PROMPT") && !nonResearchAchievementCheck)
				{
					return "RESEARCH_PROMPT";
				}
			}

			if (!isWin && !isPVP && !isSurrender)
			{
				if (Managers.Player.SoftCurrency >= Managers.Store.MinimumItemCost() && !Managers.Player.SessionEventExists("SHOP_PROMPT") && !nonShopAchievementCheck)
				{
					return "SHOP_PROMPT";
				}
				else if (Managers.Combo.ResearchSlotsAvailable() > 0 && Managers.Combo.IsResearchAvailable() && !Managers.Player.SessionEventExists("RESEARCH_PROMPT") && !nonResearchAchievementCheck)
				{
					return "RESEARCH_PROMPT";
				}
				else if (Managers.Player.Energy == 0 && Managers.Player.Stamina > 0 && !Managers.Player.SessionEventExists("ARENA_PROMPT") && !nonArenaAchievementCheck)
				{
					return "ARENA_PROMPT";
				}
				else
				{
					return "EDIT_DECK_PROMPT";
				}
			}

			if (isWin && isPVP)
			{
				if (Managers.Player.Stamina > 0)
				{
					return "PVP_FIGHT_PROMPT";
				}
			}

			if (!isWin && isPVP && !isSurrender)
			{
				if (Managers.Player.SoftCurrency >= Managers.Store.MinimumItemCost() && !Managers.Player.SessionEventExists("SHOP_PROMPT") && !nonShopAchievementCheck)
				{
					return "SHOP_PROMPT";
				}
				else if (Managers.Combo.ResearchSlotsAvailable() > 0 && Managers.Combo.IsResearchAvailable() && !Managers.Player.SessionEventExists("RESEARCH_PROMPT") && !nonResearchAchievementCheck)
				{
					return "RESEARCH_PROMPT";
				}
				else if (!Managers.Player.SessionEventExists("EDIT_DECK_PROMPT") && !nonEditAchievementCheck)
				{
					return "EDIT_DECK_PROMPT";
				}
				else if (Managers.Player.Stamina > 0)
				{
					return "PVP_FIGHT_PROMPT";
				}
			}
		}

		return null;
	}
}
