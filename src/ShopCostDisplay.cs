/*
 * Shows a price with at most one currency icon and can centre itself horizontally on the text. The
 * store-item overload maps each purchase kind onto the string overload, which sets the text and
 * icons. Once Awake has run, the string overload also recentres; before that, Awake does the first
 * centring itself.
 */
using LanviMex.Utils;
using TMPro;
using UnityEngine;

public class ShopCostDisplay : MonoBehaviour
{
    public TextMeshPro CostText;

    public GameObject SoftCurrencyIcon;

    public GameObject HardCurrencyIcon;

    public GameObject ItemCurrencyIcon;

    public bool Centered = true;

    private bool _awaken;

    public void ShowCost(ServiceStoreItemData storeItem)
    {
        // In-app purchases show their price string with no icon. Item-cost purchases show the
        // amount next to the cost item's icon. Everything else shows Cost with the soft or hard
        // icon, chosen by IsPremium.
        if (storeItem.IsIAP)
        {
            ShowCost(storeItem.PurchasePrice, true, 0, false);
        }
        else if (storeItem.IsItemCost)
        {
            ShowCost(storeItem.ItemCostAmount.ToString(), false, storeItem.ItemCostID);
        }
        else
        {
            ShowCost(storeItem.Cost.ToString(), storeItem.IsPremium);
        }
    }

    public void ShowCost(string cost, bool isPremium, int itemID = 0, bool showCurrencyIcon = true)
    {
        // A cost of exactly "0" becomes the localized Free label and hides every icon.
        if (cost == "0")
        {
            cost = LocalizationUtil.LocalizeUI("Free");
            showCurrencyIcon = false;
        }
        CostText.text = cost;
        // At most one icon is active: the item icon when itemID is non-zero, otherwise hard for
        // premium and soft for the rest. For example, "250", not premium, itemID 0 shows the soft
        // icon.
        SoftCurrencyIcon.SetActive(showCurrencyIcon && !isPremium && itemID == 0);
        HardCurrencyIcon.SetActive(showCurrencyIcon && isPremium && itemID == 0);
        ItemCurrencyIcon.SetActive(showCurrencyIcon && itemID != 0);
        if (itemID != 0)
        {
            ServiceItemData item = Managers.Items.GetItem(itemID);
            ItemCurrencyIcon.transform.localScale = Vector3.one;
            if (item.AssetPrefabSmall != null)
            {
                // Clearing the callback stops a sprite callback left from an earlier call from
                // running on this asset.
                ItemCurrencyIcon.GetComponent<AssetPrefab>().SetCallback(null);
                ItemCurrencyIcon.GetComponent<AssetPrefab>().LoadAsset(item.AssetPrefabSmall, "Prefabs/", "Prefabs/LoadWheel");
            }
            else if (item.AssetPrefab != null)
            {
                ItemCurrencyIcon.GetComponent<AssetPrefab>().SetCallback(null);
                ItemCurrencyIcon.GetComponent<AssetPrefab>().LoadAsset(item.AssetPrefab, "Prefabs/", "Prefabs/LoadWheel");
                // A full-size prefab stands in for a missing small one, so it is drawn at half
                // scale.
                ItemCurrencyIcon.transform.localScale = 0.5f * Vector3.one;
            }
            else
            {
                ItemCurrencyIcon.GetComponent<AssetPrefab>().SetCallback(delegate (GameObject go)
                {
                    if (go != null)
                    {
                        go.GetComponent<tk2dSprite>().SetSprite(item.Icon + "_small");
                    }
                });
                ItemCurrencyIcon.GetComponent<AssetPrefab>().LoadAsset("ChallengeItemIcon", item.IconBundleID, "Prefabs/", "Prefabs/LoadWheel");
            }
        }
        if (_awaken)
        {
            Refresh();
        }
    }

    private void Awake()
    {
        Refresh();
        _awaken = true;
    }

    private void Refresh()
    {
        if (Centered)
        {
            CostText.ForceMeshUpdate();
            // This is the width of the first text line; the display shifts left by half of it, so
            // a width of 2 puts it at x = -1.
            float textWidth = CostText.textInfo.lineInfo[0].lineExtents.max.x - CostText.textInfo.lineInfo[0].lineExtents.min.x;
            float x = -textWidth * 0.5f;
            // With no icon showing, the left text margin is also taken off.
            if (!SoftCurrencyIcon.activeSelf && !HardCurrencyIcon.activeSelf && !ItemCurrencyIcon.activeSelf)
            {
                x -= CostText.textContainer.margins.x;
            }
            base.transform.localPosition = new Vector3(x, base.transform.localPosition.y, base.transform.localPosition.z);
        }
    }
}
