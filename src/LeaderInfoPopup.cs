using System.Collections.Generic;
using TMPro;
using UnityEngine;
using LanviMex.Data;
using LanviMex.Utils;

/// <summary>
/// A leader's details: portrait, name, level, health and skills, and on request the leader's
/// defense card and XP toward the next level. The island the popup was opened from is hidden
/// while it shows.
/// </summary>
public class LeaderInfoPopup : Popup
{
    public LeaderIsland Leader;
    public TextMeshPro NameText;
    public TextMeshPro LevelText;
    public TextMeshPro HealthText;
    public SkillDisplay[] Skills;
    public GameObject DefenseCardPanel;
    public PrefabProxy DefenseCardProxy;
    public HeroXPProgressBar XPProgress;

    /// <summary>
    /// These flags stay set across uses of the same popup; Init reads them.
    /// </summary>
    public bool ShowLevel { get; set; } = true;
    public bool ShowDefenseCard { get; set; }
    public bool ShowSourceIslandOnClose { get; set; } = true;
    public bool ShowXPProgress { get; set; }

    private CardViewFull _defenseCard;
    private LeaderIsland _sourceIsland;

    public LeaderInfoPopup Init(ServiceCardData leaderData, LeaderIsland sourceIsland)
    {
        base.Init();

        _sourceIsland = sourceIsland;
        Card card = leaderData.BaseCard;

        Leader.Init(card, leaderData.Level);
        NameText.text = card.Name;
        LevelText.gameObject.SetActive(ShowLevel);
        LevelText.text = LocalizationUtil.LocalizeUI("Level") + " " + leaderData.Level;

        CardLevelStats stats = card.getLevel(leaderData.Level);
        HealthText.text = stats.Health.ToString();
        // Skills fill the slots in order; slots past the last skill are hidden.
        List<ServiceSkillData> skills = stats.Skills;
        for (int i = 0; i < Skills.Length; i++)
        {
            Skills[i].gameObject.SetActive(i < skills.Count);
            if (i < skills.Count)
            {
                Skills[i].Init(skills[i]);
            }
        }

        // The defense card is shown at the leader's level, capped at the card's own maximum.
        bool showDefense = ShowDefenseCard && card.DefenseCardID > 0;
        DefenseCardPanel.SetActive(showDefense);
        if (showDefense)
        {
            if (_defenseCard == null)
            {
                _defenseCard = DefenseCardProxy.LoadPrefab().GetComponent<CardViewFull>();
            }
            Card defenseCard = Managers.Card.GetCardByID(card.DefenseCardID);
            _defenseCard.initialize(defenseCard, Mathf.Min(leaderData.Level, defenseCard.MaxLevel));
        }

        // XP is known only for the player's own leaders.
        ServiceDeckCommanderData commander = Managers.Deck.GetCommander(card.ID);
        XPProgress.gameObject.SetActive(ShowXPProgress && commander != null);
        if (XPProgress.gameObject.activeSelf)
        {
            XPProgress.Init(commander.Level, commander.XP, card.MaxLevel);
        }

        return this;
    }

    public override void OnShow()
    {
        base.OnShow();
        if (_sourceIsland != null)
        {
            _sourceIsland.gameObject.SetActive(false);
        }
    }

    public override void OnHide()
    {
        if (ShowSourceIslandOnClose && _sourceIsland != null)
        {
            _sourceIsland.gameObject.SetActive(true);
        }
        base.OnHide();
    }
}
