/*
 * Lists challenge events and challenge-currency rewards in two tabbed panels of a popup. Both
 * lists are rebuilt in Init, on STORE_ITEMS_UPDATED or EVENTS_UPDATED broadcasts, and the
 * challenge list again in OnShow. A reward's click opens a card pool, hero or sale popup depending
 * on the item's type. Currency bars show the distinct currencies that the listed rewards cost.
 */
using System.Collections.Generic;
using System.Linq;
using LanviMex;
using LanviMex.Utils;
using static DorvaDex.AbstractManagers;
using TMPro;
using UnityEngine;

public class ChallengesPopup : Popup
{
	public TextMeshPro NoChallengesMessage;

	public TextMeshPro NoRewardsMessage;

	public tk2dUIScrollableArea ChallengesScroller;

	public tk2dUILayoutContainerSizer ChallengesContainer;

	public tk2dUIScrollableArea RewardsScroller;

	public tk2dUILayoutContainerSizer RewardsContainer;

	public ChallengeCurrencyBar[] CurrencyBars;

	public tk2dUIToggleButtonGroup Tabs;

	public GameObject ChallengesPanel;

	public GameObject RewardsPanel;

	public GameObject ChallengeEntryPrefab;

	public GameObject CardpoolPopupPrefab;

	/// <summary>
	/// Distinct cost currency IDs of the listed rewards in priority order; rebuilt by
	/// ReloadRewards.
	/// </summary>
	private List<int> currencyItemIDs;

	private void Awake()
	{
		Messenger.AddListener("STORE_ITEMS_UPDATED", ReloadRewards);
		Messenger.AddListener("EVENTS_UPDATED", RefreshChallenges);
	}

	private void OnDestroy()
	{
		Messenger.RemoveListener("STORE_ITEMS_UPDATED", ReloadRewards);
		Messenger.RemoveListener("EVENTS_UPDATED", RefreshChallenges);
	}

	/// <summary>
	/// Both lists are filled before OnTabChange so the panel it shows is already populated.
	/// </summary>
	public ChallengesPopup Init()
	{
		base.Init();
		RefreshChallenges();
		ReloadRewards();
		OnTabChange();
		return this;
	}

	/// <summary>
	/// Tab 0 shows challenges and tab 1 rewards; any other index leaves the panels as they are.
	/// </summary>
	public void OnTabChange()
	{
		switch (Tabs.SelectedIndex)
		{
		case 0:
			showChallenges();
			break;
		case 1:
			showRewards();
			break;
		}
	}

	private void showChallenges()
	{
		hideAllPanels();
		ChallengesPanel.SetActive(true);
	}

	private void showRewards()
	{
		hideAllPanels();
		RewardsPanel.SetActive(true);
	}

	private void hideAllPanels()
	{
		ChallengesPanel.SetActive(false);
		RewardsPanel.SetActive(false);
	}

	private void ReloadRewards()
	{
		currencyItemIDs = new List<int>();
		List<ServiceStoreItemData> list = Managers.Store.GetAllItems();
		RewardsContainer.Clear();
		// Sorted by ascending Priority, so both the reward order and the order of the currency
		// bars follow it.
		list = (from x in list
			orderby x.Priority
			select x).ToList();
		int shownRewards = 0;
		foreach (ServiceStoreItemData serviceStoreItemData in list)
		{
			if (!serviceStoreItemData.IsChallengeItem)
			{
				continue;
			}
			if (!currencyItemIDs.Contains(serviceStoreItemData.ItemCostID))
			{
				currencyItemIDs.Add(serviceStoreItemData.ItemCostID);
			}
			ShopItemView item = ShopItemView.Instantiate(serviceStoreItemData);
			item.name = "ShopItem " + serviceStoreItemData.ItemID;
			// Card gacha takes precedence over a hero XP ID; everything else opens a sale popup.
			if (serviceStoreItemData.IsChallengeCardGacha)
			{
				item.OnBuyClick = (System.Action<ServiceStoreItemData>) ShowCardpool;
			}
			else if (serviceStoreItemData.HeroXPID > 0)
			{
				item.OnBuyClick = (System.Action<ServiceStoreItemData>) ShowHeroInfo;
			}
			else
			{
				item.OnBuyClick = (System.Action<ServiceStoreItemData>) OnBuyItemClick;
			}
			item.transform.SetParent(RewardsContainer.transform, false);
			RewardsContainer.AddLayout(item.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
			shownRewards++;
		}
		// The container is measured along x, so the scroller runs horizontally.
		RewardsScroller.ContentLength = RewardsContainer.GetInnerSize().x;
		NoRewardsMessage.gameObject.SetActive(shownRewards == 0);
		ChallengeCurrencyBar[] currencyBars = CurrencyBars;
		foreach (ChallengeCurrencyBar challengeCurrencyBar in currencyBars)
		{
			challengeCurrencyBar.gameObject.SetActive(false);
		}
		// Extra currencies beyond the number of bars get no bar. For example, three currencies and
		// two bars fill only the first two, and unused bars stay hidden.
		int barCount = Mathf.Min(currencyItemIDs.Count, CurrencyBars.Length);
		for (int j = 0; j < barCount; j++)
		{
			CurrencyBars[j].initialize(currencyItemIDs[j]);
		}
	}

	private void RefreshChallenges()
	{
		ChallengesContainer.Clear();
		int shownChallenges = 0;
		using (List<ServiceEventData>.Enumerator enumerator = Managers.Challenge.GetChallengeEvents().GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				ServiceEventData data = enumerator.Current;
				// An expired cycling challenge asks for new cycling data and rebuilds the list
				// when that completes; the stale entry is still listed meanwhile.
				if (data.IsCycling && data.EndTime < GameTime.seconds)
				{
					Managers.Events.UpdateCyclingChallenges(delegate
					{
						RefreshChallenges();
					});
				}
				ChallengeEntry entry = Object.Instantiate(ChallengeEntryPrefab).GetComponent<ChallengeEntry>();
				entry.initialize(data);
				entry.SetOnTap(delegate
				{
					// Guild challenges need a guild, and the burger boss challenge opens its own
					// screen instead of the info popup.
					if (Managers.Events.IsGuildChallengeEvent(data.EventID) && !Managers.Guild.PlayerHasGuild)
					{
						var message =  LocalizationUtil.LocalizeMessage("Join a Guild to participate in this Challenge!", "Join Guild to Play Challenge");
						Managers.Popup.Message(message, null, (a) =>
						{

						});
					}
					else if (Managers.Events.IsBurgerBossChallengeEvent(data.EventID))
					{
						Managers.Screen.NavigateTo(TScreen.BurgerBoss);
					}
					else
					{
						Managers.Popup.Load<EventInfoPopup>(null).Init(entry.model).Show();
					}
				});
				ChallengesContainer.AddLayout(entry.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
				shownChallenges++;
			}
		}
		ChallengesScroller.ContentLength = ChallengesContainer.GetInnerSize().x;
		NoChallengesMessage.gameObject.SetActive(shownChallenges == 0);
		int challengeUnlockLevel = Managers.Player.ConfigData.ChallengeUnlockLevel;
		// Below the unlock level, the empty-list message is replaced with the required level, such
		// as level 5 filling "{x}".
		if (Managers.Player.Level < challengeUnlockLevel)
		{
			string text = LocalizationUtil.LocalizeMessage("Reach level {x} to unlock challenges!", "Challenge Level Message");
			text = text.Replace("{x}", challengeUnlockLevel.ToString());
			NoChallengesMessage.text = text;
		}
	}

	private void OnBuyItemClick(ServiceStoreItemData item)
	{
		if (item.DisplayRewardList)
		{
			Managers.Popup.Load<SaleBundleListPopup>(null).Init(item, "challenges_popup").Show();
		}
		else
		{
			Managers.Popup.Load<SaleItemPopup>(null).Init(item, "challenges_popup").Show();
		}
	}

	private void ShowHeroInfo(ServiceStoreItemData item)
	{
		trackNavAction("navigate", item.Name, string.Empty);
		// The hero is previewed at level 10. Buying from this preview hides it and purchases
		// through the store with no callback.
		LeaderSalePopup popup = Managers.Popup.Load<LeaderSalePopup>(null).Init(new ServiceCardData(item.HeroXPID, 10), item, string.Empty);
		popup.OnBuyClick = delegate(ServiceStoreItemData itemData)
		{
			popup.Hide();
			Managers.Store.BuyItem(item, "challenges_popup", null);
		};
		popup.Show();
	}

	private void ShowCardpool(ServiceStoreItemData item)
	{
		trackNavAction("navigate", item.Name, string.Empty);
		CardpoolPopup cardpoolPopup = Managers.Popup.Load<CardpoolPopup>(this.CardpoolPopupPrefab).Init(item, string.Empty);
		cardpoolPopup.Show();
	}

	private void trackNavAction(string actionStr, string elementName, string origin)
	{
		Managers.Analytics.SendBasicEvent("nav_actions", new Dictionary<string, object>
		{
			{
				"nav_element_name",
				"challenges_popup"
			},
			{
				"sub_nav_element_name",
				elementName
			},
			{
				"origin",
				origin
			},
			{
				"result",
				actionStr
			}
		});
	}

	/// <summary>
	/// Refreshes the challenges before the base show so expired cycling entries are handled at
	/// every opening.
	/// </summary>
	public override void OnShow()
	{
		RefreshChallenges();
		base.OnShow();
	}
}
