/*
 * Shows a once-per-second countdown to the end of the current hero squad event, and hides the
 * timer frame when there is no such event.
 */
using LanviMex;
using LanviMex.Utils;
using LanviMex.Data;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class HeroSquadButton : MonoBehaviour
{
  public GameObject TimerFrame;
  public TextMeshPro TimerText;

  private void OnEnable()
  {
    // Unity stops a behaviour's coroutines when its GameObject is deactivated. Starting the loop
    // on each enable therefore restarts it after the button is shown again.
    StartCoroutine(HeroSquadEventTimer());
  }

  private IEnumerator HeroSquadEventTimer()
  {
    while (true)
    {
      ServiceEventData squad = Managers.Events.CurrentHeroSquadEvent;
      if (squad == null)
      {
        TimerFrame.gameObject.SetActive(false);
      }
      else
      {
        TimerFrame.gameObject.SetActive(true);
        long timeLeft = squad.EndTime - DorvaDex.AbstractManagers.GameTime.seconds;

        ScreenUtil.ShowCountdown(TimerText, timeLeft, 
          LocalizationUtil.LocalizeUI("Ended"),
          string.Empty, 
          true,
          true
        );
      }

      yield return new WaitForSeconds(1.0f);
    }
  }
}
