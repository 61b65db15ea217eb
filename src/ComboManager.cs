/*
 * Indexes the combo recipes (two ingredient cards that yield a result card), the player's
 * researched combos and their mastery data, all of which arrive in API responses, and answers
 * lookups over them. OnAPIResponse sends each JSON section to a loader, which rebuilds or patches
 * dictionaries keyed by recipe, ingredient card, result card or mastery level. Research and
 * mastery state is not stored here; those queries scan Managers.Player.taskData on each call. The
 * action methods start Service coroutines and hand the caller's callback through. Recipe-based
 * queries return null or empty results until combo_data has been loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using DorvaDex;
using DorvaDex.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using LanviMex.Data;
using UnityEngine;

[AddComponentMenu("Tyrant/Managers/Combo Manager")]
public class ComboManager : GameManager 
{

	#region Private Properties

	private List<Combo> _Combos;
	private List<ServiceComboCardData> _ComboInventory;

	#endregion Private Properties
	
	#region Public Properties

	/// <summary>
	/// Reads _Combos, which only LoadComboData assigns, so this property needs combo_data to have
	/// been loaded.
	/// </summary>
	public int ComboCount
	{
		get
		{
			return _Combos.Count;
		}
	}

	/// <summary>
	/// Set by UpdateComboInventory to the number of inventory entries, counting several entries for
	/// the same result card separately.
	/// </summary>
	public int ResearchedComboCount
	{
		get;
		private set;
	}

	#endregion Public Properties

	#region Startup

	// Initialize the manager (before game starts)
	public override void Startup() 
	{
		// Only announces loading and marks the manager started; the combo data itself arrives
		// later through OnAPIResponse.
		Messenger<String>.Broadcast("LOADING_EVENT", "Loading combo data...");

		_status = TManagerStatus.Started;
	}

	public override void Shutdown() 
	{
		_status = TManagerStatus.Shutdown;
	}

	#endregion Startup

	#region Handling Data

	/// <summary>
	/// Keyed by ComboRecipe, which sorts the two card IDs, so a lookup finds the combo whichever
	/// order the cards are given in.
	/// </summary>
	private Dictionary<ComboRecipe, Combo> _comboLookup = new Dictionary<ComboRecipe, Combo>();

	/// <summary>
	/// Each combo is listed under both of its ingredient card IDs, so one card maps to every combo
	/// it takes part in.
	/// </summary>
	private Dictionary<int, List<Combo>> _comboComponentLookup = new Dictionary<int, List<Combo>>();
	private Dictionary<int, List<Combo>> _comboResultLookup = new Dictionary<int, List<Combo>>();
	private Dictionary<int, List<ServiceComboCardData>> _comboInventoryByCardID = new Dictionary<int, List<ServiceComboCardData>>();
	private Dictionary<ComboRecipe, ServiceComboCardData> _comboInventoryLookup = new Dictionary<ComboRecipe, ServiceComboCardData>();

	/// <summary>
	/// Mastery entries keyed by CardID; OnAPIResponse replaces entries one at a time and never
	/// removes the ones a response leaves out.
	/// </summary>
	private Dictionary<int, ServiceComboCardData> _MasteryCombos = new Dictionary<int, ServiceComboCardData>();

	/// <summary>
	/// Mastery level table keyed by level number, read by GetMasteryTime, GetMasteryBoost and
	/// GetMasteryCost.
	/// </summary>
	private Dictionary<int, ServiceComboMasteryData> ComboMasteryData = new Dictionary<int, ServiceComboMasteryData>();
	
	/// <summary>
	/// Replaces the recipe list and rebuilds all three recipe indexes from scratch. Dictionary.Add
	/// throws if two combos share a recipe, and that includes the same pair of cards given in
	/// reverse order.
	/// </summary>
	private void LoadComboData(List<Combo> comboData)
	{
		Debug.Log("combo data starting to load...");

		_Combos = comboData;
		_comboLookup.Clear();
		_comboComponentLookup.Clear();
		_comboResultLookup.Clear();

		foreach (Combo c in _Combos)
		{
			_comboLookup.Add(new ComboRecipe(c.comboCard1ID, c.comboCard2ID), c);

			List<Combo> component1 = null;
			if (_comboComponentLookup.TryGetValue(c.comboCard1ID, out component1))
			{
				component1.Add(c);
			}
			else
			{
				component1 = new List<Combo>{ c };
				_comboComponentLookup.Add(c.comboCard1ID, component1);
			}

			// When both ingredient IDs are equal, this adds the combo a second time to the same
			// card's list.
			List<Combo> component2 = null;
			if (_comboComponentLookup.TryGetValue(c.comboCard2ID, out component2))
			{
				component2.Add(c);
			}
			else
			{
				component2 = new List<Combo>{ c };
				_comboComponentLookup.Add(c.comboCard2ID, component2);
			}

			List<Combo> resultComponent = null;
			if (_comboResultLookup.TryGetValue(c.resultCardID, out resultComponent))
			{
				resultComponent.Add(c);
			}
			else
			{
				resultComponent = new List<Combo>{ c };
				_comboResultLookup.Add(c.resultCardID, resultComponent);
			}
		}

		Debug.Log(_Combos.Count + " combos loaded");
	}

	private void OnDataLoaded()
	{
		Debug.Log("combos loaded");
		_status = TManagerStatus.Started;
	}

	public override void OnAPIResponse(JSONObject json)
	{
		// The sections are handled in a fixed order. user_combos fills _comboInventoryByCardID and
		// user_combo_mastery_stats fills _MasteryCombos before user_combo_mastery updates them, so
		// one response can carry all three.
		if (json.HasField("combo_data"))
		{
			List<Combo> comboData = json.DeserializeList<Combo>("combo_data");
			LoadComboData(comboData);
			// Empties the field on the json object after it has been loaded.
			json.GetField("combo_data").Clear();
		}

		if (json.HasField("user_combos"))
		{
			List<ServiceComboCardData> userCombo = json.ToJSONList<ServiceComboCardData>("user_combos");
			UpdateComboInventory(userCombo);
			json.GetField("user_combos").Clear();
		}

		if(json.HasField("user_combo_mastery_stats"))
		{
			List<ServiceComboCardData> comboMastery = json.ToJSONList<ServiceComboCardData>("user_combo_mastery_stats");
			foreach(ServiceComboCardData mastery in comboMastery)
			{
				// Remove then Add replaces any earlier entry for this CardID instead of throwing
				// on a duplicate key.
				_MasteryCombos.Remove(mastery.CardID);
				_MasteryCombos.Add(mastery.CardID, mastery);
			}
		}

		if(json.HasField("user_combo_mastery"))
		{
			foreach(JSONObject card in json.GetField("user_combo_mastery").list)
			{
				int cardId;
				if(Int32.TryParse(card.Key, out cardId))
				{
					int level = card.ToJSONInt("level");
					// A level of 0 or below is skipped, so it never lowers a stored mastery level.
					if(level > 0)
					{
						UpdateComboMasteryInInventory(cardId, level);
					}
				}
			}
		}

		if(json.HasField("research_times"))
		{
			// A new dictionary replaces the whole rarity-to-seconds table, and keys that do not
			// parse as integers are dropped.
			ResearchTimes = new Dictionary<int, int>();
			foreach(JSONObject researchTime in json.GetField("research_times").list)
			{
				int rarity;
				if(Int32.TryParse(researchTime.Key, out rarity))
				{
					ResearchTimes.Add(rarity, researchTime.OwnToJSONInt());
				}
			}
		}

		if(json.HasField("combo_mastery_levels"))
		{
			foreach(JSONObject comboMastery in json.GetField("combo_mastery_levels").list)
			{
				int level;
				if(Int32.TryParse(comboMastery.Key, out level))
				{
					ComboMasteryData.Remove(level);
					ComboMasteryData.Add(level, new ServiceComboMasteryData(comboMastery));
				}
			}
		}
	}

	/// <summary>
	/// Returns an empty list before combo_data loads, unlike the lookups below, which return null
	/// in that state.
	/// </summary>
	public List<Combo> GetAllCombos()
	{
		return _Combos ?? new List<Combo>();
	}

	/// <summary>
	/// After loading, an unknown card gives a new empty list. A known card gives the index's own
	/// list, so a caller who changes it also changes the index.
	/// </summary>
	public List<Combo> GetCombosByResultCardID(int cardID)
	{
		if (_Combos == null) return null;

		List<Combo> comboList = null;
		_comboResultLookup.TryGetValue(cardID, out comboList);

		return comboList ?? new List<Combo>();
	}

	public List<Combo> GetCombosByComboCardID(int cardID)
	{
		if (_Combos == null) return null;

		List<Combo> comboList = null;
		_comboComponentLookup.TryGetValue(cardID, out comboList);

		return comboList ?? new List<Combo>();
	}

	/// <summary>
	/// Both IDs go through ComboRecipe, so (7, 3) and (3, 7) find the same combo.
	/// </summary>
	public Combo GetComboResult(int card1ID, int card2ID)
	{
		if (_Combos == null) return null;
		return _comboLookup.GetOrDefault(new ComboRecipe(card1ID, card2ID));
	}

	/// <summary>
	/// Rebuilds both inventory indexes from the given list, and a null list counts as empty. The
	/// broadcast comes after the rebuild so that listeners read the new state. Add throws if two
	/// entries share a recipe.
	/// </summary>
	public void UpdateComboInventory(List<ServiceComboCardData> combos)
	{
		_ComboInventory = combos ?? new List<ServiceComboCardData>();
		ResearchedComboCount = _ComboInventory.Count;
		_comboInventoryByCardID.Clear();
		_comboInventoryLookup.Clear();
		foreach (ServiceComboCardData c in _ComboInventory)
		{
			// Several inventory entries can share one result CardID, so they are grouped into a
			// list per CardID.
			List<ServiceComboCardData> components = _comboInventoryByCardID.GetOrDefault(c.CardID);
			if (components == null) components = new List<ServiceComboCardData>();
			components.Add(c);
			_comboInventoryByCardID[c.CardID] = components;

			_comboInventoryLookup.Add(new ComboRecipe(c.ComboCard1ID, c.ComboCard2ID), c);
		}
		Messenger.Broadcast("COMBO_INVENTORY_UPDATED");
	}

	/// <summary>
	/// Sets the level on every inventory entry for this result card and on its mastery entry.
	/// Having no inventory entry is silent, but having no mastery entry is passed to MilaNex.Fail.
	/// </summary>
	public void UpdateComboMasteryInInventory(int CardID, int masteryLevel)
	{
		List<ServiceComboCardData> combos = null;
		if(_comboInventoryByCardID.TryGetValue(CardID, out combos))
		{
			foreach(ServiceComboCardData card in combos)
			{
				card.MasteryLevel = masteryLevel;
			}
		}

		ServiceComboCardData mastery;
		if(_MasteryCombos.TryGetValue(CardID, out mastery))
		{
			mastery.MasteryLevel = masteryLevel;
		}
		else
		{
			MilaNex.Fail("Failed to update mastery level for {0} to {1}, combo not found in mastery inventory", CardID, masteryLevel);
		}
	}

	public bool IsAnyComboForCardInInventory(int CardID)
	{
		return _comboInventoryByCardID.ContainsKey(CardID);
	}

	/// <summary>
	/// Matches on the ingredient pair through _comboInventoryLookup, not on the result card ID.
	/// </summary>
	public bool IsComboInInventory(Combo combo)
	{
		return GetComboResultCard(combo) != null;
	}

	public ServiceComboCardData GetComboMasteryCard(int unitId)
	{
		return _MasteryCombos.GetOrDefault(unitId);
	}

	public ServiceComboCardData GetComboMasteryCard(Combo combo)
	{
		return GetComboMasteryCard(combo.resultCardID);
	}

	public ServiceCardData GetComboResultCard(Combo combo)
	{
		return _comboInventoryLookup.GetOrDefault(new ComboRecipe(combo.comboCard1ID, combo.comboCard2ID));
	}

	/// <summary>
	/// Keeps one new ServiceComboCardData per distinct CardID, built from the first inventory entry
	/// with that ID, and skips entries whose CardID is 0. Find rescans the result list for every
	/// entry.
	/// </summary>
	private List<ServiceComboCardData> GetAllCombosInInventory()
	{
		List<ServiceComboCardData> units = new List<ServiceComboCardData>();
		int comboCount = 0;
		foreach(ServiceComboCardData combo in _ComboInventory)
		{
			if(combo.CardID == 0) continue;
			if(units.Find(x => x.CardID == combo.CardID) == null)
			{
				var nextItem = new ServiceComboCardData(combo);
				units.Add(nextItem);
				comboCount++;
			}
		}

		return units;
	}

	public List<ServiceCardData> GetMaxMasteryStatsInInventory()
	{
		List<ServiceCardData> items = new List<ServiceCardData>();
		int ItemCount = 0;
		// Lists every mastery entry whose card Managers.Card can resolve.
		foreach(ServiceComboCardData card in _MasteryCombos.Values)
		{
			ServiceComboCardData mastery;
			_MasteryCombos.TryGetValue(card.CardID, out mastery);
			Card baseCard = Managers.Card.GetCardByID(mastery.CardID);
			if(baseCard == null) continue;
			items.Add(mastery);
			ItemCount++;
		}

		return items;
	}

	/// <summary>
	/// For each distinct researched combo, adds its mastery entry once when either ingredient is in
	/// the current deck. The break stops a second match from adding the entry again.
	/// </summary>
	public List<ServiceCardData> GetMaxMasteryStatsInDeck()
	{
		List<ServiceCardData> maxCombos = new List<ServiceCardData>();
		
		List<InventoryCard> cardInventory = Managers.Deck.GetCardsInDeck(Managers.Deck.CurrentDeckID);
		foreach(ServiceComboCardData combo in GetAllCombosInInventory())
		{
			foreach(InventoryCard card in cardInventory)
			{
				if(card.UnitId == combo.ComboCard1ID || card.UnitId == combo.ComboCard2ID)
				{
					ServiceComboCardData mastery;
					_MasteryCombos.TryGetValue(combo.CardID, out mastery);
					if(mastery == null) continue;
					Card baseCard = Managers.Card.GetCardByID(mastery.CardID);
					if(baseCard == null) continue;
					maxCombos.Add(mastery);
					break;
				}
			}
		}

		return maxCombos;
	}

	/// <summary>
	/// Adds a combo's mastery entry only when neither ingredient card is in the current deck;
	/// inDeck is cleared as soon as one ingredient is found there.
	/// </summary>
	public List<ServiceCardData> GetMaxMasteryStatsNotInDeck()
	{
		List<ServiceCardData> maxCombos = new List<ServiceCardData>();
		List<InventoryCard> cardInventory = Managers.Deck.GetCardsInDeck(Managers.Deck.CurrentDeckID);
		foreach(ServiceComboCardData combo in GetAllCombosInInventory())
		{
			bool inDeck = true;
			foreach(InventoryCard card in cardInventory)
			{
				if(card.UnitId == combo.ComboCard1ID || card.UnitId == combo.ComboCard2ID)
				{
					inDeck = false;
					break;
				}
			}
			if(inDeck)
			{
				ServiceComboCardData mastery;
				_MasteryCombos.TryGetValue(combo.CardID, out mastery);
				if(mastery == null) continue;
				Card baseCard = Managers.Card.GetCardByID(mastery.CardID);
				if(baseCard == null) continue;
				maxCombos.Add(mastery);
			}
		}

		return maxCombos;
	}

	/// <summary>
	/// Builds a new ServiceComboCardData from the mastery entry and sets its Stats to NextMaxStats;
	/// the stored entry's Stats property is never assigned here.
	/// </summary>
	public ServiceCardData GetNextMasteryStats(int comboId)
	{
		ServiceComboCardData combo;
		_MasteryCombos.TryGetValue(comboId, out combo);

		combo = new ServiceComboCardData(combo);
		combo.Stats = combo.NextMaxStats;

		return combo;
	}

	public bool IsComboAvailable(int card1ID, int card2ID)
	{
		return (GetComboResult(card1ID, card2ID) != null);
	}

	/// <summary>
	/// A combo counts as learned when it is in the inventory or has a research task running; an
	/// unknown pair counts as not learned.
	/// </summary>
	public bool IsComboLearned(int card1ID, int card2ID)
	{
		Combo c = GetComboResult(card1ID, card2ID);
		if (c == null) return false;
		return IsComboInInventory(c) || IsResearchingCombo(c);
	}

	/// <summary>
	/// Maps each research task's slot to its combo. Returns an empty map while
	/// AbstractManagers.IsReady is false. Two research tasks in one slot would make Add throw, and
	/// a pair with no known recipe maps to null.
	/// </summary>
	public Dictionary<int, Combo> GetResearchedCombos()
	{
		Dictionary<int, Combo> researchedCombos = new Dictionary<int, Combo>();
		if (AbstractManagers.IsReady)
		{
			foreach(ServiceUserTaskData task in Managers.Player.taskData)
			{
				if (task.Type == ServiceUserTaskData.TYPE_RESEARCH)
				{
					researchedCombos.Add(task.Slot, GetComboResult(task.TaskID1, task.TaskID2));
				}
			}
		}

		return researchedCombos;
	}
	

	public Combo GetResearchedCombo(int slotIndex)
	{
		foreach(ServiceUserTaskData task in Managers.Player.taskData)
		{
			if (task.Type == ServiceUserTaskData.TYPE_RESEARCH && task.Slot == slotIndex)
			{
				return GetComboResult(task.TaskID1, task.TaskID2);
			}
		}

		return null;
	}

	/// <summary>
	/// The first research task in the slot wins. For example, EndTime 1000 at game time 940 gives
	/// 60. A finished task or an empty slot gives 0.
	/// </summary>
	public int GetResearchTimeLeft(int slotIndex)
	{
		int seconds = 0;

		foreach(ServiceUserTaskData task in Managers.Player.taskData)
		{
			if (task.Type == ServiceUserTaskData.TYPE_RESEARCH && task.Slot == slotIndex)
			{
				seconds = (int)(task.EndTime - AbstractManagers.GameTime.seconds);
				break;
			}
		}

		return seconds > 0 ? seconds : 0;
	}

	public bool IsResearchingCombo(Combo combo)
	{
		foreach(ServiceUserTaskData task in Managers.Player.taskData)
		{
			if (task.Type == ServiceUserTaskData.TYPE_RESEARCH)
			{
				if ((task.TaskID1 == combo.comboCard1ID && task.TaskID2 == combo.comboCard2ID) ||
					(task.TaskID1 == combo.comboCard2ID && task.TaskID2 == combo.comboCard1ID))
				{
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Subtracts the number of running research tasks from MaxResearchSlots, whichever slots those
	/// tasks are in.
	/// </summary>
	public int ResearchSlotsAvailable()
	{
		return Managers.Player.MaxResearchSlots - Managers.Player.taskData.Where(x => x.Type == ServiceUserTaskData.TYPE_RESEARCH).Count();
	}

	/// <summary>
	/// True when some combo that uses this card is neither owned nor being researched, and its
	/// other ingredient is in the card inventory. The partner is whichever of the two IDs is not
	/// cardID.
	/// </summary>
	public bool IsResearchAvailable(int cardID)
	{
		List<Combo> combos = GetCombosByComboCardID(cardID);
		foreach (Combo c in combos)
		{
			if (IsResearchAvailable(c))
			{
				int otherCardId = cardID == c.comboCard1ID ? c.comboCard2ID : c.comboCard1ID;
				if (Managers.Deck.IsCardInInventory(otherCardId))
				{
					return true;
				}
			}
		}
		return false;
	}

	public bool IsResearchAvailable(Combo combo) 
	{
		return !IsComboInInventory(combo) && !IsResearchingCombo(combo);
	}

	/// <summary>
	/// Checks the whole recipe list, so combo_data has to be loaded before this is called.
	/// </summary>
	public bool IsResearchAvailable()
	{
		foreach(Combo combo in _Combos)
		{
			if(IsResearchAvailable(combo))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Research rarity is the mean of the two ingredient rarities, rounded up. For example,
	/// rarities 2 and 3 give 2.5, so 3. A missing table or rarity falls back to 3600 seconds.
	/// </summary>
	public float GetResearchTime(Combo combo)
	{
		int rarity = Mathf.CeilToInt((Managers.Card.getCardRarity(combo.comboCard1ID) + Managers.Card.getCardRarity(combo.comboCard2ID)) * 0.5f);
		int seconds;

		if (ResearchTimes == null || !ResearchTimes.TryGetValue(rarity, out seconds))
		{
			seconds = 60 * 60;
		}

		return seconds;
	}

	/// <summary>
	/// The analytics event goes out when the request starts, without waiting for the callback.
	/// </summary>
	public void StartResearch(int Card1ID, int Card2ID, int SlotIndex, Action<ResearchComboResponse> callback)
	{
		StartCoroutine(Service.ResearchCombo(Card1ID, Card2ID, SlotIndex, callback));
		Managers.Analytics.SendAdjustEvent("adjust.START_RESEARCH_EVENT_TOKEN");
	}

	public void InstantResearch(int Card1ID, int Card2ID, int SlotIndex, Action<CompleteResearchResponse> callback)
	{
		StartCoroutine(Service.InstantResearchCombo(Card1ID, Card2ID, SlotIndex, callback));
	}
	
	/// <summary>
	/// Finds the task by slot and sends its Index. With no research task in the slot nothing is
	/// sent and the callback never runs, yet the analytics event is still sent.
	/// </summary>
	public void CompleteResearch(int slotIndex, Action<CompleteResearchResponse> callback)
	{
		int TaskIndex = -1;
		foreach(ServiceUserTaskData task in Managers.Player.taskData)
		{
			if(task.Type == ServiceUserTaskData.TYPE_RESEARCH && task.Slot == slotIndex)
			{
				TaskIndex = task.Index;
				break;
			}
		}
		
		if(TaskIndex != -1)
		{
			StartCoroutine(Service.CompleteResearch(TaskIndex, callback));
		}
		Managers.Analytics.SendAdjustEvent("adjust.COMPLETE_RESEARCH_EVENT_TOKEN");
	}

	/// <summary>
	/// Same slot-to-task lookup as CompleteResearch; with no research task in the slot, no request
	/// is made and the callback is not called.
	/// </summary>
	public void TutorialRushResearch(int slotIndex, Action<RushComboResearchResponse> callback)
	{
		int TaskIndex = -1;
		foreach(ServiceUserTaskData task in Managers.Player.taskData)
		{
			if(task.Type == ServiceUserTaskData.TYPE_RESEARCH && task.Slot == slotIndex)
			{
				TaskIndex = task.Index;
				break;
			}
		}
		
		if(TaskIndex != -1)
		{
			StartCoroutine(Service.TutorialRushResearch(TaskIndex, callback));
		}
	}

	/// <summary>
	/// Uses the same slot lookup, and with no research task in the slot the callback is never
	/// invoked.
	/// </summary>
	public void RushResearch(int slotIndex, Action<RushComboResearchResponse> callback)
	{
		int TaskIndex = -1;
		foreach(ServiceUserTaskData task in Managers.Player.taskData)
		{
			if(task.Type == ServiceUserTaskData.TYPE_RESEARCH && task.Slot == slotIndex)
			{
				TaskIndex = task.Index;
				break;
			}
		}
		
		if(TaskIndex != -1)
		{
			StartCoroutine(Service.RushResearch(TaskIndex, callback));
		}
	}

	/// <summary>
	/// Uses the same slot lookup; an empty slot means no request and no callback.
	/// </summary>
	public void AdRushResearch(int slotIndex, Action<AdRushResearchResponse> callback)
	{
		int TaskIndex = -1;
		foreach(ServiceUserTaskData task in Managers.Player.taskData)
		{
			if(task.Type == ServiceUserTaskData.TYPE_RESEARCH && task.Slot == slotIndex)
			{
				TaskIndex = task.Index;
				break;
			}
		}
		
		if(TaskIndex != -1)
		{
			StartCoroutine(Service.AdRushResearch(TaskIndex, callback));
		}
	}

	public void UseAdLockedResearchSlot(Action<RecordAdBoostResponse> callback)
	{
		StartCoroutine(Service.UseAdLockedResearchSlot(callback));
	}

	/// <summary>
	/// For each mastery shard item, takes the item ID minus 2000000 as a result card ID. Returns
	/// true when an owned combo for that card has at least as many shards as the next level costs.
	/// A level missing from the table costs 0, so any owned combo passes.
	/// </summary>
	public bool MasteryAvailable()
	{
		List<ServiceItemData> mastery = Managers.Items.GetAllUserItems().FindAll(x => x.IsMasteryShard == true);
		foreach(ServiceItemData masteryItem in mastery)
		{
			int cardId = masteryItem.ItemID - 2000000;

			List<Combo> combos = GetCombosByResultCardID(cardId);

			if(combos != null && combos.Count > 0)
			{
				foreach(Combo combo in combos)
				{
					ServiceCardData card = GetComboResultCard(combo);
					if(!card)
					{
						continue;
					}
					int tokens = Managers.Items.GetNumItem(masteryItem.ItemID);
					int cost = Managers.Combo.GetMasteryCost(card.MasteryLevel + 1);
					if(tokens >= cost)
					{
						return true;
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Returns null when there is no mastery entry for cardId. Otherwise it returns a new object
	/// built from that entry, with Stats set to MaxStats.
	/// </summary>
	public ServiceComboCardData GetMaxStatsForCombo(int cardId)
	{
		ServiceComboCardData combo;
		_MasteryCombos.TryGetValue(cardId, out combo);
		if(combo)
		{
			combo = new ServiceComboCardData(combo);
			combo.Stats = combo.MaxStats;
		}
		return combo;
	}

	/// <summary>
	/// Uses the first mastery task and reads its TaskID1 as the mastered card's ID.
	/// </summary>
	public ServiceComboCardData GetMasteredCombo()
	{
		foreach(ServiceUserTaskData task in Managers.Player.taskData)
		{
			if (task.Type == ServiceUserTaskData.TYPE_MASTERY)
			{
				ServiceComboCardData combo;
				_MasteryCombos.TryGetValue(task.TaskID1, out combo);
				return combo;
			}
		}
		return null;
	}

	/// <summary>
	/// Same clamp as GetResearchTimeLeft, but for the first mastery task whatever its slot.
	/// </summary>
	public int GetMasteryTimeLeft()
	{
		int seconds = 0;
		foreach(ServiceUserTaskData task in Managers.Player.taskData)
		{
			if (task.Type == ServiceUserTaskData.TYPE_MASTERY)
			{
				seconds = (int)(task.EndTime - AbstractManagers.GameTime.seconds);
				break;
			}
		}

		return seconds > 0 ? seconds : 0;
	}

	public bool IsMasteringCombo()
	{
		foreach(ServiceUserTaskData task in Managers.Player.taskData)
		{
			if (task.Type == ServiceUserTaskData.TYPE_MASTERY)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Compares TaskID1 of mastery tasks with the result card ID.
	/// </summary>
	public bool IsMasteringCombo(int CardID)
	{
		foreach(ServiceUserTaskData task in Managers.Player.taskData)
		{
			if(task.Type == ServiceUserTaskData.TYPE_MASTERY)
			{
				if(task.TaskID1 == CardID)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Times the step to the next level of the owned result card. A combo the player does not own
	/// gives 0.
	/// </summary>
	public float GetMasteryTime(Combo combo)
	{
		ServiceCardData c = GetComboResultCard(combo);
		if (c != null)
		{
			return GetMasteryTime(c.MasteryLevel + 1);
		}
		return 0f;
	}

	/// <summary>
	/// On a miss TryGetValue sets data to null, which replaces the new object, so an unknown level
	/// returns 0. Time is multiplied by 86400, which treats it as days; for example, 2 gives 172800
	/// seconds.
	/// </summary>
	public float GetMasteryTime(int level)
	{
		ServiceComboMasteryData data = new ServiceComboMasteryData();
		ComboMasteryData.TryGetValue(level, out data);
		float MasteryTime = data != null ? data.Time * 24f * 60f * 60f : 0f;
		return MasteryTime;
	}

	public float GetMasteryBoost(int level)
	{
		ServiceComboMasteryData data = new ServiceComboMasteryData();
		ComboMasteryData.TryGetValue(level, out data);
		return data != null ? data.Boost : 0f;
	}

	/// <summary>
	/// On a miss TryGetValue leaves data null, so an unknown level costs 0.
	/// </summary>
	public int GetMasteryCost(int level)
	{
		ServiceComboMasteryData data = new ServiceComboMasteryData();
		ComboMasteryData.TryGetValue(level, out data);
		return data != null ? data.Cost : 0;
	}

	public void StartComboMastery(int CardID, Action<MasterComboResponse> callback)
	{
		StartCoroutine(Service.StartComboMastery(CardID, callback));
	}

	public void InstantComboMastery(int CardID, Action<UpdateComboMasteryResponse> callback)
	{
		StartCoroutine(Service.InstantComboMastery(CardID, callback));
	}

	/// <summary>
	/// The task index is only used to confirm that a mastery task exists; the request itself takes
	/// no index, and with no task nothing is sent.
	/// </summary>
	public void UpdateComboMastery(Action<UpdateComboMasteryResponse> callback)
	{
		int TaskIndex = -1;
		foreach(ServiceUserTaskData task in Managers.Player.taskData)
		{
			if(task.Type == ServiceUserTaskData.TYPE_MASTERY)
			{
				TaskIndex = task.Index;
				break;
			}
		}
		
		if(TaskIndex != -1)
		{
			StartCoroutine(Service.UpdateComboMastery(callback));
		}
	}

	/// <summary>
	/// Like UpdateComboMastery, this only checks that a mastery task exists before sending; without
	/// one the callback is never called.
	/// </summary>
	public void SpeedUpComboMastery(Action<SpeedUpComboMasteryResponse> callback)
	{
		int TaskIndex = -1;
		foreach(ServiceUserTaskData task in Managers.Player.taskData)
		{
			if(task.Type == ServiceUserTaskData.TYPE_MASTERY)
			{
				TaskIndex = task.Index;
				break;
			}
		}
		
		if(TaskIndex != -1)
		{
			StartCoroutine(Service.SpeedUpComboMastery(callback));
		}
	}

	/// <summary>
	/// Works from the level-1 stats of both ingredients. The result's rarity is their mean rounded
	/// up, and the 1f factor makes the division floating point, so rarities 2 and 3 give 3.
	/// </summary>
	public Card CalculatePreviewComboStats(Combo recipe)
	{
		Card card1 = Managers.Card.GetCardByID(recipe.comboCard1ID);
		CardLevelStats card1Stats = card1.getLevel(1);
		Card card2 = Managers.Card.GetCardByID(recipe.comboCard2ID);
		CardLevelStats card2Stats = card2.getLevel(1);
		float baseMultiplier = Managers.Player.ConfigData.ComboBaseMultiplier;

		Card resultCard = Managers.Card.GetCardByID(recipe.resultCardID);
		resultCard.Rarity = Mathf.CeilToInt((1f * card1.Rarity + card2.Rarity) / 2f);

		// The scaled sum is never allowed below the stronger ingredient. For example, attacks 10
		// and 6 with multipliers 0.8 and 1.0 give ceil(12.8) = 13, and max(13, 10) keeps 13. If
		// the product were 8 it would be raised to 10.
		int attack = Mathf.CeilToInt((card1Stats.Attack + card2Stats.Attack) * baseMultiplier * resultCard.ComboAttackMultiplier);
		attack = Math.Max(attack, Math.Max(card1Stats.Attack, card2Stats.Attack));

		int health = Mathf.CeilToInt((card1Stats.Health + card2Stats.Health) * baseMultiplier * resultCard.ComboHealthMultiplier);
		health = Math.Max(health, Math.Max(card1Stats.Health, card2Stats.Health));

		int comboValue = CalculateCardValueForCombo(card1Stats) + CalculateCardValueForCombo(card2Stats);

		List<ServiceSkillData> skills = resultCard.getLevel(1).Skills;
		foreach(ServiceSkillData skill in skills)
		{
			// Each result skill's X is recomputed from the combined ingredient value through that
			// skill's V and P fields, then rounded down.
			skill.X = Mathf.FloorToInt(1 + (skill.V - 1) * ((comboValue - skill.P) / (100 - skill.P)));
		}

		// Replaces the card's upgrade list with a single entry holding the preview health, attack
		// and skills.
		resultCard.Upgrades = new List<CardUpgrade>{ new CardUpgrade(health, attack, skills) };
		return resultCard;
	}

	/// <summary>
	/// Attack counts triple, then health and each skill's power times its X are added. For example,
	/// attack 10 and health 20 give 50, and one skill with power 4 and X 2 brings it to 58.
	/// </summary>
	private int CalculateCardValueForCombo(CardLevelStats cardStats)
	{
		int value = cardStats.Attack * 3 + cardStats.Health;
		foreach(ServiceSkillData skill in cardStats.Skills)
		{
			value += Managers.Card.getSkillPower(skill.SkillID) * skill.X;
		}
		return value;
	}
	
	#endregion Handling Data

	#region Helpers

	/// <summary>
	/// Order-independent key for a card pair: the constructor stores the smaller ID in Card1.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 1)]
	private struct ComboRecipe : System.IEquatable<ComboRecipe>
	{
		public ComboRecipe(int card1, int card2)
		{
			if (card1 < card2)
			{
				Card1 = card1;
				Card2 = card2;
			}
			else
			{
				Card1 = card2;
				Card2 = card1;
			}
		}

		public int Card1 { get; private set; }
		public int Card2 { get; private set; }

		public override bool Equals(object other)
		{
			return other is ComboRecipe && Equals((ComboRecipe)other);
		}

		public bool Equals(ComboRecipe other)
		{
			return (Card1 == other.Card1 && Card2 == other.Card2);
		}

		/// <summary>
		/// Addition binds tighter than XOR, so this is (Card1 * 33) ^ Card2. For example, (3, 5)
		/// gives 99 ^ 5 = 102.
		/// </summary>
		public override int GetHashCode(){
			return ((Card1 << 5) + Card1 ^ Card2);
		}
	}

	#endregion Helpers

	/// <summary>
	/// Maps rarity to research seconds; it stays null until a response carries research_times, and
	/// GetResearchTime handles that null.
	/// </summary>
	private Dictionary<int, int> ResearchTimes;
}
