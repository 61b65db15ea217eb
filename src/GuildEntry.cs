/*
 * Fills one guild row in a list from a ServiceGuildData record and routes its button presses back
 * to the owner. init must run first: it stores the record that OnDetails and OnJoin later hand to
 * the callbacks registered through the two setters. It also decides whether the join button shows,
 * from the guild's recruitment status and the local player's guild state. Optional text fields are
 * skipped when left unassigned.
 */
using LanviMex.Utils;
using System;
using System.Linq;
using TMPro;
using UnityEngine;



public class GuildEntry : MonoBehaviour {
    public TextMeshPro GuildNameText;
    public TextMeshPro MembersText;
    public GameObject GuildTypePanel;
    public TextMeshPro GuildTypeText;
    public TextMeshPro DescriptionText;
    public TextMeshPro ActiveMembersText;
    public PVPTierBar RankPanel;
    public tk2dSprite BadgeIcon;
    public GameObject JoinButton;
    public bool ForceShowGuildType;

    private ServiceGuildData model;
    private Action<ServiceGuildData> _OnDetailsAction;
    private Action<ServiceGuildData> _OnJoinAction;

    public void init(ServiceGuildData guildData) {
        model = guildData;

        GuildNameText.text = model.Name;
        if (MembersText != null) {
            MembersText.text = LocalizationUtil.getLocalizedString("UI Text/Members:") + " " + model.MemberCount + "/" + model.MaxMembers;
        }

        // The rank is the summed member rank divided by the capacity, not by the current member
        // count; a total of 300 over 30 slots gives rank 10, which selects the rank data while the
        // bar also receives the raw total.
        int averageRank = Mathf.RoundToInt(model.TotalMemberRank / model.MaxMembers);
        if (RankPanel != null) {
            RankPanel.initialize(Managers.Arena.GetRankData(averageRank), model.TotalMemberRank);
        }

        if (DescriptionText != null) {
            DescriptionText.text = model.Message;
        }

        if (ActiveMembersText != null) {
            ActiveMembersText.text = LocalizationUtil.getLocalizedString("UI Text/Active Members:") + " " + model.ActiveMemberCount + "/" + model.MemberCount;
        }

        // Hidden by default, so a closed guild, or any status not matched below, never offers a
        // join button.
        if (JoinButton != null) JoinButton.SetActive(false);

        switch (model.RecruitmentStatus) {
            case (int)TProtectedAccessType.Public:
                if (GuildTypeText != null) GuildTypeText.text = " <color=green>" + LocalizationUtil.LocalizeUI("Public") + "</color>";
                
                // Public guilds can be joined directly, but only while the player belongs to no
                // guild.
                if(JoinButton != null) JoinButton.SetActive(Managers.Guild.Guild == null);
                break;
            case (int)TProtectedAccessType.Private:
                if (GuildTypeText != null) GuildTypeText.text = " <color=yellow>" + LocalizationUtil.LocalizeUI("Invite Only") + "</color>";
                // Invite-only guilds show the button only when the player has no guild and holds a
                // pending invite whose GuildID matches this row.
                if (JoinButton != null && Managers.Guild.Guild == null && Managers.Guild.Invites != null) JoinButton.SetActive(Managers.Guild.Invites.Any(x=>x.GuildID == model.GuildID));
                break;
            case (int)TProtectedAccessType.Private_Closed:
                if (GuildTypeText != null) GuildTypeText.text = " <color=red>" + LocalizationUtil.LocalizeUI("Closed") + "</color>";
                break;
        }

        // The type panel hides when the label is empty; for an unmatched status the label keeps
        // whatever text it already had.
        if (GuildTypePanel != null && GuildTypeText != null) GuildTypePanel.SetActive(GuildTypeText.text != string.Empty);

        //Handle Badge
        if (BadgeIcon != null) BadgeIcon.SetSprite(Managers.Guild.GetIcon(guildData.Icon).Name);
    }

    public void setOnDetailsAction(Action<ServiceGuildData> callback) {
        _OnDetailsAction = callback;
    }

    /// <summary>
    /// Does nothing until setOnDetailsAction has been called; calling the setter again replaces the
    /// earlier callback.
    /// </summary>
    public void OnDetails() {
        if (_OnDetailsAction != null) {
            _OnDetailsAction(model);
        }
    }

    public void setOnJoinAction(Action<ServiceGuildData> callback) {
        _OnJoinAction = callback;
    }

    public void OnJoin() {
        if (_OnJoinAction != null) {
            _OnJoinAction(model);
        }
    }
}
