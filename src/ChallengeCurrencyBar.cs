using TMPro;
using UnityEngine;

/// <summary>
/// How many of a challenge currency item the player holds, with the item's icon. It follows the
/// inventory while shown.
/// </summary>
public class ChallengeCurrencyBar : MonoBehaviour
{
    public AssetPrefab Icon;
    public TextMeshPro QuantityText;

    private int _itemID;

    void Awake()
    {
        Messenger.AddListener(MessengerEvents.ITEM_INVENTORY_UPDATED, updateQuantity);
    }

    void OnDestroy()
    {
        Messenger.RemoveListener(MessengerEvents.ITEM_INVENTORY_UPDATED, updateQuantity);
    }

    /// <summary>
    /// Also shows the bar.
    /// </summary>
    public void initialize(int itemID)
    {
        _itemID = itemID;
        gameObject.SetActive(true);

        ServiceItemData item = Managers.Items.GetItem(itemID);
        if (item != null && item.AssetPrefab != null)
        {
            Icon.LoadAsset(item.AssetPrefab, "Prefabs/", "Prefabs/LoadWheel");
        }
        updateQuantity();
    }

    private void updateQuantity()
    {
        if (_itemID != 0)
        {
            QuantityText.text = Managers.Items.GetNumItem(_itemID).ToString();
        }
    }
}
