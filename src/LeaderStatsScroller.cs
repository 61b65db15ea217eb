/*
 * Shows a deck commander's health and skills at a chosen level, marks what differs from the
 * commander's owned level, and shows the salvage cost of upgrading to it. UpdateLeader caches the
 * commander and must run before ShowStatsForLevel, which reads CurrentLeader. The previous and
 * next handlers step the displayed level by one.
 */
using LanviMex.Data;
using DorvaDex.Data;
using TMPro;
using UnityEngine;

public class LeaderStatsScroller : MonoBehaviour
{
    public ServiceDeckCommanderData CurrentLeader { get; private set; }
    public int CurrentLevel { get; private set; }
    public int CurrentUpgradeCost { get; private set; }

    public GameObject PreviousButton;
    public GameObject NextButton;

    public TextMeshPro LevelText;

    public TextMeshPro HealthLabelText;
    public TextMeshPro HealthValueText;

    public SkillDisplay[] Skills;

    // Upgrade stuff
    public GameObject UpgradeButton;
    public TextMeshPro[] UpgradeCostTexts;
    public Transform[] SalvagePointsIcons;

    void Start()
    {
        UpdateLeader();
    }

    public void UpdateLeader()
    {
        CurrentLeader = Managers.Deck.CurrentDeckCommander;

        // Opens one level above the owned level, capped at MaxLevel: level 3 of 5 shows 4, and
        // level 5 of 5 shows 5.
        ShowStatsForLevel(
            CurrentLeader.Level < CurrentLeader.MaxLevel
            ? CurrentLeader.Level + 1
            : CurrentLeader.MaxLevel
        );
    }

    public void ShowStatsForLevel(int level)
    {
        CurrentLevel = level;

        // Grab stats for display level and deck level
        CardLevelStats upgrade = Managers.Card.GetCardStats(Managers.Deck.CurrentDeckCommander.CardID, CurrentLevel);
        CardLevelStats current = Managers.Card.GetCardStats(Managers.Deck.CurrentDeckCommander.CardID, CurrentLeader.Level);

        // Show and hide buttons based on the current level to display...
        PreviousButton.SetActive(CurrentLevel > CurrentLeader.Level);
        // Next hides at MaxLevel, and Previous hides at the owned level. This keeps
        // ShowStatsForPreviousLevel and ShowStatsForNextLevel within that range, since they do no
        // checks of their own.
        NextButton.SetActive(CurrentLevel < CurrentLeader.MaxLevel);

        LevelText.text = CurrentLevel > CurrentLeader.Level ? "Level " + CurrentLevel + " Upgraded Stats" : "Level " + CurrentLevel + " Stats";

        UpgradeButton.SetActive(CurrentLevel > CurrentLeader.Level);

        // Set healthValue...
        HealthValueText.text = upgrade.Health.ToString();
        // Yellow marks a health value that changes between the owned level and the displayed
        // level. The label takes the value's color.
        HealthValueText.color = upgrade.Health != current.Health ? Color.yellow : Color.white;
        HealthLabelText.color = HealthValueText.color;

        // Hide all the skills first...
        for (int i = 0; i < Skills.Length; i++)
        {
            Skills[i].gameObject.SetActive(false);
        }

        // Populate the skills, and highlight them if they are new to the next level
        for (int i = 0; i < upgrade.Skills.Count; i++)
        {
            // Assumes the Skills array has at least as many slots as the displayed level has
            // skills.
            Skills[i].gameObject.SetActive(true);

            Skills[i].Init(upgrade.Skills[i]);

            // Check the current skill values to compare for highlighting...
            int oldSkillPower = -1;

            // The value stays -1 when the skill is absent at the owned level. A newly gained skill
            // is therefore highlighted, as well as one whose power changed.
            for (int j = 0; j < current.Skills.Count; j++)
            {
                if (current.Skills[j].SkillID == upgrade.Skills[i].SkillID)
                {
                    oldSkillPower = current.Skills[j].X;
                }
            }

            Skills[i].IsHighlighted = upgrade.Skills[i].X == oldSkillPower ? false : true;
        }

        // Show the button if we have enough salvage
        Card card = Managers.Card.GetCardByID(CurrentLeader.CardID);

        // Upgrade part...
        CurrentUpgradeCost = Managers.Card.GetCardUpgradeCost(card.Rarity, CurrentLeader.Level, CurrentLevel);

        foreach (TextMeshPro costText in UpgradeCostTexts)
        {
            costText.text = CurrentUpgradeCost.ToString();
        }

        foreach (Transform salvageTransform in SalvagePointsIcons)
        {
            // Single-digit costs put each salvage icon at x 1, and costs of 10 or more at 0.84,
            // keeping y and z.
            salvageTransform.localPosition = new Vector3((CurrentUpgradeCost < 10 ? 1f : 0.84f), salvageTransform.localPosition.y, salvageTransform.localPosition.z);
        }

    }

    public void ShowStatsForPreviousLevel()
    {
        ShowStatsForLevel(CurrentLevel - 1);
    }

    public void ShowStatsForNextLevel()
    {
        ShowStatsForLevel(CurrentLevel + 1);
    }
}
