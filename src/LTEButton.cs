/*
 * Shows the current event's campaign name and a ticking countdown, using a PVE event when one
 * exists and the PVP event otherwise. It hides itself when no event has time left or when the
 * countdown ends. Taps go to a callback set with SetOnTap.
 */
using System;
using UnityEngine;

using LanviMex.Data;
using LanviMex.Utils;

public class LTEButton : MonoBehaviour {
    public TMPro.TextMeshPro EventNameText;
    public TMPro.TextMeshPro TimeRemainingText;

    private int eventTimeRemaining;
    private float elapsedTime;

    private System.Action _OnTap = null;

    private ServiceEventData _event;
    private int _eventCampaignID;

    void Start() {
        var pveEventFount = (bool)Managers.Events.CurrentPVEEvent;
        _event = (pveEventFount) ? Managers.Events.CurrentPVEEvent : Managers.Events.CurrentPVPEvent;
        // The name comes from the event's first campaign, and an event without campaigns uses ID
        // 0.
        _eventCampaignID = (_event != null && _event.Campaigns.Count > 0) ? _event.Campaigns[0] : 0;
        if((bool)_event && Managers.Events.EventTimeLeft(_event.EventID) > 0) {
            gameObject.SetActive(true);
            var campaign = Managers.Mission.GetCampaign(_eventCampaignID);
            if(EventNameText != null && campaign != null) {
                EventNameText.text = campaign.Name;
            }
            eventTimeRemaining = Managers.Events.EventTimeLeft(_event.EventID);

            showTimeRemaining();
        }
        else {
            gameObject.SetActive(false);
            eventTimeRemaining = 0;
        }

        // Start reads the time left from Managers.Events only once, and Update then counts it down
        // locally.
        elapsedTime = 0;
    }
    
    void Update() {
        if(eventTimeRemaining > 0) {
            elapsedTime += Time.deltaTime;
            // Ticks once per second of accumulated frame time. Subtracting one keeps the
            // remainder, so 1.03 leaves 0.03 toward the next tick.
            if(elapsedTime > 1.0f) {
                eventTimeRemaining--;
                elapsedTime--;
                if(eventTimeRemaining > 0) {
                    showTimeRemaining();
                }
                else {
                    gameObject.SetActive(false);
                }
            }
        }
    }

    void showTimeRemaining() {
        ScreenUtil.ShowCountdown(TimeRemainingText, eventTimeRemaining, LocalizationUtil.LocalizeUI("Ended"), string.Empty, true);
    }

    public void SetOnTap(System.Action onTap) {
        _OnTap = onTap;
    }

    public void OnTap() {
        if(_OnTap != null) {
            _OnTap();
        }
    }
}
