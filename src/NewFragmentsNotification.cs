/*
 * Shows a badge while the item manager reports new fragments, re-checking on
 * ITEM_INVENTORY_UPDATED unless RefreshEnabled is turned off.
 */
using UnityEngine;

public class NewFragmentsNotification : MonoBehaviour
{
    bool _refreshEnabled = true;
	public bool RefreshEnabled
	{
		get
		{
			return _refreshEnabled;
		}
		set
		{
			// The equality guard keeps the listener from being added or removed twice.
			if(_refreshEnabled == value)
				return;

			_refreshEnabled = value;
			if(_refreshEnabled)
			{
				Messenger.AddListener("ITEM_INVENTORY_UPDATED", Refresh);
			}
			else
			{
				Messenger.RemoveListener("ITEM_INVENTORY_UPDATED", Refresh);
			}
		}
	}
	
	void Awake()
	{
		Refresh();
        Messenger.AddListener("ITEM_INVENTORY_UPDATED", Refresh);
	}

    void OnDestroy()
	{
		// Removes the listener only while it is registered, matching the RefreshEnabled state.
		if(_refreshEnabled)
		{
            Messenger.RemoveListener("ITEM_INVENTORY_UPDATED", Refresh);
		}
	}

	void Refresh()
	{
		gameObject.SetActive(Managers.Items.IsNewFragmentsNotification());
	}

	public void HideNotification()
	{
		gameObject.SetActive(false);
	}
}
