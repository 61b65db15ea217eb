/*
 * Shows the player's item inventory as a scrollable list of ItemView entries, with a detail panel
 * and a use button for the selected entry. Refresh rebuilds the whole list from Managers.Items
 * when Init runs and whenever "ITEM_INVENTORY_UPDATED" is broadcast, a listener kept from Awake to
 * OnDestroy. ShowItemDetails stores the chosen item's ID in selectedItemID, and UseItem and
 * OnClickInfoButton later look that ID up again through Managers.Items. While their tutorials are
 * unfinished, stone items are moved to the top of the list, and OnAfterShow fires the matching
 * tutorial events.
 */
using System.Collections.Generic;
using System.Linq;
using LanviMex;
using LanviMex.Data;
using LanviMex.Utils;
using UnityEngine;


public class ItemsPopup : Popup {

    #region Screen References
    public GameObject NoItemsMessage;
    public tk2dUIScrollableArea ItemsScroller;
    public tk2dUILayoutContainerSizer ItemsContainer;
    public GameObject InfoButton;

    public ItemView SelectedItemView;
    public GameObject UseItemButton;
    #endregion

    public GameObject ItemPrefab;

    /// <summary>
    /// Holds the ItemView entries currently in ItemsContainer so that ClearItemsList can remove
    /// them and ShowItemDetails can recolour their frames.
    /// </summary>
    List<ItemView> items;
    /// <summary>
    /// Set only by ShowItemDetails for a non-null item; starts at 0 until an item has been shown.
    /// </summary>
    private int selectedItemID = 0;
    /// <summary>
    /// Each tutorial ID pairs with the stone item ID below it of the same rarity; Refresh and
    /// OnAfterShow always check the item count and the tutorial together.
    /// </summary>
    private const int EPIC_STONE_TUTORIAL_ID = 701;
    private const int LEGENDARY_STONE_TUTORIAL_ID = 702;
    private const int MYTHIC_STONE_TUTORIAL_ID = 703;
    private const int EPIC_STONE_ITEM_ID = 200002;
    private const int LEGENDARY_STONE_ITEM_ID = 200003;
    private const int MYTHIC_STONE_ITEM_ID = 200001;

    #region Initialization

    void Awake() {
		Messenger.AddListener("ITEM_INVENTORY_UPDATED", Refresh);
	}

	void OnDestroy() {
		Messenger.RemoveListener("ITEM_INVENTORY_UPDATED", Refresh);
	}

	void SetupItemsList() {
        // Only create the items list if it doesn't already exist
        // This will keep the list in memory as long as the Items
        // popup is loaded
        if (items == null)
        {
            items = new List<ItemView>();
        }
	}

    /// <summary>
    /// Each entry has to leave the layout container before its GameObject is destroyed, so the
    /// container's sizing no longer counts it.
    /// </summary>
    void ClearItemsList()
    {
        if(items != null)
        {
            foreach(ItemView item in items)
            {
                ItemsContainer.RemoveLayout(item.GetComponent<tk2dUILayout>());
                Destroy(item.gameObject);
            }
            items.Clear();
        }
    }

	public ItemsPopup Init(int highlightedItemID = -1) {
        base.Init();
        Refresh();
        return this;
	}

    #endregion

    #region Methods

    public override void OnAfterShow() {
        base.OnAfterShow();

        // Opening the popup counts as having seen any new items.
        Managers.Items.HasNewItems = false;

        // New tutorial system
        Managers.Tutorial.EventTriggered("inventoryOpened");

        // A stone event fires only while the player owns at least one of that stone and its
        // tutorial is not yet complete.
        if (Managers.Items.GetNumItem(MYTHIC_STONE_ITEM_ID) > 0 && !Managers.Tutorial.IsTutorialComplete(MYTHIC_STONE_TUTORIAL_ID))
        {
            Managers.Tutorial.EventTriggered("inventoryHasMythicStones");
        }
        if (Managers.Items.GetNumItem(EPIC_STONE_ITEM_ID) > 0 && !Managers.Tutorial.IsTutorialComplete(EPIC_STONE_TUTORIAL_ID))
        {
            Managers.Tutorial.EventTriggered("inventoryHasEpicStones");
        }
        if (Managers.Items.GetNumItem(LEGENDARY_STONE_ITEM_ID) > 0 && !Managers.Tutorial.IsTutorialComplete(LEGENDARY_STONE_TUTORIAL_ID))
        {
            Managers.Tutorial.EventTriggered("inventoryHasLegendaryStones");
        }
    }

    void Refresh()
    {
        // Clears and reuses the existing list instead of adding to it, so repeated inventory
        // updates never duplicate entries.
        ClearItemsList();
        SetupItemsList();

        List<ServiceItemData> itemList = Managers.Items.GetAllUserItems().OrderBy(x => x.Order).ToList();
        // Uses the count of the full sorted list, taken before mythic fragments and mastery shards
        // are skipped further down.
        NoItemsMessage.SetActive(itemList.Count == 0);

        // TUTORIAL
        // If player has a mythic crystal then make it the sorted item to the top of their inventory
        if (Managers.Items.GetNumItem(MYTHIC_STONE_ITEM_ID) > 0 && !Managers.Tutorial.IsTutorialComplete(MYTHIC_STONE_TUTORIAL_ID))
        {
            // Removing and reinserting changes the list being enumerated, so the loop must break
            // right after the move.
            foreach (ServiceItemData itemData in itemList) {
                if(itemData.ItemID == MYTHIC_STONE_ITEM_ID)
                {
                    itemList.Remove(itemData);
                    itemList.Insert(0, itemData);
                    break;
                }
            }
        }
       
       
        // TUTORIAL
        // If player has a epic crystal then make it the sorted item to the top of their inventory
        if (Managers.Items.GetNumItem(EPIC_STONE_ITEM_ID) > 0 && !Managers.Tutorial.IsTutorialComplete(EPIC_STONE_TUTORIAL_ID))
        {
            foreach (ServiceItemData itemData in itemList)
            {
                if (itemData.ItemID == EPIC_STONE_ITEM_ID)
                {
                    itemList.Remove(itemData);
                    itemList.Insert(0, itemData);
                    break;
                }
            }
        }

        // TUTORIAL
        // If player has a legendary crystal then make it the sorted item to the top of their inventory
        if (Managers.Items.GetNumItem(LEGENDARY_STONE_ITEM_ID) > 0 && !Managers.Tutorial.IsTutorialComplete(LEGENDARY_STONE_TUTORIAL_ID))
        {
            foreach (ServiceItemData itemData in itemList)
            {
                if (itemData.ItemID == LEGENDARY_STONE_ITEM_ID)
                {
                    itemList.Remove(itemData);
                    itemList.Insert(0, itemData);
                    break;
                }
            }
        }


        for (int i=0; i<itemList.Count; i++)
        {
            ServiceItemData userItem = itemList[i];
            // Mythic fragments and mastery shards are not shown as entries, so items can end up
            // shorter than itemList.
            if (userItem.IsMythicFragment)
                continue;
            if (userItem.IsMasteryShard)
                continue;

            GameObject go = Instantiate(ItemPrefab) as GameObject;
            ItemView itemView = go.GetComponent<ItemView>();

            itemView.initialize(userItem);
            itemView.SetOnShowInfo(itemData => {
                ShowItemDetails(itemData);
            });
            go.name = "Item " + userItem.ItemID.ToString();

            // Registers each entry with the tutorial system so tutorial steps can point at it.
            Managers.Tutorial.SetHighlightable(go);

            ItemsContainer.AddLayout(go.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());

            items.Add(itemView);
        }

        // The scroll length must be recalculated after all entries are added, or the scroller
        // keeps the old content height.
        ItemsScroller.ContentLength = ItemsContainer.GetInnerSize().y;

        // Selects the first shown entry, or clears the detail panel when nothing is listed.
        if (items.Count > 0)
        {
            items[0].ShowInfo();
        }
        else
        {
            ShowItemDetails(null);
        }
    }

    public void ShowItemDetails(ServiceItemData itemData)
    {
        // A null item clears the panel and hides the use button, but leaves selectedItemID and
        // InfoButton unchanged.
        if(itemData == null)
        {
            SelectedItemView.initialize((ServiceItemData)null);
            UseItemButton.SetActive(false);
            return;
        }
        selectedItemID = itemData.ItemID;
        SelectedItemView.initialize(itemData);
        UseItemButton.SetActive(itemData.IsUsable);
        // Show the info button if the crate contains cards
        InfoButton.SetActive(itemData.DoesGiveCard || itemData.DoesGiveFragment || itemData.DoesGiveChoices);
        foreach (ItemView it in items)
        {
            // Marks the entry with the selected item's ID in yellow and all the others in blue.
            it.Frame.SetSprite((it.itemID == itemData.ItemID) ? "btn_yellow" : "btn_blue");
        }
    }

    public void HideItemDetails()
    {
    }

    public void UseItem()
    {
        ServiceItemData item = Managers.Items.GetItem(selectedItemID);

        // Ad crates are opened straight away while a loot boost is active. Otherwise they need a
        // rewarded video, and without one a no-video message is shown.
        if(item.IsAdCrate)
        {
            if(Managers.Player.UserData.LootBoostActive)
            {
                var loading = Managers.Popup.Loading(LocalizationUtil.LocalizeUI("Processing...", "Processing"));
                Managers.Items.UseAdLockedItem(item.ItemID, (result) => { loading.Hide(); }, null);

            }
            else if (Managers.Supersonic.rewardedVideoAvailability)
            {
                // Music is paused before the video and resumed in its completion callback. The
                // crate is only used after the player dismisses the thanks message.
                Managers.Audio.PauseMusic();

                Managers.Supersonic.StartRewardVideo("Items Popup", 
                    "AdRewardCrate",
                    (RecordAdBoostResponse a) => 
                    {
                        Managers.Audio.ResumeMusic();
                        // Message user with success message after watching ad
                        Managers.Popup.Message(LocalizationUtil.LocalizeMessage("Thanks for watching! Your reward has been unlocked!", "Ad Crate Unlocked Message"),
                            null,
                            (c) =>
                            {
                                var loading = Managers.Popup.Loading(LocalizationUtil.LocalizeUI("Processing...", "Processing"));
                                Managers.Items.UseAdLockedItem(item.ItemID, b => loading.Hide(), null);
                            },
                            0f);
                    });
            }
            else
            {
                Managers.Popup.Message(LocalizationUtil.getLocalizedString("Messages/No Video Ad Message", ""));
            }
        }
        else if (item.IsResearchBoost || item.IsMasteryBoost)
        {
            // Research and mastery boosts are not used here: touch is turned off and the player is
            // sent to the Research screen instead.
            IsTouchEnabled = false;
            Managers.Screen.NavigateTo(TScreen.Research);
        }
        else
        {
            var loading = Managers.Popup.Loading(LocalizationUtil.LocalizeUI("Processing...", "Processing"));
            // Uses exactly one unit of the selected item, and the loading popup is hidden in the
            // service callback.
            Managers.Items.UseItem(selectedItemID, 1, (a) => { loading.Hide(); });
        }
    }

    void OnClickInfoButton()
    {
        // Only the first GiveCard, GiveFragment or GiveChoices entry is read. Cards take
        // precedence over fragments, and fragments over choices.
        ServiceItemData itemData = Managers.Items.GetItem(selectedItemID);
        List<int> cardIDList = new List<int>();
        if (itemData.DoesGiveCard)
        {
            // Card rewards must match both the set and the rarity, while fragment rewards match on
            // set only.
            cardIDList = Managers.Card.GetAllCards().Where(x => itemData.GiveCard[0].Sets.Contains(x.CardSet) && itemData.GiveCard[0].Rarity == x.Rarity).Select(x => x.ID).ToList();
        }
        else if (itemData.DoesGiveFragment)
        {
            cardIDList = Managers.Card.GetAllCards().Where(x => itemData.GiveFragment[0].Sets.Contains(x.CardSet)).Select(x => x.ID).ToList();
        }
        else if (itemData.DoesGiveChoices)
        {
            cardIDList = Managers.Card.GetAllCards().Where(x =>
            {
                var choice = itemData.GiveChoices[0];
                if (choice.GiveCard.Count > 0)
                {
                    return choice.GiveCard[0].Sets.Contains(x.CardSet) && choice.GiveCard[0].Rarity == x.Rarity;
                }
                else if(choice.GiveFragment.Count > 0)
                {
                    return choice.GiveFragment[0].Sets.Contains(x.CardSet);
                }
                else
                {
                    return false;
                }
            }).Select(x => x.ID).ToList();
        }
        // If no card matched, no popup is opened.
        if(cardIDList.Count > 0)
        {
            Managers.Popup.Load<CardListPopup>().Init(cardIDList).Show();
        }
    }
    #endregion
}
