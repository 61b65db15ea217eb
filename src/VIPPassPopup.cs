/*
 * Popup offering a store item: Init fills every cost display and loads the item's asset. Buying
 * hides the popup and hands the item to the store. Opening and buying each send a nav analytics
 * event that names the item.
 */
using LanviMex.Data;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class VIPPassPopup : Popup
{
	public TextMeshPro ItemNameText;
	public TextMeshPro ItemDescriptionText;
	public ShopCostDisplay[] CostDisplays;
	public AssetPrefab Asset;

	private string originTracking;

	private ServiceStoreItemData model;

	/// <summary>
	/// Must run before OnBuyItem, since tracking and buying both read model.
	/// </summary>
	public VIPPassPopup Init( ServiceStoreItemData item, string tracking = "" )
	{
		base.Init();

		model = item;
		originTracking = tracking;

		foreach ( ShopCostDisplay costDisplay in CostDisplays )
		{
			costDisplay.ShowCost( model );
		}

		Asset.LoadAsset( model.AssetPrefab );

		// track action
		trackNavAction( "navigate" );

		return this;
	}

	public void OnBuyItem( )
	{
		IsTouchEnabled = false;
		// The analytics event is sent before the purchase call, and the same origin is passed on
		// to the store.
		trackNavAction( "activate" );

		Hide( );

		Managers.Store.BuyItem( model, originTracking );
	}

	private string getNavIdentifier()
	{
		// id is the API id if it's a special item otherwise the product id
		if ( model.ItemID > 0 )
		{
			// ItemID 42 gives "item_id=42"; with no ItemID and no ProductID, the item name is
			// used.
			return "item_id=" + model.ItemID.ToString();
		}
		else if ( !string.IsNullOrEmpty( model.ProductID ) )
		{
			return model.ProductID;
		}
		return model.Name;
	}

	private void trackNavAction( string actionStr )
	{
		Managers.Analytics.SendBasicEvent( "nav_actions", 
			new Dictionary<string, object>() 
			{
				{ "nav_element_name", "vip_pass_popup" },
				{ "sub_nav_element_name", getNavIdentifier() },
				{ "origin", originTracking },
				{ "result", actionStr },
			});
	}
}
