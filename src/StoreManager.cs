using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DorvaDex.Data;
using LanviMex.Utils;

/// <summary>
/// The store: its items (store_items), lookups and costs, and buying. Items are bought with gold
/// or gems (buyStoreItem), challenge currency (buyChallengeReward), as a box discount
/// (buyBoxDiscount), through the platform's in-app purchase (Managers.IAP), or open the
/// offerwall. A successful purchase shows what it gave and broadcasts STORE_PURCHASE.
/// </summary>
[AddComponentMenu("Tyrant/Managers/Store Manager")]
public class StoreManager : GameManager
{
	private List<ServiceStoreItemData> _items = new List<ServiceStoreItemData>();

	/// <summary>
	/// The in-app purchase waiting for its IAP_PURCHASE_SUCCESS or IAP_PURCHASE_FAILED.
	/// </summary>
	private ServiceStoreItemData _pendingPurchase;
	private Action<PurchasableItemResponse> _pendingCallback;
	private LoadingPopup _pendingLoading;

	private static long Now
	{
		get { return DorvaDex.AbstractManagers.GameTime.seconds; }
	}

	#region Initialization

	protected override void Awake()
	{
		base.Awake();
		Messenger<VerifyPurchaseResponse>.AddListener("IAP_PURCHASE_SUCCESS", OnIAPPurchaseSuccess);
		Messenger<string>.AddListener("IAP_PURCHASE_FAILED", OnIAPPurchaseFailed);
	}

	protected override void OnDestroy()
	{
		Messenger<VerifyPurchaseResponse>.RemoveListener("IAP_PURCHASE_SUCCESS", OnIAPPurchaseSuccess);
		Messenger<string>.RemoveListener("IAP_PURCHASE_FAILED", OnIAPPurchaseFailed);
		base.OnDestroy();
	}

	public override void Startup()
	{
		_status = TManagerStatus.Started;
	}

	public override void Shutdown()
	{
		_status = TManagerStatus.Shutdown;
	}
	#endregion

	public override void OnAPIResponse(JSONObject json)
	{
		if (json.HasField("store_items"))
		{
			_items = json.ToJSONList<ServiceStoreItemData>("store_items");

			// The platform maps prices onto the new items by product id.
			IPurchaseManager purchaser = Managers.IAP as IPurchaseManager;
			if (purchaser != null && Managers.IAP.Status == TManagerStatus.Started)
			{
				purchaser.RefreshItems();
			}
			Messenger.Broadcast("STORE_ITEMS_UPDATED");
		}
	}

	/// <summary>
	/// Asks the server for the store again; the items arrive as store_items.
	/// </summary>
	public void Refresh()
	{
		StartCoroutine(Service.GetStoreData(null));
	}

	#region Lookups and costs

	/// <summary>
	/// The items on sale now: a timed item drops out once its end time has passed.
	/// </summary>
	public List<ServiceStoreItemData> GetAllItems()
	{
		return _items.Where(x => x.EndTime == 0 || x.EndTime > Now).ToList();
	}

	public ServiceStoreItemData GetStoreItemByID(int storeItemID)
	{
		return _items.Find(x => x.ItemID == storeItemID);
	}

	/// <summary>
	/// The store item a reward pack stands for.
	/// </summary>
	public ServiceStoreItemData GetStoreItemByID(ServiceRewardPackData pack)
	{
		return pack == null ? null : GetStoreItemByID(pack.ItemID);
	}

	/// <summary>
	/// The item that gives the inventory item with this id.
	/// </summary>
	public ServiceStoreItemData GetStoreItemByInventoryItemID(int itemID)
	{
		return _items.Find(x => x.InventoryItems != null && x.InventoryItems.Any(i => i.InventoryId == itemID));
	}

	/// <summary>
	/// The cheapest gold price in the store, or int.MaxValue when nothing sells for gold.
	/// </summary>
	public int MinimumItemCost()
	{
		List<int> costs = GetAllItems().Where(x => !x.IsPremium && !x.IsIAP && !x.IsItemCost && x.RegularCost > 0).Select(x => x.RegularCost).ToList();
		return costs.Count > 0 ? costs.Min() : int.MaxValue;
	}

	/// <summary>
	/// Gems to finish research or mastery now: base * minutes ^ exponent, rounded up
	/// (config_data speed_up_base and speed_up_coefficient). Nothing left costs nothing.
	/// </summary>
	public int GetFinishNowCost(float secondsLeft)
	{
		return FinishNowCost(secondsLeft, Managers.Player.ConfigData.SpeedUpCostBase, Managers.Player.ConfigData.SpeedUpCostExponent);
	}

	/// <summary>
	/// The same for hero training, with hero_squad_speed_up_base and _coefficient.
	/// </summary>
	public int GetTrainingFinishNowCost(float secondsLeft)
	{
		return FinishNowCost(secondsLeft, Managers.Player.ConfigData.TrainingSpeedUpCostBase, Managers.Player.ConfigData.TrainingSpeedUpCostExponent);
	}

	private static int FinishNowCost(float secondsLeft, int costBase, float exponent)
	{
		if (secondsLeft <= 0)
		{
			return 0;
		}
		return Mathf.Max(1, Mathf.CeilToInt(costBase * Mathf.Pow(secondsLeft / 60f, exponent)));
	}
	#endregion

	#region Recharges

	public void RechargeEnergy()
	{
		Recharge(Service.RechargeEnergy(null));
	}

	public void RechargeStamina()
	{
		Recharge(Service.RechargeStamina(null));
	}

	public void RechargeChallengeEnergy(int challengeID)
	{
		Recharge(Service.RefillChallengeEnergy(challengeID, null));
	}

	/// <summary>
	/// The new energy arrives in user_data (or the challenge's event data); a failure shows the
	/// server's message.
	/// </summary>
	private void Recharge(System.Collections.IEnumerator request)
	{
		LoadingPopup loading = Managers.Popup.Loading(LocalizationUtil.LocalizeUI("Processing...", "Processing"));
		StartCoroutine(RunThenHide(request, loading));
	}

	private System.Collections.IEnumerator RunThenHide(System.Collections.IEnumerator request, Popup loading)
	{
		yield return request;
		loading.Hide();
		Messenger.Broadcast("PLAYER_DATA_UPDATED");
	}
	#endregion

	#region Buying

	/// <summary>
	/// Buys the item. origin names the screen or tab the purchase started from; nothing here uses
	/// it. The callback gets the purchase response, or null when the purchase did not go through.
	/// </summary>
	public void BuyItem(ServiceStoreItemData item, string origin, Action<PurchasableItemResponse> callback = null)
	{
		if (item == null)
		{
			Finish(callback, null);
			return;
		}

		if (item.IsOfferwall)
		{
			Managers.Supersonic.OpenOfferwall();
			Finish(callback, null);
			return;
		}

		if (item.IsIAP)
		{
			BuyWithPlatform(item, callback);
			return;
		}

		if (!CanAfford(item))
		{
			Finish(callback, null);
			return;
		}

		LoadingPopup loading = Managers.Popup.Loading(LocalizationUtil.LocalizeUI("Processing...", "Processing"));
		Action<BuyStoreItemResponse> onBought = response => {
			loading.Hide();
			OnPurchased(item, response, callback);
		};

		if (item.BoxDiscountID > 0)
		{
			StartCoroutine(Service.BuyBoxDiscount(item.ItemID, item.BoxDiscountID, onBought));
		}
		else if (item.IsChallengeItem)
		{
			StartCoroutine(Service.BuyChallengeReward(item.ItemID, onBought));
		}
		else
		{
			StartCoroutine(Service.BuyStoreItem(item.ItemID, item.Cost, item.IsPremium, onBought));
		}
	}

	/// <summary>
	/// Checks the price against the player's gems, gold or challenge currency. Short of gems, the
	/// player is offered the gem shop; short of anything else, told so.
	/// </summary>
	private bool CanAfford(ServiceStoreItemData item)
	{
		if (item.IsItemCost)
		{
			if (Managers.Items.GetNumItem(item.ItemCostID) >= item.ItemCostAmount)
			{
				return true;
			}
			ServiceItemData costItem = Managers.Items.GetItem(item.ItemCostID);
			string text = LocalizationUtil.LocalizeMessage("Not enough tickets to buy this. Complete challenges to earn more.", "Not Enough Challenge Currency Shop Message");
			Managers.Popup.Message(text.Replace("{x}", costItem != null ? costItem.NamePlural : string.Empty));
			return false;
		}

		if (item.IsPremium)
		{
			if (Managers.Player.HardCurrency >= item.PremiumCost)
			{
				return true;
			}
			CallToActionPopup popup = Managers.Popup.Load<CallToActionPopup>();
			popup.Init(LocalizationUtil.getLocalizedString("Messages/Not Enough Gems", "Not Enough Gems"),
				LocalizationUtil.getLocalizedString("Messages/Not Enough Gems Message", "Get more gems to buy this item."),
				LocalizationUtil.getLocalizedString("UI Text/Get Gems", string.Empty), null, "HardCurrencyIconLarge", false, false);
			popup.setOnAction(x => popup.setOnHide(a => Managers.Popup.Shop(2, "shop", "store_purchase").Show()));
			popup.Show();
			return false;
		}

		if (Managers.Player.SoftCurrency >= item.RegularCost)
		{
			return true;
		}
		Managers.Popup.Message(LocalizationUtil.LocalizeMessage("Not enough coins to buy this.", "Not Enough Coins Message"));
		return false;
	}

	/// <summary>
	/// Hands the product to the platform's purchase manager; the result comes back through the
	/// IAP_* broadcasts.
	/// </summary>
	private void BuyWithPlatform(ServiceStoreItemData item, Action<PurchasableItemResponse> callback)
	{
		IPurchaseManager purchaser = Managers.IAP as IPurchaseManager;
		if (purchaser == null || !purchaser.CanMakePayments || _pendingPurchase != null)
		{
			Managers.Popup.Message(LocalizationUtil.LocalizeMessage("Purchases are not available right now.", "Purchase Unavailable Message"));
			Finish(callback, null);
			return;
		}

		_pendingPurchase = item;
		_pendingCallback = callback;
		_pendingLoading = Managers.Popup.Loading(LocalizationUtil.LocalizeUI("Processing...", "Processing"));
		purchaser.Purchase(item.ProductID);
	}

	private void OnIAPPurchaseSuccess(VerifyPurchaseResponse response)
	{
		if (_pendingPurchase == null)
		{
			return;
		}
		ServiceStoreItemData item = _pendingPurchase;
		Action<PurchasableItemResponse> callback = _pendingCallback;
		EndPendingPurchase();

		OnPurchased(item, response, callback);
	}

	private void OnIAPPurchaseFailed(string message)
	{
		if (_pendingPurchase == null)
		{
			return;
		}
		Action<PurchasableItemResponse> callback = _pendingCallback;
		EndPendingPurchase();

		if (!string.IsNullOrEmpty(message))
		{
			Managers.Popup.Message(message);
		}
		Finish(callback, null);
	}

	private void EndPendingPurchase()
	{
		if (_pendingLoading != null)
		{
			_pendingLoading.Hide();
		}
		_pendingLoading = null;
		_pendingPurchase = null;
		_pendingCallback = null;
	}

	/// <summary>
	/// A successful purchase broadcasts STORE_PURCHASE and shows what it gave. The new balances,
	/// cards and items themselves arrive in user_data, user_units and user_items.
	/// </summary>
	private void OnPurchased(ServiceStoreItemData item, PurchasableItemResponse response, Action<PurchasableItemResponse> callback)
	{
		// An Android receipt that verified with an error carries no response.
		if (response == null || response.Response.Result)
		{
			Messenger<ServiceStoreItemData>.Broadcast("STORE_PURCHASE", item);
			Messenger.Broadcast("PLAYER_DATA_UPDATED");

			ServiceRewardData reward = PurchaseReward(item, response);
			if (!reward.IsEmpty())
			{
				Managers.Popup.Load<RewardPopup>().Init(reward, item, true, "UI/cardbabies_crate_open", item.Name).Show();
			}
		}
		Finish(callback, response);
	}

	/// <summary>
	/// What the purchase gave: the response's new cards, items and hero XP, and the item's
	/// currency amounts.
	/// </summary>
	private static ServiceRewardData PurchaseReward(ServiceStoreItemData item, PurchasableItemResponse response)
	{
		ServiceRewardData reward = new ServiceRewardData();
		reward.HardCurrency = item.HardCurrencyAmount + item.BonusHardCurrencyAmount;
		reward.SoftCurrency = item.SoftCurrencyAmount;
		reward.SalvagePoints = item.SalvageAmount;

		if (response != null)
		{
			reward.BannerPrefab = response.bannerPrefab;
			if (response.NewCards != null)
			{
				foreach (ServiceCardData card in response.NewCards)
				{
					ServiceRewardUnitData unit = new ServiceRewardUnitData();
					unit.ID = card.CardID;
					unit.Level = card.Level;
					unit.Number = 1;
					reward.Cards.Add(unit);
				}
			}
			if (response.NewItems != null)
			{
				reward.Items.AddRange(response.NewItems);
			}
			if (response.HeroXP != null)
			{
				reward.LeaderTokens.AddRange(response.HeroXP);
			}
		}
		return reward;
	}

	private static void Finish(Action<PurchasableItemResponse> callback, PurchasableItemResponse response)
	{
		if (callback != null)
		{
			callback(response);
		}
	}
	#endregion
}
