/*
 * Keeps a countdown on the guild siege button current while it is active. OnEnable starts a
 * coroutine that reads the siege event and phase every second. It picks the deadline and label
 * from the phase and from whether the player's guild takes part. The timer frame hides while no
 * siege event exists.
 */
using LanviMex.Utils;
using System.Collections;
using TMPro;
using UnityEngine;


public class GuildSiegeButton : MonoBehaviour {
    public GameObject TimerFrame;
    public TextMeshPro TimerText;

    #region Unity Methods

    private void OnEnable() {
        // Deactivating the GameObject stops this coroutine, and each later enable starts a new
        // one.
        StartCoroutine(SiegeTimer());
    }

    #endregion

    private IEnumerator SiegeTimer() {
        while (true) {
            ServiceEventData siege = Managers.GuildSiege.SiegeEvent;
            if (siege == null) {
                TimerFrame.gameObject.SetActive(false);
            } else {
                TimerFrame.gameObject.SetActive(true);

                long timeLeft;
                switch (Managers.GuildSiege.GetSiegePhase()) {
                    case TSiegePhase.OptIn:
                        timeLeft = siege.OptInEndTime - Managers.GameTime.seconds;
                        ScreenUtil.ShowCountdown(TimerText, timeLeft, string.Empty, LocalizationUtil.LocalizeUI("Join:"));
                        break;
                    case TSiegePhase.Matchmaking:
                    case TSiegePhase.Prep:
                        // During matchmaking and prep, a participating guild counts down to the
                        // battle at PrepEndTime; others count down to ClaimEndTime, labelled as
                        // the next siege.
                        if (Managers.GuildSiege.SiegeStatus != null && Managers.GuildSiege.SiegeStatus.IsParticipating) {
                            timeLeft = siege.PrepEndTime - Managers.GameTime.seconds;
                            ScreenUtil.ShowCountdown(TimerText, timeLeft, string.Empty, LocalizationUtil.LocalizeUI("Battle in:"));
                        } else {
                            timeLeft = siege.ClaimEndTime - Managers.GameTime.seconds;
                            ScreenUtil.ShowCountdown(TimerText, timeLeft, string.Empty, LocalizationUtil.LocalizeUI("Next Siege In:"));
                        }
                        break;
                    default:
                        // Any later phase: participants count to EndTime with no label, and
                        // everyone else counts to ClaimEndTime.
                        string label = string.Empty;
                        if (Managers.GuildSiege.SiegeStatus != null && Managers.GuildSiege.SiegeStatus.IsParticipating) {
                            timeLeft = siege.EndTime - Managers.GameTime.seconds;
                        } else {
                            timeLeft = siege.ClaimEndTime - Managers.GameTime.seconds;
                            label = "Next Siege In:";
                        }
                        ScreenUtil.ShowCountdown(TimerText, timeLeft, LocalizationUtil.LocalizeUI("Ended"), label, false, true);
                        break;
                }
            }

            yield return new WaitForSeconds(1f);
        }
    }
}
