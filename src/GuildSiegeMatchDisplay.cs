/*
 * Shows the player's guild siege panel: either a message with a countdown, or a head-to-head score
 * display against the opposing guild. initialize chooses the panel from the siege status and event
 * phase, and it sets _timerEndTime and _eventPhase. A coroutine started in OnEnable reads those
 * fields every second to refresh each entry of TimerTexts. initialize dereferences
 * Managers.Guild.Guild, so the player must be in a guild when it is called.
 */
using System.Collections;
using UnityEngine;


public class GuildSiegeMatchDisplay : MonoBehaviour {

    public GameObject MessageContents;
    public GameObject MatchContents;

    public TMPro.TMP_Text MessageText;
    public TMPro.TMP_Text MessageText2;

    public TMPro.TMP_Text PlayerGuildNameText;
    public TMPro.TMP_Text PlayerGuildRankText;
    public Counter PlayerGuildPoints;
    public tk2dSprite PlayerGuildBadgeIcon;
    public tk2dUIProgressBar PlayerGuildBar;

    public TMPro.TMP_Text OpponentGuildNameText;
    public TMPro.TMP_Text OpponentGuildRankText;
    public Counter OpponentGuildPoints;
    public tk2dSprite OpponentGuildBadgeIcon;
    public tk2dUIProgressBar OpponentGuildBar;

    public Transform StatusBar;

    public TMPro.TextMeshPro[] TimerTexts;
    public GameObject Divider;

    private ServiceSiegeStatusData _siegeData = null;
    private ServiceEventData _eventData = null;
    private TSiegePhase _eventPhase;
    /// <summary>
    /// Deadline in game-time seconds that the timer counts toward; it stays 0 until initialize sets
    /// it.
    /// </summary>
    private long _timerEndTime = 0;

    #region Unity Methods

    private void OnEnable() {
        StartCoroutine(TimerRoutine());
    }

    #endregion

    public void initialize(ServiceEventData eventData, ServiceSiegeStatusData data, int playerPointsChange, int opponentPointsChange) {
        _siegeData = data;
        _eventData = eventData;

        PlayerGuildNameText.text = Managers.Guild.Guild.Name;

        int rank = 0;
        if(_siegeData != null) {
            // A nonzero final rank wins over the live rank; a rank of 0 reads N/A, and 3 reads #3.
            rank = _siegeData.EndRank == 0 ? _siegeData.PlayerGuildRank : _siegeData.EndRank;
        }

        PlayerGuildRankText.text = rank == 0 ? LanviMex.Utils.LocalizationUtil.LocalizeUI("N/A") : "#" + rank;
        PlayerGuildBadgeIcon.SetSprite(Managers.Guild.GetIcon(Managers.Guild.Guild.Icon).Name);

        // Both panels and the second message line are hidden and the divider is re-centred, so
        // repeated calls start from the same layout before one panel is turned back on.
        MessageContents.SetActive(false);
        MatchContents.SetActive(false);

        Divider.transform.localPosition = Vector3.zero;
        MessageText2.gameObject.SetActive(false);

        if (_siegeData == null) {
            MessageContents.SetActive(true);

            MessageText.SetText(LanviMex.Utils.LocalizationUtil.LocalizeUI("No active siege"));
            _timerEndTime = 0;
        } else {
            // The timer first defaults to GetSiegePhaseEndTime for this event; the branches below
            // may replace it.
            _eventPhase = Managers.GuildSiege.GetSiegePhase(_eventData);
            _timerEndTime = Managers.GuildSiege.GetSiegePhaseEndTime(_eventData);

            // Outside opt-in, a guild that is not taking part only sees the wait for the next
            // siege, and the early return skips the phase switch.
            if (_eventPhase != TSiegePhase.OptIn && !_siegeData.IsParticipating) {
                MessageContents.SetActive(true);
                MessageText.SetText(LanviMex.Utils.LocalizationUtil.LocalizeUI("Next Siege starts in:"));
                _timerEndTime = _eventData.ClaimEndTime;
                return;
            }

            switch (_eventPhase) {
                case TSiegePhase.OptIn:
                    MessageContents.SetActive(true);
                    MessageText2.gameObject.SetActive(true);
                    // A participating guild counts to the end of matchmaking; a guild that has not
                    // joined keeps the default from GetSiegePhaseEndTime.
                    if (_siegeData.IsParticipating) {
                        MessageText.SetText(LanviMex.Utils.LocalizationUtil.LocalizeMessage("Siege Starts in:"));
                        MessageText2.SetText(LanviMex.Utils.LocalizationUtil.LocalizeMessage("Prepare for the Siege! When this timer is up, guilds have 24 hours to battle their rival.", "Guild Siege Wait Message"));

                        _timerEndTime = _eventData.MatchmakingEndTime;
                    } else {
                        MessageText.SetText(LanviMex.Utils.LocalizationUtil.LocalizeMessage("Join the Siege!"));
                        MessageText2.SetText(LanviMex.Utils.LocalizationUtil.LocalizeMessage("Guilds must join the Siege during this phase to participate.", "Guild Siege Opt Message"));
                    }
                    break;
                case TSiegePhase.Matchmaking:
                case TSiegePhase.Prep:
                    MessageContents.SetActive(true);
                    MessageText.SetText(LanviMex.Utils.LocalizationUtil.LocalizeMessage("Siege Starts in:"));

                    _timerEndTime = _eventData.PrepEndTime;
                    break;
                case TSiegePhase.Battle:
                case TSiegePhase.Scoring:
                case TSiegePhase.Ended:
                    MatchContents.SetActive(true);

                    // Points are shown as they stood before this update: with 450 points and a
                    // change of 50, the counter starts at 400.
                    int startPoints = _siegeData.Points - playerPointsChange;
                    int startOppPoints = _siegeData.OpponentPoints - opponentPointsChange;

                    OpponentGuildNameText.text = _siegeData.OpponentGuildName;
                    rank = _siegeData.OpponentEndRank == 0 ? _siegeData.OpponentGuildRank : _siegeData.OpponentEndRank;
                    OpponentGuildRankText.text = rank == 0 ? LanviMex.Utils.LocalizationUtil.LocalizeUI("N/A") : "#" + rank;
                    OpponentGuildBadgeIcon.gameObject.SetActive(true);
                    OpponentGuildBadgeIcon.SetSprite(Managers.Guild.GetIcon(_siegeData.OpponentGuildIcon).Name);

                    PlayerGuildPoints.gameObject.SetActive(true);
                    PlayerGuildPoints.count = startPoints;
                    OpponentGuildPoints.gameObject.SetActive(true);
                    OpponentGuildPoints.count = startOppPoints;

                    // Both bars share one maximum, and each side gets a 100-point pad so a guild
                    // at 0 still shows a bar; scores of 400 and 300 give a maximum of 900 with
                    // values 500 and 400.
                    PlayerGuildBar.MaxValue = startPoints + startOppPoints + 200;
                    OpponentGuildBar.MaxValue = startPoints + startOppPoints + 200;

                    PlayerGuildBar.Value = startPoints + 100;
                    OpponentGuildBar.Value = startOppPoints + 100;
                    break;
            }
        }
    }

    private IEnumerator TimerRoutine() {
        while (true) {
            // In the scoring and ended phases a participating guild sees the label New Siege
            // Starts In; every other case shows the bare countdown.
            long timeLeft = _timerEndTime - Managers.GameTime.seconds;
            System.Array.ForEach(TimerTexts, x => {
                if (_eventPhase == TSiegePhase.Ended || _eventPhase == TSiegePhase.Scoring) {
                    if(_siegeData != null && _siegeData.IsParticipating) {
                        LanviMex.Utils.ScreenUtil.ShowCountdown(x, timeLeft, string.Empty, LanviMex.Utils.LocalizationUtil.LocalizeUI("New Siege Starts In:"));
                        return;
                    }
                }
                            
                LanviMex.Utils.ScreenUtil.ShowCountdown(x, timeLeft, string.Empty, string.Empty);
            });

            yield return new WaitForSeconds(1f);
        }
    }
}
