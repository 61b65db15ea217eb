/*
 * Renders one store item inside a sale popup. Init fills in the name, optional description, costs,
 * image or asset prefab, reward scroller and purchase-limit banner, and wires the buy button to
 * the caller's callback. While the view is enabled, a coroutine refreshes the countdown to the
 * item's end time once per second. When the time runs out, the view broadcasts a store update and
 * hides the parent popup. Card views inside a loaded asset prefab open a max-fusion preview popup
 * that this view creates and destroys.
 */
using UnityEngine;
using TMPro;
using System;
using System.Collections;
using System.Collections.Generic;
using LanviMex.Data;
using LanviMex.Utils;
using static DorvaDex.AbstractManagers;

public class SaleBundleListView : MonoBehaviour
{
	public TextMeshPro ItemNameText;

	public GameObject ItemDescriptionFrame;
	public TextMeshPro ItemDescription;

	public ShopCostDisplay[] CostDisplays;

	public tk2dSprite ItemImage;
	public AssetPrefab Prefab;

	public GameObject TimerFrame;
	public TextMeshPro TimerText;

	public BundleContentScroller ContentScroller;

	public GameObject MaxFusionPreviewPopupPrefab;

	public GameObject LimitedBanner;
	public TextMeshPro LimitedText;

	private MaxFusionPreviewPopup maxPreviewPopup;

	private Popup parentPopup;

    public tk2dUIItem BuyButton;

	public ServiceStoreItemData model { get; private set; }

    private void OnEnable()
    {
    	StartCoroutine(Timer());
    }

    private void OnDisable()
    {
    	StopCoroutine(Timer());
    }

	private void Awake()
	{
		// The preview popup is created once and kept across hides, so every card click reuses it.
		// OnDestroy removes it together with this view.
		maxPreviewPopup = Managers.Popup.Load<MaxFusionPreviewPopup>(MaxFusionPreviewPopupPrefab);
		maxPreviewPopup.DontDestroyOnHide = true;
	}

	private void OnDestroy()
	{
		Destroy(maxPreviewPopup.gameObject);
	}

	private IEnumerator Timer()
	{
		while (true)
		{
			RefreshCountdownDisplay();
			yield return new WaitForSeconds(1f);
		}
	}
    public void Init(Popup parent, ServiceStoreItemData item, System.Action onBuyEvent= null, string shopTabName = "")
	{
		parentPopup = parent;

		model = item;

		ContentScroller.Init(model);
        // A null callback, the default, adds nothing to the event.
        BuyButton.OnClick += onBuyEvent;

		ItemNameText.text = model.Name;

		ItemDescriptionFrame.SetActive(false);
		// Both branches set the scroller's position, backing size and bottom mask, so the layout
		// fits whether or not the description frame takes space. With a description the scroller
		// sits at y -0.2 and its backing is 250 tall; without one it sits at y 0.5 and is 320
		// tall.
		if(model.Desc != null && model.Desc != string.Empty && !model.NoDescriptionRewardList)
		{
			ItemDescriptionFrame.SetActive(true);
			ItemDescription.text = model.Desc;
			ContentScroller.transform.localPosition = new Vector3(0f, -0.2f, ContentScroller.transform.localPosition.z);
			ContentScroller.GetComponentInChildren<tk2dSlicedSprite>().dimensions = new Vector2(520f, 250f);
			ContentScroller.BottomMask.transform.localPosition = new Vector3(0f, -2.48f, -0.1f);
		}
		else
		{
			ContentScroller.transform.localPosition = new Vector3(0f, 0.5f, ContentScroller.transform.localPosition.z);
			ContentScroller.GetComponentInChildren<tk2dSlicedSprite>().dimensions = new Vector2(520f, 320f);
			ContentScroller.BottomMask.transform.localPosition = new Vector3(0f, -3.18f, -0.1f);
		}

		foreach (ShopCostDisplay cost in CostDisplays)
		{
			cost.ShowCost(model);
		}

		if(model.AssetPrefab != null)
		{
			Prefab.gameObject.SetActive(true);
			ItemImage.gameObject.SetActive(false);

			// The callback runs on the loaded instance. A card view becomes clickable for the
			// preview. A combo mastery token is initialised from the card whose ID is the first
			// inventory item's ID minus 2000000, so that path expects at least one inventory item.
			Prefab.SetCallback(delegate(GameObject go)
			{
				CardViewFull cardView = go.GetComponentInChildren<CardViewFull>();
				if(cardView != null)
				{
					cardView.GetComponent<BoxCollider>().enabled = true;
					cardView.GetComponent<tk2dUIItem>().OnClickUIItem += OnCardClick;
				}

				ComboMasteryToken comb = go.GetComponentInChildren<ComboMasteryToken>();
				if(comb != null)
				{
					comb.initialize(Managers.Card.GetCardByID(model.InventoryItems[0].InventoryId - 2000000));
				}
			});

			Prefab.LoadAsset(model.AssetPrefab);
		}
		else
		{
			Prefab.gameObject.SetActive(false);
			ItemImage.gameObject.SetActive(true);

			SpriteUtils.SetSprite(ItemImage, model.Picture, "pack1");
		}

		ScreenUtil.SetLayer(Prefab.gameObject, Prefab.gameObject.layer, true);

		if(model.DisplayRewardList)
		{
			ContentScroller.gameObject.SetActive(true);
			ContentScroller.Refresh();
		}
		else
		{
			ContentScroller.gameObject.SetActive(false);
		}

		// The banner appears only for a positive limit, but the text is filled either way, with
		// {x} replaced by the count.
		LimitedBanner.SetActive(model.NumAvailable > 0);
		LimitedText.text = LocalizationUtil.LocalizeMessage("Limit {x} Per Player", "Quantity Available Message").Replace("{x}", model.NumAvailable.ToString());
	}

	public void OnCardClick(tk2dUIItem item)
	{
		CardViewFull card = item.GetComponent<CardViewFull>();
		if(card != null)
		{
			maxPreviewPopup.Init(new ServiceCardData(card.cardID, card.level), card).Show();
		}
	}

    private void RefreshCountdownDisplay()
    {
    	// No model yet, or an EndTime of 0, means there is no deadline, so the timer frame is
    	// hidden.
    	if (model == null || model.EndTime == 0)
    	{
    		TimerText.text = string.Empty;
    		TimerFrame.SetActive(false);
    	}
    	else
    	{
    		TimerFrame.SetActive(true);
	        long timeLeftInSeconds = model.EndTime - GameTime.seconds;
	        ScreenUtil.ShowCountdown(TimerText, timeLeftInSeconds, LocalizationUtil.LocalizeUI("Ended"), string.Empty, false, true);
	        // At or past the end time, the store is told its items changed and the parent popup is
	        // hidden.
	        if (timeLeftInSeconds <= 0)
	        {
	        	Messenger.Broadcast("STORE_ITEMS_UPDATED");
	        	parentPopup.Hide();
	        }
    	}
    }
}
