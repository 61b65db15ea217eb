/*
 * Holds the item catalog, the player's owned items and pending reward choices, all filled from API
 * responses in OnAPIResponse. It answers lookups such as item quantities, VIP pass state, mastery
 * tokens and mythic fragments. The manager becomes Started once both the catalog and the owned
 * items have arrived, and at that moment a held VIP pass is recorded in PlayerPrefs. Item use goes
 * through the game service. OnUseItem then shows a reward popup, with a sound and crafting message
 * taken from the used item, and passes the response to the caller. Lookups read Items and
 * UserItems directly, so those lists must already be loaded.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LanviMex.Utils;
using DorvaDex.Data;
using LanviMex.Data;
using DorvaDex;
using static DorvaDex.AbstractManagers;

public class ItemManager : GameManager
{
	/// <summary>
	/// Mastery tokens are items whose ID is the unit ID plus this offset. For example, unit 1234
	/// uses item 2001234.
	/// </summary>
	public const int MASTERY_TOKEN_ID_OFFSET = 2000000;
	public int VIP_PASS_ID { get { return 212; }}

	public List<ServiceItemData> UserItems { get; private set; }
	public List<ServiceItemData> Items { get; private set; }
	public List<ServiceRewardChoiceData> ActiveChoices { get; private set; }
	
	/// <summary>
	/// Stored as the presence of a PlayerPrefs key, so it persists across sessions. Setting it to
	/// false deletes the key.
	/// </summary>
	public bool HadVIPPass
	{
		get
		{
			return PlayerPrefs.HasKey("VIPPass");
		}
		set
		{
			if (value)
			{
				PlayerPrefs.SetInt("VIPPass", 1);
			}
			else
			{
				PlayerPrefs.DeleteKey("VIPPass");
			}
		}
	}

    public bool HasVIPPass
    {
        get
        {
            // Needs both a positive quantity and a DecayTime later than GameTime.seconds. An
            // expired pass reads false even while it is still owned.
            return (GetNumItem(VIP_PASS_ID) > 0 && GetUserItem(VIP_PASS_ID).DecayTime > GameTime.seconds);
        }
    }

    public bool HasNewItems
	{
		get
		{
				// Returns true when any stone is owned and the seen_stone flag is absent, or when
				// a stone's quantity exceeds a positive ConsumeQuantity. If no stones are owned,
				// it returns false.
				foreach (ServiceItemData i in UserItems.FindAll (x => x.IsStone)) 
			{
				if (	!PlayerPrefs.HasKey ("seen_stone")
				    ||	(i.ConsumeQuantity > 0 && i.Quantity > i.ConsumeQuantity))
				{
					return true;
				}
			}

			return false;
		}
		set
		{
			// The flag changes only when at least one stone is owned, but the inventory event is
			// broadcast in every case.
			foreach (ServiceItemData i in UserItems.FindAll (x => x.IsStone))
			{
				if (value)
				{
					PlayerPrefs.DeleteKey("seen_stone");					
				}
				else 
				{
					PlayerPrefs.SetInt("seen_stone", 1);
				}
			}

			Messenger.Broadcast(MessengerEvents.ITEM_INVENTORY_UPDATED);
		}
	}
    public override void Startup()
    {
    }

    public override void Shutdown()
    { 
		_status = TManagerStatus.Shutdown;
    }

	public override void OnAPIResponse(JSONObject json)
	{
		if (json.HasField("item_data"))
		{
			Items = json.ToJSONList<ServiceItemData>("item_data");
		}
		
		if (json.HasField("user_items"))
		{
			UserItems = json.ToJSONList<ServiceItemData>("user_items");
            // Both inventory and currency listeners are notified whenever the owned items are
            // replaced.
            Messenger.Broadcast(MessengerEvents.ITEM_INVENTORY_UPDATED);
            Messenger.Broadcast(MessengerEvents.PLAYER_CURRENCY_UPDATED);

        }
		
		if (json.HasField("active_choices"))
		{
			ActiveChoices = json.ToJSONList<ServiceRewardChoiceData>("active_choices");

			// The first choice is shown right away unless the screen is Intro or None.
			// ShowRewardChoices can display it later.
			if (!ActiveChoices.IsNullOrEmpty() && Managers.Screen.CurrentScreen != TScreen.Intro && Managers.Screen.CurrentScreen != TScreen.None)
			{
				RewardChoicePopup popup = Managers.Popup.Load<RewardChoicePopup>();
				popup.Init(ActiveChoices[0]);
				popup.Show();
			}
		}

		// The Started transition happens once, whichever response brings the second of the two
		// lists.
		if (Items != null && UserItems != null && _status != TManagerStatus.Started)
		{	
			_status = TManagerStatus.Started;
			if (HasVIPPass)
			{
				HadVIPPass = true;
			}
		}
	}
	
	public ServiceItemData GetItem(int itemID)
	{
		ServiceItemData i = Items.Find(x => x.ItemID == itemID);
		return i;
	}
	
	public bool HasItems()
	{
		return (UserItems != null && UserItems.Count > 0);
	}
	
	public List<ServiceItemData> GetAllUserItems()
	{
		return UserItems;
	}
	
	public ServiceItemData GetUserItem(int itemID)
	{
		ServiceItemData i = UserItems.Find(x => x.ItemID == itemID);
		return i;
	}
	
	public int GetNumItem(int itemID)
	{
		ServiceItemData i = GetUserItem(itemID);
		if(i != null)
		{
			return i.Quantity;
		}
		
		return 0;
	}

	public int GetMasteryTokens(int unitId)
	{
		int id = unitId + MASTERY_TOKEN_ID_OFFSET;
		return GetNumItem(id);
	}

	public int GetMythicFragments(int unitId)
	{
		Card c = Managers.Card.GetCardByID(unitId);
		if (c == null)
		{
			_Log<SLog.Manager>.Warn("Unable to lookup mythic fragments for missing card {0}", unitId);
			return 0;
		}

		if (c.Rarity != (int)CardRarity.Mythic)
		{
			_Log<SLog.Manager>.Warn("Trying to lookup mythic fragments for non-mythic card {0}", unitId);
			return 0;
		}

		// Mythic fragments use the card's own ID as their item ID, unlike mastery tokens.
		return GetNumItem(unitId);
	}

	public void UseAdLockedItem(int itemID, System.Action<UseItemResponse> onResponse = null, System.Action<Popup> onRewardsShown = null)
	{
		StartCoroutine(GameManager.Service.UseAdLockedItem(itemID, (response) => {
			OnUseItem(response, onResponse, onRewardsShown);
		}));
	}

	public void UseItem(int itemID, int quantity = 1, System.Action<UseItemResponse> callback = null)
	{
		StartCoroutine(GameManager.Service.UseItem(itemID, quantity, (response) => {
			OnUseItem(response, callback);
		}));
	}
	
	void OnUseItem(UseItemResponse response, System.Action<UseItemResponse> callback, System.Action<Popup> onRewardsShown = null)
	{
		if (response.Response.Result)
		{
			ServiceRewardData rewards = response.rewards;
			// The popup appears only for a successful, non-empty reward. The callback below runs
			// in every case, including failures.
			if (!rewards.IsEmpty())
            {
				// The catalog entry for the used item supplies the open effect and the stone
				// details.
				ServiceItemData item = Managers.Items.GetItem(response.itemID);
				rewards.OpenEffect = item.OpenEffect;

				// Default sound, replaced by the item's open-effect sound when one is set.
				string openBagSound = "UI/cardbabies_crate_open";
				if (item.OpenEffect != null && !string.IsNullOrEmpty(item.OpenEffect.Sound))
				{
					openBagSound = item.OpenEffect.Sound;
				}
			
				string message = string.Empty;
				// A fragment-giving stone takes priority. Otherwise, the first given card's rarity
				// selects the Epic or Legendary text, and any other rarity gets no message.
				if (item.IsStone)
				{
					if (item.DoesGiveFragment)
					{
						message = LocalizationUtil.LocalizeMessage("Gained Mythic Fragments!", "Stones to Mythic Fragments Message");
					}
					else if(item.GiveCard.Count > 0)
					{
						if (item.GiveCard[0].Rarity == (int)CardRarity.Epic)
						{
							message = LocalizationUtil.LocalizeMessage("Crafted an Epic Card!", "Stones to Epic Card Message");
						}
						else if (item.GiveCard[0].Rarity == (int)CardRarity.Legendary)
						{
							message = LocalizationUtil.LocalizeMessage("Crafted a Legendary Card!", "Stones to Legendary Card Message");
						}
					}
				}

				RewardPopup popup = Managers.Popup.Load<RewardPopup>().Init(rewards, null, true, openBagSound, message, true, true);
				popup.setOnHide(onRewardsShown);
				popup.Show();
			}
		}
		if (callback != null)
		{
			callback(response);
		}
	}

	public int GetArenaRefillItem()
	{
		foreach(ServiceItemData i in UserItems)
		{
			// Returns the first owned item with a positive StaminaRefill, or 0 if there is none.
			ServiceItemData userItem = GetUserItem(i.ItemID);
            if (userItem != null && userItem.StaminaRefill > 0)
			{
				return userItem.ItemID;
			}
		}
		
		return 0;
	}

	public bool IsNewFragmentsNotification()
	{
		foreach(ServiceItemData i in UserItems)
		{
			if (i.IsMythicFragment)
			{
				// Before any fragment has been noted, this returns true until tutorial step 650 is
				// complete. After that, it sets the flag and returns false.
				if (PlayerPrefs.GetInt("fragmentReceived", 0) == 0)
				{
					if (Managers.Tutorial.IsTutorialComplete(650))
					{
						PlayerPrefs.SetInt("fragmentReceived", 1);
						return false;
					}

					return true;
				}
				else 
				{
					// Once the flag is set, this returns true when the owned fragments cover the
					// next upgrade and the card is below max level. The next upgrade is level 0 to
					// 1 for an unowned card, otherwise the current level to the next.
					bool isNewCard = !Managers.Deck.IsCardInInventory(i.ItemID);
					int numFragments = Managers.Items.GetNumItem(i.ItemID);
					ServiceCardData card = isNewCard ? new ServiceCardData(i.ItemID, 1) : new ServiceCardData(Managers.Deck.GetMythicCardById(i.ItemID));
					int requiredFragments = Managers.Card.GetCardUpgradeCost(card.Stats.Rarity, isNewCard ? 0 : card.Level, isNewCard ? 1 : card.Level + 1);
					if (card.Level < card.MaxLevel && numFragments >= requiredFragments)
					{
						return true;
					}
				}
			}
		}

		return false;
	}
	
	public IEnumerator ShowRewardChoices()
	{
		if (ActiveChoices != null && ActiveChoices.Count > 0)
		{
			RewardChoicePopup p = Managers.Popup.Load<RewardChoicePopup>();
			p.Init(ActiveChoices[0]);
			p.Show();
			
			// Keeps the coroutine running until no popup is open, so a caller that yields on it
			// waits for the choice to close.
			while(Managers.Popup.popupIsOpen)
			{
				yield return null;
			}
		}
	}
	
	public void SelectRewardChoice(ServiceRewardChoiceData data, int choice, System.Action<RewardChoiceResponse> callback)
	{
		StartCoroutine(GameManager.Service.ConfirmRewardChoice(data.Type, choice, callback));
	}

	public void UseResearchSpeedUpItem(int itemID, int slotIndex, System.Action<GameServiceResponse> callback)
	{
		StartCoroutine(GameManager.Service.UseResearchSpeedUpItem(itemID, slotIndex, callback));
	}

	public void UseComboMasterySpeedUpItem(int itemID, System.Action<GameServiceResponse> callback)
	{
		StartCoroutine(GameManager.Service.UseComboMasterySpeedUpItem(itemID, callback));
	}
}
