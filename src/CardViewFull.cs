using System;
using System.Collections.Generic;
using LanviMex.Data;
using LanviMex.Utils;
using TMPro;
using UnityEngine;

/// <summary>
/// The full-size card: picture, rarity frame, name, level, attack, health, skill icons, banners
/// and the counters for fragments and mastery tokens, with a back side for dealing and flipping.
/// In battle it also keeps the card's combat status flags.
/// </summary>
public class CardViewFull : CardView, ICombatEntity
{
    public GameObject Front;
    public GameObject CardBack;
    public tk2dSprite CardBackSprite;
    public Transform ScaleContainer;

    public tk2dSprite Picture;
    public GameObject[] RarityFrames;
    public GameObject RarityGlow;
    public GameObject ActivatedGlow;
    public GameObject Overlay;

    public TextMeshPro NameText;
    public TextMeshPro LevelText;
    public TextMeshPro AttackText;
    public TextMeshPro HealthText;

    public GameObject SkillsPanel;
    public tk2dSprite[] SkillIcons;

    public GameObject TraitsPanel;
    public TextMeshPro TraitsText;

    public GameObject MasteryPanel;
    public TextMeshPro MasteryText;
    public GameObject FragmentsPanel;
    public TextMeshPro FragmentsText;
    public GameObject MasteryTokensPanel;
    public TextMeshPro MasteryTokensText;

    /// <summary>
    /// One object per banner, in the order of CardView.Banner after none.
    /// </summary>
    public GameObject[] Banners;

    public GameObject CountPanel;
    public TextMeshPro CountText;
    public GameObject Buttons;

    private Card _model;
    private bool _disabled;
    private Dictionary<string, ServiceCombatStatusData> _combatStatus;
    private HashSet<CardField> _highlightedFields = new HashSet<CardField>();
    private Dictionary<string, GameObject> _effects = new Dictionary<string, GameObject>();

    /// <summary>
    /// Attack and health as initialized, before any combat status changed them.
    /// </summary>
    public int baseAttack { get; private set; }
    public int baseHealth { get; private set; }

    /// <summary>
    /// Builds a card from the shared card prefab, initialized with the card when one is given.
    /// </summary>
    public static GameObject instantiateCard(int cardID = 0, int level = 1)
    {
        GameObject card = Instantiate(Resources.Load("Prefabs/Card")) as GameObject;
        if (cardID > 0)
        {
            card.GetComponent<CardViewFull>().initialize(Managers.Card.GetCardByID(cardID), level);
        }
        return card;
    }

    /// <summary>
    /// A card shown outside battle, e.g. in lists. The count badge shows "x3" for a quantity of 3
    /// only when showCardCount is set.
    /// </summary>
    public void initialize(Card model, int level = 1, int quantity = 1, bool showCardCount = false, bool showButtons = false)
    {
        initialize(model, level, false, false);
        setCountAndButtons(showCardCount, quantity, showButtons);
    }

    /// <summary>
    /// Copies another card view as it stands, including its battle stats and status flags.
    /// </summary>
    public void initialize(CardViewFull source)
    {
        CardData = source.CardData;
        initialize(source._model, source.health, source.attack, source.level, source.maxLevel, source.mastery, source.cardRarity, source.skills, source.cardUID, source.status, source.index, source.isUncrafted, source.fragments, source.masteryTokens);
        baseAttack = source.baseAttack;
        baseHealth = source.baseHealth;
        _combatStatus = (source._combatStatus == null) ? null : new Dictionary<string, ServiceCombatStatusData>(source._combatStatus);
        banner = source.banner;
    }

    public override void initialize(Card model, int health, int attack, int level, int max_level, int mastery, int rarity, List<ServiceSkillData> skills, int uid, CardStatus status, int index, bool isUncrafted, int fragments, int masteryTokens, bool forceHideStats = false, bool forceDisplaySkills = false)
    {
        _model = model;
        // CardData is kept when it already describes this card and level, as it does when the
        // view is built from service data; otherwise it is rebuilt from the card.
        if (CardData == null || CardData.CardID != model.ID || (CardData.Level != level && CardData.Stats.Level != level))
        {
            CardData = new ServiceCardData(model.ID, level);
        }

        cardID = model.ID;
        cardName = model.Name;
        cardDescription = model.Desc;
        cardType = Managers.Card.GetUnitTypeByID(model.Type);
        maxLevel = max_level;
        cardRarity = rarity;
        isCombo = model.IsCombo;
        isFinalForm = model.IsFinalForm;
        baseAttack = attack;
        baseHealth = health;
        _combatStatus = null;
        _disabled = false;

        NameText.text = model.Name;
        Managers.Sprite.LoadSprite(Picture, model.Picture, model.BundleID);
        for (int i = 0; i < RarityFrames.Length; i++)
        {
            // Rarity 1 uses the first frame.
            RarityFrames[i].SetActive(i == rarity - 1);
        }
        if (CardBackSprite != null && cardType != null && !string.IsNullOrEmpty(cardType.CardBackAsset))
        {
            CardBackSprite.SetSprite(cardType.CardBackAsset);
        }

        AttackText.gameObject.SetActive(!forceHideStats);
        HealthText.gameObject.SetActive(!forceHideStats);

        cardUID = uid;
        this.level = level;
        this.mastery = mastery;
        this.health = health;
        this.attack = attack;
        _skills = skills;
        updateSkillsDisplay(forceDisplaySkills);
        this.index = index;
        this.status = status;
        this.isUncrafted = isUncrafted;
        this.fragments = fragments;
        this.masteryTokens = masteryTokens;
        banner = Banner.none;
        setCountAndButtons(false, 1, false);

        unhighlightAllCardFields();
        HideTraits();
        hideRarityGlow();
        showCardFront();
    }

    private void setCountAndButtons(bool showCount, int quantity, bool showButtons)
    {
        if (CountPanel != null)
        {
            CountPanel.SetActive(showCount);
        }
        if (CountText != null)
        {
            CountText.text = "x" + quantity;
        }
        if (Buttons != null)
        {
            Buttons.SetActive(showButtons);
        }
    }

    public void ShowTraits()
    {
        if (TraitsPanel == null || _model == null)
        {
            return;
        }

        List<string> names = new List<string>();
        foreach (string traitID in _model.Traits)
        {
            UnitTrait trait = Managers.Card.GetTraitByID(traitID);
            if (trait != null)
            {
                names.Add(trait.Name);
            }
        }
        // A card without traits keeps the panel hidden.
        TraitsText.text = string.Join("\n", names.ToArray());
        TraitsPanel.SetActive(names.Count > 0);
    }

    public void HideTraits()
    {
        if (TraitsPanel != null)
        {
            TraitsPanel.SetActive(false);
        }
    }

    #region Combat status

    public void SetCombatStatus(List<ServiceCombatStatusData> status)
    {
        _combatStatus = null;
        if (status != null)
        {
            foreach (ServiceCombatStatusData s in status)
            {
                storeCombatStatus(s);
            }
        }
        applyCombatStatus();
    }

    public void SetCombatStatus(string StatusFlag, int StatusValue, string StatusString = "")
    {
        storeCombatStatus(new ServiceCombatStatusData(cardUID, StatusFlag, StatusValue, StatusString));
        applyCombatStatus();
    }

    /// <summary>
    /// Unset health and attack read as the values shown, their base flags as the initialized
    /// values, and any other flag as 0.
    /// </summary>
    public int GetCombatStatus(string StatusFlag, string StatusString = "")
    {
        ServiceCombatStatusData s;
        if (_combatStatus != null && _combatStatus.TryGetValue(combatStatusKey(StatusFlag, StatusString), out s))
        {
            return s.StatusValue;
        }

        switch (StatusFlag)
        {
            case ServiceCombatStatusData.STATUS_HEALTH:
                return health;
            case ServiceCombatStatusData.STATUS_ATTACK:
                return attack;
            case ServiceCombatStatusData.STATUS_BASE_HEALTH:
                return baseHealth;
            case ServiceCombatStatusData.STATUS_BASE_ATTACK:
                return baseAttack;
            default:
                return 0;
        }
    }

    /// <summary>
    /// Flags that name a skill are kept per skill, so two skill values do not overwrite each other.
    /// </summary>
    private string combatStatusKey(string flag, string str)
    {
        return string.IsNullOrEmpty(str) ? flag : flag + ":" + str;
    }

    private void storeCombatStatus(ServiceCombatStatusData s)
    {
        if (_combatStatus == null)
        {
            _combatStatus = new Dictionary<string, ServiceCombatStatusData>();
        }
        _combatStatus[combatStatusKey(s.StatusFlag, s.StatusString)] = s;
    }

    private void applyCombatStatus()
    {
        health = GetCombatStatus(ServiceCombatStatusData.STATUS_HEALTH);
        attack = GetCombatStatus(ServiceCombatStatusData.STATUS_ATTACK);
        armor = GetCombatStatus(ServiceCombatStatusData.STATUS_ARMOR);
        barrier = GetCombatStatus(ServiceCombatStatusData.STATUS_BARRIER);
        poison = GetCombatStatus(ServiceCombatStatusData.STATUS_POISON);
    }

    #endregion

    #region Animations and effects

    /// <summary>
    /// A short bounce of the picture when the card lands.
    /// </summary>
    public override void playCardAnimation()
    {
        GoTweenChain bounce = new GoTweenChain();
        bounce.autoRemoveOnComplete = true;
        bounce.append(new GoTween(Picture.transform, 0.1f, new GoTweenConfig().scale(1.1f).setEaseType(GoEaseType.QuadOut)));
        bounce.append(new GoTween(Picture.transform, 0.15f, new GoTweenConfig().scale(1f).setEaseType(GoEaseType.QuadIn)));
        bounce.play();
    }

    public override void pulseCardField(CardField field, float delay = 0f, Action callback = null)
    {
        Component target = fieldComponent(field);
        if (target == null)
        {
            if (callback != null)
            {
                callback();
            }
            return;
        }

        GoTweenChain pulse = new GoTweenChain();
        pulse.autoRemoveOnComplete = true;
        if (delay > 0f)
        {
            pulse.appendDelay(delay);
        }
        pulse.append(new GoTween(target.transform, 0.15f, new GoTweenConfig().scale(1.3f).setEaseType(GoEaseType.QuadOut)));
        pulse.append(new GoTween(target.transform, 0.15f, new GoTweenConfig().scale(1f).setEaseType(GoEaseType.QuadIn)));
        pulse.setOnCompleteHandler(a => {
            if (callback != null)
            {
                callback();
            }
        });
        pulse.play();
    }

    public override void showRarityGlow()
    {
        if (RarityGlow != null)
        {
            RarityGlow.SetActive(true);
        }
    }

    public override void hideRarityGlow()
    {
        if (RarityGlow != null)
        {
            RarityGlow.SetActive(false);
        }
    }

    /// <summary>
    /// One effect per id: showing an id again replaces the earlier effect. A looping effect stays
    /// until stopEffect; any other is removed after 2 seconds.
    /// </summary>
    public override void showEffect(string prefabPath, string animationName, string effectId, bool loop)
    {
        stopEffect(effectId);

        GameObject effect = ResourceCache.Instantiate<GameObject>(prefabPath);
        effect.transform.SetParent(transform, false);
        effect.SetLayer(gameObject.layer, true);
        if (!string.IsNullOrEmpty(animationName) && effect.GetComponent<Animator>() != null)
        {
            effect.GetComponent<Animator>().Play(animationName);
        }
        _effects[effectId] = effect;

        if (!loop)
        {
            Destroy(effect, 2f);
        }
    }

    public override void stopEffect(string effectId)
    {
        GameObject effect;
        if (_effects.TryGetValue(effectId, out effect))
        {
            _effects.Remove(effectId);
            if (effect != null)
            {
                Destroy(effect);
            }
        }
    }

    /// <summary>
    /// Face up means no turn about y; the x and z turns set by the caller are kept.
    /// </summary>
    public override void showCardFront()
    {
        Vector3 angles = transform.localEulerAngles;
        transform.localEulerAngles = new Vector3(angles.x, 0f, angles.z);
        setFaceUp(true);
    }

    public override void showCardBack()
    {
        Vector3 angles = transform.localEulerAngles;
        transform.localEulerAngles = new Vector3(angles.x, 180f, angles.z);
        setFaceUp(false);
    }

    /// <summary>
    /// Turns the card face up in a quarter second at speed 1; the front replaces the back halfway.
    /// </summary>
    public override void flipCard(float speed = 1f)
    {
        Vector3 angles = transform.localEulerAngles;
        float half = 0.125f / speed;

        GoTweenChain flip = new GoTweenChain();
        flip.autoRemoveOnComplete = true;
        flip.append(new GoTween(transform, half, new GoTweenConfig().localEulerAngles(new Vector3(angles.x, 90f, angles.z)).setEaseType(GoEaseType.QuadIn).onComplete(a => setFaceUp(true))));
        flip.append(new GoTween(transform, half, new GoTweenConfig().localEulerAngles(new Vector3(angles.x, 0f, angles.z)).setEaseType(GoEaseType.QuadOut)));
        flip.play();
    }

    /// <summary>
    /// One full turn about y, 0.4 seconds at speed 1.
    /// </summary>
    public override void twirlCard(float speed = 1f)
    {
        Go.addTween(new GoTween(transform, 0.4f / speed, new GoTweenConfig().localEulerAngles(new Vector3(0f, 360f, 0f), true).setEaseType(GoEaseType.QuadInOut)));
    }

    private void setFaceUp(bool faceUp)
    {
        if (Front != null)
        {
            Front.SetActive(faceUp);
        }
        if (CardBack != null)
        {
            CardBack.SetActive(!faceUp);
        }
    }

    #endregion

    #region Enabled state and field highlights

    public override void enable()
    {
        _disabled = false;
        updateShading();
    }

    /// <summary>
    /// A disabled card is greyed out; it still takes taps.
    /// </summary>
    public override void disable()
    {
        _disabled = true;
        updateShading();
    }

    public override void highlightCardField(CardField field)
    {
        _highlightedFields.Add(field);
        setFieldColor(field, highlightColor);
    }

    public override void unhighlightCardField(CardField field)
    {
        _highlightedFields.Remove(field);
        setFieldColor(field, Color.white);
    }

    public override void unhighlightAllCardFields()
    {
        foreach (CardField field in Enum.GetValues(typeof(CardField)))
        {
            unhighlightCardField(field);
        }
    }

    public override bool cardFieldIsHighlighted(CardField field)
    {
        return _highlightedFields.Contains(field);
    }

    private Component fieldComponent(CardField field)
    {
        switch (field)
        {
            case CardField.level:
                return LevelText;
            case CardField.attack:
                return AttackText;
            case CardField.health:
                return HealthText;
            case CardField.mastery:
                return MasteryText;
            default:
                // skill1 to skill4 are the four skill icons.
                int i = field - CardField.skill1;
                return (i < SkillIcons.Length) ? SkillIcons[i] : null;
        }
    }

    private void setFieldColor(CardField field, Color c)
    {
        Component target = fieldComponent(field);
        if (target is TextMeshPro)
        {
            ((TextMeshPro)target).color = c;
        }
        else if (target is tk2dBaseSprite)
        {
            ((tk2dBaseSprite)target).color = c;
        }
    }

    #endregion

    #region Display updates

    /// <summary>
    /// The uid only identifies the card to the board; nothing on the card shows it.
    /// </summary>
    protected override void updateCardUID()
    {
    }

    /// <summary>
    /// This card has a single layout, so there is no version to switch.
    /// </summary>
    protected override void updateVersion()
    {
    }

    protected override void updateLevelDisplay()
    {
        LevelText.text = _level.ToString();
    }

    protected override void updateMasteryDisplay()
    {
        if (MasteryPanel != null)
        {
            MasteryPanel.SetActive(_mastery > 0);
        }
        if (MasteryText != null)
        {
            MasteryText.text = _mastery.ToString();
        }
    }

    protected override void updateHealthDisplay()
    {
        HealthText.text = _health.ToString();
    }

    protected override void updateAttackDisplay()
    {
        AttackText.text = _attack.ToString();
    }

    /// <summary>
    /// Skills fill the icons in order; icons past the last skill are hidden. The panel hides when
    /// there is no skill, unless forced.
    /// </summary>
    protected override void updateSkillsDisplay(bool shouldForceDisplaySkills = false)
    {
        int count = (_skills == null) ? 0 : _skills.Count;
        for (int i = 0; i < SkillIcons.Length; i++)
        {
            SkillIcons[i].gameObject.SetActive(i < count);
            if (i < count)
            {
                Managers.Sprite.LoadSprite(SkillIcons[i], Managers.Card.getSkillIcon(_skills[i].SkillID), 1);
            }
        }
        if (SkillsPanel != null)
        {
            SkillsPanel.SetActive(count > 0 || shouldForceDisplaySkills);
        }
    }

    /// <summary>
    /// The index only orders cards in a hand or scroller; the callers place them.
    /// </summary>
    protected override void updateIndexDisplay()
    {
    }

    protected override void updateCardStatusDisplay()
    {
        updateShading();
    }

    protected override void updateActivationDisplay()
    {
        if (ActivatedGlow != null)
        {
            ActivatedGlow.SetActive(_isActivated);
        }
    }

    protected override void updateBannerDisplay()
    {
        for (int i = 0; i < Banners.Length; i++)
        {
            // Banner.none is 0, so the first object belongs to the value after it.
            Banners[i].SetActive(i == (int)_banner - 1);
        }
    }

    protected override void updateTouchEnabled()
    {
        Collider c = GetComponent<Collider>();
        if (c != null)
        {
            c.enabled = _touchEnabled;
        }
    }

    /// <summary>
    /// The colour tints the overlay that flashes over the card: clear shows the card as it is,
    /// white covers it.
    /// </summary>
    protected override void updateColor()
    {
        if (Overlay == null)
        {
            return;
        }
        foreach (tk2dBaseSprite s in Overlay.GetComponentsInChildren<tk2dBaseSprite>(true))
        {
            s.color = _color;
        }
    }

    protected override void updateIsUncraftedDisplay()
    {
        updateShading();
    }

    /// <summary>
    /// The picture is greyed out while the card is disabled, dead, not playable from the hand, or
    /// an uncrafted mythic.
    /// </summary>
    private void updateShading()
    {
        bool grey = _disabled || isUncrafted || _status == CardStatus.dead || _status == CardStatus.disabledInHand;
        if (grey)
        {
            ScreenUtil.SetGreyShader(Picture.GetComponent<MeshRenderer>());
        }
        else
        {
            ScreenUtil.SetBlendShader(Picture.GetComponent<MeshRenderer>());
        }
    }

    /// <summary>
    /// Shown only when asked for and the card has fragments; it reads held/needed for the next
    /// level, e.g. "3/10".
    /// </summary>
    protected override void updateFragmentsDisplay()
    {
        if (FragmentsPanel == null)
        {
            return;
        }
        FragmentsPanel.SetActive(fragmentsVisible && fragments > 0);
        if (FragmentsPanel.activeSelf)
        {
            int fromLevel = isUncrafted ? 0 : _level;
            FragmentsText.text = fragments + "/" + Managers.Card.GetCardUpgradeCost(cardRarity, fromLevel, fromLevel + 1);
        }
    }

    protected override void updateMasteryTokensDisplay()
    {
        if (MasteryTokensPanel == null)
        {
            return;
        }
        MasteryTokensPanel.SetActive(masteryTokensVisible && masteryTokens > 0);
        MasteryTokensText.text = "x" + masteryTokens;
    }

    protected override void updateCardScale()
    {
        if (ScaleContainer != null)
        {
            ScaleContainer.localScale = Vector3.one * _cardScale;
        }
    }

    #endregion
}
