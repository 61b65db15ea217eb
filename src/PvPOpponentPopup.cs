/*
 * Shows the current arena opponent's name, rank, rewards and refresh cost, with buttons to fight
 * or to pay for a new opponent. A fight attempted with no stamina opens a recharge popup and
 * remembers the attempt; when this popup is shown again with stamina, OnShow starts the fight
 * itself. Fighting and refreshing go through async arena requests, with touch turned off until the
 * reply comes back. A successful refresh swaps the opponent with a slide animation, and the view
 * also redraws on the "HUNTING_RIVALS_UPDATED" message for as long as the object exists.
 */
using UnityEngine;
using System;
using System.Collections;
using TMPro;
using LanviMex.Utils;


public class PvPOpponentPopup : Popup
{
    public TextMeshPro OpponentNameText;
    public PVPTierBar OppRankIcons;
    public TextMeshPro CoinRewardText;
    public TextMeshPro BattlePointsRewardText;
    public TextMeshPro[] RefreshCostTexts;
    public tk2dSprite TokenRewardSprite;
    public LeaderIsland OppIsland;

    private Action _OnFight;
    private Action _OnRefresh;

    private ServiceOpponentData Opponent;

    /// <summary>
    /// Set when a fight was blocked by zero stamina. OnShow reads it and clears it when stamina is
    /// still zero.
    /// </summary>
    private bool _startClicked;

    public GameObject LeaderInfoPopupPrefab;

    LeaderInfoPopup _InfoPopup;
    public LeaderInfoPopup InfoPopup { get { if (_InfoPopup == null) { _InfoPopup = Managers.Popup.Load<LeaderInfoPopup>(LeaderInfoPopupPrefab); _InfoPopup.DontDestroyOnHide = true; } return _InfoPopup; } private set { _InfoPopup = value; } }

    private void Awake()
    {
        // Paired with RemoveListener in OnDestroy, so a destroyed popup gets no further messages.
        Messenger.AddListener("HUNTING_RIVALS_UPDATED", OnOpponentUpdate);
    }

    private void OnDestroy()
    {
        Messenger.RemoveListener("HUNTING_RIVALS_UPDATED", OnOpponentUpdate);
    }

    public PvPOpponentPopup Init()
    {
        base.Init();

        Background = Color.clear;
        _startClicked = false;
        // Snapshot of the arena's opponent. Refresh replies overwrite it, and every redraw reads
        // from it.
        Opponent = Managers.Arena.PVPOpponent;

        OnOpponentUpdate();
        return this;
    }

    public override void OnShow()
    {
        base.OnShow();

        // After recharging, stamina above zero resumes the fight. The popup is deactivated first
        // so it does not stay on screen.
        if (_startClicked && Managers.Player.Stamina > 0)
        {
            this.gameObject.SetActive(false);
            OnFight();
        }
        else
        {
            _startClicked = false;
        }
    }

    public void setOnFight(Action callback)
    {
        _OnFight = callback;
    }

    public void OnFight()
    {
        // Only the first blocked attempt opens the recharge popup; once the flag is set, the else
        // branch runs and the battle request goes out.
        if (!_startClicked && Managers.Player.Stamina == 0)
        {
            _startClicked = true;
            RechargePopup popup = Managers.Popup.Load<RechargePopup>(null);
            popup.Init(true).Show();
        }
        else
        {
            // On success, touch stays off when a fight callback exists, because that callback
            // takes over.
            IsTouchEnabled = false;
            Managers.Arena.StartArenaBattle((StartArenaBattleResponse res) => {
                if (res.Response.Result)
                {
                    if (_OnFight != null)
                    {
                        _OnFight();
                    }
                    else
                    {
                        IsTouchEnabled = true;
                    }
                }
                else
                {
                    IsTouchEnabled = true;
                    CallToActionPopup popup = Managers.Popup.Load<CallToActionPopup>(null);
                    popup.Init(LocalizationUtil.LocalizeUI("Invalid Deck", null),
                        LocalizationUtil.LocalizeUI("Your active deck is not valid.", null),
                        LocalizationUtil.LocalizeUI("Edit Deck", null),
                        "icon_pack1", null, false);
                    // Navigation to Edit Deck is registered as an on-hide callback inside the
                    // action. It runs only after the player taps the action and the popup then
                    // closes.
                    popup.setOnAction((CallToActionPopup y) =>
                    {
                        popup.setOnHide((Popup a) =>
                        {
                            Managers.Screen.NavigateTo(TScreen.EditDeck);
                        });
                    });
                    popup.Show();
                }
            });
        }
    }

    public void setOnRefresh(Action callback)
    {
        _OnRefresh = callback;
    }

    public void OnRefresh()
    {
        IsTouchEnabled = false;

        // Equal coins are enough: with 100 coins and a cost of 100, the refresh goes ahead.
        if (Managers.Player.SoftCurrency < Opponent.RefreshCost)
        {
            IsTouchEnabled = true;
            Managers.Popup.Message(LocalizationUtil.getLocalizedString("Messages/Not Enough Coins Refresh Message", string.Empty));
        }
        else
        {
            Managers.Audio.PlaySound("PvP/cardbabies_refresh_opponent");
            IsTouchEnabled = false;
            Managers.Arena.RefreshArenaOpponent((RefreshArenaOpponentResponse res) =>
            {
                // Re-enabled on any reply; on success, the animation turns it off again at once.
                IsTouchEnabled = true;
                if (res.Response.Result)
                {
                    Opponent = res.Opponent;
                    StartCoroutine(AnimateOpponentUpdate());
                    if (_OnRefresh != null)
                    {
                        _OnRefresh();
                    }
                }
            });
        }
    }

    /// <summary>
    /// The four moves on x are relative and sum to zero: -1, +7, -7, +1. The opponent is redrawn
    /// after 0.6 s, while the island is 6 units to the right, and the whole run takes 0.95 s.
    /// </summary>
    IEnumerator AnimateOpponentUpdate()
    {
        IsTouchEnabled = false;
        Go.addTween(new GoTween(OppIsland.transform, 0.1f, new GoTweenConfig().position(new Vector3(-1.0f, 0.0f, 0.0f), true).setEaseType(GoEaseType.QuadOut)));
        yield return new WaitForSeconds(0.1f);
        Go.addTween(new GoTween(OppIsland.transform, 0.25f, new GoTweenConfig().position(new Vector3(7.0f, 0.0f, 0.0f), true).setEaseType(GoEaseType.QuadIn)));
        yield return new WaitForSeconds(0.5f);
        OnOpponentUpdate();
        Go.addTween(new GoTween(OppIsland.transform, 0.25f, new GoTweenConfig().position(new Vector3(-7.0f, 0.0f, 0.0f), true).setEaseType(GoEaseType.QuadIn)));
        yield return new WaitForSeconds(0.25f);
        Go.addTween(new GoTween(OppIsland.transform, 0.1f, new GoTweenConfig().position(new Vector3(1.0f, 0.0f, 0.0f), true).setEaseType(GoEaseType.QuadOut)));
        yield return new WaitForSeconds(0.1f);
        IsTouchEnabled = true;
    }

    private void OnOpponentUpdate()
    {
        string oppName = Opponent.Name;
        // Names over 9 characters show their first 8 plus "...", so "ABCDEFGHIJ" becomes
        // "ABCDEFGH..."; a 9-character name is shown whole.
        if (oppName.Length > 9)
        {
            oppName = Opponent.Name.Substring(0, 8) + "...";
        }
        OpponentNameText.text = oppName;

        OppIsland.Init(Managers.Card.GetCardByID(Opponent.Commander.CardID), Opponent.Commander.Level);
        OppIsland.SetOnClick(() => ShowOppLeaderInfoPopup());
        CoinRewardText.text = "+" + Opponent.GoldReward;
        BattlePointsRewardText.text = "+" + Opponent.PointsReward;
        foreach (TextMeshPro text in RefreshCostTexts)
        {
            text.text = Opponent.RefreshCost.ToString();
        }

        // With no token reward, the sprite is hidden.
        TokenRewardSprite.gameObject.SetActive(Opponent.LeaderTokenIDReward > 0);
        if (Opponent.LeaderTokenIDReward > 0)
        {
            LanviMex.Data.Card leaderReward = Managers.Card.GetCardByID(Opponent.LeaderTokenIDReward);
            Managers.Sprite.LoadSprite<tk2dSprite>(TokenRewardSprite, leaderReward.LeaderPictureToken, leaderReward.BundleID);
        }

        // Levels below 1 look up rank 1, while the icons still get the raw level.
        ServicePVPLevelData oppRank = Managers.Arena.GetRankData(Mathf.Max(Opponent.Level, 1));
        OppRankIcons.initialize(oppRank, Opponent.Level);
    }

    public void ShowOppLeaderInfoPopup()
    {
        // Level is hidden for the opponent; it is set each time because the same popup instance is
        // reused.
        InfoPopup.ShowLevel = false;
        InfoPopup.Init(new ServiceCardData(OppIsland.model, OppIsland.level), OppIsland).Show();
    }
}
