/*
 * Fills a scrollable list with rows describing what a store item grants. Init stores the item.
 * Refresh rebuilds the rows from its currencies, salvage, hero tokens, inventory items and card
 * drops. RefreshStepBoxContent rebuilds them for one step-box tier's cards and items, plus the
 * same currencies and tokens. Each row comes from EntryPrefab through AddToScroller and is added
 * to the layout container. The scroll length is read from the container's height, so it is set
 * only after every row is added.
 */
using LanviMex.Data;
using LanviMex.Utils;
using UnityEngine;

public class BundleContentScroller : MonoBehaviour {

    public GameObject TopMask;
    public GameObject BottomMask;
    public tk2dUILayoutContainerSizer Container;

    [SerializeField]
    private tk2dUIScrollableArea Scroller;
    [SerializeField]
    private GameObject EntryPrefab;    
    private ServiceStoreItemData model;

    public void Init(ServiceStoreItemData storeItem) {
        model = storeItem;
    }

    public void Refresh() {
		// Clearing first stops repeated refreshes from stacking duplicate rows.
		Container.Clear();

        AddHardCurrency();
        AddSoftCurrency();
        AddSalvage();
        AddHeroTokens();
        AddInventoryItems();
        AddCardDrops();

        Scroller.ContentLength = Container.GetInnerSize().y;
    }

    public void RefreshStepBoxContent(int tier) {
        Container.Clear();

        // Tiers are 1-based: tier 1 reads StepBoxTiers[0].
        int tierIndex = tier - 1;
        var cardsInThisTier = model.StepBoxTiers[tierIndex].Contents.Cards;
        if (cardsInThisTier != null) {
            foreach (var card in cardsInThisTier) {
                // An ID of 0 names no specific card; the row then describes a card of at least
                // MinRarity.
                if (card.ID != 0) {
                    Card cardToAdd = Managers.Card.GetCardByID(card.ID);

                    string cardText = LocalizationUtil.LocalizeMessage("Lvl. {0} {1}");
                    cardText = string.Format(cardText, card.Level.ToString(), cardToAdd.Name);

                    // The icon name is built from the rarity digit: rarity 3 gives
                    // "icon_card_003".
                    AddToScroller(cardText, card.Quantity.ToString(), "icon_card_00" + cardToAdd.Rarity.ToString());
                } else {
                    string rarityText = Managers.Card.getRarityString(card.MinRarity);
                    string cardText = LocalizationUtil.LocalizeMessage("Lvl. {0} {1} or better");
                    // From MinRarity 4 up, the "or better" wording is dropped and a fixed format
                    // string replaces the localized one.
                    if (card.MinRarity >= 4) {
                        cardText = "Lvl. {0} {1}";
                    }
                    cardText = string.Format(cardText, card.Level.ToString(), rarityText);

                    AddToScroller(cardText, card.Quantity.ToString(), "icon_card_00" + card.MinRarity.ToString());
                }
            }
        }

        var itemsInThisTier = model.StepBoxTiers[tierIndex].Contents.Items;
        if (itemsInThisTier != null) {
            foreach (var item in itemsInThisTier) {
                var itemToAdd = Managers.Items.GetItem(item.ID);
                if (itemToAdd != null) {
                    StoreBundleContentView view = AddToScroller(itemToAdd.Name, item.Quantity.ToString(), itemToAdd.Icon, itemToAdd.AssetPrefab);
                    // The tap message puts the plural name, the quantity and the description
                    // together, e.g. "Potions +3", a blank line, then the description.
                    string description = string.Concat(itemToAdd.NamePlural, " +", item.Quantity, "\n\n", itemToAdd.Description);
                    view.SetOnTap(() => Managers.Popup.Message(description));
                }
            }
        }

        AddHardCurrency();
        AddSoftCurrency();
        AddSalvage();
        AddHeroTokens();

        Scroller.ContentLength = Container.GetInnerSize().y;
    }

    private void AddHardCurrency() {
        // Each currency row appears only for a positive amount; bonus gems get a separate row.
        if (model.HardCurrencyAmount > 0) {
            string hardName = LocalizationUtil.LocalizeUI("Gems");
            AddToScroller(hardName, model.HardCurrencyAmount.ToString(), "icon_hardCurrency");
        }

        if (model.BonusHardCurrencyAmount > 0) {
            string bonusHardName = LocalizationUtil.LocalizeUI("Bonus Gems");
            AddToScroller(bonusHardName, model.BonusHardCurrencyAmount.ToString(), "icon_hardCurrency");
        }
    }

    private void AddSoftCurrency() {
        if (model.SoftCurrencyAmount > 0) {
            string softName = LocalizationUtil.LocalizeUI("Coins");
            AddToScroller(softName, model.SoftCurrencyAmount.ToString(), "icon_softCurrency");
        }
    }

    private void AddSalvage() {
        if (model.SalvageAmount > 0) {
            string salvageName = LocalizationUtil.LocalizeUI("Salvage");
            AddToScroller(salvageName, model.SalvageAmount.ToString(), "icon_shard");
        }
    }

    private void AddHeroTokens() {
        if (model.HeroTokens != null) {
            for (int i = 0; i < model.HeroTokens.Count; i++) {
                ServiceStoreItemHeroXPData tokenData = model.HeroTokens[i];
                // A numeric commander id is parsed and shown as that leader's card at level 10. An
                // empty id or "random" shows the mystery token icon.
                if (tokenData.CommanderID != string.Empty && tokenData.CommanderID != "random") {
                    ServiceCardData cardData = new ServiceCardData(int.Parse(tokenData.CommanderID), 10);
                    AddToScroller(tokenData.Name, tokenData.RewardQuantity.ToString(), string.Empty, null, cardData.BaseCard);
                } else {
                    AddToScroller(tokenData.Name, tokenData.RewardQuantity.ToString(), "icon_herotokenmystery");
                }
            }
        }
    }

    private void AddInventoryItems() {
        if (model.InventoryItems != null) {
            for(int i = 0; i < model.InventoryItems.Count; i++) {
	            ServiceStoreItemInventoryData itemData = model.InventoryItems[i];
	            // Inventory ids with no matching item data are skipped without a row.
	            ServiceItemData foundItem = Managers.Items.GetItem(itemData.InventoryId);

	            if (foundItem != null) {
	                StoreBundleContentView view = AddToScroller(foundItem.Name, itemData.RewardQuantity.ToString(), foundItem.Icon, foundItem.AssetPrefab);
	                string description = string.Concat(foundItem.NamePlural, " +", itemData.RewardQuantity, "\n\n", foundItem.Description);
	                view.SetOnTap(() => Managers.Popup.Message(description));
	            }
            }
        }
    }

    private void AddCardDrops() {
        if (model.CardDrops != null) {
            for(int i = 0; i < model.CardDrops.Count; i++) {
                ServiceStoreItemCardData cardData = model.CardDrops[i];
                if (cardData.CardId != 0) {
                    Card card = Managers.Card.GetCardByID(cardData.CardId);

                    // "cards" is chosen only for a quantity above 1, so a quantity of 1 or 0 reads
                    // "card".
                    string cardName = cardData.Quantity > 1 ? LocalizationUtil.LocalizeUI("cards") : LocalizationUtil.LocalizeUI("card");
                    string cardText = LocalizationUtil.LocalizeMessage("Lvl. {0} {1} {2}");
                    cardText = string.Format(cardText, cardData.CardLevel.ToString(), card.Name, cardName);

                    AddToScroller(cardText, cardData.Quantity.ToString(), "icon_card_00" + card.Rarity.ToString());
                } else {
                    string cardName = cardData.Quantity > 1 ? LocalizationUtil.LocalizeUI("cards") : LocalizationUtil.LocalizeUI("card");
                    string rarityText = Managers.Card.getRarityString(cardData.MinRarity);
                    string cardText = LocalizationUtil.LocalizeMessage("{0} or better {1} {2}");
                    if (cardData.MinRarity >= 4) {
                        cardText = "{0} {1} {2}";
                    }
                    // Random drops read like "<rarity> or better <type> card", using the rarity
                    // string, the drop's Type and the singular or plural word.
                    cardText = string.Format(cardText, rarityText, cardData.Type, cardName);

                    AddToScroller(cardText, cardData.Quantity.ToString(), "icon_card_00" + cardData.MinRarity.ToString());
                }
            }
        }
    }

    /// <summary>
    /// Prefab and leader are optional and are passed through to the view; currency rows use only an
    /// icon name.
    /// </summary>
    private StoreBundleContentView AddToScroller(string name, string quantity, string iconName, ServiceAssetPrefabData prefab = null, Card leader = null) {
        StoreBundleContentView view = Instantiate(EntryPrefab).GetComponent<StoreBundleContentView>();
        view.initialize(name, quantity, iconName, prefab, leader);
        // SetParent with worldPositionStays false keeps the prefab's local transform under the
        // container.
        view.transform.SetParent(Container.transform, false);
        view.gameObject.SetActive(true);

        // Each row is registered as a fixed-size layout item so the container stacks it;
        // GetInnerSize then includes it.
        Container.AddLayout(view.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
        return view;
    }
}
