/*
 * Shows, side by side, the hero squad event bonuses of the local player and of the upcoming
 * challenge opponent. Init resets both sides and stores the level. It must run before the popup is
 * shown, because OnAfterShow reads the flags it clears. OnAfterShow then starts two independent
 * server requests. Each response stores its data, sets its flag and builds its column, so the two
 * sides can finish in either order. Non-drop bonuses become rows in a scrolling list, while the
 * player's item drop bonus appears once as a total with an icon, a multiplier and tooltip text.
 */
using LanviMex.Utils;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// Popup that shows battle vs the hereo squad event bonuses for the player and his upcoming challenge opponent
/// </summary>
public class HeroSquadBattlePopup : Popup
{
    // Player
    public TextMeshPro PlayerNameText;
    public tk2dUIScrollableArea PlayerBonusScroller;
    public tk2dUILayoutContainerSizer PlayerBonusContainer;
    public TextMeshPro PlayerNoEntriesText;
    public AssetPrefab PlayerItemDropIcon;
    public TextMeshPro PlayerItemDropBonusText;
    public GameObject PlayerLoading;    
    // Opponent
    public TextMeshPro OpponentNameText;
    public tk2dUIScrollableArea OpponentBonusScroller;
    public tk2dUILayoutContainerSizer OpponentBonusContainer;
    public TextMeshPro OpponentNoEntriesText;
    public AssetPrefab OpponentItemDropIcon;
    public TextMeshPro OpponentItemDropBonusText;
    public GameObject OpponentLoading;
    // Bonus Entry
    public GameObject BonusEntryPrefab;
    // Save Data
    List<ServiceHeroTrainingBoostLevelData> _opponentBonuses;
    /// <summary>
    /// Set once the opponent response has been handled, so OnAfterShow skips the request until Init
    /// clears it again.
    /// </summary>
    bool _opponentInitialized;                            
    List<ServiceDeckCommanderData> _playerCommanders;
    /// <summary>
    /// First drop-type entry of the player's boost totals; it stays null when there is none, which
    /// keeps the drop icon and text hidden.
    /// </summary>
    ServiceHeroTrainingBoostLevelData _playerTotalDropBonus;    
    /// <summary>
    /// Text for ShowPlayerItemDropBonusTooltip; it stays empty from Init until a drop bonus is
    /// found.
    /// </summary>
    string _playerItemDropBonusTooltipText;
    bool _playerInitialized;
    /// <summary>
    /// Level sent with the opponent bonus request.
    /// </summary>
    int _level;

    /// <summary>
    /// Initialize the popup
    /// </summary>    
    public HeroSquadBattlePopup Init(string opponentName, int level)
    {
        // parent
        base.Init();
        // opponent        
        OpponentLoading.SetActive(false);
        OpponentNoEntriesText.gameObject.SetActive(false);
        OpponentItemDropIcon.gameObject.SetActive(false);
        OpponentItemDropBonusText.gameObject.SetActive(false);
        // player
        PlayerLoading.SetActive(false);
        PlayerNoEntriesText.gameObject.SetActive(false);
        PlayerItemDropIcon.gameObject.SetActive(false);
        PlayerItemDropBonusText.gameObject.SetActive(false);
        // reset                                
        _opponentBonuses = null;
        _opponentInitialized = false;                
        _playerCommanders = null;
        _playerTotalDropBonus = null;
        _playerItemDropBonusTooltipText = string.Empty;
        _playerInitialized = false;
        _level = level;
        // Set player name and opponent name
        PlayerNameText.text = Managers.Player.PlayerName;
        OpponentNameText.text = opponentName;
        return this;
    }

    /// <summary>
    /// Called after popup show
    /// </summary>
    public override void OnAfterShow()
    {
        // async
        base.OnAfterShow();
        // load enemy squad
        if (!_opponentInitialized)
        {
            loadOpponentSquad();
        }
        // load player squad
        if (!_playerInitialized)
        {
            loadPlayerSquad();
        }
    }

    /// <summary>
    /// Load the opponent squad
    /// </summary>
    void loadOpponentSquad()
    {
        OpponentLoading.SetActive(true);
        // On failure the opponent gets an empty list rather than null, so showEnemySquad can still
        // iterate it and ends up showing the no-entries text.
        Managers.HeroTraining.GetChallengeHeroSquadBonuses(_level, (response) =>
        {
            OpponentLoading.SetActive(false);
            if (response.Response.Result)
            {
                _opponentBonuses = response.bonuses;                                               
            }
            else
            {
                _opponentBonuses = new List<ServiceHeroTrainingBoostLevelData>();
            }
            _opponentInitialized = true;
            showEnemySquad();
        });
    }

    /// <summary>
    /// Load the player squad
    /// </summary>
    void loadPlayerSquad()
    {
        PlayerLoading.SetActive(true);
        Managers.HeroTraining.GetHeroSquad(Managers.Player.UserID, (response) =>
        {
            PlayerLoading.SetActive(false);
            if (response.Response.Result)
            {
                _playerCommanders = response.squad;
                // Only the first entry whose BoostType is "drop" is kept, because break stops the
                // scan. If there is no such entry, the drop bonus stays null.
                foreach (ServiceHeroTrainingBoostLevelData entry in response.boostTotals)
                {
                    if (entry.BoostType == "drop")
                    {
                        _playerTotalDropBonus = entry;                        
                        // parse item id
                        int itemId = 0;                        
                        // When BoostID is not an integer, TryParse leaves itemId at 0 and that id
                        // is looked up.
                        int.TryParse(entry.BoostID, out itemId);
                        ServiceItemData item = Managers.Items.GetItem(itemId);
                        // parse item name
                        int scale = Mathf.RoundToInt(entry.Multiplier * 100);
                        string scaleString = "+" + scale + "%";
                        _playerItemDropBonusTooltipText = (item != null ? item.NamePlural : string.Empty) + " " + scaleString + "\n" +
                            LocalizationUtil.LocalizeMessage("Drops in the {x}.", "Drops in Challenge Message");
                        _playerItemDropBonusTooltipText = _playerItemDropBonusTooltipText.Replace("{x}",
                            Managers.Events.CurrentHeroSquadEvent.Name);
                        break;
                    }
                }                                
            }
            else
            {
                // On failure the squad is an empty list, so showPlayerSquad only shows the
                // no-entries text.
                _playerCommanders = new List<ServiceDeckCommanderData>();
            }
            _playerInitialized = true;
            showPlayerSquad();
        });
    }

    /// <summary>
    /// Show the player squad
    /// </summary>
    void showPlayerSquad()
    {
        // each hero in squad
        int numHeroBonuses = 0;
        // Each commander's boosts are looked up from its card and training level. Drop boosts are
        // skipped here because the drop bonus is shown once, as a total, below.
        foreach (ServiceDeckCommanderData commander in _playerCommanders)
        {
            List<ServiceHeroTrainingBoostLevelData> boosts = Managers.HeroTraining.GetBoostsForLevel(commander.CardID,
                commander.TrainingLevel);                
            foreach (ServiceHeroTrainingBoostLevelData boost in boosts)
            {
                // add bonuses that aren't the item drop
                if (boost.BoostType != "drop")
                {
                    // create entry
                    HeroSquadBonusEntry entry = ((GameObject)Instantiate(BonusEntryPrefab)).
                        GetComponent<HeroSquadBonusEntry>();
                    entry.Init(commander, boost);
                    // add
                    PlayerBonusContainer.AddLayout(entry.GetComponent<tk2dUILayout>(),
                        tk2dUILayoutItem.FixedSizeLayoutItem());
                    // Counts the rows added, so the no-entries text shows when the squad is empty
                    // or every boost was a drop boost.
                    numHeroBonuses++;
                }
            }
        }
        // place scroller
        PlayerBonusScroller.ContentLength = PlayerBonusScroller.MeasureContentLength()
            + PlayerBonusContainer.margin.y;
        // Scroll length is the measured content plus the container's y margin, taken after all
        // rows are added; the container is then put back at local y 0, keeping its x and z.
        PlayerBonusContainer.transform.localPosition = new Vector3(PlayerBonusContainer.transform.localPosition.x,
            0, PlayerBonusContainer.transform.localPosition.z);
        // check for empty squad
        PlayerNoEntriesText.gameObject.SetActive(numHeroBonuses == 0);

        // add total item drop bonus
        if (_playerTotalDropBonus != null)
        {
            // get item info
            int itemId = 0;
            int.TryParse(_playerTotalDropBonus.BoostID, out itemId);
            ServiceItemData item = Managers.Items.GetItem(itemId);
            // asset
            if (item != null)
            {
                // Uses the small prefab at scale 1, or else the full prefab at scale 0.4. The
                // scale is applied in the callback registered before LoadAsset is called.
                ServiceAssetPrefabData prefab = item.AssetPrefabSmall != null ? item.AssetPrefabSmall : item.AssetPrefab;
                float itemScale = item.AssetPrefabSmall != null ? 1f : 0.4f;
                PlayerItemDropIcon.SetCallback(delegate (GameObject asset)
                {
                    PlayerItemDropIcon.transform.localScale = Vector3.one * itemScale;
                });
                PlayerItemDropIcon.LoadAsset(prefab, "Prefabs/", "Prefabs/LoadWheel");
            }            
            // scale
            float scale = 1 + Mathf.RoundToInt(_playerTotalDropBonus.Multiplier * 100) * 0.01f;
            // The multiplier is rounded to a whole percent and then added to 1: 0.25 gives 25,
            // then 1.25, shown as "x1.25".
            PlayerItemDropBonusText.text = "x" + scale;
            // ForceMeshUpdate refreshes textInfo now, so the line width read below belongs to the
            // new text.
            PlayerItemDropBonusText.ForceMeshUpdate();
            // position
            float totalWidth = PlayerItemDropBonusText.textContainer.margins.x + PlayerItemDropBonusText.textContainer.margins.z +
                PlayerItemDropBonusText.textInfo.lineInfo[0].length;
            // Icon and text sit 0.3 apart, both shifted left of 0.25 by half the text width plus
            // its margins. With totalWidth 2, the icon lands at x -0.9 and the text at -0.6.
            PlayerItemDropIcon.transform.localPosition = new Vector3(0.25f - totalWidth * 0.5f - 0.15f,
                PlayerItemDropIcon.transform.localPosition.y, PlayerItemDropIcon.transform.localPosition.z);
            PlayerItemDropBonusText.transform.localPosition = new Vector3(0.25f - totalWidth * 0.5f + 0.15f,
                PlayerItemDropBonusText.transform.localPosition.y, PlayerItemDropBonusText.transform.localPosition.z);
            // show
            PlayerItemDropIcon.gameObject.SetActive(true);
            PlayerItemDropBonusText.gameObject.SetActive(true);
        }        
    }
    
    /// <summary>
    /// Show the enemy squad
    /// </summary>
    void showEnemySquad()
    {
        int numHeroBonuses = 0;
        // Drop bonuses are skipped, and no drop total is shown for the opponent side.
        foreach (ServiceHeroTrainingBoostLevelData boost in _opponentBonuses)
        {
            // add bonuses that aren't the item drop
            if (boost.BoostType != "drop")
            {
                // create entry
                HeroSquadBonusEntry entry = ((GameObject)Instantiate(BonusEntryPrefab)).
                    GetComponent<HeroSquadBonusEntry>();                
                // fake commander data since we don't have this until challenge
                ServiceDeckCommanderData fakeCommander = new ServiceDeckCommanderData();
                // entry.Init needs commander data, so one is built from the bonus's HeroID with
                // Level 1; TrainingLevel is not set.
                fakeCommander.CardID = boost.HeroID;
                fakeCommander.Level = 1;
                entry.Init(fakeCommander, boost);
                // add
                OpponentBonusContainer.AddLayout(entry.GetComponent<tk2dUILayout>(),
                    tk2dUILayoutItem.FixedSizeLayoutItem());
                numHeroBonuses++;
            }
        }
        // place scroller
        OpponentBonusScroller.ContentLength = OpponentBonusScroller.MeasureContentLength()
            + OpponentBonusContainer.margin.y;
        OpponentBonusContainer.transform.localPosition = new Vector3(OpponentBonusContainer.transform.localPosition.x,
            0, OpponentBonusContainer.transform.localPosition.z);
        // check for empty squad
        OpponentNoEntriesText.gameObject.SetActive(numHeroBonuses == 0);
    }

    /// <summary>
    /// Show item drop bonus tooltip
    /// </summary>
    public void ShowPlayerItemDropBonusTooltip()
    {
        // Shows the text built in loadPlayerSquad. Before that response arrives, or when there is
        // no drop bonus, it is the empty string set by Init.
        Managers.Popup.Message(_playerItemDropBonusTooltipText);
    }
}
