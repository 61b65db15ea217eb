/*
 * Holds the card game's static data tables, which OnAPIResponse fills from server JSON, and
 * answers lookups against them. Each JSON field is optional, and a table is replaced only when its
 * field is present. The manager reports Started once card_level_data arrives. That per-rarity
 * level table is reduced to fusion thresholds, the first level of each fusion tier, and the fusion
 * and display-level helpers measure a card's level against them. Skill text is built by filling
 * {x}, {y} and {s} placeholders in skill descriptions. Upgrade costs and recycle values are
 * per-rarity arrays indexed by level.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DorvaDex;
using DorvaDex.Data;
using System;
using System.Linq;
using LanviMex.Data;

[AddComponentMenu("Tyrant/Managers/Card Manager")]
public class CardManager : GameManager
{
	// cards stats
	private Dictionary<int, Card> _CardsDict = new Dictionary<int, Card>();
	private Dictionary<int, CardSet> _CardSets = new Dictionary<int, CardSet>();
	private Dictionary<string, SkillType> _SkillTypes = new Dictionary<string, SkillType>();
	private Dictionary<int, UnitType> _UnitTypes = new Dictionary<int, UnitType>();
	private Dictionary<string, UnitTrait> _UnitTraits = new Dictionary<string, UnitTrait>();

	/// <summary>
	/// Outer key is rarity and inner key is level; the fusion helpers index this directly and throw
	/// on unknown pairs.
	/// </summary>
	private Dictionary<int, Dictionary<int, CardLevel>> _CardLevels;
	/// <summary>
	/// Rarity, then fusion tier, then the lowest level that has that tier; derived from _CardLevels
	/// in OnAPIResponse.
	/// </summary>
	private Dictionary<int, Dictionary<int, int>> _FusionLevels;

	private Dictionary<int, ServiceCommanderUnlockData> _CommanderUnlocks;
	/// <summary>
	/// Keyed by rarity; each entry's Costs array is indexed by level.
	/// </summary>
	private Dictionary<int, ServiceCardUpgradeCostData> _CardUpgradeCosts;
	private Dictionary<int, ServiceCardUpgradeCostData> _CardUpgradeSoftCurrencyCosts;
	private Dictionary<int, ServiceCardUpgradeCostData> _CardRecycleValues;
	/// <summary>
	/// Maps a commander level, parsed from the JSON key, to its token requirement.
	/// </summary>
	private Dictionary<int, int> _CommanderXPLevels;


	/// <summary>
	/// Recounted whenever card_data arrives; commanders and hidden cards are excluded from both
	/// counts.
	/// </summary>
	public int ComboCardCount { get; private set; }
	public int RegularCardCount { get; private set; }


	// card rarity colors
	private Color COLOR_T1 = new Color(0.62f, 0.62f, 0.62f);
	private Color COLOR_T2 = new Color(0.14f, 0.81f, 0.37f);
	private Color COLOR_T3 = new Color(0.21f, 0.6f, 0.86f);
	private Color COLOR_T4 = new Color(0.8f, 0.22f, 0.9f);
	private Color COLOR_T5 = new Color(1, 0.87f, 0.22f);
	private Color COLOR_T6 = new Color(1, 0.8f, 0);
	private Color COLOR_T7 = new Color(1, 1, 0);

	public override void Startup()
	{
		Messenger<string>.Broadcast("LOADING_EVENT", "Loading cards...");
	}

	public override void Shutdown()
	{
		_status = TManagerStatus.Shutdown;
	}

	public override void OnAPIResponse(JSONObject json)
	{
		// The counts are rebuilt only when DeserializeField reports that card_data was read.
		if (json.DeserializeField<Dictionary<int, Card>>("card_data", ref _CardsDict))
		{
			ComboCardCount = 0;
			RegularCardCount = 0;
			foreach (var card in _CardsDict.Values)
			{
				if (card.IsCombo && !card.IsCommander && !card.IsHidden)
				{
					ComboCardCount++;
				}
				else if (!card.IsCommander && !card.IsHidden)
				{
					RegularCardCount++;
				}
			}
		}
		
		if (json.DeserializeField<Dictionary<int, Dictionary<int, CardLevel>>>("card_level_data", ref _CardLevels))
		{
			_FusionLevels = new Dictionary<int, Dictionary<int, int>>();
			foreach(var entry in _CardLevels)
			{
				var fusionsByRarity = new Dictionary<int, int>();
				foreach (var level in entry.Value.Values)
				{
					// Min against an int.MaxValue default lets the first level seen set the tier's
					// start, so iteration order does not matter. For example, levels 1–3 at tier 0
					// and 4–6 at tier 1 give {0:1, 1:4}.
					var fuseLevel = Mathf.Min(level.Level, fusionsByRarity.GetOrDefault(level.FusionLevel, int.MaxValue));
					fusionsByRarity[level.FusionLevel] = fuseLevel;
				}
				_FusionLevels[entry.Key] = fusionsByRarity;
			}
			
			// Started waits for level data because the fusion helpers index _CardLevels and
			// _FusionLevels without checks.
			_status = TManagerStatus.Started;
		}

		json.DeserializeField<Dictionary<string, SkillType>>("skill_data", ref _SkillTypes);
		json.DeserializeField<Dictionary<int, CardSet>>("card_set_data", ref _CardSets);
		json.DeserializeField<Dictionary<int, UnitType>>("card_type_data", ref _UnitTypes);
		json.DeserializeField<Dictionary<string, UnitTrait>>("card_trait_data", ref _UnitTraits);

		if (json.HasField("hero_store"))
		{
			// LINQ ToDictionary throws if two entries share an ID.
			_CommanderUnlocks = json.ToJSONList<ServiceCommanderUnlockData>("hero_store").ToDictionary(x => x.ID);
		}
		
		if (json.HasField("card_upgrade_costs"))
		{
			_CardUpgradeCosts = json.ToJSONList<ServiceCardUpgradeCostData>("card_upgrade_costs").ToDictionary(x => x.Rarity);
		}
		
		if (json.HasField("card_upgrade_sc_costs"))
		{
			_CardUpgradeSoftCurrencyCosts = json.ToJSONList<ServiceCardUpgradeCostData>("card_upgrade_sc_costs").ToDictionary(x => x.Rarity);
		}
		
		if (json.HasField("card_recycle_values"))
		{
			_CardRecycleValues = json.ToJSONList<ServiceCardUpgradeCostData>("card_recycle_values").ToDictionary(x => x.Rarity);
		}
		
		if (json.HasField("hero_token_requirements"))
		{
			_CommanderXPLevels = new Dictionary<int, int>();
			foreach(var entry in json.GetField("hero_token_requirements").list)
			{
				// int.Parse throws if a key is not numeric.
				_CommanderXPLevels.Add(int.Parse(entry.Key), entry.OwnToJSONInt());
			}
		}
	}

	public IEnumerable<Card> GetAllCards()
	{
		return _CardsDict.Values;
	}

	public List<Card> GetAttainableCards()
	{
		List<Card> cardsList = new List<Card>(_CardsDict.Values.Where(card => !card.IsCommander && !card.IsCombo && !card.IsHidden));
		return cardsList;
	}
	public List<Card> GetComboCards()
	{
		List<Card> cardsList = new List<Card>(_CardsDict.Values.Where(card => !card.IsCommander && card.IsCombo && !card.IsHidden));
		return cardsList;
	}
	public List<Card> GetAttainableCommanderCards()
	{
		// Needs hero_store to have arrived, since _CommanderUnlocks stays null until then; only
		// commanders listed in it are returned.
		List<Card> cardsList = new List<Card>(_CardsDict.Values.Where(card => card.IsCommander && _CommanderUnlocks.ContainsKey(card.ID)));
		return cardsList;
	}

	public List<string> getAllSkillIDs(bool includeHidden = false)
	{
		List<string> skillIDs = new List<string>();

		foreach (var skillID in _SkillTypes)
		{
			if (!includeHidden && skillID.Value.Hidden)
			{
				continue;
			}

			skillIDs.Add(skillID.Key);
		}
		
		return skillIDs;
	}
	
	public List<string> getAllTraitIDs()
	{
		List<string> traitIDs = new List<string>();
		
		foreach (var key in _UnitTraits.Keys)
		{
			traitIDs.Add(key);
		}
		
		return traitIDs;
	}

	public Card GetCardByID(int cardID) {
		if (_CardsDict == null) {
			return null;
		}

		try {
			// An unknown ID becomes null instead of an exception.
			return _CardsDict[cardID];
		} catch (KeyNotFoundException) {
			return null;
		}
	}

	public CardLevelStats GetCardStats(int cardID, int level) {
		var card = GetCardByID(cardID);
		if (card == null) {
			return null;
		}

		return card.getLevel(level);
	}

	public int getSkillOrder(string skillTypeID)
	{
		var skillType = GetSkillTypeByID(skillTypeID);
		if (skillType == null) {
			return -1;
		}
		
		return skillType.Order;
	}

	public int getSkillPower(string skillTypeID)
	{
		var skillType = GetSkillTypeByID(skillTypeID);
		return skillType == null ? 0 : skillType.Power;
	}

	public SkillType GetSkillTypeByID(string skillTypeID) {
		// A null key would make TryGetValue throw, so it is caught first.
		if (skillTypeID == null) {
			return null;
		}

		SkillType skillType;
		if (!_SkillTypes.TryGetValue(skillTypeID, out skillType)) {
			return null;
		}

		return skillType;
	}

	public UnitTrait GetTraitByID(string traitID)
	{
		UnitTrait traitType;
		// Has no null guard, so a null traitID throws.
		if (!_UnitTraits.TryGetValue(traitID, out traitType))
		{
			return null;
		}
		
		return traitType;
	}
	
	public UnitType GetUnitTypeByID(int unitTypeID)
	{
		UnitType type;
		if (!_UnitTypes.TryGetValue(unitTypeID, out type))
		{
			return null;
		}
		
		return type;
	}

	public List<Card> BuildFromCardData(List<ServiceCardData> cardDataList, bool ignoreInventory)
	{
		var cards = new List<Card>();
		// Unknown card IDs are skipped, so the result can be shorter than the input.
		foreach (var cardData in cardDataList)
		{
			var card = GetCardByID(cardData.CardID);
			if (card != null) {
				cards.Add(card);
			}
		}

		return cards;
	}

	public ServiceSkillData getCardSkill(int cardID, string skillID, int level) {
		var card = GetCardByID(cardID);
		if (card == null) {
			return null;
		}

		var cardStats = card.getLevel(level);
		if (cardStats == null) {
			return null;
		}

		return cardStats.Skills.FirstOrDefault(cs => cs.SkillID == skillID);
	}

	/// <summary>
	/// Uses the skill's X without any imbued value and leaves {s} unreplaced; returns empty when
	/// the card, level or skill is unknown.
	/// </summary>
	public string getSkillDisplay(int cardID, string skillID, int level, bool shortDesc = false) {
		var card = GetCardByID(cardID);
		var skillType = GetSkillTypeByID(skillID);
		if (card == null || skillType == null) {
			Debug.LogError("unknown card and skill display. card id: " + cardID + ", skill id: " + skillID);
			return string.Empty;
		}

		var cardStats = card.getLevel(level);
		if (cardStats == null) {
			return string.Empty;
		}

		var skillData = cardStats.Skills.FirstOrDefault(cs => cs.SkillID == skillID);
		if (skillData == null) {
			return string.Empty;
		}

		int x = skillData.X;

		String skillDescRaw = shortDesc ? skillType.ShortDesc : skillType.Desc;
		String skillStr = skillDescRaw.Replace("{x}", x.ToString());

		String retStr = skillData.Y;
		int unitTypeID = 0;
		// A numeric Y names a unit type and becomes its name; any other Y is inserted as text. For
		// example, "Deal {x} damage to {y}" with X=3 and Y naming a known unit type gives "Deal 3
		// damage to" followed by that type's name.
		if (int.TryParse(retStr, out unitTypeID))
		{
			UnitType unitType = GetUnitTypeByID(unitTypeID);
			retStr = unitType != null ? unitType.Name : string.Empty;
		}

		if (retStr != string.Empty)
		{
			skillStr = skillStr.Replace("{y}", retStr);
		}
		else
		{
			skillStr = skillStr.Replace("{y}", string.Empty);
		}

		// Removing an empty {y} leaves a double space, and this collapses it. If the trimmed text
		// were empty, Substring would throw.
		skillStr = skillStr.Replace("  ", " ").Trim();
		skillStr = skillStr.Substring(0, 1).ToUpper() + skillStr.Substring(1);       // Make sure the 1st character is uppercase
		
		return skillStr;
	}

	/// <summary>
	/// The skill ID must be known, because skillType is used without a null check. X is shown with
	/// the imbued value added, so X=3 and ImbuedValue=2 display as 5.
	/// </summary>
	public string getSkillDisplay(ServiceSkillData skill, bool shortDesc = false) {

		SkillType skillType = GetSkillTypeByID(skill.SkillID);
		
		String skillDescRaw = shortDesc ? skillType.ShortDesc : skillType.Desc;
			
		int baseX = skill.X;
		int imbuedValue = skill.ImbuedValue;

		int x = baseX + imbuedValue;
		
		String skillStr = skillDescRaw.Replace("{x}", x.ToString());

		String retStr = skill.Y;
		int unitTypeID = 0;
		if (int.TryParse(retStr, out unitTypeID))
		{
			UnitType unitType = GetUnitTypeByID(unitTypeID);
			retStr = unitType != null ? unitType.Name : string.Empty;
		}
		
		if (retStr != string.Empty)
		{
			skillStr = skillStr.Replace("{y}", retStr);
		}
		else
		{
			skillStr = skillStr.Replace("{y}", string.Empty);
		}
		
		string s = skill.S;
		if (s != null && s != string.Empty) 
		{
			// {s} is replaced by another skill's name, or by "???" if that skill is unknown.
			skillStr = skillStr.Replace("{s}", getSkillName(s));
		} 
		else 
		{
			skillStr = skillStr.Replace("{s}", string.Empty);
		}

		skillStr = skillStr.Replace("  ", " ").Trim ();
		skillStr = skillStr.Substring(0, 1).ToUpper() + skillStr.Substring(1);		// Make sure the 1st character is uppercase

		return skillStr;
	}

	public String getSkillName(String skillID) 
	{
		string name = "???";

		SkillType skillType = GetSkillTypeByID(skillID);
		if (skillType == null)
		{
			return name;
		}

		return skillType.Name;
	}

	public String getCardSkillName(ServiceSkillData cardSkill) {
		return getSkillName(cardSkill.SkillID);
	}

	public string getSkillIcon(string skillID) {
		var skillType = GetSkillTypeByID(skillID);
		if (skillType == null) {
			return string.Empty;
		}

		return skillType.Icon;
	}

	public int GetSkillAssetBundleID(string skillID) {
		var skillType = GetSkillTypeByID(skillID);
		if (skillType == null) {
			// Unknown skills fall back to asset bundle 1.
			return 1;
		}
		return skillType.Asset.assetBundleID;
	}

	public bool IsVisibleSet(int setID)
	{
		// Set IDs of 0 or below count as hidden; an unknown positive ID throws.
		return (setID <= 0) ? false : _CardSets[setID].Visible;
	}

	public ServiceSkillData getCardSkill(ServiceCardData card, string SkillID)
	{
		// List.Find yields null when no skill matches, which getCardSkillValue turns into 0.
		return card.Stats.Skills.Find(x => x.SkillID == SkillID);
	}

	public int getCardSkillValue(ServiceCardData card, string SkillID)
	{
		ServiceSkillData skill = getCardSkill(card, SkillID);

		return (skill == null) ? 0 : skill.X;
	}

	public int getCardSkillValue(int card_id, int level, string skill_id)
	{
		var card = GetCardByID(card_id);
		if (card == null) {
			return 0;
		}

		var cardStats = card.getLevel(level);
		if (cardStats == null) {
			return 0;
		}

		var skillData = cardStats.Skills.FirstOrDefault(cs => cs.SkillID == skill_id);
		if (skillData == null) {
			return 0;
		}

		return skillData.X;
	}
	
	public int getCardAttack(int card_id, int level)
	{
		var cardStats = GetCardStats(card_id, level);
		
		if (cardStats != null)
		{
			// The cast truncates any fractional stat.
			return (int)cardStats.Attack;
		}
		return 0;
	}

	public int getCardRarity(int card_id)
	{
		var card = GetCardByID(card_id);
		
		if (card != null) {
			return card.Rarity;
		}
		// An unknown card reports rarity 1.
		return 1;
	}

	public int getCardHealth(int card_id, int level)
	{
		var cardStats = GetCardStats(card_id, level);
		
		if (cardStats != null)
		{
			return (int)cardStats.Health;
		}
		return 0;
	}

	public string getCardName(int card_id) 
	{
		var card = GetCardByID(card_id);
		
		if (card != null)
		{
			return card.Name;
		}
		return string.Empty;
	}

	public int GetMaxLevel(int CardID)
	{
		// Unlike GetCardByID, this throws for an unknown card.
		return _CardsDict[CardID].MaxLevel;
	}
	
	/// <summary>
	/// Returns the first level of the next fusion tier, or 0 at max level or when no higher tier
	/// exists. With thresholds {0:1, 1:4, 2:7}, level 5 at tier 1 gives 7.
	/// </summary>
	public int GetNextFusionLevel(int Rarity, int Level, int MaxLevel) {
		if (Level >= MaxLevel) return 0;
		var CurrentLevel = _CardLevels[Rarity][Level];
		var NextFusionLevel = 0;
		if (_FusionLevels[Rarity].TryGetValue(CurrentLevel.FusionLevel + 1, out NextFusionLevel)) {
			return NextFusionLevel;
		}
		return 0;
	}

	/// <summary>
	/// Returns the first level of the current tier, with 1 for level 1 or tier 0. With the same
	/// thresholds, level 5 gives 4.
	/// </summary>
	public int GetPrevFusionLevel(int Rarity, int Level)
	{
		if (Level <= 1) return 1;
		var CurrentLevel = _CardLevels[Rarity][Level];
		if (CurrentLevel.FusionLevel < 1) return 1;
		var NextFusionLevel = 0;
		if (_FusionLevels[Rarity].TryGetValue(CurrentLevel.FusionLevel, out NextFusionLevel)) {
			return NextFusionLevel;
		}
		return 1;
	}

	public int GetFusionLevel(int Rarity, int Level)
	{
		return _CardLevels[Rarity][Level].FusionLevel;
	}
	
	public int GetMaxFusionLevel(int Rarity, int MaxLevel)
	{
		return _CardLevels[Rarity][MaxLevel].FusionLevel;
	}
	
	// Cards are capable of fusion if service returns an actual next fusion level that is 1 above their current
	// 5* cards are not able to fuse
	public bool IsFusionReady(ServiceCardData card)
	{
		if (card.Stats.Rarity == 5) return false;
		// True when the next tier starts one level up: level 6 with next threshold 7 is ready.
		return GetNextFusionLevel(card.Stats.Rarity, card.Stats.Level, card.Stats.MaxLevel) == card.Stats.Level + 1;
	}

	public bool IsFusionReady(InventoryCard card)
	{
		// Rebuilds stats from unit ID and level so inventory cards use the same test.
		var CardStats = new ServiceCardStatsData(card.UnitId, card.Level);
		if (CardStats.Rarity == 5) return false;
		return GetNextFusionLevel(CardStats.Rarity, CardStats.Level, CardStats.MaxLevel) == CardStats.Level + 1;
	}
	
	// Level is actually displayed as total levels between fusions, not as cumulative across everything
	public int GetDisplayLevel(int Rarity, int Level)
	{
		// Level 5 with its tier starting at 4 displays as 5 − 4 + 1 = 2.
		return Level - GetPrevFusionLevel(Rarity, Level) + 1;
	}

	public int GetDisplayMaxLevel(int Rarity, int Level, int MaxLevel)
	{
		var NextFusionLevel = GetNextFusionLevel(Rarity, Level, MaxLevel);
		// In the last tier there is no next threshold, so MaxLevel+1 stands in. With MaxLevel 9
		// and the tier starting at 7, the result is 10 − 7 = 3; in a middle tier starting at 4
		// with the next at 7, it is also 3.
		if (NextFusionLevel == 0) NextFusionLevel = MaxLevel + 1;
		return NextFusionLevel - GetPrevFusionLevel(Rarity, Level);
	}

	public Color getRarityColor(int rarity)
	{
		switch(rarity)
		{
			case 1:
				return COLOR_T1;
			case 2:
				return COLOR_T2;
			case 3:
				return COLOR_T3;
			case 4:
				return COLOR_T4;
			case 5:
				return COLOR_T5;
			case 6:
				return COLOR_T6;
			case 7:
				return COLOR_T7;
			default:
				// Unknown rarities use the rarity 1 color.
				return COLOR_T1;
		}
	}
	
	public string getRarityString(int rarity)
	{
		switch(rarity) {
		case 1:
			return "Common";
		case 2:
			return "Rare";
		case 3:
			return "Epic";
		case 4:
			return "Legendary";
		case 5:
			return "Mythic";
		case 6:
			return "???";
		default:
			return "???";
		}
	}

	public bool IsCommanderUnlocked(int CardID)
	{
		var cmdData = GetCommanderUnlockData(CardID);
		if(cmdData == null)
		{
			return false;
		}
		// True once the player's PvP level meets the requirement; a commander with no unlock entry
		// is never unlocked.
		return Managers.Arena.PlayerPvPData.Level >= cmdData.PVPLevelReq;
	}

	public ServiceCommanderUnlockData GetCommanderUnlockData(int CardID)
	{
		if (_CommanderUnlocks.ContainsKey (CardID))
		{
			return _CommanderUnlocks[CardID];
		}
		return null;
	}

	public int GetCardUpgradeCost(int rarity, int currentLevel, int targetLevel = 0)
	{
		if (!_CardUpgradeCosts.ContainsKey(rarity))
		{
			return 0;
		}

		int cost = 0;
		// A targetLevel of 0 means one level up. Costs[i] is summed for current ≤ i < target, and
		// indexes past the array add nothing. With Costs [10,20,30], level 1 to 3 costs 20+30 =
		// 50.
		if (targetLevel == 0) targetLevel = currentLevel + 1;
		for (int i = currentLevel; i < targetLevel; ++i)
		{
			if (i < _CardUpgradeCosts[rarity].Costs.Length)
			{
				cost += _CardUpgradeCosts[rarity].Costs[i];
			}
		}

		return cost;
	}

	public int GetInstantCardUpgradeCost(int rarity, int currentLevel, int targetLevel = 0)
	{
		var wattsNeeded = GetCardUpgradeCost(rarity, currentLevel, targetLevel);
		// Rounds up: 50 watts at 0.25 per watt gives 12.5, which becomes 13.
		return Mathf.CeilToInt(wattsNeeded * Managers.Player.ConfigData.InstantUpgradeSCPerWatt);
	}

	public int GetCardUpgradeSoftCurrencyCost(int rarity, int currentLevel, int targetLevel = 0)
	{
		if (!_CardUpgradeSoftCurrencyCosts.ContainsKey(rarity))
		{
			return 0;
		}
		
		int cost = 0;
		if (targetLevel == 0) targetLevel = currentLevel + 1;
		for (int i = currentLevel; i < targetLevel; ++i)
		{
			if (i < _CardUpgradeSoftCurrencyCosts[rarity].Costs.Length)
			{
				cost += _CardUpgradeSoftCurrencyCosts[rarity].Costs[i];
			}
		}
		
		return cost;
	}

	public int GetCardRecycleValue(int rarity, int level)
	{
		// Unknown rarity or a level past the array yields 0.
		if (!_CardRecycleValues.ContainsKey(rarity) || level >= _CardRecycleValues[rarity].Costs.Length)
		{
			return 0;
		}
		
		return _CardRecycleValues[rarity].Costs[level];
	}

	public int GetCardRecycleValue(ServiceCardData card)
	{
		var cardData = Managers.Card.GetCardByID(card.CardID);
		// The card must exist, because cardData.Rarity is read without a null check.
		return Managers.Card.GetCardRecycleValue(cardData.Rarity, card.Level);
	}

	public int GetCardRecycleValue(InventoryCard card)
	{
		var cardData = Managers.Card.GetCardByID(card.UnitId);
		return Managers.Card.GetCardRecycleValue(cardData.Rarity, card.Level);
	}

	public int CommanderLevelBaseXP(int Level)
	{
		// Always 0.
		return 0;
	}

	public int CommanderLevelMaxXP(int Level)
	{
		// Looks up the requirement for the next level, so Level 3 reads entry 4; a missing entry
		// falls back to CommanderLevelBaseXP.
		if (!_CommanderXPLevels.ContainsKey(Level + 1))
		{
			return CommanderLevelBaseXP(Level);
		}
		return _CommanderXPLevels[Level + 1];
	}

	public bool IsUpgradeBoost(int unitId)
	{
		// An unknown unitId throws, because GetCardByID returns null.
		return GetCardByID(unitId).IsUpgradeBoost;
	}
}
