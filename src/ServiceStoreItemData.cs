/*
 * Holds one store offer parsed from a server JSON object. Map reads prices, display text, art
 * references, box pools, reward contents and step-box tiers into properties, and the computed
 * properties then classify the offer from those stored values. Map must run before the tab
 * helpers, because ShopTabs is only assigned there. Box data lands in BoxPool and BoxProgress,
 * with card entries ahead of item entries. A nested box_discount object becomes a second instance
 * of this class that takes the parent's type, ID and art.
 */
using System;
using System.Collections.Generic;
using LanviMex.Utils;
using DorvaDex.Data;
using UnityEngine;

public class ServiceStoreItemData : ServiceData
{
	public int ItemType { get; set; }

	public int ItemID { get; set; }

	public int BoxDiscountID { get; set; }

	public int CardID { get; set; }

	public int RegularCost { get; set; }

	public int PremiumCost { get; set; }

	public int ItemCostID { get; set; }

	public int ItemCostAmount { get; set; }

	public string DisplayPrice { get; set; }

	public int Featured { get; set; }

	public int Priority { get; set; }

	public string PurchasePrice { get; set; }

	public string Name { get; set; }

	public string Desc { get; set; }

	public string Desc2 { get; set; }

	public string Picture { get; set; }

	public string WebPicture { get; set; }

	public string AnimPicture { get; set; }

	public string Icon { get; set; }

	public string Banner { get; set; }

	public string Discount { get; set; }

	public string ProductID { get; set; }

	public string DropRateData { get; set; }

	public long EndTime { get; set; }

	/// <summary>
	/// Any positive hard-currency cost marks the offer as premium, and Cost uses this to choose
	/// which price applies.
	/// </summary>
	public bool IsPremium
	{
		get
		{
			return PremiumCost > 0;
		}
	}

	/// <summary>
	/// Both the cost item and its amount must be positive, so an item ID with an amount of 0 does
	/// not count as an item cost.
	/// </summary>
	public bool IsItemCost
	{
		get
		{
			return ItemCostID > 0 && ItemCostAmount > 0;
		}
	}

	/// <summary>
	/// Item type 2 is checked here; the other type codes tested below are 1 for card packs, 3 for
	/// currency and 11 to 19 for challenge items.
	/// </summary>
	public bool IsCardGacha
	{
		get
		{
			return ItemType == 2;
		}
	}

	public bool IsDeckSlot { get; set; }

	public bool IsChancePack { get; set; }
	
	public bool IsGenericBox { get; set; }

	public bool RequireConfirmation { get; set; }

	public List<ServiceItemData> MythicBonusItems { get; set; }

	/// <summary>
	/// Only the first bonus item is exposed, and the result is null when the list is null or empty.
	/// </summary>
	public ServiceItemData MythicBonusItem
	{
		get
		{
			if (MythicBonusItems != null && MythicBonusItems.Count > 0)
			{
				return MythicBonusItems[0];
			}
			return null;
		}
	}

	public List<string> ShopTabs { get; set; }

	public bool IsFeatured
	{
		get
		{
			return Featured == 1;
		}
	}

	public bool IsCardPack
	{
		get
		{
			return ItemType == 1;
		}
	}

	public bool IsCurrency
	{
		get
		{
			return ItemType == 3;
		}
	}

	/// <summary>
	/// The range 11 to 19 is inclusive, so a type-12 challenge card gacha also counts as a
	/// challenge item.
	/// </summary>
	public bool IsChallengeItem
	{
		get
		{
			return ItemType >= 11 && ItemType <= 19;
		}
	}

	public bool IsChallengeCardGacha
	{
		get
		{
			return ItemType == 12;
		}
	}

	/// <summary>
	/// Any non-empty product ID marks an in-app purchase. Map stores an empty string when the key
	/// is missing, which reads as false.
	/// </summary>
	public bool IsIAP
	{
		get
		{
			return !string.IsNullOrEmpty(ProductID);
		}
	}

	public bool IsOfferwall { get; private set; }

	public List<ServiceBoxPoolData> BoxPool { get; set; }

	public Dictionary<int, int> BoxProgress { get; set; }

	public int BoxRewardCardID { get; set; }

	public List<ServiceComboCardData> NewCombos { get; set; }

	public int ChaseCardID { get; set; }

	public string ChaseCardDescription { get; set; }

	public ServiceAnimatedPrefabData OpenEffect { get; set; }

	public string HelpText { get; set; }

	public ServiceStoreItemReqData Requirements { get; set; }

	public string PopupBannerImage { get; set; }

	/// <summary>
	/// Example: sc_cost 500 with hc_cost 0 gives 500, while hc_cost 50 gives 50 whatever sc_cost
	/// holds.
	/// </summary>
	public int Cost
	{
		get
		{
			return IsPremium ? PremiumCost : RegularCost;
		}
	}

	public ServiceStoreItemData BoxDiscount { get; set; }

	public int HeroXPID { get; set; }

	public bool DisplayRewardList { get; set; }

	public List<ServiceStoreItemHeroXPData> HeroTokens { get; set; }

	public List<ServiceStoreItemInventoryData> InventoryItems { get; set; }

	public List<ServiceStoreItemCardData> CardDrops { get; set; }

	public int HardCurrencyAmount { get; set; }

	public int SoftCurrencyAmount { get; set; }

	public int SalvageAmount { get; set; }

	public int BonusHardCurrencyAmount { get; set; }

	public bool NoDescriptionRewardList { get; set; }

	public bool IsDisplayV2 { get; set; }

	public List<int> FeaturedCards;

	public ServiceStoreFeatureData Feature { get; set; }

	public long RotationTime { get; set; }

	public string PromoDesc { get; set; }

	public int NumAvailable { get; set; }

	public ServiceAssetPrefabData AssetPrefab;

	public ServiceAssetPrefabData RewardBanner;

	public ServiceAssetPrefabData PopupBannerAssetPrefab;

	public bool BuyMultiple { get; set; }

	public int MultiAmount { get; set; }

	public int StepBoxId { get; private set; }

	public int CurrentStepBoxTier { get; private set; }

	public int MaxStepBoxTier { get; private set; }

	public StepBoxCardData StepBoxChaseCard;

	/// <summary>
	/// The three step-box lists start empty and are passed by ref to DeserializeField in Map.
	/// </summary>
	public List<StepBoxTierData> StepBoxTiers = new List<StepBoxTierData>();

	public List<StepBoxCardData> StepBoxCardPool = new List<StepBoxCardData>();

	public List<int> StepBoxItemPool = new List<int>();

	public ServiceStoreItemData()
	{
	}

	public ServiceStoreItemData(JSONObject json)
	{
		Map(json);
	}

	/// <summary>
	/// The base class maps first. Several keys feed more than one property: "card" is read both as
	/// a single ID and as a box-pool list, and "item" feeds the box pool, InventoryItems and, for
	/// multi-buy offers, MultiAmount.
	/// </summary>
	public override void Map(JSONObject json)
	{
		base.Map(json);
		// The fallback of 5 matches none of the type checks (1, 2, 3, 11 to 19), so an offer
		// without item_type is none of those kinds.
		ItemType = JSONUtils.ToJSONInt(json, "item_type", 5);
		ItemID = JSONUtils.ToJSONInt(json, "id", 0);
		BoxDiscountID = JSONUtils.ToJSONInt(json, "box_discount_id", 0);
		RegularCost = JSONUtils.ToJSONInt(json, "sc_cost", 0);
		PremiumCost = JSONUtils.ToJSONInt(json, "hc_cost", 0);
		if (json.HasField("cost"))
		{
			ItemCostID = JSONUtils.ToJSONInt(json.GetField("cost"), "item", 0);
			ItemCostAmount = JSONUtils.ToJSONInt(json.GetField("cost"), "num", 0);
		}
		CardID = JSONUtils.ToJSONInt(json, "card", -1000);
		DisplayPrice = JSONUtils.ToJSONString(json, "display_price", string.Empty);
		Featured = JSONUtils.ToJSONInt(json, "banner", 0);
		Priority = JSONUtils.ToJSONInt(json, "priority", 10000);
		// With no help_text_key this looks up "Messages/Cardpool Help 2".
		int value = JSONUtils.ToJSONInt(json, "help_text_key", 2);
		HelpText = LocalizationUtil.getLocalizedString("Messages/Cardpool Help " + value, string.Empty);
		// Item 42 gives the prefix "Strings/store_42", so Name is looked up under
		// "Strings/store_42_name". A localization_key replaces the ID-based prefix, and the raw
		// JSON name, desc and desc2 are passed as fallbacks.
		string text = "Strings/store_" + ItemID;
		if (json.HasField("localization_key"))
		{
			text = "Strings/" + JSONUtils.ToJSONString(json, "localization_key", string.Empty);
		}
		Name = LocalizationUtil.getLocalizedString(text + "_name", JSONUtils.ToJSONString(json, "name", string.Empty));
		Desc = LocalizationUtil.getLocalizedString(text + "_desc", JSONUtils.ToJSONString(json, "desc", string.Empty));
		Desc2 = LocalizationUtil.getLocalizedString(text + "_desc2", JSONUtils.ToJSONString(json, "desc2", string.Empty));
		Picture = JSONUtils.ToJSONString(json, "picture", string.Empty);
		WebPicture = JSONUtils.ToJSONString(json, "web_picture", string.Empty);
		AnimPicture = JSONUtils.ToJSONString(json, "anim_picture", string.Empty);
		Icon = JSONUtils.ToJSONString(json, "icon", string.Empty);
		Banner = JSONUtils.ToJSONString(json, "model", string.Empty);
		Discount = JSONUtils.ToJSONString(json, "discount", string.Empty);
		ProductID = JSONUtils.ToJSONString(json, "product_id", string.Empty);
		EndTime = JSONUtils.ToJSONLong(json, "end_time", 0L);
		PopupBannerImage = JSONUtils.ToJSONString(json, "popup_banner", string.Empty);
		DropRateData = JSONUtils.ToJSONString(json, "drop_rate_data", string.Empty);
		RequireConfirmation = JSONUtils.ToJSONBool(json, "require_confirmation", false);
		json.DeserializeField("prefab", ref AssetPrefab);
		// The standalone-only prefab field is read after the general one, so on standalone builds
		// it is applied second to the same AssetPrefab.
		if (PlatformUtil.IsStandalone(Application.platform))
		{
			json.DeserializeField("prefab_steam", ref AssetPrefab);
		}
		json.DeserializeField("banner_prefab", ref RewardBanner);
		json.DeserializeField("popup_banner_prefab", ref PopupBannerAssetPrefab);
		// Both collections are recreated on every Map call, so pool entries from an earlier
		// payload do not carry over.
		BoxPool = new List<ServiceBoxPoolData>();
		BoxProgress = new Dictionary<int, int>();
		if (json.HasField("card"))
		{
			List<ServiceBoxPoolData> cardPool = json.ToJSONList<ServiceBoxPoolData>("card");
			BoxPool.AddRange(cardPool);
			if (json.HasField("cards_received"))
			{
				// Keys of cards_received are card IDs written as strings, and int.Parse throws on
				// one that is not an integer. Dictionary.Add also throws if the same ID appears
				// twice. When the field is absent, each pool card starts at 0 received.
				foreach (JSONObject received in json.GetField("cards_received").list)
				{
					BoxProgress.Add(int.Parse(received.Key), received.IntValue);
				}
			}
			else
			{
				foreach (ServiceBoxPoolData poolCard in BoxPool)
				{
					BoxProgress.Add(poolCard.ID, 0);
				}
			}
		}
		if (json.HasField("item"))
		{
			// Item entries are flagged IsItem before they are appended, so BoxPool lists cards
			// first and items after them.
			List<ServiceBoxPoolData> itemPool = json.ToJSONList<ServiceBoxPoolData>("item");
			foreach (ServiceBoxPoolData poolItem in itemPool)
			{
				poolItem.IsItem = true;
			}
			BoxPool.AddRange(itemPool);
			if (json.HasField("items_received"))
			{
				foreach (JSONObject received in json.GetField("items_received").list)
				{
					int itemID = int.Parse(received.Key);
					// An item ID that is already present, for example from the card progress
					// above, keeps its first count.
					if (!BoxProgress.ContainsKey(itemID))
					{
						BoxProgress.Add(itemID, received.IntValue);
					}
				}
			}
			else
			{
				foreach (ServiceBoxPoolData poolItem in itemPool)
				{
					if (!BoxProgress.ContainsKey(poolItem.ID))
					{
						BoxProgress.Add(poolItem.ID, 0);
					}
					poolItem.IsItem = true;
				}
			}
		}
		if (json.HasField("reward"))
		{
			JSONObject reward = json.GetField("reward");
			if (reward.HasField("card"))
			{
				// Only the id of the reward card is kept.
				BoxRewardCardID = JSONUtils.ToJSONInt(reward.GetField("card"), "id", 0);
			}
		}
		ChaseCardID = JSONUtils.ToJSONInt(json, "chase_card_id", 0);
		// This key is always built from the ID, even when localization_key is present.
		ChaseCardDescription = LocalizationUtil.getLocalizedString("Strings/store_" + ItemID + "_chase_card_description", JSONUtils.ToJSONString(json, "chase_card_description", string.Empty));
		if (json.HasField("featuredCards"))
		{
			FeaturedCards = JSONUtils.ToJSONIntList(json, "featuredCards");
		}
		if (json.HasField("new_combos"))
		{
			NewCombos = json.ToJSONList<ServiceComboCardData>("new_combos");
		}
		if (json.HasField("open_effect"))
		{
			OpenEffect = new ServiceAnimatedPrefabData(json.GetField("open_effect"));
		}
		IsOfferwall = JSONUtils.ToJSONBool(json, "is_offerwall", false);
		Requirements = json.ToJSONValue<ServiceStoreItemReqData>("req");
		BuyMultiple = JSONUtils.ToJSONBool(json, "buy_multiple", false);
		// MultiAmount is the quantity inside the "item" object, and it stays unchanged when
		// buy_multiple is false.
		if (BuyMultiple)
		{
			MultiAmount = JSONUtils.ToJSONInt(json.GetField("item"), "quantity", 0);
		}
		if (json.HasField("box_discount"))
		{
			// The discount is parsed as a full offer and then takes the parent's type, ID, picture
			// and prefab. Its Name and descriptions were already resolved inside its own Map from
			// its own id, before ItemID is overwritten here.
			BoxDiscount = new ServiceStoreItemData(json.GetField("box_discount"));
			BoxDiscount.ItemType = ItemType;
			BoxDiscount.ItemID = ItemID;
			BoxDiscount.Picture = Picture;
			BoxDiscount.AssetPrefab = AssetPrefab;
		}
		ShopTabs = new List<string>();
		// Explicit tab keys win. Otherwise the tabs are derived: Featured 1 with ItemType 1 gives
		// "featured" and "cards", and ItemType 3 gives "gems". No derived case adds "items".
		if (json.HasField("tabs"))
		{
			foreach (string key in json.GetField("tabs").keys)
			{
				ShopTabs.Add(key);
			}
		}
		else
		{
			if (IsFeatured)
			{
				ShopTabs.Add("featured");
			}
			if (IsCardPack)
			{
				ShopTabs.Add("cards");
			}
			if (IsCurrency)
			{
				ShopTabs.Add("gems");
			}
		}
		// These are reset before the optional read so that a repeated Map does not keep values
		// from an earlier payload. InventoryItems and CardDrops are reset the same way below.
		HeroXPID = 0;
		HeroTokens = null;
		if (json.HasField("hero_xp"))
		{
			// hero_xp is either one object with an id, which sets only HeroXPID, or a list of
			// tokens.
			if (json.GetField("hero_xp").HasField("id"))
			{
				HeroXPID = JSONUtils.ToJSONInt(json.GetField("hero_xp"), "id", 0);
			}
			else
			{
				HeroTokens = json.ToJSONList<ServiceStoreItemHeroXPData>("hero_xp");
				for (int i = 0; i < HeroTokens.Count; i++)
				{
					// Tokens with an empty or "random" commander are skipped. Among the rest, the
					// last one sets HeroXPID, and its ID must parse as an integer.
					if (HeroTokens[i].CommanderID != string.Empty && HeroTokens[i].CommanderID != "random")
					{
						HeroXPID = int.Parse(HeroTokens[i].CommanderID);
					}
				}
			}
		}
		InventoryItems = null;
		if (json.HasField("item"))
		{
			InventoryItems = json.ToJSONList<ServiceStoreItemInventoryData>("item");
		}
		CardDrops = null;
		if (json.HasField("cards") && json.GetField("cards").HasField("card"))
		{
			CardDrops = json.GetField("cards").ToJSONList<ServiceStoreItemCardData>("card");
		}
		HardCurrencyAmount = JSONUtils.ToJSONInt(json, "hc", 0);
		SoftCurrencyAmount = JSONUtils.ToJSONInt(json, "gold", 0);
		SalvageAmount = JSONUtils.ToJSONInt(json, "salvage", 0);
		DisplayRewardList = JSONUtils.ToJSONBool(json, "bundle_list", false);
		// These three flags are stored as integers in JSON, and any positive value counts as true.
		IsDeckSlot = JSONUtils.ToJSONInt(json, "deck_slot", 0) > 0;
		IsChancePack = JSONUtils.ToJSONInt(json, "chance_pack", 0) > 0;
		IsGenericBox = JSONUtils.ToJSONInt(json, "generic_box", 0) > 0;
		MythicBonusItems = json.ToJSONList<ServiceItemData>("mythic_bonus_item");
		BonusHardCurrencyAmount = JSONUtils.ToJSONInt(json, "bonus_gems", 0);
		NoDescriptionRewardList = JSONUtils.ToJSONBool(json, "no_desc", false);
		IsDisplayV2 = JSONUtils.ToJSONBool(json, "display_v2", false);
		Feature = json.ToJSONValue<ServiceStoreFeatureData>("feature");
		// Example: with traits ["Fast", "Armored"], "{trait1}" becomes "Fast" and "{trait2}"
		// becomes "Armored". With a single trait, "{trait2}" stays in the text.
		if (Feature != null && Feature.Traits != null && Feature.Traits.Count > 0)
		{
			Desc = Desc.Replace("{trait1}", Feature.Traits[0]);
			Desc2 = Desc2.Replace("{trait1}", Feature.Traits[0]);
			if (Feature.Traits.Count > 1)
			{
				Desc = Desc.Replace("{trait2}", Feature.Traits[1]);
				Desc2 = Desc2.Replace("{trait2}", Feature.Traits[1]);
			}
		}
		RotationTime = JSONUtils.ToJSONLong(json, "rotation_time", 0L);
		PromoDesc = JSONUtils.ToJSONString(json, "promo_desc", string.Empty);
		NumAvailable = JSONUtils.ToJSONInt(json, "num_available", 0);
		json.DeserializeField("tier", ref StepBoxTiers);
		json.DeserializeField("card_pool", ref StepBoxCardPool);
		json.DeserializeField("item_pool", ref StepBoxItemPool);
		json.DeserializeField("step_chase", ref StepBoxChaseCard);
		StepBoxId = JSONUtils.ToJSONInt(json, "step_box_id", 0);
		// Both tier values fall back to -1 when absent, while the step box ID falls back to 0.
		CurrentStepBoxTier = JSONUtils.ToJSONInt(json, "current_tier", -1);
		MaxStepBoxTier = JSONUtils.ToJSONInt(json, "max_tier", -1);
	}

	/// <summary>
	/// This is an exact, case-sensitive match. ShopTabs is set only by Map, so calling this on an
	/// instance that was never mapped throws.
	/// </summary>
	public bool InShopTab(string tabName)
	{
		return ShopTabs.Find((string x) => x == tabName) != null;
	}

	/// <summary>
	/// Returns a sort index for a tab name. Unknown names share index 0 with "featured".
	/// </summary>
	public int shopTabValue(string tabName)
	{
		int result = 0;
		switch (tabName)
		{
		case "featured":
			result = 0;
			break;
		case "cards":
			result = 1;
			break;
		case "gems":
			result = 2;
			break;
		case "items":
			result = 3;
			break;
		default:
			result = 0;
			break;
		}
		return result;
	}

	public override string ToString()
	{
		return string.Format("[ServiceStoreItemData: ItemType={0}, ItemID={1}, RegularCost={2}, PremiumCost={3}]", ItemType, ItemID, RegularCost, PremiumCost);
	}
}
