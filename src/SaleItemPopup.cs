/*
 * Shows a single sale item with purchase and analytics tracking. Init fills in the name,
 * description and costs, then chooses a layout. The V2 layout (IsDisplayV2 with a Feature) builds
 * a filtered, sorted list of featured cards and shows one at random; the other layout shows the
 * item's asset prefab or sprite. OnShow starts the coroutines that cycle the featured card every
 * two seconds and count down to RotationTime. Buying may first ask for confirmation, then hides
 * the popup, logs an activate nav event and hands the item to the store manager.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LanviMex.Data;
using LanviMex.Utils;
using static DorvaDex.AbstractManagers;

public class SaleItemPopup : Popup
{
	/// <summary>
	/// Two weeks in seconds (14 × 86400). A card released less than this before the current game
	/// time counts as new.
	/// </summary>
	private const long TwoWeeks = 1209600L;

	public TextMeshPro ItemNameText;
	public tk2dSlicedSprite ItemNameFrame;
	public TextMeshPro ItemDescription;

	public ShopCostDisplay[] CostDisplays;

	public tk2dSprite ItemImage;
	public AssetPrefab Prefab;
	public tk2dSlicedSprite Frame;

	public GameObject MaxFusionPreviewPopupPrefab;

	public GameObject Content;
	public GameObject ContentV2;

	public GameObject NewTag;

	public TextMeshPro PackDescription2;
	public TextMeshPro PackDescription;
	public AssetPrefab PackAsset;
	public TextMeshPro RotationTimeText;

	public GameObject DropRateButton;

	public GameObject DropRateButtonV2;

	public ServiceStoreItemData model { get; private set; }

	private string originTracking;

	private MaxFusionPreviewPopup maxPreviewPopup;

	private List<Card> _featureCards;

	private CardViewFull _featureCard;

	private void Awake()
	{
		maxPreviewPopup = Managers.Popup.Load<MaxFusionPreviewPopup>(MaxFusionPreviewPopupPrefab);
		maxPreviewPopup.DontDestroyOnHide = true;
	}

	private void OnDestroy()
	{
		Destroy(maxPreviewPopup.gameObject);
	}

	public SaleItemPopup Init(ServiceStoreItemData item, string shopTabName = "")
	{
		base.Init();

		model = item;
		originTracking = shopTabName;

		ItemNameText.text = model.Name;
		ItemNameText.ForceMeshUpdate();
		float width = ItemNameText.textInfo.lineInfo[0].lineExtents.max.x - ItemNameText.textInfo.lineInfo[0].lineExtents.min.x;
		width += ItemNameText.textContainer.margins.x + ItemNameText.textContainer.margins.z;
		ItemNameFrame.dimensions = new Vector2(Mathf.Max(width * 100f, 105f), ItemNameFrame.dimensions.y);

		ItemDescription.text = model.Desc;

		foreach (ShopCostDisplay cost in CostDisplays)
		{
			cost.ShowCost(model);
		}

		NewTag.gameObject.SetActive(false);

		if(model.IsDisplayV2 && model.Feature != null)
		{
			Content.gameObject.SetActive(false);
			ContentV2.gameObject.SetActive(true);
			PackDescription.text = model.Desc;
			PackDescription2.text = model.Desc2;
			Frame.transform.localPosition = new Vector3(0f, 3f, 0f);

			PackAsset.LoadAsset(new ServiceAssetPrefabData()
	            {
	            	assetName = "Card",
	            	assetScale = 0.5f
	            });

	        if(model.RotationTime > 0)
	        {
	        	RotationTimeText.gameObject.SetActive(true);
	        	RotationTimeText.text = LocalizationUtil.LocalizeUI("Cards will rotate in:");
	        }
	        else
	        {
	        	RotationTimeText.gameObject.SetActive(false);
	        }
			_featureCard = PackAsset.GetComponentInChildren<CardViewFull>();
			// Zero rarity bounds and empty Sets or Traits lists mean no constraint. With RarityMin
			// 3 and RarityMax 0, every card of rarity 3 or more passes the rarity checks.
			_featureCards = Managers.Card.GetAllCards().Where(x => {
				if(model.Feature.RarityMin > 0 && x.Rarity < model.Feature.RarityMin) return false;
				if(model.Feature.RarityMax > 0 && x.Rarity > model.Feature.RarityMax) return false;
				if(model.Feature.Sets.Count > 0 && !model.Feature.Sets.Contains(x.CardSet)) return false;
				if(model.Feature.Traits.Count > 0 && model.Feature.Traits.Intersect(x.Traits).Count() == 0) return false;

				return true;
			}).OrderBy(x => {
				// Cards are ordered by the position of their first matching trait in the feature's
				// list, then by descending rarity, then by name. For example, index 1, rarity 5
				// and name X give "11-94-X". The filter already required a shared trait, so First
				// finds one. Without traits, new cards sort before old ones because "new-"
				// precedes "old-".
				if(model.Feature.Traits.Count > 0)
				{
					string trait = model.Feature.Traits.Intersect(x.Traits).First();
					int index = model.Feature.Traits.IndexOf(trait);
					return (10 + index).ToString() + "-" + (99 - x.Rarity) + "-" + x.Name;
				}
				bool isNew = GameTime.seconds - x.ReleaseTime < TwoWeeks;
				return (isNew ? "new-" : "old-") + (99 - x.Rarity) + "-" + x.Name;
			}).ToList();
			_featureCard.GetComponent<tk2dUIItem>().OnClick += OnFeatureClick;
			Card card = _featureCards[Random.Range(0, _featureCards.Count)];
			_featureCard.initialize(card);

			NewTag.gameObject.SetActive(GameTime.seconds - card.ReleaseTime < TwoWeeks);
		}
		else
		{
			Content.gameObject.SetActive(true);
			ContentV2.gameObject.SetActive(false);
			Frame.transform.localPosition = new Vector3(0f, 2f, 0f);

			if(model.AssetPrefab != null)
			{
				Prefab.gameObject.SetActive(true);
				ItemImage.gameObject.SetActive(false);

				Prefab.SetCallback(delegate(GameObject go)
				{
					CardViewFull cardView = go.GetComponentInChildren<CardViewFull>();
					if(cardView != null)
					{
						cardView.GetComponent<BoxCollider>().enabled = true;
						cardView.GetComponent<tk2dUIItem>().OnClickUIItem += OnCardClick;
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
		}

		DropRateButton.SetActive(!string.IsNullOrEmpty(model.DropRateData));
		DropRateButtonV2.SetActive(!string.IsNullOrEmpty(model.DropRateData));
		ScreenUtil.SetLayer(Prefab.gameObject, Prefab.gameObject.layer, true);

		trackNavAction("navigate");
		return this;
	}

	public void OnBuyItem()
	{
		// Declining the confirmation leaves the popup open and buys nothing. Confirming runs the
		// same steps as the direct path.
		if (model != null && model.RequireConfirmation)
		{
			ConfirmPopup confirmPopup = Managers.Popup.Load<ConfirmPopup>();
			confirmPopup.Init("", "Are you sure?", delegate(bool didConfirm) {
				if (didConfirm) {
					IsTouchEnabled = false;
					Hide();

					trackNavAction("activate");
					Managers.Store.BuyItem(model, originTracking);
				}
			});

			confirmPopup.Show();
		}
		else
		{
			IsTouchEnabled = false;
			Hide();

			trackNavAction("activate");
			Managers.Store.BuyItem(model, originTracking);
		}
	}

	private string getNavIdentifier()
	{
		// Prefers a positive ItemID, then a non-empty ProductID, then Name.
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

	public void OnCardClick(tk2dUIItem item)
	{
		CardViewFull card = item.GetComponent<CardViewFull>();
		if(card != null)
		{
			maxPreviewPopup.Init(new ServiceCardData(card.cardID, card.level), card).Show();
		}
	}

	public override void OnShow()
	{
		base.OnShow();
		// Both coroutines rely on state set by Init, so Init has to run before the popup is shown.
		if(model.IsDisplayV2 && model.Feature != null)
			StartCoroutine(FeatureCycle());

		if(model.RotationTime > 0)
	        StartCoroutine(RotationTimer());
	}

	private IEnumerator FeatureCycle()
	{
		while(true)
		{
			// Every two seconds a random featured card is chosen and its asset bundle is loaded
			// and awaited. Only then is the card view re-initialised and the new tag updated for
			// that card.
			yield return new WaitForSeconds(2f);
			Card card = _featureCards[Random.Range(0, _featureCards.Count)];
			Managers.Assets.LoadBundle(card.BundleID);
			yield return StartCoroutine(Managers.Assets.WaitForLoading());
			_featureCard.initialize(card);

			NewTag.gameObject.SetActive(GameTime.seconds - card.ReleaseTime < TwoWeeks);
		}
	}

	private void OnFeatureClick()
	{
		// Opens a list of every card that passed the feature filter, in the sorted order.
		Managers.Popup.Load<CardListPopup>().Init(_featureCards.ConvertAll(x => x.ID)).Show();
	}

    private IEnumerator RotationTimer()
    {
    	while(true)
    	{
    		// Each second this redraws the countdown to RotationTime, passing the rotation label
    		// plus a trailing space as prefix text. It replaces the static label that Init set.
    		ScreenUtil.ShowCountdown(RotationTimeText, model.RotationTime - GameTime.seconds, string.Empty, LocalizationUtil.LocalizeUI("Cards will rotate in:") + " ", false);
    		yield return new WaitForSeconds(1f);
    	}
    }

	private void OnDropRateButtonPressed()
	{
		MessagePopup message = Managers.Popup.Message(model.DropRateData);
	}
}
