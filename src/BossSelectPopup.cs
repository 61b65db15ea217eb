/*
 * Boss mission screen. Init loads one mission's energy cost, shown mastery, campaign title,
 * commander portrait and reward list, and wires the reward press callbacks. The start and
 * auto-battle buttons check energy; when it is short, they open a recharge popup and remember
 * which action was asked for in two flags. The next OnShow either reruns that action, if energy
 * now suffices, or drops the request. Callers supply the battle, auto-battle and cutscene handlers
 * through setters and the OnAutoBattle event.
 */
using UnityEngine;
using System;
using System.Linq;
using LanviMex.Data;
using TMPro;
using LanviMex.Utils;

public class BossSelectPopup : Popup
{
    public TextMeshPro[] EnergyCostTexts;
    public Transform[] EnergyIcons;
    public LeaderIsland Portrait;
    public CampaignTitleFrame CampaignTitleFrame;
    public MissionRewardList RewardsV2;
    public GameObject ChangePoolText;
    public GameObject[] WatchAdsButtons;
    public GameObject[] LootBoosterButtons;
    public GameObject AutoBattleButton;

    public GameObject LeaderInfoPopupPrefab;

    private LeaderInfoPopup _InfoPopup;
    public LeaderInfoPopup InfoPopup {
        get {
            if (_InfoPopup == null) {
                _InfoPopup = Managers.Popup.Load<LeaderInfoPopup>(LeaderInfoPopupPrefab);
                _InfoPopup.DontDestroyOnHide = true;
            }
            return _InfoPopup;
        }

        private set {
            _InfoPopup = value;
        }
    }

    Card card;

    public event Action<int> OnAutoBattle;
    private int MissionID;
    private int EnergyCost;
    private int Mastery;
    private Action<int> _OnStartBattle;
    private Action<Mission> _OnPlayCutscene;

    private bool _startClicked = false;
    private bool _autoClicked = false;

    public BossSelectPopup Init(int missionID)
    {
        base.Init();
        _startClicked = false;
        MissionID = missionID;
        ServiceMissionData unlockedMission = Managers.Mission.UnlockedMissionData(MissionID);
        EnergyCost = unlockedMission.EnergyReq;
        // Mastery is the mission level minus one; reward tiers below it get card info and trait
        // previews.
        Mastery = unlockedMission.Level - 1;

        Campaign campaign = Managers.Mission.GetCampaign(unlockedMission.CampaignID);
        CampaignTitleFrame.Init (campaign, missionID);

        card = Managers.Card.GetCardByID(unlockedMission.CommanderID);
        Portrait.Init(card, unlockedMission.CommanderLevel);
        Portrait.SetOnClick(() => ShowLeaderInfoPopup());

        foreach (TextMeshPro text in EnergyCostTexts)
        {
            text.text = unlockedMission.EnergyReq.ToString();
        }

        foreach (Transform icon in EnergyIcons) {
            // Icons shift left for two-digit costs: a cost of 9 puts x at 0.84 and a cost of 10
            // puts it at 0.68.
            icon.localPosition = new Vector3 (unlockedMission.EnergyReq < 10 ? 0.84f : 0.68f, icon.localPosition.y, icon.localPosition.z);
        }

		// When the mission's highest reward MinLevel is below its level, the shared pool from
		// config is shown instead, and ChangePoolText is made visible.
		if (unlockedMission.MasteryRewards.Max (x => x.MinLevel) < unlockedMission.Level) {
			RewardsV2.SetRewards (Managers.Player.ConfigData.MasteryRewards, unlockedMission.Level, false);
			ChangePoolText.SetActive (true);
		} else {
			RewardsV2.SetRewards (unlockedMission.MasteryRewards, unlockedMission.Level, false);
			ChangePoolText.SetActive (false);
		}
        RewardsV2.OnRewardClick = OnRewardClick;
        RewardsV2.OnRewardDown = OnRewardDown;
        RewardsV2.OnRewardUp = OnRewardUp;

        AutoBattleButton.SetActive(Managers.Player.AutoBattleEnabled);

        return this;
    }

    public override void OnShow()
    {
        base.OnShow();
        // For example, after a short-energy press opens the recharge popup, reshowing with enough
        // energy reruns the remembered action. With too little energy, the request is forgotten.
        if (_startClicked && Managers.Player.Energy >= EnergyCost) {
            gameObject.SetActive (false);
            // _startClicked stays true, so the rerun skips the recharge branch and goes straight
            // to the handler.
            if (_autoClicked) OnAutoBattleButton (); else OnStartBattle ();
        } else {
            _startClicked = false;
        }
    }

    public override void OnAfterShow ()
    {
        base.OnAfterShow ();

        Managers.Audio.PlaySound (card.LeaderGreetingSound);

		// Clears the pending unlocked-mission marker once this mission's popup has fully appeared.
		if (Managers.Mission.UnlockedMissionReward == MissionID) {
			Managers.Mission.UnlockedMissionReward = 0;
		}
	}

	public override void OnHide ()
    {
		base.OnHide ();

		Managers.Audio.StopSound (card.LeaderGreetingSound);
	}

	public void ShowInfoMessage()
	{
	}

	public void setOnPlayCutscene(Action<Mission> callback) {
		_OnPlayCutscene = callback;
	}

	public void PlayCutscene() {
		if (_OnPlayCutscene != null) {
			bool isSkipable = !Managers.Mission.IsUnseenMissionOutro (MissionID);
			_OnPlayCutscene (Managers.Mission.GetMission (MissionID));
		}
	}

    public void setOnStartBattle(Action<int> callback)
    {
        _OnStartBattle = callback;
    }

    public void OnStartBattle()
    {
        // Recharge opens only on a first press with too little energy. Any other press calls the
        // handler if one is set.
        if (!_startClicked && Managers.Player.Energy < EnergyCost) {
            _startClicked = true;
            _autoClicked = false;
            Managers.Popup.Load<RechargePopup> ().Init (false).Show ();
        } else if(_OnStartBattle != null)
        {
            _OnStartBattle(MissionID);
        }
    }

	public void OnAutoBattleButton() {
		if (!_startClicked && Managers.Player.Energy < EnergyCost) {
			_startClicked = true;
			_autoClicked = true;
			Managers.Popup.Load<RechargePopup> ().Init (false).Show ();
		} else if(OnAutoBattle != null) {
			OnAutoBattle (MissionID);
		}
	}

    public void ShowLeaderInfoPopup() {
        InfoPopup.ShowLevel = false;
        // ShowLevel is set before Init so the popup is configured before it is filled.
        InfoPopup.Init(new ServiceCardData(Portrait.model, Portrait.level), Portrait).Show();
    }

    private void OnRewardClick(MissionReward reward, int mastery)
    {
		// V2 rewards open card info whenever a card sprite exists. Other rewards open it only for
		// tiers below Mastery; higher tiers show a message instead.
		if (reward.V2) {
			if (reward.CardSprite != null) {
				var popup = Managers.Popup.Load<CardInfoPopup> ();
				popup.IsRewardCard = true;
				popup.Init (reward.CardSprite.CardData, reward.CardSprite, null);
				popup.Show ();
			}
		} else if (mastery >= Mastery) {
			Managers.Popup.Message (LocalizationUtil.getLocalizedString ("Messages/Boss Mastery Prizes Message", string.Empty)); 
		} else {
			var popup = Managers.Popup.Load<CardInfoPopup> ();
			popup.IsRewardCard = true;
			popup.Init (reward.CardSprite.CardData, reward.CardSprite, null);
			popup.Show ();
		}
    }

    private void OnRewardDown(MissionReward reward, int mastery)
    {
        // Traits show only while a reward below Mastery is held down; OnRewardUp hides them again.
        if (mastery < Mastery && reward.CardSprite != null)
            reward.CardSprite.ShowTraits();
    }

    private void OnRewardUp(MissionReward reward, int mastery)
    {
        if (mastery < Mastery && reward.CardSprite != null)
            reward.CardSprite.HideTraits();
    }
}
