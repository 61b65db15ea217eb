/*
 * Age prompt with four buttons. Each button stores an age bucket value (10, 20, 35 or 50) in
 * PlayerPrefs "user_age" and on the player. It then sends a nav_actions analytics event tagged
 * with the bucket and the origin given to Init, passes the age to the accept callback, and hides
 * the popup. The link buttons open the conduct page in a browser, or the privacy or terms window
 * through the platform SDK. They log the same kind of event and then pass the link type to an
 * optional callback.
 */
using System;
using System.Collections.Generic;
using LanviMex.Utils;
using UnityEngine;

public class COPPACompliancePopup : Popup
{

	[Header ("References")]
	public TMPro.TextMeshPro MessageText;

    private string trackOrigin;

    private Action<int> _OnAcceptAction;
    private Action<string> _OnLinkAction;

    /// <summary>
    /// The origin defaults to "game_load" and is reported in every event this popup sends.
    /// </summary>
    public COPPACompliancePopup Init(string trackOrigin = "game_load")
    {
        base.Init();
        this.trackOrigin = trackOrigin;

        return this;
    }

    public void setOnAcceptAction(Action<int> callback) {
        _OnAcceptAction = callback;
    }

    public void OnAge1() {
        SetAge(10, "age-1");
    }

    public void OnAge2() {
        SetAge(20, "age-2");
    }

    public void OnAge3() {
        SetAge(35, "age-3");
    }

    public void OnAge4() {
        SetAge(50, "age-4");
    }

    private void SetAge(int age, string tracking) {
        PlayerPrefs.SetInt("user_age", age);
        Managers.Player.SetPlayerAge(age);

        Managers.Analytics.SendBasicEvent("nav_actions", new Dictionary<string, object> {
            { "nav_element_name", "age_prompt" },
            { "sub_nav_element_name", tracking },
            { "origin", trackOrigin },
            { "result", "tap" }
        });

        // The accept callback runs before Hide and receives the stored bucket value.
        if (_OnAcceptAction != null) {
            _OnAcceptAction(age);
        }
        Hide();
	}

    public void setOnLinkAction(Action<string> callback) {
        _OnLinkAction = callback;
    }

    public void OnEULAClick() {
        OnLinkAction ("eula");
    }

    public void OnPrivacyClick() {
        OnLinkAction ("privacy");
        
    }

    public void OnTermsClick() {
        OnLinkAction ("terms");
    }

    public void OnLinkAction(string type) {
        string baseWebsite = "http://www.kongregate.com";
        // An unknown type opens nothing but still sends the event, with an empty sub-element name,
        // and still calls the link callback.
        string sub_nav_element_name = string.Empty;
        switch (type) {
            case "eula":
                sub_nav_element_name = "eula_link";
                PlatformUtil.OpenWebLinkInBrowser(baseWebsite + "/pages/conduct");
                break;
            case "privacy":
                KongregateAPI.GetAPI().Mobile.OpenKongregateWindow("privacy");
                sub_nav_element_name = "privacy_policy_link";
                break;
            case "terms":
                KongregateAPI.GetAPI().Mobile.OpenKongregateWindow("terms");
                sub_nav_element_name = "tos_link";
                break;
            default:
                break;
        }

        Managers.Analytics.SendBasicEvent("nav_actions", new Dictionary<string, object> {
            { "nav_element_name", "age_prompt" },
            { "sub_nav_element_name", sub_nav_element_name },
            { "origin", trackOrigin },
            { "result", "tap" }
        });


        if (_OnLinkAction != null) {
            _OnLinkAction (type);
        }
    }
}
