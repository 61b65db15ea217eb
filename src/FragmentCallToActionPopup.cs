/*
 * Shows a card fragment with one button per listed place it can be found, each labelled and iconed
 * by source type, and sends a tap to the matching screen or popup. Init fills the buttons from the
 * card's WhereToFind list. OnAction runs the optional callback first, then acts on that source's
 * type and, for events, the event's type.
 */
using System.Collections.Generic;
using LanviMex.Utils;
using DorvaDex;
using TMPro;
using UnityEngine;

public class FragmentCallToActionPopup : Popup
{
	public CardFragment          Fragment;
	public tk2dUIItem[]          ActionButtons;
	public GameObject            CancelButton;
	public GameObject            EmptyMessage;

	private List<ServiceCallToActionData> _whereToFind;
	private System.Action _OnAction;

	public FragmentCallToActionPopup Init(ServiceCardData             mythicCard,
	                                      bool                        DontHideOnAction = false,
	                                      bool                        ShowCancelButton = true)
	{
		base.Init();

		Fragment.initialize(mythicCard.BaseCard);
		_whereToFind = mythicCard.WhereToFind;
		// An empty source list shows the empty message, and every button stays hidden.
		this.EmptyMessage.SetActive(_whereToFind.Count == 0);

		int order = 0;
		for (int index = 0; index < this.ActionButtons.Length; ++index)
		{
			// Buttons beyond the number of sources are hidden. For example, four buttons with two
			// sources show only the first two.
			this.ActionButtons[order].gameObject.SetActive(index < _whereToFind.Count);
			if (index < _whereToFind.Count)
			{
				ServiceCallToActionData sourceData = _whereToFind[index];
				TextMeshPro actionLabel = this.ActionButtons[order].transform.GetComponentInChildren<TextMeshPro>();
				tk2dSprite actionIcon = this.ActionButtons[order].transform.GetComponentInChildren<tk2dSprite>();

				switch (sourceData.ActionType)
				{
					case "event":
						ServiceEventData eventData = Managers.Events.GetEvent(sourceData.ActionId);
						string eventName = eventData.Name;
						string iconName = "Challenges";
						// Event type 8 gets the guild war icon; every other event type keeps the
						// challenges icon.
						if (eventData.Type == 8)
							iconName = "mm_guildWar";

						actionLabel.text = eventName;
						Managers.Sprite.LoadSprite(actionIcon, iconName);
						break;

					case "mystery_box":
						actionLabel.text = LocalizationUtil.LocalizeUI("Mystery Box");
						Managers.Sprite.LoadSprite(actionIcon, "momcorpbox");
						break;

					case "store":
						string itemName = Managers.Store.GetStoreItemByID(sourceData.ActionId).Name;
						// A store item with an empty name falls back to the localized "Shop"
						// label.
						actionLabel.text = itemName == string.Empty ? LocalizationUtil.LocalizeUI("Shop") : itemName;
						Managers.Sprite.LoadSprite(actionIcon, "Shop");
						break;

					default:
						// Unhandled source types are logged and get no click handler.
						SLog.Warn("FragmentCallToActionPopup.cs: Fragment source not handled.");
						continue;
				}

				// Copies the loop variable, which all iterations of a for loop share, so each
				// handler keeps its own index.
				int delegateIndex = index;
				// Handlers are added with +=, so calling Init again on the same instance adds
				// further handlers.
				this.ActionButtons[order].OnClick += () => { this.OnAction(delegateIndex); };
			}

			++order;
		}

		this.CancelButton.SetActive(ShowCancelButton);
		return this;
	}

	public void setOnAction(System.Action callback)
	{
		_OnAction = callback;
	}

	public void OnAction(int index)
	{
		// The callback runs before any navigation, whatever the source type.
		if (_OnAction != null) _OnAction();

		ServiceCallToActionData selectedItem = _whereToFind[index];

		switch (selectedItem.ActionType)
		{
			case "event":
				ServiceEventData eventData = Managers.Events.GetEvent(selectedItem.ActionId);

				// Type 6 goes home and asks it to show challenges for this event ID, type 8 goes
				// home with the guild war flag, and type 2 opens PvP. Other types do nothing, and
				// no event branch hides this popup.
				if (eventData.Type == 6)
				{
					Managers.Screen.NavigateTo(TScreen.Home);
					Managers.Screen.ScreenParams.Add("SHOW_CHALLENGES", selectedItem.ActionId.ToString());
				}
				else if (eventData.Type == 8)
				{
					Managers.Screen.NavigateTo(TScreen.Home);
					Managers.Screen.ScreenParams.Add("GO_TO_GUILD_WAR", string.Empty);
				}
				else if (eventData.Type == 2)
				{
					Managers.Screen.NavigateTo(TScreen.PvP);
				}
				break;

			case "store":
				ServiceStoreItemData storeItem = Managers.Store.GetStoreItemByID(selectedItem.ActionId);

				// Uses tab 0 unless the item lists a non-null first shop tab, in which case that
				// tab's value is used.
				int tabIndex = 0;
				if (storeItem.ShopTabs.Count > 0 && storeItem.ShopTabs[0] != null)
					tabIndex = storeItem.shopTabValue(storeItem.ShopTabs[0]);

				ShopPopup shopPopup = Managers.Popup.Load<ShopPopup>().Init(tabIndex, "shop", "home_screen");
				shopPopup.Show();
				// The shop is shown before this popup is hidden; the mystery box branch follows
				// the same order.
				this.Hide();
				break;

			case "mystery_box":
				Managers.Popup.Load<SlotMachinePopup>().Init().Show();
				this.Hide();
				break;
		}
	}
}
