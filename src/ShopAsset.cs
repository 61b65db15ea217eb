/*
 * Loads a store item's display prefab and dresses it according to the item type. Init picks one
 * setup callback for the asset loader and then starts the load. The callback runs on the loaded
 * object; for chance packs it adds a chase card or fills card tokens, and records which cycling
 * animation to play. OnEnable and Start play that recorded animation once the callback has stored
 * it.
 */
using System.Collections.Generic;
using LanviMex.Data;
using LanviMex.Utils;
using UnityEngine;

public class ShopAsset : MonoBehaviour
{
    [SerializeField]
    private AssetPrefab prefab;

    /// <summary>
    /// Set only by the chance-pack callback; while it stays null, OnEnable and Start do nothing.
    /// </summary>
    private Animator chancePackAnimator;

    private string chancePackAnimName;

    private void OnEnable()
    {
        if (chancePackAnimator != null && !string.IsNullOrEmpty(chancePackAnimName))
        {
            chancePackAnimator.Play(chancePackAnimName);
        }
    }

    private void Start()
    {
        if (chancePackAnimator != null && !string.IsNullOrEmpty(chancePackAnimName))
        {
            chancePackAnimator.Play(chancePackAnimName);
        }
    }

    public void Init(ServiceStoreItemData storeItem)
    {
        // Items without an asset prefab load nothing and get no callback.
        if (storeItem.AssetPrefab != null)
        {
            if (storeItem.IsChancePack)
            {
                prefab.SetCallback(delegate (GameObject obj)
                {
                    // A chance pack with a chase card shows that one card inside the pack;
                    // otherwise the pack cycles through its mastery shards.
                    if (storeItem.ChaseCardID > 0)
                    {
                        GameObject gameObject = Object.Instantiate(Resources.Load("Prefabs/Card")) as GameObject;
                        gameObject.GetComponent<CardViewFull>().initialize(Managers.Card.GetCardByID(storeItem.ChaseCardID), 1, false, false);
                        // The card's collider is turned off so the card inside the pack takes no
                        // hits.
                        gameObject.GetComponent<BoxCollider>().enabled = false;
                        // The loaded prefab must contain Chance_Pack_Parent/Pack/CardContainer:
                        // Find returns null for a missing step, and the next chained call then
                        // throws.
                        gameObject.transform.SetParent(obj.transform.Find("Chance_Pack_Parent").Find("Pack").Find("CardContainer"));
                        gameObject.transform.localPosition = Vector3.zero;
                        gameObject.transform.localEulerAngles = Vector3.zero;
                        gameObject.transform.localScale = Vector3.one;
                    }
                    else
                    {
                        Transform transform = obj.transform.Find("Chance_Pack_Parent").Find("Pack")
                            .Find("Box")
                            .Find("Cycler");
                        List<Card> list = new List<Card>();
                        // Only item entries that are mastery shards count, and at most five are
                        // collected.
                        foreach (ServiceBoxPoolData boxPool in storeItem.BoxPool)
                        {
                            if (!boxPool.IsItem)
                            {
                                continue;
                            }

                            ServiceItemData item = Managers.Items.GetItem(boxPool.ID);
                            if (item.IsMasteryShard)
                            {
                                // A fixed offset of 2000000 is taken off the item ID to get the
                                // card ID; for example, item 2000123 gives card 123.
                                int inventoryId = item.ItemID - 2000000;
                                list.Add(Managers.Card.GetCardByID(inventoryId));
                                if (list.Count == 5)
                                {
                                    break;
                                }
                            }
                        }
                        for (int j = 0; j < list.Count; j++)
                        {
                            // Tokens are looked up by index as Card0, Card1 and so on, so the
                            // Cycler needs one child for each collected card.
                            ComboMasteryToken component = transform.Find("Card" + j).GetComponent<ComboMasteryToken>();
                            component.initialize(list[j]);
                        }
                        chancePackAnimator = transform.GetComponent<Animator>();
                        // The name carries the card count: three shards give ChancePackCycle3, and
                        // a pool with no shards gives ChancePackCycle0.
                        chancePackAnimName = "ChancePackCycle" + list.Count;
                    }
                });
            }
            else if (storeItem.IsGenericBox)
            {
                prefab.SetCallback(delegate (GameObject obj)
                {
                    DorvaDex.MilaNex.Assert(storeItem.ChaseCardID > 0, "Tried to handle a generic box without a valid ChaseCardID for the store item data. This field is needed.");
                    GameObject cardContainer = new GameObject("CardContainer");
                    // The container goes under the loaded object's first child, offset 0.1 along
                    // local z and scaled to 0.35 in x and y.
                    cardContainer.transform.SetParent(obj.transform.GetChild(0));
                    cardContainer.transform.localPosition = Vector3.forward * 0.1f;
                    cardContainer.transform.localEulerAngles = Vector3.zero;
                    cardContainer.transform.localScale = new Vector3(0.35f, 0.35f, 1f);
                    GameObject chaseCard = Object.Instantiate(Resources.Load("Prefabs/Card")) as GameObject;
                    chaseCard.GetComponent<CardViewFull>().initialize(Managers.Card.GetCardByID(storeItem.ChaseCardID), 1, false, false);
                    chaseCard.GetComponent<BoxCollider>().enabled = false;
                    chaseCard.transform.SetParent(cardContainer.transform);
                    chaseCard.transform.localPosition = Vector3.zero;
                    chaseCard.transform.localEulerAngles = Vector3.zero;
                    chaseCard.transform.localScale = Vector3.one;
                    // This runs after the card is parented, so the container is moved onto the
                    // loaded object's layer with the card already under it.
                    ScreenUtil.SetLayer(cardContainer, obj.layer);
                });
            }
            else if ((storeItem.InShopTab("mastery") || storeItem.InShopTab("featured")) && storeItem.InventoryItems != null && storeItem.InventoryItems.Count > 0)
            {
                prefab.SetCallback(delegate (GameObject obj)
                {
                    ComboMasteryToken componentInChildren = obj.GetComponentInChildren<ComboMasteryToken>();
                    if (componentInChildren != null)
                    {
                        componentInChildren.initialize(Managers.Card.GetCardByID(storeItem.InventoryItems[0].InventoryId - 2000000));
                    }
                });
            }
            prefab.LoadAsset(storeItem.AssetPrefab, "Prefabs/", "Prefabs/LoadWheel");
        }
    }
}
