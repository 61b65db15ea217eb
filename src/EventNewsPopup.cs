/*
 * Lists unlocked news events that have not yet ended as tappable banners in a scrolling column,
 * and fills a details view with the selected event. RefreshEvents destroys the previous banners,
 * rebuilds them and selects the first one; it runs on both Init and OnShow. Tapping a banner
 * selects its event by ID. OnShow also sends a navigation analytics event whose sub-element is the
 * comma-joined IDs of the listed events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LanviMex.Utils;
using JetBrains.Annotations;
using UnityEngine;
using static DorvaDex.AbstractManagers;

public class EventNewsPopup : Popup
{
	public tk2dUIScrollableArea Scroller;
	public tk2dUILayoutContainerSizer Container;
	public GameObject BannerTemplate;
	public EventBannerView SelectedEventDetails;

	/// <summary>
	/// Holds the filtered, sorted list from the last refresh, which getNavIdentifier reads. Banner
	/// views in eventViews follow the same order.
	/// </summary>
	private List<ServiceEventData> newsItems;
	private List<EventBannerView> eventViews;

	private System.Action<int> _OnGoToEvent;
	private System.Action<int> _OnGoToShop;

	public EventNewsPopup Init()
	{
		base.Init();
		RefreshEvents();
		return this;
	}

	private void RefreshEvents()
	{
		// Each old banner is removed from the layout before its object is destroyed, so the
		// container keeps no stale entry.
		if (eventViews != null)
		{
			foreach (EventBannerView view in eventViews)
			{
				this.Container.RemoveLayout(view.GetComponent<tk2dUILayout>());
				UnityEngine.Object.Destroy(view.gameObject);
			}

			eventViews.Clear();
		}

		eventViews = new List<EventBannerView>();
		newsItems = Managers.Events.GetUnlockedNewsEvents();
		// Keeps events whose EndTime is still later than the game time, ordered by Priority*10000
		// + EventID. For example, priority 1 with ID 42 gives 10042, which sorts ahead of priority
		// 2 with ID 5 at 20005.
		newsItems = newsItems.Where(x => x.EndTime > GameTime.seconds).OrderBy(x => x.Priority * 10000 + x.EventID).ToList();

		foreach (ServiceEventData newsEvent in newsItems)
		{
			EventBannerView BannerView = UnityEngine.Object.Instantiate(BannerTemplate).GetComponent<EventBannerView>();
			BannerView.initialize(newsEvent);
			BannerView.SetOnTap(delegate(EventBannerView eventView)
			{
				showEventDetails(eventView.model.EventID);
			});

			BannerView.gameObject.name = "EventView" + newsEvent.EventID;
			Container.AddLayout(BannerView.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
			eventViews.Add(BannerView);
		}

		// Content length is measured after all banners are added. The container is then reset to
		// y=0 so the list starts at the top.
		Scroller.ContentLength = Container.GetInnerSize().y;
		Container.transform.localPosition = new Vector3(Container.transform.localPosition.x, 0, Container.transform.localPosition.z);

		// With no events nothing is selected, and the details view keeps whatever it showed
		// before.
		if (eventViews.Count > 0)
		{
			showEventDetails(eventViews[0].model.EventID);
		}
	}

	public override void OnShow()
	{
		base.OnShow();
		this.RefreshEvents();
		this.trackNavAction("navigate");
	}

	public void SetOnGoToEvent(System.Action<int> onGoToEvent)
	{
		_OnGoToEvent = onGoToEvent;
	}

	public void SetOnGoToShop(System.Action<int> onGoToShop)
	{
		_OnGoToShop = onGoToShop;
	}

	public void OnTapTop()
	{
	}

	private IEnumerator downloadImage(SpriteRenderer image, string url, System.Action callback = null)
	{
		// Starts as a 1x1 texture that LoadImageIntoTexture resizes to the download. The sprite
		// covers the whole texture with a centred pivot.
		Texture2D texture = new Texture2D(1, 1);
		WWW www = new WWW(url);
		yield return www;

		www.LoadImageIntoTexture(texture);

		Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
		image.sprite = sprite;
		image.color = Color.white;

		if (callback != null)
			callback();
	}

	private string getNavIdentifier()
	{
		List<string> eventIDs = new List<string>();
		foreach (ServiceEventData evt in newsItems) {
			eventIDs.Add(evt.EventID.ToString());
		}

		// For example, events 3 and 17 give "3,17", and an empty list gives an empty string.
		return string.Join(",", eventIDs.ToArray());
	}

	private void trackNavAction(string actionStr)
	{
		Dictionary<string,object> analyticData = new Dictionary<string,object>() {
			{ "nav_element_name", "news_popup" },
			{ "sub_nav_element_name", getNavIdentifier() },
			{ "result", actionStr }
		};
		Managers.Analytics.SendBasicEvent("nav_actions", analyticData);
	}

	private void showEventDetails(int eventID)
	{
		foreach (EventBannerView eventView in eventViews)
		{
			// Every banner's selection flag is set from the ID match, and the details view is
			// initialised from the matching model.
			eventView.IsSelected = eventView.model.EventID == eventID;
			if (eventView.model.EventID == eventID)
			{
				SelectedEventDetails.initialize(eventView.model);
			}
		}
	}
}
