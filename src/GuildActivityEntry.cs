/*
 * Fills one activity-feed row. It picks a localized message template by activity type and
 * substitutes the acting user, the target user and the target's role name into its {0}, {1} and
 * {2} placeholders. It then shows the activity's unix time as a local short date.
 */
using System;
using TMPro;
using UnityEngine;
using LanviMex.Utils;

/// <summary>
/// One line of the guild's activity feed: who joined, left, was kicked, promoted or demoted, and
/// when.
/// </summary>
public class GuildActivityEntry : MonoBehaviour
{
    public TextMeshPro MessageText;
    public TextMeshPro DateText;

    public void init(ServiceGuildActivityData activity)
    {
        string message;
        // An unknown type leaves the message empty, so the row shows no text but still shows its
        // date.
        switch (activity.Type)
        {
            case ServiceGuildActivityData.TYPE_JOIN:
                message = LocalizationUtil.LocalizeMessage("{0} joined the guild.", "Guild Join Activity");
                break;
            case ServiceGuildActivityData.TYPE_KICK:
                message = LocalizationUtil.LocalizeMessage("{0} removed {1} from the guild.", "Guild Kick Activity");
                break;
            case ServiceGuildActivityData.TYPE_LEAVE:
                message = LocalizationUtil.LocalizeMessage("{0} left the guild.", "Guild Leave Activity");
                break;
            case ServiceGuildActivityData.TYPE_PROMOTE:
                message = LocalizationUtil.LocalizeMessage("{0} promoted {1} to {2}.", "Guild Promote Activity");
                break;
            case ServiceGuildActivityData.TYPE_DEMOTE:
                message = LocalizationUtil.LocalizeMessage("{0} demoted {1} to {2}.", "Guild Demote Activity");
                break;
            default:
                message = string.Empty;
                break;
        }

        // Plain Replace is used instead of string.Format, so a template without some placeholder,
        // or a localized text with other braces, cannot throw a FormatException. A null name makes
        // Replace drop that placeholder.
        MessageText.text = message.Replace("{0}", activity.UserName).Replace("{1}", activity.TargetUserName).Replace("{2}", roleName(activity.TargetRole));
        // The activity time is in unix seconds and is shown as a local date.
        DateText.text = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(activity.Timestamp).ToLocalTime().ToShortDateString();
    }

    private string roleName(int role)
    {
        // Any role other than leader or officer, including zero, is shown as Member, so every
        // template that uses {2} gets some role name.
        switch (role)
        {
            case ServiceGuildMemberData.ROLE_LEADER:
                return LocalizationUtil.LocalizeUI("Leader");
            case ServiceGuildMemberData.ROLE_OFFICER:
                return LocalizationUtil.LocalizeUI("Officer");
            default:
                return LocalizationUtil.LocalizeUI("Member");
        }
    }
}
