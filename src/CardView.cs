/*
 * Abstract Unity component that shows one card and keeps its visuals in step with its data. Most
 * public properties store a value and then call an abstract update hook, so a subclass redraws
 * only what changed. The index, status, isActivated and touchEnabled setters skip the hook when
 * the value is unchanged; the other hooked setters call it on every assignment. The four concrete
 * initialize overloads gather stats from a Card model, service data or the deck inventory through
 * Managers, and then pass everything to the abstract full initialize.
 */
using System;
using System.Collections.Generic;
using LanviMex.Data;
using UnityEngine;

public abstract class CardView : MonoBehaviour
{
	/// <summary>
	/// Passed to updateBannerDisplay; because none comes first, a new view's _banner starts as
	/// none.
	/// </summary>
	public enum Banner
	{
		none,
		needsResearch,
		learnedCombo,
		noCombo,
		checkmark
	}

	/// <summary>
	/// offScreen comes first, so it is the default of _status; since the status setter only
	/// refreshes on a change, assigning offScreen to a new view does not call
	/// updateCardStatusDisplay.
	/// </summary>
	public enum CardStatus
	{
		offScreen,
		onBoard,
		attackingOnBoard,
		activatingEffectOnBoard,
		disabledInHand,
		inHand,
		inSlot,
		selected,
		selectedOnBoard,
		dead,
		ui
	}

	/// <summary>
	/// Selects the card area that the highlight and pulse methods act on.
	/// </summary>
	public enum CardField
	{
		level,
		attack,
		health,
		skill1,
		skill2,
		skill3,
		skill4,
		mastery
	}

	public int cardID { get; protected set; }

	public string cardName { get; protected set; }

	public string cardDescription { get; protected set; }

	public UnitType cardType { get; protected set; }

	public int maxLevel { get; protected set; }

	public int cardRarity { get; protected set; }

	public bool isCombo { get; protected set; }

	public bool isFinalForm { get; protected set; }

	private bool _isUncrafted;

	/// <summary>
	/// Unlike index or status, this setter calls the hook even when the value is unchanged.
	/// </summary>
	public bool isUncrafted
	{
		get
		{
			return _isUncrafted;
		}
		set
		{
			_isUncrafted = value;
			updateIsUncraftedDisplay();
		}
	}

	private int _fragments;

	public int fragments
	{
		get
		{
			return _fragments;
		}
		set
		{
			_fragments = value;
			updateFragmentsDisplay();
		}
	}

	private bool _fragmentsVisible;

	/// <summary>
	/// Both fragments and fragmentsVisible call updateFragmentsDisplay, so setting both in turn
	/// refreshes twice.
	/// </summary>
	public bool fragmentsVisible
	{
		get
		{
			return _fragmentsVisible;
		}
		set
		{
			_fragmentsVisible = value;
			updateFragmentsDisplay();
		}
	}

	private int _masteryTokens;

	public int masteryTokens
	{
		get
		{
			return _masteryTokens;
		}
		set
		{
			_masteryTokens = value;
			updateMasteryTokensDisplay();
		}
	}

	private bool _masteryTokensVisible;

	public bool masteryTokensVisible
	{
		get
		{
			return _masteryTokensVisible;
		}
		set
		{
			_masteryTokensVisible = value;
			updateMasteryTokensDisplay();
		}
	}

	/// <summary>
	/// Protected backing fields let a subclass write a value directly without running its update
	/// hook.
	/// </summary>
	protected int _cardUID;

	public int cardUID
	{
		get
		{
			return _cardUID;
		}
		set
		{
			_cardUID = value;
			updateCardUID();
		}
	}

	protected int _level;

	public int level
	{
		get
		{
			return _level;
		}
		set
		{
			_level = value;
			updateLevelDisplay();
		}
	}

	protected int _mastery;

	public int mastery
	{
		get
		{
			return _mastery;
		}
		set
		{
			_mastery = value;
			updateMasteryDisplay();
		}
	}

	protected int _health;

	public int health
	{
		get
		{
			return _health;
		}
		set
		{
			_health = value;
			updateHealthDisplay();
		}
	}

	protected int _attack;

	public int attack
	{
		get
		{
			return _attack;
		}
		set
		{
			_attack = value;
			updateAttackDisplay();
		}
	}

	protected List<ServiceSkillData> _skills;

	public List<ServiceSkillData> skills
	{
		get
		{
			return _skills;
		}
		set
		{
			_skills = value;
			updateSkillsDisplay();
		}
	}

	/// <summary>
	/// armor, barrier and poison have no update hook, so changing them refreshes nothing on screen.
	/// </summary>
	public int armor { get; set; }

	public int barrier { get; set; }

	public int poison { get; set; }

	protected int _index;

	/// <summary>
	/// _index starts at 0, so setting index to 0 on a new view does not call updateIndexDisplay.
	/// </summary>
	public int index
	{
		get
		{
			return _index;
		}
		set
		{
			if (_index != value)
			{
				_index = value;
				updateIndexDisplay();
			}
		}
	}

	protected CardStatus _status;

	public CardStatus status
	{
		get
		{
			return _status;
		}
		set
		{
			if (_status != value)
			{
				_status = value;
				updateCardStatusDisplay();
			}
		}
	}

	protected bool _isActivated;

	public bool isActivated
	{
		get
		{
			return _isActivated;
		}
		set
		{
			if (_isActivated != value)
			{
				_isActivated = value;
				updateActivationDisplay();
			}
		}
	}

	protected Banner _banner;

	public Banner banner
	{
		get
		{
			return _banner;
		}
		set
		{
			_banner = value;
			updateBannerDisplay();
		}
	}

	protected bool _touchEnabled;

	public bool touchEnabled
	{
		get
		{
			return _touchEnabled;
		}
		set
		{
			if (_touchEnabled != value)
			{
				_touchEnabled = value;
				updateTouchEnabled();
			}
		}
	}

	/// <summary>
	/// The setter below has no update hook, so a new highlight color only takes effect when a
	/// subclass next reads it.
	/// </summary>
	protected Color _highlightColor = new Color(1f, 0.92f, 0.17f, 1f);


	public Color highlightColor
	{
		get
		{
			return _highlightColor;
		}
		set
		{
			_highlightColor = value;
		}
	}

	/// <summary>
	/// Starts as Color.clear, which is fully transparent; updateColor runs on every assignment.
	/// </summary>
	protected Color _color = Color.clear;


	public Color color
	{
		get
		{
			return _color;
		}
		set
		{
			_color = value;
			updateColor();
		}
	}

	protected float _cardScale = 1f;


	public float cardScale
	{
		get
		{
			return _cardScale;
		}
		set
		{
			_cardScale = value;
			updateCardScale();
		}
	}

	/// <summary>
	/// Only the ServiceCardData and UnitIndex overloads assign this; the two Card-model overloads
	/// leave any earlier value, or null, in place.
	/// </summary>
	public ServiceCardData CardData { get; protected set; }

	/// <summary>
	/// Health, attack and skills come from the model's stats for cardLevel. Mastery, uid, fragments
	/// and tokens are 0, and the view starts offScreen at index 0. This is the only overload that
	/// passes the force flags.
	/// </summary>
	public void initialize(Card model, int cardLevel, bool forceHideStats = false, bool forceDisplaySkills = false)
	{
		CardLevelStats level = model.getLevel(cardLevel);
		initialize(model, level.Health, level.Attack, cardLevel, model.MaxLevel, 0, model.Rarity, level.Skills, 0, CardStatus.offScreen, 0, false, 0, 0, forceHideStats, forceDisplaySkills);
	}

	/// <summary>
	/// The caller supplies health and attack, which may differ from the level's base stats, while
	/// skills still come from the model's entry for cardLevel.
	/// </summary>
	public void initialize(Card model, int uid, int cardLevel, int cardHealth, int cardAttack, CardStatus status, int index = 0)
	{
		List<ServiceSkillData> skills = model.getLevel(cardLevel).Skills;
		initialize(model, cardHealth, cardAttack, cardLevel, model.MaxLevel, 0, model.Rarity, skills, uid, status, index, false, 0, 0);
	}

	/// <summary>
	/// If CardUID is positive it becomes the uid, so 7 gives 7; if it is 0 or less,
	/// UnitIndex.RawValue is used. CardData is set before the abstract initialize runs, so the
	/// subclass can read it there.
	/// </summary>
	public void initialize(ServiceCardData data, CardStatus status = CardStatus.offScreen, int index = 0)
	{
		Card cardByID = Managers.Card.GetCardByID(data.CardID);
		int uid = ((data.CardUID > 0) ? data.CardUID : data.UnitIndex.RawValue);
		CardData = data;
		initialize(cardByID, data.Stats.Health, data.Stats.Attack, data.Stats.Level, data.Stats.MaxLevel, data.MasteryLevel, data.Stats.Rarity, data.Stats.Skills, uid, status, index, data.IsUncrafted, data.Fragments, data.ComboMasteryTokens);
	}

	/// <summary>
	/// A card counts as uncrafted only when its rarity is 5 and the deck reports no crafted mythic
	/// for its id; every other rarity gives false. Mastery is the combo card's level, or 0 when
	/// none exists. The uid is passed as -1.
	/// </summary>
	public void initialize(UnitIndex unitIndex, CardStatus status = CardStatus.offScreen, int index = 0)
	{
		InventoryCard card = Managers.Deck.GetCard(unitIndex);
		Card cardByID = Managers.Card.GetCardByID(card.UnitId);
		CardData = new ServiceCardData(card);
		ServiceCardStatsData serviceCardStatsData = new ServiceCardStatsData(card);
		bool isUncrafted = ((cardByID.Rarity == 5) ? (!Managers.Deck.HasCraftedMythic(card.UnitId)) : false);
		ServiceComboCardData comboMasteryCard = Managers.Combo.GetComboMasteryCard(card.UnitId);
		int masteryLevel = ((comboMasteryCard != null) ? comboMasteryCard.Level : 0);
		initialize(cardByID, serviceCardStatsData.Health, serviceCardStatsData.Attack, serviceCardStatsData.Level, serviceCardStatsData.MaxLevel, masteryLevel, serviceCardStatsData.Rarity, serviceCardStatsData.Skills, -1, status, index, isUncrafted, Managers.Items.GetMythicFragments(card.UnitId), Managers.Items.GetMasteryTokens(card.UnitId));
	}

	/// <summary>
	/// Every concrete overload ends here. A subclass sets all fields and the display, with the
	/// parameters given in the same order as the calls above.
	/// </summary>
	public abstract void initialize(Card model, int health, int attack, int level, int max_level, int mastery, int rarity, List<ServiceSkillData> skills, int uid, CardStatus status, int index, bool isUncrafted, int fragments, int masteryTokens, bool forceHideStats = false, bool forceDisplaySkills = false);

	public abstract void playCardAnimation();

	public abstract void enable();

	public abstract void disable();

	public abstract void highlightCardField(CardField field);

	public abstract void unhighlightCardField(CardField field);

	public abstract void unhighlightAllCardFields();

	public abstract bool cardFieldIsHighlighted(CardField field);

	public abstract void pulseCardField(CardField field, float delay = 0f, Action callback = null);

	public abstract void showRarityGlow();

	public abstract void hideRarityGlow();

	public abstract void showEffect(string prefabPath, string animationName, string effectId, bool loop);

	public abstract void stopEffect(string effectId);

	public abstract void showCardFront();

	public abstract void showCardBack();

	public abstract void flipCard(float speed = 1f);

	public abstract void twirlCard(float speed = 1f);

	protected abstract void updateCardUID();

	protected abstract void updateVersion();

	protected abstract void updateLevelDisplay();

	protected abstract void updateMasteryDisplay();

	protected abstract void updateHealthDisplay();

	protected abstract void updateAttackDisplay();

	/// <summary>
	/// The skills setter calls this without an argument, so the force flag is false in that path.
	/// </summary>
	protected abstract void updateSkillsDisplay(bool shouldForceDisplaySkills = false);

	protected abstract void updateIndexDisplay();

	protected abstract void updateCardStatusDisplay();

	protected abstract void updateActivationDisplay();

	protected abstract void updateBannerDisplay();

	protected abstract void updateTouchEnabled();

	protected abstract void updateColor();

	protected abstract void updateIsUncraftedDisplay();

	protected abstract void updateFragmentsDisplay();

	protected abstract void updateMasteryTokensDisplay();

	protected abstract void updateCardScale();
}
