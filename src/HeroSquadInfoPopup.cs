/*
 * Shows the local player's hero squad event bonuses in a scrolling list, plus the total item drop
 * bonus as an icon, a multiplier and tooltip text. The Initialized property, false from Awake,
 * gates the work. While it is false, OnShow destroys old rows and hides the widgets, and
 * OnAfterShow requests the squad from the server. The response stores the squad and the drop
 * bonus, sets Initialized and builds the list, so later shows of the same instance keep that list
 * without a new request. Init leaves Initialized unchanged.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// Popup to show hero squad event bonus information
/// </summary>
public class HeroSquadInfoPopup : Popup
{
    // UI Objects
    public tk2dUIScrollableArea BonusScroller;
    public tk2dUILayoutContainerSizer BonusContainer;
    public AssetPrefab ItemDropIcon;
    public TextMeshPro ItemDropBonusText;
    public GameObject Loading;
    public TextMeshPro NoEntriesText;
    // Bonus Entry
    public GameObject BonusEntryPrefab;
    // Mod Data
    List<ServiceDeckCommanderData> _commanders;
    /// <summary>
    /// First drop-type boost total from the response; it stays null when there is none, which keeps
    /// the drop row hidden.
    /// </summary>
    ServiceHeroTrainingBoostLevelData _totalDropBonus;
    /// <summary>
    /// Tooltip text; it stays unset until a drop bonus is found.
    /// </summary>
    string _itemDropBonusTooltipText;

    /// <summary>
    /// Initialized
    /// </summary>
    public bool Initialized
    {
        // Becomes true once the squad response is handled, whether the request succeeded or not.
        get;
        set;
    }

    /// <summary>
    /// Awake
    /// </summary>
    void Awake()
    {
        Initialized = false;
    }

    /// <summary>
    /// Init
    /// </summary>
    public HeroSquadInfoPopup Init()
    {
        base.Init();
        // Hides the loading indicator, the empty text and the drop row until a response decides
        // what to show.
        Loading.SetActive(false);
        NoEntriesText.gameObject.SetActive(false);
        ItemDropIcon.gameObject.SetActive(false);
        ItemDropBonusText.gameObject.SetActive(false);
        return this;
    }

    /// <summary>
    /// Called on show
    /// </summary>
    public override void OnShow()
    {
        base.OnShow();
        // destroy entries
        if (!Initialized)
        {
            // Destroy is deferred to the end of the frame, so removing children while looping over
            // the transform does not break the loop. Clear then resets the sizer.
            foreach (Transform t in BonusContainer.transform)
            {
                Destroy(t.gameObject);
            }
            BonusContainer.Clear();
            Loading.SetActive(false);
            NoEntriesText.gameObject.SetActive(false);
            ItemDropIcon.gameObject.SetActive(false);
            ItemDropBonusText.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Called after popup shows
    /// </summary>
    public override void OnAfterShow()
    {
        base.OnAfterShow();
        // load the player squad
        if (!Initialized)
        {            
            loadSquad();
        }
    }

    /// <summary>
    /// Load the squad from the server
    /// </summary>
    void loadSquad()
    {
        Loading.SetActive(true);
        // On failure the squad becomes an empty list, so showPlayerSquad still runs and shows the
        // no-entries text.
        Managers.HeroTraining.GetHeroSquad(Managers.Player.UserID, (response) =>
        {
            Loading.SetActive(false);
            if (response.Response.Result)
            {
                // set squad
                _commanders = response.squad;                
                // parse squad and find the drop bonus layer
                foreach (ServiceHeroTrainingBoostLevelData entry in response.boostTotals)
                {
                    if (entry.BoostType == "drop")
                    {
                        _totalDropBonus = entry;
                        // parse item id
                        int itemId = 0;                        
                        // A non-integer BoostID leaves itemId at 0. The tooltip gives the
                        // multiplier as a percent: 0.1 gives "+10%".
                        int.TryParse(entry.BoostID, out itemId);
                        ServiceItemData item = Managers.Items.GetItem(itemId);
                        // parse item name
                        int scale = Mathf.RoundToInt(entry.Multiplier * 100);
                        string scaleString = "+" + scale + "%";
                        _itemDropBonusTooltipText = (item != null ? item.NamePlural : string.Empty) + " " + scaleString + "\n" +
                            LanviMex.Utils.LocalizationUtil.LocalizeMessage("Drops in the {x}.", "Drops in Challenge Message");
                        _itemDropBonusTooltipText = _itemDropBonusTooltipText.Replace("{x}", 
                            Managers.Events.CurrentHeroSquadEvent.Name);
                        break;
                    }
                }                
            }
            else
            {
                _commanders = new List<ServiceDeckCommanderData>();
            }            
            // Set before the rows are built, so a later show that finds rows in place skips both
            // the clearing and the reload.
            Initialized = true;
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
        // Boosts come from a lookup by card and training level for each commander; drop boosts are
        // left to the total row below.
        foreach (ServiceDeckCommanderData commander in _commanders)
        {
            List<ServiceHeroTrainingBoostLevelData> boosts = Managers.HeroTraining.GetBoostsForLevel(commander.CardID, commander.TrainingLevel);            
            // each boost for this hero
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
                    BonusContainer.AddLayout(entry.GetComponent<tk2dUILayout>(),
                        tk2dUILayoutItem.FixedSizeLayoutItem());
                    numHeroBonuses++;
                }
            }
        }
        // place scroller
        BonusScroller.ContentLength = BonusScroller.MeasureContentLength() + BonusContainer.margin.y;
        // Content length includes the container's y margin, and the container is moved back to
        // local y 0.
        BonusContainer.transform.localPosition = new Vector3(BonusContainer.transform.localPosition.x,
            0, BonusContainer.transform.localPosition.z);
        // check for empty squad
        NoEntriesText.gameObject.SetActive(numHeroBonuses == 0);

        // add total item drop bonus
        if (_totalDropBonus != null)
        {
            // get item info
            int itemId = 0;
            int.TryParse(_totalDropBonus.BoostID, out itemId);
            ServiceItemData item = Managers.Items.GetItem(itemId);
            // asset
            if (item != null)
            {                
                // Uses the small prefab at scale 1, or else the full prefab at 0.4, with the scale
                // set in the load callback.
                ServiceAssetPrefabData prefab = item.AssetPrefabSmall != null ? item.AssetPrefabSmall : item.AssetPrefab;
                float itemScale = item.AssetPrefabSmall != null ? 1f : 0.4f;
                ItemDropIcon.SetCallback(delegate (GameObject asset)
                {
                    ItemDropIcon.transform.localScale = Vector3.one * itemScale;
                });
                ItemDropIcon.LoadAsset(prefab, "Prefabs/", "Prefabs/LoadWheel");                
            }            
            // scale
            float scale = 1 + Mathf.RoundToInt(_totalDropBonus.Multiplier * 100) * 0.01f;
            // The percent is rounded and added to 1: a multiplier of 0.5 gives 50, then "x1.5".
            // ForceMeshUpdate refreshes textInfo so the width below measures this text.
            ItemDropBonusText.text = "x" + scale;
            ItemDropBonusText.ForceMeshUpdate();
            // position
            float totalWidth = ItemDropBonusText.textContainer.margins.x + ItemDropBonusText.textContainer.margins.z +
                ItemDropBonusText.textInfo.lineInfo[0].length;
            // Icon and text sit 0.3 apart around 0.25 minus half the width. With totalWidth 1, the
            // icon is at -0.4 and the text at -0.1.
            ItemDropIcon.transform.localPosition = new Vector3(0.25f - totalWidth * 0.5f - 0.15f,
                ItemDropIcon.transform.localPosition.y, ItemDropIcon.transform.localPosition.z);
            ItemDropBonusText.transform.localPosition = new Vector3(0.25f - totalWidth * 0.5f + 0.15f,
                ItemDropBonusText.transform.localPosition.y, ItemDropBonusText.transform.localPosition.z);
            // show
            ItemDropIcon.gameObject.SetActive(true);
            ItemDropBonusText.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Show item drop bonus tooltip
    /// </summary>
    public void ShowItemDropBonusTooltip()
    {
        // Shows the tooltip text built in loadSquad.
        Managers.Popup.Message(_itemDropBonusTooltipText);
    }
}
