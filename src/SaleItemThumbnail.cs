/*
 * Shows the top-priority event's store item as a thumbnail and hides itself when there is no such
 * event or the store lacks the item. It refreshes on Start and on the store and event update
 * messages while enabled. A tap broadcasts DISPLAY_STORE_ITEM with the stored ID and
 * store_thumbnail as the source.
 */
using UnityEngine;
using LanviMex.Utils;

public class SaleItemThumbnail : MonoBehaviour
{
	[SerializeField]
	private ShopAsset shopItem;
	private int storeItemId;

	private void OnEnable()
	{
		Messenger.AddListener("STORE_ITEMS_UPDATED", Refresh);
		Messenger.AddListener("EVENTS_UPDATED", Refresh);
	}

	private void OnDisable()
	{
		Messenger.RemoveListener("STORE_ITEMS_UPDATED", Refresh);
		Messenger.RemoveListener("EVENTS_UPDATED", Refresh);
	}

	private void Start()
	{
		Refresh();
	}

	private void Refresh()
	{
		ServiceEventData eventData = Managers.Events.GetTopPriorityStoreItem();

		if (eventData == null)
		{
			gameObject.SetActive(false);
			return;
		}

		ServiceStoreItemData storeItemData = Managers.Store.GetStoreItemByID(eventData.StoreItem);

		if (storeItemData == null)
		{
			gameObject.SetActive(false);
			return;
		}

		storeItemId = eventData.StoreItem;

		shopItem.Init(storeItemData);

		ScreenUtil.SetLayer(shopItem.gameObject, "UI", true);
		GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "OnTap";
	}

	public void OnTap()
	{
		Messenger<int, string>.Broadcast("DISPLAY_STORE_ITEM", storeItemId, "store_thumbnail");
	}
	
}
