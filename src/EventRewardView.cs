/*
 * Builds one reward tile from a ServiceEventRewardData entry. init fills up to two requirement
 * badges and two title lines, places at most one prize object under RewardContainer, and records a
 * Description for that prize. The RewardType argument decides which prize kinds the tile may show;
 * under All the first kind present wins, so an entry with many prizes shows one plus a "more"
 * hint. Cards, store items, items and events are looked up through Managers. The tile keeps the
 * entry as model, so OnTap can pass it to the callback set by SetOnTap.
 */
using System;
using UnityEngine;
using TMPro;
using LanviMex.Utils;

public class EventRewardView : MonoBehaviour
{
    /// <summary>
    /// All lets the tile pick one prize in a fixed order: card, pack, token, coins, gems, salvage.
    /// The other values show only that kind of prize; items and mythic fragments are shown only
    /// when asked for.
    /// </summary>
    public enum RewardType { All, Card, Pack, Salvage, Coins, Gems, LeaderToken, Item, MythicFragment }
    
    /// <summary>
    /// One prefab per prize kind. init instantiates one of them, or none when the chosen kind is
    /// absent or its card or item lookup fails.
    /// </summary>
    public GameObject CardPrefab;
    public GameObject PackPrefab;
    public GameObject SalvagePrefab;
    public GameObject SoftCurrencyPrefab;
    public GameObject HardCurrencyPrefab;
    public GameObject LeaderTokenPrefab;
    public GameObject ItemPrefab;
    public GameObject MythicFragmentPrefab;

    /// <summary>
    /// Parallel arrays indexed by requirement slot. Slot 0 takes the rank requirement when there is
    /// one, otherwise the points requirement; slot 1 takes the points requirement when both exist.
    /// </summary>
    public GameObject[] RequirementFrames;
    public TextMeshPro[] RequirementsTexts;
    public AssetPrefab[] RequirementIcons;

    /// <summary>
    /// Slot 0 holds the main title (rarity, name or currency word) and slot 1 the subtitle, such as
    /// "Card" or "Token".
    /// </summary>
    public TextMeshPro[] TitleTexts;
    public GameObject Frame;
    public GameObject HighlightFrame;
    public Transform RewardContainer;

    /// <summary>
    /// The entry passed to the latest init call; OnTap hands it to the callback.
    /// </summary>
    public ServiceEventRewardData model {get; private set;}

    /// <summary>
    /// Text for a tap message about the shown prize, e.g. "+250 Coins". Empty when no prize shows.
    /// </summary>
    public string Description {get; private set;}
    /// <summary>
    /// Set by SetOnTap; while it is null, OnTap does nothing.
    /// </summary>
    private Action<ServiceEventRewardData> _onTap;

    /// <summary>
    /// The getter reads only HighlightFrame; the setter keeps exactly one of Frame and
    /// HighlightFrame active.
    /// </summary>
    public bool IsHighlighted
    {
        get
        {
            return HighlightFrame.activeSelf;
        }
        set
        {
            Frame.SetActive(!value);
            HighlightFrame.SetActive(value);
        }
    }

    /// <summary>
    /// Needs at least one RequirementFrame and two TitleTexts. index is used only for Card, Pack,
    /// Item and the card or pack slot under All.
    /// </summary>
    public void init(ServiceEventRewardData rewardData, RewardType type = RewardType.All, int index = 0)
    {
        // Description is reset first, so a kind with nothing to show leaves it empty rather than
        // keeping text from an earlier call.
        model = rewardData;
        Description = string.Empty;

        // Map lists a mythic fragment as an Item entry with index 0, so an item index past Items
        // means the fragment.
        if (type == RewardType.Item && model.Items.Count <= index && model.MythicFragmentQuantity > 0)
        {
            type = RewardType.MythicFragment;
        }

        //display requirements
        RequirementFrames[0].SetActive(false);
        // Both requirement frames start hidden and only the All branch turns any back on, so tiles
        // of a single kind never show requirements.
        if (RequirementFrames.Length > 1) RequirementFrames[1].SetActive(false);
        // Counts the badges shown and doubles as the next free slot; further down it also sets the
        // prize's vertical offset.
        int requirementCount = 0;

        switch(type)
        {
            case RewardType.All:
                //rank reward requirement
                if (model.MinRank > 0)
                {
                    RequirementFrames[requirementCount].SetActive (true);
                    // Builds the rank label. MinRank 1 with PreviousTierMinRank 0 gives "#1+";
                    // MinRank 4 with a previous tier at 11 gives "#4-10"; MinRank 3 with a
                    // previous tier at 4 gives just "#3", since that range covers one rank.
                    string requirementText = "#"+model.MinRank;
                    if (model.PreviousTierMinRank == 0)
                    {
                        requirementText += "+";
                    }
                    else if (model.PreviousTierMinRank-1 != model.MinRank)
                    {
                        requirementText += "-"+(model.PreviousTierMinRank-1);
                    }
                    RequirementsTexts [requirementCount].text = requirementText;
                    // Uses the event's own rank icon when it has one, else the named fallback
                    // asset.
                    if(Managers.Events.GetEvent(model.EventID).RankAsset != null)
                    {
                        RequirementIcons [requirementCount].LoadAsset (Managers.Events.GetEvent(model.EventID).RankAsset);
                    }
                    else
                    {
                        RequirementIcons [requirementCount].LoadAsset ("EventRankIcon", 0);
                    }

                    requirementCount++;
                }

                //milestone reward requirement
                if (model.MinPoints > 0 && RequirementFrames.Length > requirementCount)
                {
                    // The frame-count check above lets a tile with a single frame drop the points
                    // badge when the rank badge has already used slot 0.
                    RequirementFrames[requirementCount].SetActive (true);
                    RequirementsTexts [requirementCount].text = model.MinPoints.ToString();
                    if(Managers.Events.GetEvent(model.EventID).PointsAsset != null)
                    {
                        RequirementIcons [requirementCount].LoadAsset (Managers.Events.GetEvent(model.EventID).PointsAsset);
                    }
                    else
                    {
                        RequirementIcons [requirementCount].LoadAsset ("EventPointsIcon", 0);
                    }

                    requirementCount++;
                }

                //populate generic text
                TitleTexts [0].text = string.Empty;
                // Under All the tile shows one prize, so the subtitle only hints at the rest when
                // ItemCount is above 1.
                TitleTexts [1].text = (model.ItemCount > 1) ? LocalizationUtil.getLocalizedString ("Messages/And More","...and more!") : string.Empty; 
                break;
            case RewardType.Card:
                if (model.Cards.Count > index)
                {
                    // The main title is the card's localized rarity text. When index is past
                    // Cards, both titles keep whatever text they already had.
                    var card = Managers.Card.GetCardByID( model.Cards[index].ID );
                    TitleTexts[0].text = LocalizationUtil.LocalizeUI( card.RarityDescriptionCamelCase );
                    TitleTexts[1].text = LocalizationUtil.LocalizeUI("Card");
                }
                break;
            case RewardType.Pack:
                ServiceStoreItemData packItem = Managers.Store.GetStoreItemByID( model.Packs[index] );
                if (packItem != null)
                {
                    // Strips " Pack" from the store name, so a "Gold Pack" reads "Gold" above a
                    // "Card Pack" subtitle.
                    TitleTexts[0].text = packItem.Name.Replace(" Pack",string.Empty);
                    TitleTexts[1].text = LocalizationUtil.LocalizeUI("Card Pack");
                }
                break;
            case RewardType.LeaderToken:
                if (model.LeaderXP > 0)
                {
                    // A LeaderXP above zero marks a token prize; LeaderTokenID names the card it
                    // belongs to.
                    var card = Managers.Card.GetCardByID( model.LeaderTokenID );
                    if (card != null)
                    {
                        TitleTexts[0].text = card.Name;
                        TitleTexts[1].text = LocalizationUtil.LocalizeUI("Token");
                    }
                }
                break;
            case RewardType.Coins:
                TitleTexts[0].text = LocalizationUtil.LocalizeUI("Coins");
                TitleTexts[1].text = string.Empty;
                break;
            case RewardType.Gems:
                TitleTexts[0].text = LocalizationUtil.LocalizeUI("Gems");
                TitleTexts[1].text = string.Empty;
                break;
            case RewardType.Salvage:
                TitleTexts[0].text = LocalizationUtil.LocalizeUI("Salvage");
                TitleTexts[1].text = string.Empty;
                break;
            case RewardType.Item:
                if (model.Items.Count > index)
                {
                    ServiceItemData item = Managers.Items.GetItem(model.Items[index].ItemID);
                    TitleTexts[0].text = (item != null) ? item.Name : string.Empty;
                    TitleTexts[1].text = string.Empty;
                }
                break;
            case RewardType.MythicFragment:
                {
                    // Reached when asked for directly or through the Item remap at the top of
                    // init. A missing card leaves the main title empty.
                    var card = Managers.Card.GetCardByID(model.MythicFragmentID);
                    TitleTexts[0].text = (card != null) ? card.Name : string.Empty;
                    TitleTexts[1].text = LocalizationUtil.LocalizeUI("Fragments");
                }
                break;
        }


        // Two requirement badges push the prize down to -0.35 on local y; zero or one badge keeps
        // it at 0.1.
        float rewardHeight = (requirementCount > 1) ? -0.35f : 0.1f;
        RewardContainer.transform.localPosition = new Vector3( RewardContainer.transform.localPosition.x, rewardHeight, RewardContainer.transform.localPosition.z );
        
        //display rewards
        int numRewards = 0;
        
        // Each block below runs only while numRewards is 0 and only for kinds that type allows.
        // Under All the order is card, pack, token, coins, gems, salvage, and the first one
        // present is the only prize shown.
        bool cardType = (type == RewardType.All || type == RewardType.Card);
        if (cardType && model.Cards.Count > index && numRewards < 1)
        {
            var card = Managers.Card.GetCardByID( model.Cards[index].ID );
            if (card != null)
            {
                // The card view gets the card together with the level stored on this reward entry.
                var gO = Instantiate(CardPrefab);
                gO.transform.GetComponentInChildren<CardViewFull>().initialize(card, model.Cards[index].Level);
                Description = card.Name;
                gO.transform.SetParent(RewardContainer, false);
                numRewards++;
            }
        }
        bool packType = (type == RewardType.All || type == RewardType.Pack);
        
        if (packType && model.Packs.Count > index && numRewards < 1)
        {
            // The default sprite is used when the store lookup fails or the item's Icon is empty.
            // The pack is shown either way, but without a store item Description stays empty.
            string icon = "icon_pack1";
            ServiceStoreItemData item = Managers.Store.GetStoreItemByID( model.Packs[index] );
            if (item != null)
            {
                if (item.Icon != string.Empty) icon = item.Icon;
            }
            
            var gO = Instantiate(PackPrefab);
            gO.transform.SetParent(RewardContainer, false);
            gO.GetComponentInChildren<tk2dSprite>().SetSprite(icon);
            Description = (item != null) ? item.Name + "\n" + item.Desc : string.Empty;
            numRewards++;
        }
        bool tokenType = (type == RewardType.All || type == RewardType.LeaderToken);
        if (tokenType && model.LeaderXP > 0 && numRewards < 1)
        {
            // If the token card is missing, the token is skipped and a later kind such as coins
            // can take the tile under All.
            var card = Managers.Card.GetCardByID( model.LeaderTokenID );
            if (card != null)
            {
                var gO = Instantiate(LeaderTokenPrefab);
                var tokenReward = gO.GetComponent<LeaderTokenReward>();
                var text = gO.transform.FindChild("Scale").FindChild("Text").GetComponent<TextMeshPro>();
                tokenReward.init(card, model.LeaderXP);
                // Writes the XP gain, such as "+50", to the first TextMeshPro found under the
                // prefab.
                gO.GetComponentInChildren<TextMeshPro>().text = "+"+model.LeaderXP;
                gO.transform.SetParent(RewardContainer, false);
                Description = card.Name + " " + LocalizationUtil.LocalizeUI("Token") + " +" + model.LeaderXP;
                numRewards++;
            }
        }
        bool coinType = (type == RewardType.All || type == RewardType.Coins);

        if (coinType && model.SoftCurrency > 0 && numRewards < 1)
        {
            var gO = Instantiate(SoftCurrencyPrefab);
            gO.transform.SetParent(RewardContainer, false);
            gO.GetComponentInChildren<TextMeshPro>().text = "+"+model.SoftCurrency;
            // For 250 coins the badge reads "+250" and Description reads "+250 Coins", with the
            // word localized.
            Description = "+" + model.SoftCurrency + " " + LocalizationUtil.LocalizeUI("Coins");
            numRewards++;
        }
        
        bool gemType = (type == RewardType.All || type == RewardType.Gems);
        if (gemType && model.HardCurrency > 0 && numRewards < 1)
        {
            var gO = Instantiate(HardCurrencyPrefab);
            gO.transform.SetParent(RewardContainer, false);
            gO.GetComponentInChildren<TextMeshPro>().text = "+"+model.HardCurrency;
            Description = "+" + model.HardCurrency + " " + LocalizationUtil.LocalizeUI("Gems");
            numRewards++;
        }
        
        bool salvageType = (type == RewardType.All || type == RewardType.Salvage);
        if (salvageType && model.SalvagePoints > 0 && numRewards < 1)
        {
            var gO = Instantiate(SalvagePrefab);
            gO.transform.SetParent(RewardContainer, false);
            gO.GetComponentInChildren<TextMeshPro>().text = "+"+model.SalvagePoints;
            Description = "+" + model.SalvagePoints + " " + LocalizationUtil.LocalizeUI("Salvage");
            numRewards++;
        }

        // Items show their asset and count, as in the quest tiles; a fragment item shows the card
        // fragment instead.
        if (type == RewardType.Item && model.Items.Count > index && numRewards < 1)
        {
            // Item prizes appear only for type Item; the All path never reaches this block.
            ServiceItemData item = Managers.Items.GetItem(model.Items[index].ItemID);
            if (item != null)
            {
                GameObject gO;
                // A fragment item builds the fragment view from the card whose ID equals the
                // item's ID.
                if (item.IsMythicFragment)
                {
                    gO = Instantiate(MythicFragmentPrefab);
                    gO.GetComponentInChildren<CardFragment>().initialize(Managers.Card.GetCardByID(item.ItemID));
                }
                else
                {
                    gO = Instantiate(ItemPrefab);
                    // Other items load item.AssetPrefab through the AssetPrefab component inside
                    // the item prefab.
                    gO.GetComponentInChildren<AssetPrefab>().LoadAsset(item.AssetPrefab, "Prefabs/", "Prefabs/LoadWheel");
                }
                gO.transform.SetParent(RewardContainer, false);
                gO.GetComponentInChildren<TextMeshPro>().text = "+"+model.Items[index].Number;
                // Number picks the noun: 1 uses Name and 2 or more use NamePlural. The item's
                // Description follows on a new line.
                Description = (model.Items[index].Number > 1 ? item.NamePlural : item.Name) + "\n" + item.Description;
                numRewards++;
            }
        }

        // Reached only with type MythicFragment, whether asked for directly or remapped from Item.
        // A quantity of 0 shows nothing.
        if (type == RewardType.MythicFragment && model.MythicFragmentQuantity > 0 && numRewards < 1)
        {
            var card = Managers.Card.GetCardByID(model.MythicFragmentID);
            if (card != null)
            {
                var gO = Instantiate(MythicFragmentPrefab);
                gO.GetComponentInChildren<CardFragment>().initialize(card);
                gO.transform.SetParent(RewardContainer, false);
                gO.GetComponentInChildren<TextMeshPro>().text = "+"+model.MythicFragmentQuantity;
                // For 3 fragments this reads "+3", the card name, then the localized "Fragments".
                Description = "+" + model.MythicFragmentQuantity + " " + card.Name + " " + LocalizationUtil.LocalizeUI("Fragments");
                numRewards++;
            }
        }
    }

    /// <summary>
    /// Replaces any earlier callback; only one is held at a time.
    /// </summary>
    public void SetOnTap(Action<ServiceEventRewardData> onTap) {
        _onTap = onTap;
    }

    /// <summary>
    /// Passes the current model, so a tap after a later init reports the newer entry.
    /// </summary>
    public void OnTap() {
        if(_onTap != null) {
            _onTap(model);
        }
    }
}
