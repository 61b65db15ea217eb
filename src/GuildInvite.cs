/*
 * Fills one pending-invite row from a ServiceGuildInviteData record and exposes details, accept
 * and reject hooks. init stores the record in model. Each On method then passes the row itself,
 * not the record, to its registered callback, so a handler can read model and also act on the row.
 * An unset callback makes the press a no-op.
 */
using LanviMex.Utils;
using System;
using TMPro;
using UnityEngine;


public class GuildInvite : MonoBehaviour {
    public TextMeshPro GuildNameText;
    public TextMeshPro MembersText;
    public PVPTierBar RankPanel;
    public TextMeshPro InviteText;
    public tk2dSprite BadgeIcon;

    public ServiceGuildInviteData model { get; private set; }
    private Action<GuildInvite> _OnDetailsAction;
    private Action<GuildInvite> _OnAcceptAction;
    private Action<GuildInvite> _OnRejectAction;

    public void init(ServiceGuildInviteData inviteData) {
        model = inviteData;

        GuildNameText.text = model.GuildName;
        MembersText.text = LocalizationUtil.LocalizeUI("Members:") + " " + model.MemberCount + "/" + model.MaxMembers;

        // Same averaging as the guild list: total member rank over maximum members, so 240 over 20
        // gives rank 12.
        int averageRank = Mathf.RoundToInt(model.TotalMemberRank / model.MaxMembers);
        if (RankPanel != null) {
            RankPanel.initialize(Managers.Arena.GetRankData(averageRank), model.TotalMemberRank);
        }

        string message = LocalizationUtil.getLocalizedString("Messages/Guild Invite Message", "{x} invited you.");
        // The {x} placeholder in the localized template becomes the inviter's name.
        message = message.Replace("{x}", model.InviterName);
        InviteText.text = message;
    }

    public void setOnDetailsAction(Action<GuildInvite> callback) {
        _OnDetailsAction = callback;
    }

    public void OnDetails() {
        if (_OnDetailsAction != null) {
            _OnDetailsAction(this);
        }
    }

    public void setOnAcceptAction(Action<GuildInvite> callback) {
        _OnAcceptAction = callback;
    }

    public void OnAccept() {
        if (_OnAcceptAction != null) {
            _OnAcceptAction(this);
        }
    }

    public void setOnRejectAction(Action<GuildInvite> callback) {
        _OnRejectAction = callback;
    }

    public void OnReject() {
        if (_OnRejectAction != null) {
            _OnRejectAction(this);
        }
    }
}
