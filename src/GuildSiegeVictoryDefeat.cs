using TMPro;
using UnityEngine;
using LanviMex.Utils;

/// <summary>
/// The outcome of a guild siege: victory or defeat, and both guilds with their names, badges and
/// points. It shows the siege just ended or one from the history.
/// </summary>
public class GuildSiegeVictoryDefeat : MonoBehaviour
{
    public GameObject Victory;
    public GameObject Defeat;
    public TextMeshPro TitleText;
    public TextMeshPro PlayerGuildNameText;
    public tk2dSprite PlayerGuildBadge;
    public TextMeshPro PlayerPointsText;
    public TextMeshPro OpponentGuildNameText;
    public tk2dSprite OpponentGuildBadge;
    public TextMeshPro OpponentPointsText;

    /// <summary>
    /// index 0 is the latest siege in the history; older ones are titled with their date.
    /// </summary>
    public void Init(ServiceSiegeHistoryData history, int index)
    {
        TitleText.text = (index == 0) ? LocalizationUtil.LocalizeUI("Last Siege") : history.Date;
        show(history.IsWin, history.Points, history.OpponentGuildName, history.OpponentGuildIcon, history.OpponentPoints);
    }

    /// <summary>
    /// The siege just ended is won with more points than the opponent.
    /// </summary>
    public void Init(ServiceSiegeStatusData status)
    {
        TitleText.text = LocalizationUtil.LocalizeUI("Siege Over");
        show(status.Points > status.OpponentPoints, status.Points, status.OpponentGuildName, status.OpponentGuildIcon, status.OpponentPoints);
    }

    private void show(bool isWin, int points, string opponentName, int opponentIcon, int opponentPoints)
    {
        Victory.SetActive(isWin);
        Defeat.SetActive(!isWin);

        PlayerGuildNameText.text = Managers.Guild.Guild.Name;
        PlayerGuildBadge.SetSprite(Managers.Guild.GetIcon(Managers.Guild.Guild.Icon).Name);
        PlayerPointsText.text = points.ToString();

        OpponentGuildNameText.text = opponentName;
        OpponentGuildBadge.SetSprite(Managers.Guild.GetIcon(opponentIcon).Name);
        OpponentPointsText.text = opponentPoints.ToString();
    }
}
