/*
 * Shows one guild coin-bonus perk: its percentage, the active-member count it requires, and a bar
 * of the current guild's active members measured against that requirement.
 */
using LanviMex.Utils;
using TMPro;
using UnityEngine;


public class GuildPerkEntry : MonoBehaviour {
    public TextMeshPro DescriptionText;
    public TextMeshPro RequirementsText;
    public tk2dUIProgressBar PerkProgress;

    private ServiceGuildBonusData model;

    public void init(ServiceGuildBonusData bonusData) {
        model = bonusData;

        // GoldBonus is a fraction: 0.15 becomes 15 in the text.
        int bonus = Mathf.RoundToInt(bonusData.GoldBonus * 100f);
        string message = LocalizationUtil.getLocalizedString("Messages/Guild Earn Coins Perk", "Earn {x}% More Coins");
        message = message.Replace("{x}", bonus.ToString());
        DescriptionText.text = message;

        message = LocalizationUtil.getLocalizedString("Messages/Guild Perk Member Requirment", "Have {x} or more active members");
        message = message.Replace("{x}", bonusData.ActiveMembers.ToString());
        RequirementsText.text = message;

        // A guild with 7 active members and a requirement of 10 puts the bar at 7 of 10; with no
        // guild the bar is emptied and its number hidden.
        PerkProgress.MaxValue = bonusData.ActiveMembers;
        if (Managers.Guild.Guild == null) {
            PerkProgress.Percent = 0f;
            PerkProgress.progressText.gameObject.SetActive(false);
        } else {
            PerkProgress.Value = Managers.Guild.Guild.ActiveMemberCount;
            PerkProgress.progressText.gameObject.SetActive(true);
        }
    }
}
