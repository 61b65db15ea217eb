using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using DorvaDex;
using DorvaDex.Data;
using LanviMex.Data;

/// <summary>
/// This manager holds the player's card inventory, decks and commanders, applies server updates to
/// them, and starts deck and card requests.
/// </summary>
[AddComponentMenu("Tyrant/Managers/Deck Manager")]
public class DeckManager : GameManager
{
	#region Fields

	/// <summary>
	/// 0 means no commander unlock is pending. UpdateCommanders sets it and ShowLeaderUnlock clears
	/// it.
	/// </summary>
	public int UnlockedCommanderID;
	SortedDictionary<UnitIndex, InventoryCard> _inventory = new SortedDictionary<UnitIndex, InventoryCard>();
	Dictionary<int, InventoryCard> _inventoryCardsByCardId = new Dictionary<int, InventoryCard>();
	StringBuilder _checksumBuilder = new StringBuilder();

	#endregion

	#region GameManager implementation

	public override void Startup()
	{
		// There are five buckets: index i counts cards of rarity i + 1, so index 4 holds rarity 5,
		// the mythic rarity. The list must exist before OnInitialDataUpdated runs, because
		// HandleInventoryUpdated skips the counts while it is null.
		CardCountsByRarity = new List<int>(){0,0,0,0,0};
		// Decks is never null after this, so GetDeckByID can be called safely. It also means the
		// first UpdateDecks call with any decks broadcasts NEW_DECK_ADDED.
		Decks = new List<ServiceDeckData>();
		OnInitialDataUpdated();

		_status = TManagerStatus.Started;
	}

	public override void Shutdown()
	{
		_status = TManagerStatus.Shutdown;
	}

	/// <summary>
	/// This applies whichever inventory, commander, active-deck, deck and deck-type fields the
	/// response carries, in that order.
	/// </summary>
	public override void OnAPIResponse(JSONObject response)
	{
		UserUnitsDelta delta = null;

		// A full "user_units" list replaces the whole inventory, and the delta branch is skipped.
		// A response that carries both fields only has its full list applied.
		if (response.DeserializeField("user_units", ref _inventory))
		{
			HandleInventoryUpdated();
		}
		else if (response.DeserializeField("user_units_delta", ref delta))
		{
		    // Iterate through all added cards.
			foreach (var card in delta.Added)
			{
                MilaNex.Assert(!this.Inventory.ContainsKey(card.UnitIndex), "DeckManager attempting to add card that already exists unit_index=" + card.UnitIndex);
				// The indexer is used rather than Add, so a duplicate unit index overwrites the
				// existing entry instead of throwing.
				this.Inventory[card.UnitIndex] = card;
            }

			// Iterate through all modified cards.
			foreach (var card in delta.Modified)
			{
                MilaNex.Assert(this.Inventory.ContainsKey(card.UnitIndex), "DeckManager attempting to modify card that does not exist unit_index=" + card.UnitIndex);
                // Indexer assignment means a modified card that is missing from the inventory gets
                // inserted rather than throwing.
                this.Inventory[card.UnitIndex] = card;
			}

            // Iterate through all deleted cards.
            foreach (var unitIndex in delta.Deleted)
            {
                // A delete for an unknown unit index is reported and skipped, so one bad entry
                // does not stop the rest of the delta.
                if (this.Inventory.ContainsKey(unitIndex))
                {
                    this.Inventory.Remove(unitIndex);
                }
                else
                {
                    MilaNex.Fail("DeckManager attempting to delete invalid card unit_index=" + unitIndex);
                }
            }

            // This rebuilds the per-card-id lookup and the rarity counts. It must run before any
            // lookup that uses _inventoryCardsByCardId.
            HandleInventoryUpdated();

            // Verify our checksum after applying deltas
            string serverChecksum = delta.Checksum;
			// The server's checksum is checked only after the delta has been applied and listeners
			// have been told. On a mismatch the client keeps the patched inventory until the full
			// list re-requested below comes back.
			string clientChecksum = GetCardInventoryChecksum();
			if (serverChecksum != clientChecksum)
			{
                MilaNex.Fail("DeckManager units update checksum failed server={0} client={1}", serverChecksum, clientChecksum);
                StartCoroutine(Service.GetUserUnits());
            }
		}


		if (response.HasField("user_heroes"))
			UpdateCommanders(response.ToJSONList<ServiceDeckCommanderData>("user_heroes"));

		if (response.HasField("user_data") && response.GetField("user_data").HasField("active_deck"))
		{
			// If the field cannot be read, 1 is passed as the fallback deck id.
			var userDeck = JSONUtils.ToJSONInt(response.GetField("user_data"), "active_deck", 1);
			if (userDeck != CurrentDeckID)
			{
				CurrentDeckID = userDeck;
				Messenger.Broadcast("ACTIVE_DECK_UPDATED");
				Messenger.Broadcast("DECK_UPDATED");
			}
		}

		if (response.HasField("user_decks"))
			UpdateDecks(response.ToJSONList<ServiceDeckData>("user_decks"));

		if (response.HasField("user_deck_types"))
		{
			UserDeckTypes = new ServiceUserDeckTypeData(response.GetField("user_deck_types"));
			int currentSiegeDefenseDeckID = 0;
			try
            {
				// Deck type 1 is the siege defense slot, the same value SetSiegeDefenseDeck sends.
				// A missing entry maps to 0, which means no siege defense deck.
				currentSiegeDefenseDeckID = this.UserDeckTypes.DeckTypeDict[1];
            }
			catch (KeyNotFoundException)
            {
				currentSiegeDefenseDeckID = 0;
            }
			// Events fire only when the id changes. One response can broadcast the pair up to
			// three times, once each for the active, siege and rumble decks.
			if (currentSiegeDefenseDeckID != this.CurrentSiegeDefenseDeckID)
			{
				this.CurrentSiegeDefenseDeckID = currentSiegeDefenseDeckID;
				Messenger.Broadcast("ACTIVE_DECK_UPDATED");
				Messenger.Broadcast("DECK_UPDATED");
			}

			int currentRumbleDefenseDeckID = 0;
			try
			{
				// Deck type 2 is the rumble defense slot, the same value SetRumbleDefenseDeck
				// sends. A missing entry maps to 0.
				currentRumbleDefenseDeckID = this.UserDeckTypes.DeckTypeDict[2];
			}
			catch (KeyNotFoundException)
			{
				currentRumbleDefenseDeckID = 0;
			}
			if (currentRumbleDefenseDeckID != this.CurrentRumbleDefenseDeckID)
			{
				this.CurrentRumbleDefenseDeckID = currentRumbleDefenseDeckID;
				Messenger.Broadcast("ACTIVE_DECK_UPDATED");
				Messenger.Broadcast("DECK_UPDATED");
			}
		}
	}

	#endregion

	#region Initialization

	/// <summary>
	/// This reads Managers.Initialization.LastResponse and Managers.Player.ConfigData, so those
	/// managers must already hold data when Startup runs.
	/// </summary>
	void OnInitialDataUpdated()
	{
		var response = Managers.Initialization.LastResponse;

		_inventory = response.Cards;
		HandleInventoryUpdated();

		UpdateDecks(response.Decks);

		MinDeckCards = Managers.Player.ConfigData.MinimumDeckSizeRequirement;
		MaxDeckCards = Managers.Player.ConfigData.MaximumDeckSizeRequirement;
	}

	#endregion

	#region Public Methods

	public int MinDeckCards { get; private set; }

	public int MaxDeckCards { get; private set; }

	public int MaxDecks { get; private set; }

	public SortedDictionary<UnitIndex, InventoryCard> Inventory { get { return _inventory; } }

	public List<ServiceDeckCommanderData> Commanders { get; private set; }

	/// Each deck contains a list of cards plus exactly one commander
	public List<ServiceDeckData> Decks { get; private set; }

	/// Index of which deck is currently active
	public int CurrentDeckID { get; private set; }

	/// Indicates what decks are used for battle types other than CHALLENGE (which is always the user's current deck) and TOURNAMENT (which is not stored on the server)
	public ServiceUserDeckTypeData UserDeckTypes { get; private set; }

	/// Index of which deck is currently selected for Siege defensively
	public int CurrentSiegeDefenseDeckID { get; private set; }

	/// Index of which deck is currently selected for rumbles defensively
	public int CurrentRumbleDefenseDeckID { get; private set; }

	/// Cards on the current deck
	public List<InventoryCard> CurrentDeckCards { get { return GetCardsInDeck(CurrentDeckID); } }

	/// Commander on the current deck
	public ServiceDeckCommanderData CurrentDeckCommander { get { return GetDeckCommander(CurrentDeckID); } }

	/// This property is outdated! Use ProfileDataSU instead
	/// Number of unique cards owned
	public int UniqueCardCount { get; private set; }

	/// This property is outdated! Use ProfileDataSU instead
	/// Number of cards owned per rarity
	public List<int> CardCountsByRarity { get; private set; }

	/// Return the current deck
	public ServiceDeckData CurrentDeck { get { return GetDeckByID(CurrentDeckID); } }

	public ServiceDeckData CurrentSiegeDefenseDeck { get { return GetDeckByID(CurrentSiegeDefenseDeckID); } }

	public ServiceDeckData CurrentRumbleDefenseDeck { get { return GetDeckByID(CurrentRumbleDefenseDeckID); } }

	/// Return list of all commander cards
	public List<ServiceDeckCommanderData> GetCommanders()
	{
		return Commanders;
	}

	/// Return the commander data for the given card id, or null
	public ServiceDeckCommanderData GetCommander(int CardID)
	{
		return Commanders.FirstOrDefault(x => x.CardID == CardID);
	}

   	///<summary>
    /// NOTE: Mythic cards can be requested by card id directly, and only one can be obtained 
    ///       per user.
    ///</summary>
	public InventoryCard GetMythicCardById(int unitId)
	{
		// The result is null when the player holds no instance of this card id.
		var result = _inventoryCardsByCardId.GetOrDefault(unitId);		
		var card = Managers.Card.GetCardByID(unitId);
		MilaNex.Assert(card.Rarity == 5, "Retrieved a non-mythic card which may not be unique in the player's inventory: {0}", unitId);
		return result;
	}

	/// Returns true if the player currently has an instance of the specified mythic card id.
	public bool HasCraftedMythic(int unitId)
	{
		var card = Managers.Card.GetCardByID(unitId);
		MilaNex.Assert(card.Rarity == 5, "Retrieved a non-mythic card which may not be unique in the player's inventory: {0}", unitId);
		return _inventoryCardsByCardId.ContainsKey(unitId);
	}

	/// Return data for a deck if it's valid
	public ServiceDeckData GetDeckByID(int deckID)
	{
		return Decks.FirstOrDefault(d => d.DeckID == deckID);
	}

	public ServiceDeckData GetDeckForUnit(UnitIndex unitIndex)
	{
		foreach (var deck in this.Decks)
		{
			var isUnitInDeck = deck.cards.Any(card => card.UnitIndex == unitIndex);
			var isUnitCommander = deck.commander.UnitIndex == unitIndex;
			if(isUnitInDeck || isUnitCommander)
			{
				return deck;
			}
		}
		return null;
	}

	/// <summary>
	/// A result of 0 means the unit is in no deck. Otherwise it is the first deck in list order
	/// that holds the unit, as a card or as its commander.
	/// </summary>
	public int GetDeckIdForUnit(UnitIndex unitIndex)
	{
		var deck = this.GetDeckForUnit(unitIndex);
		return deck != null ? deck.DeckID : 0;
	}

	public bool IsUnitInCurrentDeck(UnitIndex unitIndex)
	{
		return this.CurrentDeck.commander.UnitIndex == unitIndex ||
			this.CurrentDeck.cards.Any(card => card.UnitIndex == unitIndex);
	}

   ///<summary>
   ///   Return all cards which are not commanders
   ///   Used by:
   ///   	src\UI\Popups\DeleteCardPopup.cs
   ///</summary>
	public List<InventoryCard> GetCardsInInventory()
	{
		// The list is new, so changing it does not touch the inventory.
		return new List<InventoryCard>(Inventory.Values.Where(x => !IsCommander(x) && !Managers.Card.IsUpgradeBoost(x.UnitId)));
	}

   ///<summary>
   ///   Return all upgrade boost cards
   ///   Used by:
   ///   	src\UI\Popups\ConsumeBoostPanel.cs
   ///</summary>
   public List<InventoryCard> GetUpgradeBoostsInInventory()
	{
		return Inventory.Values.Where(x => Managers.Card.IsUpgradeBoost(x.UnitId)).ToList();
	}

   ///<summary>
   ///   Used by:
   ///   	src\Data\SnD\InventoryCardSU.cs (Managers.Deck.IsCardInInventory)
   ///</summary>
	public bool IsCardInInventory(int CardID)
	{
		return _inventoryCardsByCardId.ContainsKey(CardID);
	}

   ///<summary>
   ///   Used by:
   ///   	src\Data\SnD\InventoryCardSU.cs (Managers.Deck.IsCardInDeck)
   ///</summary>
	public bool IsCardInDeck(UnitIndex unitIndex, int deckID = 0)
	{
		// A deckID of 0 means the current deck.
		deckID = (deckID == 0) ? CurrentDeckID : deckID;
		return GetCardsInDeck(deckID).Exists(x => x.UnitIndex == unitIndex);
	}

	/// Determine whether we can fuse the specified card with another in our inventory.
	[Obsolete("Please use either an InventoryCard or a UnitIndex to check fusion availability")]
	public bool IsFusionAvailable(ServiceCardData card)
	{
		if (card.IsCommander || !Managers.Card.IsFusionReady(card))
			return false;

		// A fusion partner must have the same card id and level but be a different instance. A
		// single copy can never fuse with itself.
		return Inventory.Values.Any(x => x.UnitId == card.CardID &&
										   x.Level == card.Level &&
										   x.UnitIndex != card.UnitIndex);
	}

	public bool IsValidFusion(ServiceCardData card1, ServiceCardData card2)
	{
		if (card1.IsCommander || !Managers.Card.IsFusionReady(card1))
			return false;

		return card1.CardID == card2.CardID &&
			   card1.Level == card2.Level &&
			   card1.UnitIndex != card2.UnitIndex;
	}

	[Obsolete("Do not mix InventoryCard with ServiceCardData")]
	public static bool IsValidFusion(InventoryCard card1, ServiceCardData card2)
	{
		if (DeckManager.IsCommander(card1) || !Managers.Card.IsFusionReady(card1))
			return false;

		return card1.UnitId == card2.CardID &&
			   card1.Level == card2.Level &&
			   card1.UnitIndex != card2.UnitIndex;
	}

	/// <returns>First card found in the player's inventory that matches the card specified.</returns>
	public InventoryCard GetFusionCardPair(ServiceCardData card)
	{
		if (!IsFusionAvailable(card)) return null;
		// The static InventoryCard overload is called here. Results come in unit-index order, so
		// the lowest matching index is returned.
		return GetCardsInInventory().Find(x => IsValidFusion(x, card));
	}

	public int getNumDeckCards(int deckID)
	{
		return GetCardsInDeck(deckID).Count;
	}

  ///<summary>
  /// NOTE: This may not give accurate counts due to pending deck changes.
  ///</summary>
	public int getNumCardsNotInDeck(int deckID = 0)
	{
		return this.GetCardsNotInDeck(deckID).Count;
	}

	/// Returns how many non-commander cards are in the player's inventory.
	public int getNumInventoryCards()
	{
		return Inventory.Values.Count(x => !IsCommander(x) && !Managers.Card.IsUpgradeBoost(x.UnitId));
	}

  ///<summary>
  ///  Using a valid deck id, and a valid card, add the card to the deck.
  ///
  /// NOTE: This does NOT send it to the server.  That must be done separately
  ///       using SaveDeck or SaveDeckCommander.
  ///</summary>
	public InventoryCard AddCardToDeck(int deckID, UnitIndex unit_index)
	{
		return AddCardToDeck(deckID, GetCard(unit_index));
	}

	public InventoryCard AddCardToDeck(int deckID, InventoryCard cardData)
	{
		var theDeck = GetDeckByID(deckID);
		if (theDeck == null)
		{
			Debug.LogError("invalid deck id: " + deckID);
			return null;
		}

		if (DeckManager.IsCommander(cardData))
		{
			Debug.LogError("Can't add Commander card. Use SetDeckCommander instead");
			return null;
		}

		// Only SetDeck checks MaxDeckCards. This adds the card locally and leaves saving to the
		// caller.
		theDeck.cards.Add(cardData);

		Messenger.Broadcast("DECK_UPDATED");
		return cardData;
	}

  ///<summary>
  ///  Given a list of unit indices and a valid deckID, replace
  ///  the contents of that deck with the items in the list.
  ///
  /// NOTE: The commander from the existing deck is not replaced.
  /// NOTE: This does NOT send it to the server.  That must be done separately
  ///       using SaveDeck or SaveDeckCommander.
  ///</summary>
	public bool SetDeck(int deckID, List<UnitIndex> cardIDs)
	{
		ServiceDeckData theDeck = GetDeckByID(deckID);
		if (theDeck == null)
		{
			Debug.LogError("invalid deck id: " + deckID);
			return false;
		}

		// The size is checked before the deck is wiped, so a list that is too large leaves the
		// deck unchanged.
		var numCards = cardIDs.Count();
		if (numCards > this.MaxDeckCards)
		{
			Managers.Screen.Say("You can have at most " + this.MaxDeckCards + " units in your squad.");
			return false;
		}

		// Wipe the deck.
		theDeck.cards.Clear();

		foreach(var unitIndex in cardIDs)
		{            
			var cardData = this.GetCard(unitIndex);

			// When this check returns false, the deck has already been cleared and holds only the
			// cards added before this one, and no DECK_UPDATED is sent.
			if (DeckManager.IsCommander(cardData))
			{
				Debug.LogError("Can't add Commander card. Use SetDeckCommander instead");
				return false;
			}

			theDeck.cards.Add(cardData);
		}

		Messenger.Broadcast("DECK_UPDATED");
		return true;
	}

	/// Set the deck's commander, exchanging it with another card
	public bool SetDeckCommander(int deckID, int CardID)
	{
		var theDeck = GetDeckByID(deckID);
		if (theDeck == null)
		{
			Debug.LogError("Invalid deckID: " + deckID);
			return false;
		}

		var commander = GetCommander(CardID);
		if (commander == null)
		{
			Debug.LogError("Invalid cardID: " + CardID);
			return false;
		}

		if (!commander.IsCommander)
		{
			Debug.LogError("Not a Commander card: " + commander);
			return false;
		}

		var oldCommander = GetDeckCommander(deckID);
		// Choosing the same commander counts as success, but no event is broadcast.
		if (oldCommander != null && oldCommander.CardID == commander.CardID)
		{
			Debug.LogWarning("New Commander is the same as old Commander");
			return true;
		}

		theDeck.commander = new ServiceDeckCommanderData(commander);
		Messenger.Broadcast("DECK_UPDATED");
		return true;
	}

	public InventoryCard RemoveCardFromDeck(int deckID, UnitIndex unitIndex)
	{
		var theDeck = GetDeckByID(deckID);
		if (theDeck == null)
		{
			Debug.LogError("invalid deck id: " + deckID);
			return null;
		}
		var cardData = GetCard(unitIndex);

		if (cardData == null)
		{
			Debug.LogError("Invalid unitIndex: " + unitIndex);
			return null;
		}

		if (DeckManager.IsCommander(cardData))
		{
			Debug.LogError("Can't remove. Deck must have a Commander card");
			return null;
		}

		// The inventory's InventoryCard is returned, not the entry taken out of the deck list. The
		// result is null if the deck did not hold the unit.
		var card = theDeck.cards.Find(x => x.UnitIndex == unitIndex);
		if (card == null) return null;

		theDeck.cards.Remove(card);

		Messenger.Broadcast("DECK_UPDATED");
		return cardData;
	}

  ///<summary>
  ///  Given a valid unitIndex (actual instance of a card, not a cardId), find it
  ///  in the inventory and return its InventoryCard.
  ///</summary>
	public InventoryCard GetCard(UnitIndex unitIndex)
	{
		return this.Inventory.GetOrDefault(unitIndex);
	}

  ///<summary>
  ///  Given a valid deck id, return a list of card data items which represent
  ///  the deck, or an empty list.
  ///</summary>
	public List<InventoryCard> GetCardsInDeck(int deck_id)
	{
		var deck = GetDeckByID(deck_id);
		// The deck's own list is returned, so callers that change it change the deck. The empty
		// list on a miss is a new list each time.
		return deck != null ? deck.cards : new List<InventoryCard>();
	}

  ///<summary>
  ///  Given a valid deck id, return the commander data of the commander
  ///  on that deck with its unit index, or null.
  ///</summary>
	public ServiceDeckCommanderData GetDeckCommander(int deck_id)
	{
		var deck = GetDeckByID(deck_id);
		return deck != null ? deck.commander : null;
	}

	public List<ServiceDeckCommanderData> GetUnlockedCommanders()
	{
		return Commanders.Where(x => x.IsUnlocked).ToList();
	}

  ///<summary>
  ///  NOTE: Requests are made to the server immediately, and the interface
  ///        may not match the client.  However, the UI will not show up-to-date
  ///        information.
  ///  NOTE: Inventory cards are NOT removed from the inventory until a mysql
  ///        request has completed.
  ///</summary>
	public void GetAutoDeck(Action<AutoDeckResponse> callback)
	{
		StartCoroutine(Service.GetAutoDeck(callback));
	}

  ///<summary>
  ///  NOTE: Requests are made to the server immediately, and the interface
  ///        may not match the client.  However, the UI will not show up-to-date
  ///        information.
  ///  NOTE: Inventory cards are NOT removed from the inventory until a mysql
  ///        request has completed.
  ///</summary>
	public void SetAutoDeck(int deckID, bool autoDeck, Action<SetDeckResponse> callback)
	{
		var serviceDeckData = this.GetDeckByID(deckID);
		if (serviceDeckData == null) { return; }
		// The flag changes locally before the request is sent, and the server result does not
		// reset it.
		serviceDeckData.AutoDeck = autoDeck;

		StartCoroutine(Service.SetAutoDeck(deckID, autoDeck, callback));
	}

  ///<summary>
  ///  NOTE: Requests are made to the server immediately, and the interface
  ///        may not match the client.  However, the UI will not show up-to-date
  ///        information.
  ///  NOTE: Inventory cards are NOT removed from the inventory until a mysql
  ///        request has completed.
  ///</summary>
	public void SetActiveDeck(int deckID, Action<SetDeckResponse> callback)
	{
		// Nothing is sent, and the callback never runs, for an unknown deck or a deck that is
		// already active. CurrentDeckID changes only when a later response carries
		// user_data.active_deck.
		if (GetDeckByID(deckID) == null || deckID == CurrentDeckID) return;

		StartCoroutine(Service.SetActiveDeck(deckID, callback));
	}

  ///<summary>
  ///  NOTE: Requests are made to the server immediately, and the interface
  ///        may not match the client.  However, the UI will not show up-to-date
  ///        information.
  ///  NOTE: Inventory cards are NOT removed from the inventory until a mysql
  ///        request has completed.
  ///</summary>
	public void SetSiegeDefenseDeck(int deckID, Action<SetDeckResponse> callback)
	{
		// An early return skips the callback. The local id changes only when the server reports
		// success.
		if (GetDeckByID(deckID) == null || deckID == CurrentSiegeDefenseDeckID) return;

		StartCoroutine(Service.SetDeckType(deckID, 1, response => {
			if (response.Response.Result)
			{
				this.CurrentSiegeDefenseDeckID = deckID;
			}
			if (callback != null)
			{
				callback(response);
			}
		}));
	}

	///<summary>
	///  NOTE: Requests are made to the server immediately, and the interface
	///        may not match the client.  However, the UI will not show up-to-date
	///        information.
	///  NOTE: Inventory cards are NOT removed from the inventory until a mysql
	///        request has completed.
	///</summary>
	public void SetRumbleDefenseDeck(int deckID, Action<SetDeckResponse> callback)
	{
		// An early return skips the callback. The local id changes only when the server reports
		// success.
		if (GetDeckByID(deckID) == null || deckID == CurrentRumbleDefenseDeckID) return;

		StartCoroutine(Service.SetDeckType(deckID, 2, response => {
			if (response.Response.Result)
			{
				this.CurrentRumbleDefenseDeckID = deckID;
			}
			if (callback != null)
			{
				callback(response);
			}
		}));
	}

	///<summary>
	///  NOTE: Requests are made to the server immediately, and the interface
	///        may not match the client.  However, the UI will not show up-to-date
	///        information.
	///  NOTE: Inventory cards are NOT removed from the inventory until a mysql
	///        request has completed.
	///</summary>
	public void AddDeck(Action<SetDeckResponse> callback)
	{
		StartCoroutine(Service.AddDeck(callback));
	}


	public void GetDiscoveredCards(Action<DiscoveredCardsResponse> callback)
	{
		StartCoroutine(Service.GetDiscoveredCards(callback));
	}

  ///<summary>
  ///  NOTE: Requests are made to the server immediately, and the interface
  ///        may not match the client.  However, the UI will not show up-to-date
  ///        information.
  ///  NOTE: Inventory cards are NOT removed from the inventory until a mysql
  ///        request has completed.
  ///</summary>
	public void SetDeckName(int deckID, string deckName, Action<SetDeckResponse> callback)
	{
		var deck = this.GetDeckByID(deckID);
		if (deck == null) { return; }
		var oldDeckName = deck.Name;
		// The rename is shown at once. If the server refuses it, the old name is restored and
		// DECK_UPDATED is sent again.
		deck.Name = deckName;
		Messenger.Broadcast("DECK_UPDATED");

		StartCoroutine(Service.SetDeckName(deckID, deckName, response => {
			if (!response.Response.Result)
			{
				if (response.InvalidNameMessage != string.Empty)
				{
					Managers.Popup.HideTopPopup();
					Managers.Popup.Message(response.InvalidNameMessage, null, null, 4, 0, 600, 208, false);
				}
				deck.Name = oldDeckName;
				Messenger.Broadcast("DECK_UPDATED");
			}
			if (callback != null) callback(response);
		}));
	}

  ///<summary>
  ///  NOTE: Requests are made to the server immediately, and the interface
  ///        may not match the client.  However, the UI will not show up-to-date
  ///        information.
  ///</summary>
	public void SaveDeck(int deckID, Action<SetDeckResponse> callback)
	{
		var list = new List<int>(GetCardsInDeck(deckID).Select(x => x.UnitIndex.RawValue));
		StartCoroutine(Service.SetDeckCards(deckID, GetDeckCommander(deckID).CardID, list, callback));
	}

	public void SaveDeckCommander(int deckID, Action<SetDeckResponse> callback = null)
	{
		StartCoroutine(Service.SetDeckCommander(deckID, GetDeckCommander(deckID).CardID, callback));
	}

  ///<summary>
  ///  NOTE: Requests are made to the server immediately, and the interface
  ///        may not match the client.  However, the UI will not show up-to-date
  ///        information.
  ///  NOTE: Inventory cards are NOT removed from the inventory until a mysql
  ///        request has completed.
  ///  NOTE: This function is only used on the card upgrade screen while applying a boost
  ///</summary>
	public void UpgradeCard(UnitIndex cardIndex, int targetLevel, Action<UpgradeCardResponse> callback)
	{
		StartCoroutine(Service.UpgradeCard(cardIndex, targetLevel, callback));
		Managers.Analytics.SendAdjustEvent("adjust.CARD_UPGRADE_TOKEN");
	}

  ///<summary>
  ///  Return the upgrade coroutine, so that things can be chained. If you just
  ///  want to start the coroutine and not wait, simply use UpgradeCard above.
  ///
  ///  NOTE: Requests are made to the server immediately, and the interface
  ///        may not match the client.  However, the UI will not show up-to-date
  ///        information.
  ///  NOTE: Inventory cards are NOT removed from the inventory until a mysql
  ///        request has completed.
  ///  NOTE: This function is only used on the card upgrade screen while applying a boost
  ///</summary>
	public IEnumerator UpgradeCardAndWaitForResponse(UnitIndex cardIndex, int targetLevel, Action<UpgradeCardResponse> callback)
	{
		// Here the analytics event is sent after the request finishes. The non-waiting version
		// sends it as soon as the request starts.
		yield return StartCoroutine(Service.UpgradeCard(cardIndex, targetLevel, callback));
		Managers.Analytics.SendAdjustEvent("adjust.CARD_UPGRADE_TOKEN");
	}

  ///<summary>
  ///  NOTE: Requests are made to the server immediately, and the interface
  ///        may not match the client.  However, the UI will not show up-to-date
  ///        information.
  ///  NOTE: Inventory cards are NOT removed from the inventory until a mysql
  ///        request has completed.
  ///  NOTE: This function is only used on the card upgrade screen while applying a boost
  ///</summary>
	public void InstantUpgradeCard(UnitIndex cardIndex, Action<UpgradeCardResponse> callback)
	{
		StartCoroutine(Service.InstantUpgradeCard(cardIndex, callback));
		Managers.Analytics.SendAdjustEvent("adjust.CARD_UPGRADE_TOKEN");
	}

  ///<summary>
  ///  NOTE: Requests are made to the server immediately, and the interface
  ///        may not match the client.  However, the UI will not show up-to-date
  ///        information.
  ///  NOTE: Inventory cards are NOT removed from the inventory until a mysql
  ///        request has completed.
  ///  NOTE: This function is only used on the card upgrade screen while applying a boost
  ///</summary>
	public void InstantUpgradeCard(UnitIndex cardIndex, int targetLevel, Action<UpgradeCardResponse> callback)
	{
		StartCoroutine(Service.InstantUpgradeCard(cardIndex, targetLevel, callback));
		Managers.Analytics.SendAdjustEvent("adjust.CARD_UPGRADE_TOKEN");
	}

  ///<summary>
  ///  Return the upgrade coroutine, so that things can be chained.  If you just
  ///  want to start the coroutine and not wait, simply use InstantUpgradeCard above.
  ///
  ///  NOTE: Requests are made to the server immediately, and the interface
  ///        may not match the client.  However, the UI will not show up-to-date
  ///        information.
  ///  NOTE: Inventory cards are NOT removed from the inventory until a mysql
  ///        request has completed.
  ///  NOTE: This function is only used on the card upgrade screen while applying a boost
  ///</summary>
	public IEnumerator InstantUpgradeCardAndWaitForResponse(UnitIndex cardIndex, Action<UpgradeCardResponse> callback)
	{
		yield return StartCoroutine(Service.InstantUpgradeCard(cardIndex, callback));
		Managers.Analytics.SendAdjustEvent("adjust.CARD_UPGRADE_TOKEN");
	}

  ///<summary>
  ///  Return the upgrade coroutine, so that things can be chained.  If you just
  ///  want to start the coroutine and not wait, simply use InstantUpgradeCard above.
  ///
  ///  NOTE: Requests are made to the server immediately, and the interface
  ///        may not match the client.  However, the UI will not show up-to-date
  ///        information.
  ///  NOTE: Inventory cards are NOT removed from the inventory until a mysql
  ///        request has completed.
  ///  NOTE: This function is only used on the card upgrade screen while applying a boost
  ///</summary>
	public IEnumerator InstantUpgradeCardAndWaitForResponse(UnitIndex cardIndex, int targetLevel, Action<UpgradeCardResponse> callback)
	{
		yield return StartCoroutine(Service.InstantUpgradeCard(cardIndex, targetLevel, callback));
		Managers.Analytics.SendAdjustEvent("adjust.CARD_UPGRADE_TOKEN");
	}

  ///<summary>
  ///  NOTE: Requests are made to the server immediately, and the interface
  ///        may not match the client.  However, the UI will not show up-to-date
  ///        information.
  ///  NOTE: Inventory cards are NOT removed from the inventory until a mysql
  ///        request has completed.
  ///</summary>
	public void SalvageCard(UnitIndex cardIndex, Action<SalvageCardResponse> callback)
	{
		StartCoroutine(Service.SalvageCard(cardIndex, callback));
	}

  ///<summary>
  ///  NOTE: Requests are made to the server immediately, and the interface
  ///        may not match the client.  However, the UI will not show up-to-date
  ///        information.
  ///  NOTE: Inventory cards are NOT removed from the inventory until a mysql
  ///        request has completed.
  ///</summary>
	public void SalvageCards(UnitIndex[] cardIndices, Action<SalvageCardResponse> callback)
	{
		StartCoroutine(Service.SalvageCards(cardIndices, callback));
	}

  ///<summary>
  ///  NOTE: Requests are made to the server immediately, and the interface
  ///        may not match the client.  However, the UI will not show up-to-date
  ///        information.
  ///  NOTE: Inventory cards are NOT removed from the inventory until a mysql
  ///        request has completed.
  ///</summary>
	public void FuseCard(int fusionID, UnitIndex cardIndex1, UnitIndex cardIndex2, Action<FuseCardResponse> callback)
	{
		StartCoroutine(Service.FuseCard(fusionID, cardIndex1, cardIndex2, callback));
		Managers.Analytics.SendAdjustEvent("adjust.CARD_FUSION_TOKEN");
	}

  ///<summary>
  ///  Return the upgrade coroutine, so that things can be chained. If you just want to start the coroutine and
  ///  not wait, simply use FuseCard above.
  ///
  ///  NOTE: Requests are made to the server immediately, and the interface
  ///        may not match the client.  However, the UI will not show up-to-date
  ///        information.
  ///  NOTE: Inventory cards are NOT removed from the inventory until a mysql
  ///        request has completed.
  ///</summary>
	public IEnumerator FuseCardAndWaitForResponse(int fusionID, UnitIndex cardIndex1, UnitIndex cardIndex2, Action<FuseCardResponse> callback)
	{
		yield return StartCoroutine(Service.FuseCard(fusionID, cardIndex1, cardIndex2, callback));
		Managers.Analytics.SendAdjustEvent("adjust.CARD_FUSION_TOKEN");
	}

  ///<summary>
  /// Craft a mythic card: Uses up mythic craftables you have acquired over the last
  /// 7 days in order to create a mythic card.  Not all clients may have all mythics,
  /// so initially only supports a single mythic until we expand mythic production server-side.
  ///
  /// Note: If a mythic already exists in your inventory, the call will succeed at only
  /// consuming materials, but will not update your inventory with a new mythic.
  ///</summary>
	public void CraftMythic(int cardID, Action<CraftMythicResponse> callback)
	{
		StartCoroutine(Service.CraftMythicCard(cardID, callback));
	}

  ///<summary>
  ///  NOTE: Requests are made to the server immediately, and the interface
  ///        may not match the client.  However, the UI will not show up-to-date
  ///        information.
  ///  NOTE: Inventory cards are NOT removed from the inventory until a mysql
  ///        request has completed.
  ///</summary>
	public void UnlockCommander(int CardID, Action<UnlockCommanderResponse> callback)
	{
		StartCoroutine(Service.UnlockCommander(CardID, callback));
	}

	public void TutorialGiveUpgradeCard(Action<TutorialGiveUpgradeCardResponse> callback)
	{
		StartCoroutine(Service.TutorialGiveUpgradeCard(callback));
	}

	/// Indicate the starting commander
	public void SetStartingCommander(int cardID)
	{
		// 0 is not stored, because GetStartingCommanderID uses 0 to mean not set.
		if (cardID == 0) return;
		PlayerPrefs.SetInt("starting_commander", cardID);
	}

	/// Retrieve the starting commander ID
	/// Returns 0 if not set
	public int GetStartingCommanderID()
	{
		return PlayerPrefs.GetInt("starting_commander", 0);
	}

	public IEnumerator ShowLeaderUnlock(Action callback = null)
	{
		if (Managers.Deck.UnlockedCommanderID != 0)
		{
			var unlockData = Managers.Card.GetCommanderUnlockData(Managers.Deck.UnlockedCommanderID);
			var card = Managers.Card.GetCardByID(Managers.Deck.UnlockedCommanderID);
			// The id is cleared before the popup is shown, so a second call while the popup is
			// open will not show it again.
			Managers.Deck.UnlockedCommanderID = 0;
			if (unlockData.PVPLevelReq > 0 || unlockData.IsReward)
			{
				var wait = true;
				var commanderData = Managers.Deck.GetCommander(card.ID);
				// Level 1 is used when no commander data exists for the card.
				var popup = Managers.Popup.Load<LeaderUnlockPopup>().Init(card, commanderData ? commanderData.Level : 1);
				popup.setOnHide(a => wait = false);
				// The popup's hide callback ends the wait loop, which yields one frame at a time
				// until then.
				popup.Show();
				while (wait) yield return null;
			}
		}
		else
		{
			// In this branch the callback runs a frame later. When an id is pending but no popup
			// is needed, the callback runs before the coroutine first yields.
			yield return null;
		}

		if (callback != null) callback();
	}

	public void ShowLeaderUnlockAndWait(Action callback)
	{
		StartCoroutine(ShowLeaderUnlock(callback));
	}

	// used by skirmish loadout
	public List<Combo> CalculateTotalCombosInCurrentDeck()
	{
		var TotalCombos = new List<Combo>();

		// Each unordered pair is checked once, so n cards need n(n-1)/2 lookups. For example, 10
		// cards need 45.
		for(int i=0; i<this.CurrentDeckCards.Count; i++)
		{
			var inventoryCard1 = this.CurrentDeckCards[i];
			for(int j=i+1; j<this.CurrentDeckCards.Count; j++)
			{
				var inventoryCard2 = this.CurrentDeckCards[j];
				var combo = Managers.Combo.GetComboResult(inventoryCard1.UnitId, inventoryCard2.UnitId);

				if(combo != null)
				{
					// The researched flag and unit indices are set on a new Combo, not on the
					// object GetComboResult returned.
					combo = new Combo(combo);
					combo.researched = Managers.Combo.IsComboInInventory(combo);
					combo.comboCard1UID = inventoryCard1.UnitIndex;
					combo.comboCard2UID = inventoryCard2.UnitIndex;

					TotalCombos.Add(combo);
				}
			}
		}

		return TotalCombos;
	}

	/// Get list of cards which are currently in Inventory but not in the specified deck
	public List<InventoryCard> GetCardsNotInDeck(int deckID = 0)
	{
		// A deckID of 0 means the current deck. An unknown deck gives a new empty list.
		deckID = (deckID == 0) ? CurrentDeckID : deckID;
		var deck = GetDeckByID(deckID);
		if (deck == null)
		{
			return new List<InventoryCard>();
		}

		// The result leaves out commanders and upgrade boosts, even though the set difference
		// includes them.
		var cardIDsNotInDeck = new List<UnitIndex>(Inventory.Values.Select(x => x.UnitIndex).Except(deck.cards.Select(x => x.UnitIndex)));
		return new List<InventoryCard>(
		 Inventory.Values.Where(x => cardIDsNotInDeck.Contains(x.UnitIndex) && !DeckManager.IsCommander(x) && !Managers.Card.IsUpgradeBoost(x.UnitId)));
	}

	#endregion

	#region Private Methods

	/// <summary>
	/// Commander card ids are the range 1000 to 9999 inclusive. For example, 999 and 10000 are
	/// ordinary cards and 1000 is a commander.
	/// </summary>
	private static bool IsCommander(CardId card) { return (card.UnitId >= 1000 && card.UnitId < 10000); }

	void HandleInventoryUpdated()
	{
		UniqueCardCount = Inventory.Values.Select(card => card.UnitId).Distinct().Count();

		_inventoryCardsByCardId.Clear();
		foreach (var card in Inventory.Values)
		{
			// Only one card is kept per card id: the last one in unit-index order. Lookups by card
			// id are therefore reliable only for cards the player can own once, such as mythics.
			this._inventoryCardsByCardId[card.UnitId] = card;
		}

		UniqueCardCount = Inventory.Values.Select(x => x.UnitId).Distinct().Count();

		if (CardCountsByRarity != null)
		{
			for (int i = 0; i < CardCountsByRarity.Count; i++)
			{
				int rarity = i;
				// The Where/Count query runs right away, so each bucket counts rarity i + 1. For
				// example, bucket 0 counts rarity 1.
				CardCountsByRarity[i] = Inventory.Values.Where(x => Managers.Card.GetCardByID(x.UnitId).Rarity == rarity + 1).Count();
			}
		}

		Messenger.Broadcast("CARD_INVENTORY_UPDATED");
	}

	///<summary>
	///  Takes the current inventory card data, and returns a blob of data
	///  containing cardID/UnitIndex/Level, suitable for a hash checksum.
	///</summary>
	private string GetCardInventoryChecksum() {
		// Setting Length to 0 clears the shared builder so it can be reused, instead of making a
		// new one on each check.
		this._checksumBuilder.Length = 0;

		// SortedDictionary yields cards in UnitIndex order, so the string is the same for the same
		// inventory whatever order the deltas came in. Each card adds "UnitId-UnitIndex-Level-",
		// so card 42 at level 3 adds "42-", then the index text, then "-3-". Any change to the
		// order or separators will stop the hash from matching the server's.
		foreach (var card in this.Inventory.Values)
		{
			this._checksumBuilder.Append(card.UnitId);
			this._checksumBuilder.Append('-');
			this._checksumBuilder.Append(card.UnitIndex);
			this._checksumBuilder.Append('-');
			this._checksumBuilder.Append(card.Level);
			this._checksumBuilder.Append('-');
		}

		return TyrantMobileService.getHash(this._checksumBuilder.ToString());
	}

	void UpdateDecks(List<ServiceDeckData> decks)
	{
		var deckCount = this.Decks != null ? this.Decks.Count : 0;
		this.Decks = decks;
		// NEW_DECK_ADDED fires only when the deck count grows. Replacing decks one for one or
		// removing them sends nothing.
		if (this.Decks.Count > deckCount)
		{
			Messenger.Broadcast("NEW_DECK_ADDED");
		}
	}

	void UpdateCommanders(List<ServiceDeckCommanderData> commanders)
	{
		// The first commander batch only seeds the list, so nothing counts as newly unlocked on
		// it. Later batches record the first commander that has become unlocked since the previous
		// list, and ignore any others.
		if (this.Commanders != null)
		{
			foreach (var commander in commanders.FindAll(x => x.IsUnlocked))
			{
				if (!this.Commanders.Exists(x => x.CardID == commander.CardID && x.IsUnlocked))
				{
					this.UnlockedCommanderID = commander.CardID;
					break;
				}
			}
		}
		this.Commanders = commanders;

		// Listeners for this event must also handle commander changes, not only card changes.
		Messenger.Broadcast("CARD_INVENTORY_UPDATED");
	}

	#endregion
}
