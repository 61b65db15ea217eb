/*
 * Holds a card's combat stats and skills. They come from JSON, from the card tables for an ID and
 * level, or from a copy. Rarity and max level are cached, and 0 means not yet known, which
 * triggers a table lookup. The display and fusion levels are derived from these values through the
 * card manager on each read.
 */
using System.Collections.Generic;
using DorvaDex.Data;
using LanviMex.Data;

public class ServiceCardStatsData : ServiceData
{
	private int _rarity;
	private int _maxLevel;

    public List<ServiceSkillData> Skills;

	public ServiceCardStatsData() : base()
	{
        Skills = new List<ServiceSkillData>();		
	}

	public ServiceCardStatsData(ServiceCardStatsData data) : base()
	{
		CardID = data.CardID;
		Health = data.Health;
		Attack = data.Attack;
		Level = data.Level;
		Power = data.Power;
		MasteryLevel = data.MasteryLevel;
		_rarity = data._rarity;
		_maxLevel = data._maxLevel;

		// A new list holds the same skill entries, so adding or removing skills on the copy leaves
		// the source list unchanged.
		Skills = new List<ServiceSkillData>(data.Skills);
	}

	public ServiceCardStatsData(CardId cardId) : this(cardId.UnitId, cardId.Level)
	{
    }

	public ServiceCardStatsData(int CardID, int Level) : base()
	{
		this.CardID = CardID;
		// Health, attack and skills come from the card table's entry for this level. Power and
		// mastery level stay at 0.
		CardLevelStats levelStats = Managers.Card.GetCardByID(CardID).getLevel(Level);

		Skills = new List<ServiceSkillData>();
		
		Health = levelStats.Health;
		Attack = levelStats.Attack;
		this.Level = Level; 

		Skills = levelStats.Skills;

	}

	public ServiceCardStatsData(JSONObject json)
	{
		Map(json);
	}

	public int CardID
	{
		get;
		set;
	}

	public int Health
	{
		get;
		set;
	}

	public int Attack
	{
		get;
		set;
	}

	public int Level
	{
		get;
		set;
	}

	public int Power
	{
		get;
		set;
	}

	public int MasteryLevel
	{
		get;
		set;
	}

	public int Rarity
	{
		get
		{
			// A 0 here comes from an unset value or a JSON value of 0. Either way the rarity is
			// fetched from the card table once and cached.
			if (_rarity == 0)
			{
				_rarity = Managers.Card.GetCardByID(CardID).Rarity;
			}
			return _rarity;
		}
		set
		{
			_rarity = value;
		}
	}

	public int MaxLevel
	{
		get
		{
			if (_maxLevel == 0)
			{
				// This is cached the same way as Rarity, but there is no setter, so only Map or a
				// copy can preset it.
				_maxLevel = Managers.Card.GetCardByID(CardID).MaxLevel;
			}
			return _maxLevel;
		}
	}

	public int DisplayLevel
	{
		get 
		{
			return Managers.Card.GetDisplayLevel(Rarity, Level);
		}
	}
	
	public int DisplayMaxLevel
	{
		get
		{
			return Managers.Card.GetDisplayMaxLevel(Rarity, Level, MaxLevel);
		}
	}
	
	public int FusionLevel
	{
		get
		{
			return Managers.Card.GetFusionLevel(Rarity, Level);
		}
	}
	
	public int MaxFusionLevel
	{
		get
		{
			return Managers.Card.GetMaxFusionLevel(Rarity, MaxLevel);
		}
	}

	public override void Map(JSONObject json)
	{
		base.Map(json);

		CardID = json.ToJSONInt("unit_id", 0);
		Health = json.ToJSONInt("health", 0);
		Attack = json.ToJSONInt("attack", 0);
		Level = json.ToJSONInt("level", 1);
		Power = json.ToJSONInt("power", 0);
		MasteryLevel = json.ToJSONInt("mastery_level", 0);
		// These go straight to the backing fields; absent values stay 0, so the getters later fall
		// back to the card table.
		_rarity = json.ToJSONInt("rarity", 0);
		_maxLevel = json.ToJSONInt("max_level", 0);

		Skills = json.DeserializeList<ServiceSkillData>("skills");
	}

    public void UpdateOnBattleResume(int baseAttack, int baseHealth, int baseRarity, List<ServiceSkillData> newSkills)
    {
        Skills = newSkills;
        Attack = baseAttack;
        Health = baseHealth;
        // A rarity of 0 or less keeps the existing value instead of clearing it.
        if(baseRarity > 0)
        {
            _rarity = baseRarity;
        }
    }
}
