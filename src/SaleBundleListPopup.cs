/*
 * Shows a store item in a sale bundle popup. Init loads a SaleBundleListView into the proxy slot,
 * hands it a callback that leads to OnBuyItem, and records a navigate event. Buying hides the
 * popup, records an activate event and passes the item to the store manager.
 */
using UnityEngine;
using System.Collections.Generic;
using LanviMex.Data;
using static DorvaDex.AbstractManagers;

public class SaleBundleListPopup : Popup
{
	[SerializeField]
	private PrefabProxy BundleListProxy;

	[SerializeField]
	private GameObject InfoButton;

	private SaleBundleListView bundleListView;

	private ServiceStoreItemData model;

	private string originTracking;

	public SaleBundleListPopup Init(ServiceStoreItemData item, string shopTabName = "")
	{
		base.Init();

		model = item;
		originTracking = shopTabName;

		// The view's buy button invokes the delegate passed here, which routes the purchase
		// through OnBuyItem.
		bundleListView = BundleListProxy.LoadPrefab<SaleBundleListView>();
		bundleListView.Init(this, model, delegate
		{
			OnBuyItem();
		}, shopTabName);

		InfoButton.SetActive(model.DropRateData != null && model.DropRateData != string.Empty);
		trackNavAction("navigate");

		return this;
	}

	public void OnBuyItem()
	{
		IsTouchEnabled = false;
		Hide();

		trackNavAction("activate");
		Managers.Store.BuyItem(model, originTracking);
	}

	private string getNavIdentifier()
	{
		// Picks the first usable identifier. ItemID 42 gives "item_id=42", while ItemID 0 with an
		// empty ProductID falls back to Name.
		if (model.ItemID > 0)
			return "item_id=" + model.ItemID;
		if (!string.IsNullOrEmpty(model.ProductID))
			return model.ProductID;
		return model.Name;
	}

	private void trackNavAction(string actionStr)
	{
		Managers.Analytics.SendBasicEvent("nav_actions", new Dictionary<string, object>() {
        	{"nav_element_name", "sale_item_popup"},
			{"sub_nav_element_name", getNavIdentifier()},
			{"origin", originTracking},
			{"result", actionStr}
		});
	}

	private void OnInfoButtonPressed()
	{
		MessagePopup message = Managers.Popup.Message(model.DropRateData);
	}
}
