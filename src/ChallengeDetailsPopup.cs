/*
 * Shows one timed challenge event in a popup. Init stores the event model and fills the title,
 * description, image, energy and reward widgets, and an "EVENTS_UPDATED" message re-fetches the
 * model by its ID and redraws them. Each frame, Update recomputes the countdown to the start or
 * end time and redraws the timer only when the value changes. A tap checks the time window and
 * energy, may show a recharge or one-time speech popup, then hides this popup and asks the
 * challenge manager to start, moving to combat on success.
 */
using TMPro;
using UnityEngine;
using LanviMex.Utils;
using DorvaDex;

public class ChallengeDetailsPopup : Popup {

    public tk2dSlicedSprite		TitleFrame;
    public TextMeshPro			TitleText;
    public TextMeshPro			TimerText;
    public TextMeshPro			DescriptionText;
    public AssetPrefab			ImageAsset;

    public ChallengeEnergyBar	EnergyBar;
    public EventPointsDisplay	PointsDisplay;

    public ChallengeRewardDisplay RewardDisplay;

    public AssetPrefab[]		EnergyIconAssets;
    public TextMeshPro[]		EnergyCostTexts;


    /// <summary>
    /// Null until Init; Update and Reload return early while it is null, but RefreshDisplay and
    /// ChallengeOnTap read it without a check.
    /// </summary>
    private ServiceEventData model = null;


    private bool challengeStarted = false;
    private long timeRemaining = 0;


    public ChallengeDetailsPopup Init(ServiceEventData data) {
        base.Init();

        model = data;

        RefreshDisplay();
        
        return this;
    }

    void Awake() {
        Messenger.AddListener("EVENTS_UPDATED", Reload);
    }

    void OnDestroy() {
        Messenger.RemoveListener("EVENTS_UPDATED", Reload);
    }

    void Update() {
        if (model == null) return;

        // Strict comparison, so at exactly StartTime the challenge still counts as not started.
        challengeStarted = AbstractManagers.GameTime.seconds > model.StartTime;

        long eventJudgementTime = challengeStarted ? model.EndTime : model.StartTime;

        // Skips work when the second has not changed; once a negative value is stored, the next
        // check returns every frame and the timer text stays as last drawn.
        if (timeRemaining == eventJudgementTime - AbstractManagers.GameTime.seconds) return;
        if (timeRemaining < 0) return;

        // Example: StartTime 100, EndTime 500; at time 50 this is 50 until start, at time 200 it
        // is 300 until end.
        timeRemaining = eventJudgementTime - AbstractManagers.GameTime.seconds;

        RefreshCountdownDisplay();
    }

    private void Reload() {
        if (model == null) return;

        // Replaces the held model with the manager's current copy for the same event ID.
        model = Managers.Events.GetEvent(model.EventID);

        RefreshDisplay();
    }

    void RefreshCountdownDisplay() {
        if (TimerText == null) return;

        ScreenUtil.ShowCountdown(TimerText, timeRemaining, challengeStarted == true ? LocalizationUtil.LocalizeUI("Ended", null) : string.Empty, challengeStarted == true ? string.Empty : LocalizationUtil.LocalizeUI("Starts in", null) + " ", challengeStarted, challengeStarted);
    }

    void RefreshDisplay() {
        TitleText.text = model.ChallengeData.Name;
        TitleText.ForceMeshUpdate();
        float totalLineWidth = 0.0f;
        // Width is the left plus right margins plus each rendered line's width, e.g. margins 0.1
        // and 0.1 with lines of 2.0 and 1.5 give 3.7.
        totalLineWidth = (this.TitleText.textContainer.margins.x + this.TitleText.textContainer.margins.z);
        for (int i = 0; i < this.TitleText.textInfo.lineCount; ++i)
        {
            totalLineWidth += this.TitleText.textInfo.lineInfo[i].lineExtents.max.x - this.TitleText.textInfo.lineInfo[i].lineExtents.min.x;
        }
       
        // The text container is never narrower than 5.0 units.
        this.TitleText.textContainer.width = Mathf.Max(totalLineWidth, 5.0f); // 5.0f 최소 사이즈

        this.TitleText.ForceMeshUpdate();
        // Frame width is 100 times the unclamped text width, at least 500: 3.7 gives 500, 6.2
        // gives 620.
        this.TitleFrame.dimensions = new Vector2(Mathf.Max(500.0f, totalLineWidth * 100.0f), this.TitleFrame.dimensions.y);

        DescriptionText.text = model.ChallengeData.Description;

        ImageAsset.LoadAsset(model.ImagePrefab, "Prefabs/", "Prefabs/LoadWheel");

        EnergyBar.initialize(model.ChallengeData);
        PointsDisplay.initialize(model);
        RewardDisplay.initialize(model);

        // energy icon and cost text
        foreach (AssetPrefab icon in EnergyIconAssets) {
            // A fresh local per iteration, so each load callback activates its own icon.
            AssetPrefab energyIcon = icon;
            // Icons start hidden and appear only when their asset load calls back; with no
            // EnergyAsset they stay hidden.
            energyIcon.gameObject.SetActive(false);

            if (model.ChallengeData.EnergyAsset != null) {

                energyIcon.SetCallback((GameObject go) => {
                    energyIcon.gameObject.SetActive(true);
                });

                energyIcon.LoadAsset(model.ChallengeData.EnergyAsset, "Prefabs/", "Prefabs/LoadWheel");
            }
        }

        foreach (TextMeshPro text in EnergyCostTexts) {
            text.text = model.ChallengeData.BattleEnergyCost.ToString();
        }

    }

    public void ChallengeOnTap() {
        if (model.StartTime > AbstractManagers.GameTime.seconds) {
            Managers.Popup.Message(LocalizationUtil.LocalizeMessage("Challenge starts soon!", null));
            return;
        }

        if (model.EndTime < AbstractManagers.GameTime.seconds) {
            Managers.Popup.Message(LocalizationUtil.LocalizeMessage("Challenge has ended.", null));
            return;
        }

        // check energy and show recharge/message popup
        if (model.ChallengeData.Energy < model.ChallengeData.BattleEnergyCost) {
            int refillCost = model.ChallengeData.EnergyRefillCost;
            string name = model.ChallengeData.EnergyName;

            if (refillCost > 0) {
                Managers.Popup.Load<RechargePopup>().Init(refillCost, name, () => {
                    Managers.Store.RechargeChallengeEnergy(model.ChallengeData.ChallengeID);
                }).Show();
            } else {
                string message = LocalizationUtil.LocalizeMessage("Wait for {x} to refill!", "Challenge Wait Message");
                message = message.Replace("{x}", name);
                Managers.Popup.Message(message);
            }

            return;
        }

        // The speech plays only the first time per challenge ID, and is marked as shown before it
        // opens.
        if (!Managers.Challenge.HasDisplayedDialog(model.ChallengeData.ChallengeID) && model.ChallengeData.Speech != null) {
            Managers.Challenge.SetDisplayedDialog(model.ChallengeData.ChallengeID);

            CharacterSpeechPopup speecPopup = Managers.Popup.Load<CharacterSpeechPopup>().Init(model.ChallengeData.Speech.Lines, false);

            speecPopup.setOnHide((a) => {
                Hide();
                StartChallenge();
            });

            speecPopup.Show();
        } else {
            // Starting waits for the hide callback, so the request is sent after this popup has
            // closed.
            setOnHide((a) => {
                StartChallenge();
            });

            Hide();
        }
    }

    void StartChallenge() {
        // block touch input
        IsTouchEnabled = false;
        Managers.Screen.TouchEnabled = false;

        LoadingPopup loading = Managers.Popup.Loading(LocalizationUtil.LocalizeUI("Loading...", "Loading..."));

        Managers.Challenge.StartChallenge(model.ChallengeData.ChallengeID, (StartChallengeResponse res) => {
            loading.Hide();

            if (res.Response.Result) {
                Managers.Screen.NavigateTo(TScreen.Combat);
            }
            else {
                Managers.Screen.TouchEnabled = true;
            }
        });
    }

    private System.Action _onCancel;

    public void SetOnCancel(System.Action callback) {
        _onCancel = callback;
    }

    /// <summary>
    /// Hides the popup and, once hidden, runs the callback given to SetOnCancel if one was set.
    /// </summary>
    public void OnCancel() {
        setOnHide((a) => {
            if (_onCancel != null) {
                _onCancel();
            }
        });

        Hide();
    }
}
