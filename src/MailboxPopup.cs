/*
 * Lists the player's mail newest first beside a detail pane for one selected message, from which
 * its rewards can be claimed, the message deleted, or its link followed. Awake asks the mailbox
 * manager for messages and subscribes to MAILBOX_UPDATED, and each broadcast rebuilds the list
 * through Refresh. Refresh keeps the selection by mail ID and type or falls back to the newest
 * item. ShowDetails fills the pane, chooses which action buttons show, marks new mail read and
 * lays out the rewards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TMPro;
using LanviMex.Utils;

public class MailboxPopup : Popup
{
	public GameObject NoItemsMessage;
	public tk2dUIScrollableArea ItemsScroller;
	public tk2dUILayoutContainerSizer ItemsContainer;
	
	public MailboxItemView SelectedItemView;
	public tk2dUIScrollableArea MessageScroller;
	public tk2dUIScrollableArea RewardsScroller;
	public tk2dUILayoutContainerSizer RewardsContainer;

	public GameObject ClaimButton;
	public GameObject DeleteButton;
	public GameObject LinkButton;

	public GameObject ItemPrefab;
	public GameObject RewardPrefab;

	private List<MailboxItemView> _items;

	private ServiceMailData _selectedMail;
	private int selectedItemID;

	private void Awake()
	{
		_items = new List<MailboxItemView>();
		Managers.Mailbox.GetMailMessages();
		Messenger.AddListener("MAILBOX_UPDATED", Refresh);
	}

	void OnDestroy()
	{
		Messenger.RemoveListener("MAILBOX_UPDATED", Refresh);
	}

	void ClearItemsList()
	{
		// Each view's layout is removed from the container before its object is destroyed, so the
		// container no longer sizes around it.
		foreach(MailboxItemView view in _items)
		{
			ItemsContainer.RemoveLayout(view.GetComponent<tk2dUILayout>());
			Destroy(view.gameObject);
		}
		
		_items.Clear();
	}

	public override Popup Init()
	{
		base.Init();

		Refresh();

		return this;
	}
	
	public override void OnAfterShow()
	{
		base.OnAfterShow();
		// Opening the mailbox clears the new-mail flag and shows the selection that Refresh chose.
		Managers.Mailbox.HasNewMail = false;
		ShowDetails(_selectedMail);
	}

	private void Refresh()
	{
		ClearItemsList();

		// The list is rebuilt from scratch each time, ordered by Time descending so the newest
		// mail comes first.
		List<ServiceMailData> mailSources = Managers.Mailbox.GetAllMail().OrderByDescending(x => x.Time).ToList();

		NoItemsMessage.SetActive(mailSources.Count == 0);

		foreach(ServiceMailData message in mailSources)
		{
			MailboxItemView view = GameObject.Instantiate(ItemPrefab).GetComponent<MailboxItemView>();
			view.Init(message);
			view.SetOnTap(x => ShowDetails(x));
			view.name = "Item "+message.Type+"-"+message.MailID;
		
			ItemsContainer.AddLayout(view.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
		
			_items.Add(view);
		}
		
		// Scroll length follows the container's inner height once all items have been added.
		ItemsScroller.ContentLength = ItemsContainer.GetInnerSize().y;

		// The selected mail is looked up again by ID and type so it points at current data. If it
		// no longer exists it becomes null, and the newest item is chosen instead.
		if(_selectedMail != null)
		{
			_selectedMail = Managers.Mailbox.GetMail(_selectedMail.MailID, _selectedMail.Type);
		}

		if(_selectedMail == null && _items.Count > 0)
		{
			_selectedMail = _items[0].model;
		}

		// While the popup is inactive the pane stays hidden, and OnAfterShow shows the selection
		// later.
		if(gameObject.activeSelf)
		{
			ShowDetails(_selectedMail);
		}
		else
		{
			SelectedItemView.gameObject.SetActive(false);
		}
	}

	public void ShowDetails(ServiceMailData itemData)
	{
		_selectedMail = itemData;
		
		if(itemData == null)
		{
			SelectedItemView.gameObject.SetActive(false);
			return;
		}
		
		SelectedItemView.gameObject.SetActive(true);

		SelectedItemView.Init(itemData);

		// The text mesh is rebuilt first so that its bounds reflect the new message when the
		// scroll area is sized.
		SelectedItemView.MessageText.ForceMeshUpdate();
		MessageScroller.ContentLength = SelectedItemView.MessageText.bounds.size.y;

		// Claimable mail shows only Claim; other mail shows Delete, plus Link when it is linked.
		ClaimButton.SetActive(itemData.IsClaimable);
		DeleteButton.SetActive(!itemData.IsClaimable);
		LinkButton.SetActive(!itemData.IsClaimable && itemData.IsLinked);

		Array.ForEach(LinkButton.GetComponentsInChildren<TextMeshPro>(true), x => {
			// The link label uses a localization key built from the deep link number, e.g.
			// message_link_3_button, and falls back to GO.
			x.text = LocalizationUtil.LocalizeString("GO", string.Format("message_link_{0}_button", itemData.DeepLink));
		});

		foreach(MailboxItemView view in _items)
		{
			// An item counts as selected only when both its mail ID and its type match.
			view.IsSelected = view.model.MailID == itemData.MailID && view.model.Type == itemData.Type;
		}

		// New mail is marked read on the server and locally at the same time, so selecting it
		// again does not repeat the request.
		if(_selectedMail.Status == MailboxManager.MailStatus.New)
		{
			Managers.Mailbox.MarkMessageRead(_selectedMail.MailID, _selectedMail.Type);
			_selectedMail.Status = MailboxManager.MailStatus.Read;
		}

		// Rewards are hidden when there are none or when the link button is showing.
		if(itemData.Reward.IsEmpty || LinkButton.activeSelf)
		{
			RewardsScroller.gameObject.SetActive(false);
		}
		else
		{
			RewardsScroller.gameObject.SetActive(true);
			RewardsContainer.Clear();
			
			foreach(ServiceEventRewardData.RewardOrder order in itemData.Reward.Ordered)
			{
				EventRewardView reward = GameObject.Instantiate(RewardPrefab).GetComponent<EventRewardView>();
				reward.init(itemData.Reward, order.Type, order.Index);

				RewardsContainer.AddLayout(reward.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
			}
			
			// The rewards scroll horizontally, so content length is the container's inner width
			// times its x scale, e.g. width 12 at scale 0.5 gives 6; the scroll then resets to the
			// start.
			RewardsScroller.ContentLength = RewardsContainer.GetInnerSize().x * RewardsContainer.transform.localScale.x;
			RewardsScroller.Value = 0;
		}
	}

	public void ClaimRewards()
	{
		// Touch is disabled and a loading popup shown until the server responds. The reward popup
		// is queued only for a successful result with a non-empty reward set.
		IsTouchEnabled = false;
		var loadingPopup = Managers.Popup.Loading(LocalizationUtil.LocalizeUI("Loading..."));
		Managers.Mailbox.ClaimMessageRewards(_selectedMail.MailID, _selectedMail.Type, x => {
			//Show the rewards!
			if(x.Response.Result && x.Rewards != null && !x.Rewards.IsEmpty())
			{
				Managers.Popup.Load<RewardPopup>().Init(x.Rewards, null, true).ShowNext();
			}
			loadingPopup.Hide();
			IsTouchEnabled = true;
		});
	}

	public void DeleteMessage()
	{
		IsTouchEnabled = false;
		// Touch and the loading popup are restored when the server answers; this callback does not
		// change the list itself.
		var loadingPopup = Managers.Popup.Loading(LocalizationUtil.LocalizeUI("Loading..."), null, null, true);
		Managers.Mailbox.DeleteMessage(_selectedMail.MailID, _selectedMail.Type, x => {
			loadingPopup.Hide();
			IsTouchEnabled = true;
		});
	}

	public void GoToLink()
	{
		IsTouchEnabled = false;
		Dictionary<string, string> parameters = new Dictionary<string, string>();

		// Each link type navigates only when not already on its target screen. Targets reached
		// through Home pass a parameter when navigating there, and broadcast the same name
		// directly when already on Home. The popup hides afterward for every link type, including
		// values with no case.
		switch((ServiceMailData.TLinkType)_selectedMail.DeepLink)
		{
			case ServiceMailData.TLinkType.Island:
				if(Managers.Screen.CurrentScreen != TScreen.Map)
				{
					Managers.Screen.NavigateTo(TScreen.Map);
				}
				break;
			case ServiceMailData.TLinkType.PvP:
				if(Managers.Screen.CurrentScreen != TScreen.PvP)
				{
					Managers.Screen.NavigateTo(TScreen.PvP);
				}
				break;
			case ServiceMailData.TLinkType.Challenge:
				if(Managers.Screen.CurrentScreen != TScreen.Home)
				{
					parameters.Add("SHOW_CHALLENGES", string.Empty);
				
					Managers.Screen.NavigateTo(TScreen.Home, parameters);
				}
				else
				{
					Messenger<int>.Broadcast("SHOW_CHALLENGES", 0);
				}
				break;
			case ServiceMailData.TLinkType.EditTeam:
				if(Managers.Screen.CurrentScreen != TScreen.EditDeck)
				{
					Managers.Screen.NavigateTo(TScreen.EditDeck);
				}
				break;
			case ServiceMailData.TLinkType.SalvageCards:
				if(Managers.Screen.CurrentScreen != TScreen.Home)
				{
					parameters.Add("SHOW_INVENTORY_POPUP", null);
					
					Managers.Screen.NavigateTo(TScreen.Home, parameters);
				}
				else
				{
					Messenger.Broadcast("SHOW_INVENTORY_POPUP");
				}
				break;
			case ServiceMailData.TLinkType.UnlockCards:
				if(Managers.Screen.CurrentScreen != TScreen.Home)
				{
					parameters.Add("SHOW_INVENTORY_POPUP", null);
					
					Managers.Screen.NavigateTo(TScreen.Home, parameters);
				}
				else
				{
					Messenger.Broadcast("SHOW_INVENTORY_POPUP");
				}
				break;
			case ServiceMailData.TLinkType.Research:
				if(Managers.Screen.CurrentScreen != TScreen.Research)
				{
					Managers.Screen.NavigateTo(TScreen.Research);
				}
				break;
			case ServiceMailData.TLinkType.Guild:
				// Guild and Shop broadcast when on Home, do nothing on their own screen, and
				// otherwise navigate to Home with the parameter.
				if(Managers.Screen.CurrentScreen == TScreen.Home)
				{
					Messenger.Broadcast("GO_TO_GUILD_WAR");
				}
				else if(Managers.Screen.CurrentScreen != TScreen.GuildWar)
				{
					parameters.Add("GO_TO_GUILD_WAR", null);
					Managers.Screen.NavigateTo(TScreen.Home, parameters);
				}
				break;
			case ServiceMailData.TLinkType.Shop:
				if(Managers.Screen.CurrentScreen == TScreen.Home)
				{
					Messenger.Broadcast("DISPLAY_SHOP");
				}
				else if(Managers.Screen.CurrentScreen != TScreen.Shop)
				{
					parameters.Add("DISPLAY_SHOP", null);
					Managers.Screen.NavigateTo(TScreen.Home, parameters);
				}
				break;
		}

		Hide();
	}
}
