/*
 * Represents a player's card: its unit ID, index, level, mastery and optional stats. It can be
 * built from JSON or from other card types. BaseCard and Stats are cached lookups keyed on CardID,
 * and the derived flags are computed from the ID or from the base card's set.
 */
using DorvaDex.Data;

using LanviMex.Data;

public class ServiceCardData : ServiceData
{
	private LanviMex.Data.Card _BaseCard;

	private ServiceCardStatsData _Stats;

	public ServiceCardData() : base()
	{
	}

	public ServiceCardData(ServiceCardData data) : base()
	{
		CopyData(data);
	}

	public ServiceCardData(int CardID, int Level) : base()
	{
		this.CardID = CardID;
		this.Level = Level;
	}

	public ServiceCardData(LanviMex.Data.Card card, int level)
	{
		CardID = card.ID;
		Level = level;
	}

	public ServiceCardData(CardId card)
	{
		CardID = card.UnitId;
		Level = card.Level;
	}

	public ServiceCardData(InventoryCard card)
	{
		CardID = card.UnitId;
		UnitIndex = card.UnitIndex;
		Level = card.Level;
	}

	public ServiceCardData(JSONObject json)
	{
		Map(json);
	}

	public ServiceCardData(int cardID, JSONObject json)
	{
		// With no JSON there is no unit index (raw -1) and the level is 1.
		if (json == null) {
			UnitIndex = global::UnitIndex.FromRaw(-1);
			Level = 1;
		} else {
			Map(json);
		}
		// This is assigned after Map, so the cardID argument overrides any "unit_id" in the JSON.
		CardID = cardID;
	}

	public int CardID
	{
		get;
		set;
	}

	public int CardUID 
	{
		get;
		set;
	}

	public UnitIndex UnitIndex { get; set; }

	public int Level
	{
		get;
		set;
	}

	public int MasteryLevel
	{
		get;
		set;
	}

	public int MaxLevel
	{
		get
		{
			return BaseCard.MaxLevel;
		}
	}

	public bool IsUncrafted
	{
		get;
		set;
	}

	public int Fragments
	{
		get;
		set;
	}

	public bool IsReadyToUpgrade
	{
		get;
		set;
	}

	public int ComboMasteryTokens
	{
		get;
		set;
	}

	public bool ComboMasteryReady
	{
		get;
		set;
	}

	public System.Collections.Generic.List<ServiceCallToActionData> WhereToFind
	{
		get;
		set;
	}

	public LanviMex.Data.Card BaseCard
	{
		get
		{
			// The cached card is fetched again whenever CardID has changed since the last lookup,
			// so changing the ID cannot leave a stale base card.
			if (_BaseCard == null || _BaseCard.ID != CardID)
			{
				_BaseCard = Managers.Card.GetCardByID(CardID);
			}
			return _BaseCard;
		}
	}

	public ServiceCardStatsData Stats
	{
		get
		{
			// On first read the stats are built from the card tables for the current CardID and
			// Level. They are kept until the setter or Map replaces them.
			if (_Stats == null)
			{
				_Stats = new ServiceCardStatsData(CardID, Level);
			}
			return _Stats;
		}
		set
		{
			_Stats = value;
		}
	}

	public bool IsCommander
	{
		get
		{
			// True for IDs from 1000 through 9999.
			return (CardID >= 1000) && (CardID < 10000);
		}
	}

	public bool IsUpgradeBoost
	{
		get
		{
			return this.BaseCard.CardSet == 9000;
		}
	}

	public bool IsDefenseCard
	{
		get
		{
			// This takes the thousands digit of the last four digits, e.g. 14321 → 4321 → 4, so
			// that card counts as a defense card.
			int cardType = CardID % 10000 / 1000;
			return cardType == 4;
		}
	}

	protected void CopyData(ServiceCardData data)
	{
		CardID = data.CardID;
		CardUID = data.CardUID;
		UnitIndex = data.UnitIndex;
		Level = data.Level;
		MasteryLevel = data.MasteryLevel;
		
		// The stats object is copied, not shared, so later edits to one card's stats do not affect
		// the other.
		if (data._Stats != null)
		{
			_Stats = new ServiceCardStatsData(data._Stats);
		}
		
		// The crafting, fragment and token counters start at zero on the copy and are not taken
		// from the source.
		IsUncrafted = false;
		Fragments = 0;
		ComboMasteryTokens = 0;
	}

	public override void Map(JSONObject json)
	{
		base.Map(json);
		CardID = json.ToJSONInt("unit_id", 0);
		UnitIndex = global::UnitIndex.FromRaw(json.ToJSONInt("unit_index", -1));
		Level = json.ToJSONInt("level", 1);
		
		MasteryLevel = json.ToJSONInt("mastery_level", 0);

		if (json.HasField("stats"))
		{
			_Stats = new ServiceCardStatsData(json.GetField("stats"));
			_Stats.CardID = CardID;
			// A top-level mastery level takes priority; the value from the stats is used only when
			// the top-level value is 0 or absent.
			if (MasteryLevel == 0)
			{
				MasteryLevel = _Stats.MasteryLevel;
			}
		}
		else
		{
			// Clearing the stats here makes the Stats getter rebuild them from the tables for the
			// newly mapped ID and level.
			_Stats = null;
		}
	}
			
}
