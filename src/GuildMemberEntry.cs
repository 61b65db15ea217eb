/*
 * Fills one guild roster row from a ServiceGuildMemberData record: name, commander portrait,
 * level, last-seen status, role, and either the member's first trophy or a rank bar. init takes an
 * adminMode flag that, together with the member's role and the local player's own role, decides
 * which management buttons appear. The stored record is what the promote, demote and challenge
 * callbacks receive, and a portrait click opens that member's profile.
 */
using LanviMex.Utils;
using System;
using TMPro;
using UnityEngine;


public class GuildMemberEntry : MonoBehaviour {
    public tk2dSprite Portrait;
    public TextMeshPro NameText;
    public TextMeshPro LevelText;
    public PVPTierBar RankPanel;
    public TextMeshPro OnlineStatusText;
    public TextMeshPro RoleText;
    public tk2dUIItem ChallengeButton;
    public GameObject AdminPanel;
    public tk2dUIItem PromoteButton;
    public tk2dUIItem DemoteButton;
    public tk2dUIItem KickButton;
    public Trophy trophy;

    private ServiceGuildMemberData model;

    private Action<ServiceGuildMemberData> _OnPromoteAction;
    private Action<ServiceGuildMemberData> _OnDemoteAction;
    private Action<ServiceGuildMemberData> _OnChallengeAction;

    public void init(ServiceGuildMemberData memberData, bool adminMode) {
        model = memberData;

        NameText.text = model.Name;

        // The portrait is loaded only when the commander ID resolves to a card; otherwise Portrait
        // keeps its existing sprite.
        LanviMex.Data.Card commander = Managers.Card.GetCardByID(model.CommanderID);
        if(commander != null) Managers.Sprite.LoadSprite(Portrait, commander.LeaderPictureHUD, commander.BundleID);
        LevelText.text = model.Level.ToString();

        // Elapsed game-time seconds since the member's last update, checked from longest to
        // shortest. Over 99 days reads Absent; 2 to 99 days shows whole days (2.7 days shows 2);
        // one whole day shows 1 day; all of these are red. Then 2 to 23 hours and 1 hour are
        // yellow, 2 to 59 minutes is green, and anything under 2 minutes reads Online.
        TimeSpan difference = TimeSpan.FromSeconds(Managers.GameTime.seconds - model.LastUpdateTime);
        if (difference.TotalDays > 99) {
            OnlineStatusText.text = LocalizationUtil.LocalizeUI("Absent");
            OnlineStatusText.color = Color.red;
        } else if (difference.TotalDays >= 2) {
            OnlineStatusText.text = LocalizationUtil.LocalizeUI("{0} days").Replace("{0}", difference.Days.ToString());
            OnlineStatusText.color = Color.red;
        } else if (difference.Days > 0) {
            OnlineStatusText.text = LocalizationUtil.LocalizeUI("{0} day").Replace("{0}", difference.Days.ToString());
            OnlineStatusText.color = Color.red;
        } else if (difference.Hours > 1) {
            OnlineStatusText.text = LocalizationUtil.LocalizeUI("{0} hours").Replace("{0}", difference.Hours.ToString());
            OnlineStatusText.color = Color.yellow;
        } else if (difference.Hours > 0) {
            OnlineStatusText.text = LocalizationUtil.LocalizeUI("{0} hour").Replace("{0}", difference.Hours.ToString());
            OnlineStatusText.color = Color.yellow;
        } else if (difference.Minutes > 1) {
            OnlineStatusText.text = LocalizationUtil.LocalizeUI("{0} minutes").Replace("{0}", difference.Minutes.ToString());
            OnlineStatusText.color = Color.green;
        } else {
            OnlineStatusText.text = LocalizationUtil.LocalizeUI("Online");
            OnlineStatusText.color = Color.green;
        }
        
        // Any role value other than Leader or Officer is labelled Member.
        switch (model.Role) {
            case (int)TGuildRole.Leader:
                RoleText.text = LocalizationUtil.LocalizeUI("Leader");
                break;
            case (int)TGuildRole.Officer:
                RoleText.text = LocalizationUtil.LocalizeUI("Officer");
                break;
            default:
                RoleText.text = LocalizationUtil.LocalizeUI("Member");
                break;
        }

        // Challenge is offered only for a positive user ID and never against the local player.
        ChallengeButton.gameObject.SetActive(model.UserID > 0 && Managers.Player.UserID != model.UserID);
        AdminPanel.SetActive(adminMode);
        // Leader rows never get admin controls. Officer rows show promote and demote, and only to
        // the guild leader. Every other row shows promote and kick to an officer or leader. When
        // adminMode is false the panel stays hidden and the individual buttons are left as they
        // were.
        if (adminMode) {
            switch (model.Role) {
                case (int)TGuildRole.Leader:
                    AdminPanel.SetActive(false);
                    break;
                case (int)TGuildRole.Officer:
                    AdminPanel.SetActive(Managers.Guild.PlayerIsLeader);
                    PromoteButton.gameObject.SetActive(true);
                    DemoteButton.gameObject.SetActive(true);
                    KickButton.gameObject.SetActive(false);
                    break;
                default:
                    AdminPanel.SetActive(Managers.Guild.PlayerIsOfficer || Managers.Guild.PlayerIsLeader);
                    PromoteButton.gameObject.SetActive(true);
                    DemoteButton.gameObject.SetActive(false);
                    KickButton.gameObject.SetActive(true);
                    break;
            }
        }

        // A first trophy replaces the rank bar. Without the trophy slot or any trophies, the bar
        // shows the member's own PVP rank; rank 15 passes 15 both to the rank-data lookup and to
        // the bar.
        if (trophy != null && model.Trophies.Count > 0) {
            trophy.gameObject.SetActive(true);
            RankPanel.gameObject.SetActive(false);
            trophy.Init(model.Trophies[0]);
        } else {
            if (trophy != null) trophy.gameObject.SetActive(false);
            RankPanel.gameObject.SetActive(true);
            RankPanel.initialize(Managers.Arena.GetRankData(model.PVPRank), model.PVPRank);
        }
    }

    public void setOnPromoteAction(Action<ServiceGuildMemberData> callback) {
        _OnPromoteAction = callback;
    }

    public void setOnDemoteAction(Action<ServiceGuildMemberData> callback) {
        _OnDemoteAction = callback;
    }

    public void setOnChallengeAction(Action<ServiceGuildMemberData> callback) {
        _OnChallengeAction = callback;
    }

    public void OnPromote() {
        if (_OnPromoteAction != null) {
            _OnPromoteAction(model);
        }
    }

    public void OnDemote() {
        if (_OnDemoteAction != null) {
            _OnDemoteAction(model);
        }
    }

    public void OnChallenge() {
        if (_OnChallengeAction != null) {
            _OnChallengeAction(model);
        }
    }

    public void OnPortraitClick() {
        Managers.Popup.Load<PlayerProfilePopup>().Init(model.UserID).Show();
    }
}
