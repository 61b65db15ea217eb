/*
 * Shows or hides the new-items badge from Managers.Items.HasNewItems. It checks once at Start and
 * again on each ITEM_INVENTORY_UPDATED message until destroyed. ShowItemPopup opens ItemsPopup
 * initialized with -1.
 */
using System.Collections; using System.Collections.Generic;
using LanviMex.Utils;
using UnityEngine;

public class InventoryButton : MonoBehaviour {
    public GameObject NewItemsNotification;

    void Start() {
        Messenger.AddListener("ITEM_INVENTORY_UPDATED", OnItemsUpdated);
        OnItemsUpdated();
    }

    void OnDestroy() {
        Messenger.RemoveListener("ITEM_INVENTORY_UPDATED", OnItemsUpdated);
    }

    void OnItemsUpdated() {
        NewItemsNotification.SetActive(Managers.Items.HasNewItems);
    }

    void ShowItemPopup() {
        Managers.Popup.Load<ItemsPopup>(null).Init(-1).Show();
    }
}
