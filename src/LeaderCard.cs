/*
 * Displays a commander card with its portrait, level, name, up to Skills.Length skill icons and a
 * new-hero badge. When locked, the portrait is greyed and the unlock requirement is shown.
 * Instantiate builds a card from the Resources prefab and runs Init, which loads stats and unlock
 * data for the card and level; UpdateLevel refreshes the stats later. The lock state and the
 * highlight frame can change at any time. A click marks the hero as seen, then calls the click or
 * select callback.
 */
using System;
using LanviMex.Utils;
using UnityEngine;

public class LeaderCard : MonoBehaviour {
    public tk2dSprite Frame;
    public tk2dSprite LevelFrame;
    public tk2dSprite Portrait;
    public TMPro.TextMeshPro LevelText;
    public TMPro.TextMeshPro NameText;
    public SkillDisplay[] Skills;
    public PVPTierBar LockedReq;
    public GameObject NewNotification;

    private System.Action _OnSelect;
    private System.Action _OnPurchase;

    private bool _isLocked;

    /// <summary>
    /// The level defaults to 1, and Init runs before the card is returned.
    /// </summary>
    public static LeaderCard Instantiate(LanviMex.Data.Card c, int l=1) {
        GameObject cp = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/LeaderCard"));
        LeaderCard card = cp.GetComponent<LeaderCard>();
        card.Init(c, l);

        return card;
    }

    public LanviMex.Data.Card model { get; private set; }
    public int level { get; private set; }
    public UnitIndex uid { get; private set; }
    public LanviMex.Data.CardLevelStats stats { get; private set; }
    public ServiceCommanderUnlockData unlockData { get; private set; }

    public bool IsLocked {
        get {
            return _isLocked;
        }
        set {
            SetLocked(value);
        }
    }

    private bool _IsHighlighted = false;
    public bool IsHighlighted {
        get {
            return _IsHighlighted;
        }
        set {
            // Sprites are swapped only on a change, so the card keeps its prefab frame until it is
            // first highlighted.
            if(_IsHighlighted != value) {
                _IsHighlighted = value;
                if(_IsHighlighted) {
                    Frame.SetSprite("leaderCard_hud_frame_yellow");
                    LevelFrame.SetSprite("leaderCard_hud_lvl_yellow");
                }
                else {
                    Frame.SetSprite("leaderCard_hud_frame_blue");
                    LevelFrame.SetSprite("leaderCard_hud_lvl_blue");
                }
            }
        }
    }

    public void Init(LanviMex.Data.Card c, int l=1) {
        // A null card only hides the texts; model, stats and unlock data stay as they were.
        if(c == null) {
            LevelText.gameObject.SetActive(false);
            NameText.gameObject.SetActive(false);
            return;
        }
        model = c;
        level = l;
        uid = UnitIndex.FromRaw(-1);
        stats = Managers.Card.GetCardStats(model.ID,level);
        unlockData = Managers.Card.GetCommanderUnlockData(model.ID);
        // Missing unlock data is replaced with an empty one so SetLocked can read it.
        if(unlockData == null) {
            unlockData = new ServiceCommanderUnlockData();
        }

        LevelText.gameObject.SetActive(true);
        NameText.gameObject.SetActive(true);

        LevelText.text = level.ToString();
        NameText.text = model.Name;

        UpdateSkills();

        if (NewNotification != null) {
            NewNotification.SetActive(false);
            // The badge shows only for cards with LeaderNoPVPDrop whose "HeroSeen_" key for this
            // ID is not yet 1. OnClick writes that 1.
            if (model.LeaderNoPVPDrop == true) {
                if(PlayerPrefs.GetInt("HeroSeen_" + model.ID) != 1) {
                    NewNotification.SetActive(true);
                }
                
            }            
        }
        
        Managers.Sprite.LoadSprite<tk2dSprite>(Portrait, c.LeaderPicture, c.BundleID);

        // Reapplies the current lock state so the requirement display uses this card's unlock
        // data. This also reruns UpdateSkills.
        SetLocked(_isLocked);
    }

    public void UpdateLevel(int l) {
        level = l;
        stats = Managers.Card.GetCardStats(model.ID,level);
        LevelText.text = level.ToString();
        UpdateSkills();
    }
    public void UpdateUID(UnitIndex id) {
        uid = id;
    }
    public void SetOnSelect(System.Action callback) {
        _OnSelect = callback;
    }
    public void SetOnPurchase(System.Action callback) {
        _OnPurchase = callback;
    }

    private System.Action _OnClick = null;

    public void SetOnClick(System.Action callback) {
        _OnClick = callback;
    }

    public void OnClick() {
        // Recorded before the callbacks so the badge stays hidden on later Inits. _OnClick takes
        // precedence, and _OnSelect runs only when no click callback is set.
        PlayerPrefs.SetInt("HeroSeen_" + this.model.ID, 1);
        if (NewNotification!=null){
            NewNotification.SetActive(false);
        }

        if(_OnClick != null) {
            _OnClick();
        }
        else if(_OnSelect != null) {
            _OnSelect();
        }
    }
    void SetLocked(bool locked) {
        _isLocked = locked;
        if(IsLocked) {
            ScreenUtil.SetGreyShader(Portrait.GetComponent<MeshRenderer>());
            if(LockedReq != null) {
                LockedReq.gameObject.SetActive(true);
                // CM-2653 If this commander isn't unlocked by a pvp rank, hide the tier bar as it is inaccurate!
                if(unlockData.IsReward) {
                    LockedReq.transform.Find("TierPlate").gameObject.SetActive(false);
                    LockedReq.transform.Find("TierIcon").gameObject.SetActive(false);
                    LockedReq.transform.Find("TierText").gameObject.SetActive(false);
                }
                else {
                    LockedReq.transform.Find("TierPlate").gameObject.SetActive(true);
                    LockedReq.transform.Find("TierIcon").gameObject.SetActive(true);
                    LockedReq.transform.Find("TierText").gameObject.SetActive(true);
                    // Rank data is read for at least rank 1, so a requirement of 0 reads rank 1,
                    // while the unclamped requirement is passed on.
                    ServicePVPLevelData pvpRank = Managers.Arena.GetRankData(Mathf.Max(unlockData.PVPLevelReq, 1));
                    LockedReq.initialize(pvpRank, unlockData.PVPLevelReq);
                }
            }
        }
        else {
            ScreenUtil.SetBlendShader(Portrait.GetComponent<MeshRenderer>());
            if(LockedReq != null) {
                LockedReq.gameObject.SetActive(false);
            }
        }

        UpdateSkills();
    }

    /// <summary>
    /// All icons are hidden first, so a locked card, or one with fewer skills than icons, leaves
    /// the rest hidden.
    /// </summary>
    private void UpdateSkills() {
        // Disable all skills
        for (int i = 0; i < Skills.Length; i++) {
            Skills[i].gameObject.SetActive(false);
        }

        if(IsLocked) {
            return;
        }

        // Enable the correct ones
        var total = stats.Skills;
        // The list is reversed in place so the last skills fill the first icons: five skills and
        // three icons show skills 5, 4 and 3. The second Reverse restores the order of
        // stats.Skills.
        total.Reverse();
        int count = Mathf.Min(total.Count,Skills.Length);
        for (int i = 0; i < count; i++) {
            Skills[i].gameObject.SetActive(true);
            Skills[i].Init(total[i]);
        }
        total.Reverse();
    }
}
