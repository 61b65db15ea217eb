/*
 * Lets the player pick one of several reward options in a tk2d scroll area, then reveals what that
 * pick granted. Init builds one choice tile per option and keeps touch off. OnAfterShow then runs
 * Coroutine_ShowChoices once, which lays the tiles out and attaches a small preview of each
 * option's first reward. Clicking a tile toggles the selection, and OnAcceptClick sends the chosen
 * ID through Managers.Items.SelectRewardChoice. On success, CreateRewardItems fills scrollerItems
 * and Coroutine_ShowResults reveals them one by one, while OnScroll rescales them around the
 * scroll position.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using LanviMex.Data;
using LanviMex.Utils;

public class RewardChoicePopup :Popup {
	/// <summary>
	/// Width of one slot along the scroll axis. Item i sits at x = i * 3.3, content length is count
	/// * 3.3, and the visible area is one slot, so three choices give a content length of 9.9.
	/// </summary>
	const float SCROLLER_ITEM_LENGTH = 3.3f;

	[Header("References")]

	[SerializeField]
	TMPro.TextMeshPro Title;

	[SerializeField]
	AssetPrefab BannerAsset;

	[SerializeField]
	tk2dUIScrollableArea ScrollArea;

	[SerializeField]
	GameObject AcceptContainer;

	[SerializeField]
	GameObject CloseContainer;

	[SerializeField]
	GameObject LoadingWheel;

	[Header("Prefabs")]

	[SerializeField]
	GameObject[] CardRarityPrefabs;

	[SerializeField]
	GameObject ChoicePrefab;

	[SerializeField]
	GameObject CardPrefab;

	[SerializeField]
	GameObject ItemPrefab;

	[SerializeField]
	GameObject MythicFragmentPrefab;

	[SerializeField]
	GameObject ComboMasteryTokenPrefab;

	[SerializeField]
	GameObject CardInfoPopupPrefab;

	private CardInfoPopup _InfoPopup;
	/// <summary>
	/// Loaded lazily on first access and marked DontDestroyOnHide, so later taps reuse the same
	/// popup instead of loading a new one.
	/// </summary>
	public CardInfoPopup InfoPopup {
		get {
			if (_InfoPopup == null) {
				_InfoPopup = Managers.Popup.Load<CardInfoPopup> (CardInfoPopupPrefab);
				_InfoPopup.DontDestroyOnHide = true;
			}
			return _InfoPopup;
		}
		private set {
			_InfoPopup = value;
		}
	}
	
	ServiceStoreItemData storeItem;
	ServiceRewardChoiceData rewardData;
	/// <summary>
	/// The tile currently selected, or null when none is; OnChoiceClick keeps AcceptContainer
	/// visible exactly while this is set.
	/// </summary>
	RewardChoice selectedChoice;
	/// <summary>
	/// Result views built from the server response; scrollerChoices below holds the option tiles.
	/// Init replaces both lists with new ones.
	/// </summary>
	List<GameObject> scrollerItems;
	List<GameObject> scrollerChoices;
	/// <summary>
	/// Makes OnAfterShow start Coroutine_ShowChoices only on the first show after each Init.
	/// </summary>
	bool isFirstShow = true;

        /// <summary>
        /// Resets the popup so it can be reused: it clears old content, creates a tile per option
        /// and hides the loading, accept and close controls. Touch stays off until
        /// Coroutine_ShowChoices finishes. Returns this so calls can be chained.
        /// </summary>
        public RewardChoicePopup Init(ServiceRewardChoiceData data)
        {
		base.Init ();
		isFirstShow = true;
		rewardData = data;
		scrollerItems = new List<GameObject> ();
		scrollerChoices = new List<GameObject> ();


		// GameObject.Destroy is deferred to the end of the frame, so old children are still
		// present for the rest of this call.
		foreach (Transform child in ScrollArea.contentContainer.transform)
			GameObject.Destroy (child.gameObject);

		foreach (ServiceRewardChoiceOptionData option in rewardData.Options) {
			AddChoice (option.ID);
		}

		ScrollArea.Value = 0f;

		ShowSound = string.Empty;
		HideSound = string.Empty;

		Title.gameObject.SetActive (true);

		LoadingWheel.SetActive (false);
		AcceptContainer.SetActive (false);
		CloseContainer.SetActive (false);

		IsTouchEnabled = false;
		
		return this;
	}

	/// <summary>
	/// Creates a tile in the popup's layer and parents it without keeping world position. Its click
	/// goes to OnChoiceClick, and the option ID stored on RewardChoice is later sent to the server.
	/// Coroutine_ShowChoices sets its position.
	/// </summary>
	void AddChoice(int ID) {
		GameObject item = GameObject.Instantiate (ChoicePrefab) as GameObject;
		item.gameObject.SetActive (true);
		item.gameObject.SetLayer (gameObject.layer, true);
		item.transform.SetParent (ScrollArea.contentContainer.transform, false);

		item.GetComponent<tk2dUIItem> ().OnClickUIItem += OnChoiceClick;

		RewardChoice choice = item.GetComponent<RewardChoice> ();
		choice.ID = ID;

		scrollerChoices.Add (item);
	}

	/// <summary>
	/// Result views start inactive at z -0.1 so Coroutine_ShowResults can reveal them one at a
	/// time.
	/// </summary>
	void AddItem(GameObject item) {
		item.transform.SetParent (ScrollArea.contentContainer.transform, false);
		item.SetActive (false);
		item.transform.localScale = Vector3.one;
		item.transform.localPosition = new Vector3 (0, 0, -.1f);
		item.gameObject.SetLayer (gameObject.layer, true);		
		scrollerItems.Add (item);
	}

	/// <summary>
	/// Turns the server response into result views. If Cards is non-empty, only cards are shown and
	/// Items is not read. Item rewards split into mythic fragments, mastery shards and plain items,
	/// each using its own prefab and click handling.
	/// </summary>
	void CreateRewardItems(RewardChoiceResponse response) {
		if (!response.rewards.Cards.IsNullOrEmpty ()) {

			// Sorted by ascending rarity, so the rarest cards come last in the reveal order.
			foreach (ServiceRewardUnitData rewardUnitData in response.rewards.Cards.OrderBy (x => Managers.Card.GetCardByID (x.ID).Rarity)) {
				if (rewardUnitData == null)
					continue;

				GameObject go = GameObject.Instantiate (CardPrefab) as GameObject;

				ServiceCardData cardData = new ServiceCardData (rewardUnitData.ID, 1);
				if (cardData != null) {
					
					CardViewFull cardScript = go.GetComponentInChildren<PrefabProxy> ().LoadPrefab ().GetComponent<CardViewFull>();
					cardScript.initialize (cardData, CardView.CardStatus.offScreen, 0);
					// Removing before adding keeps each handler attached only once, even if it was
					// already registered.
					cardScript.GetComponent<tk2dUIItem> ().OnDownUIItem -= OnCardDown;
					cardScript.GetComponent<tk2dUIItem> ().OnDownUIItem += OnCardDown;
					cardScript.GetComponent<tk2dUIItem> ().OnUpUIItem -= OnCardUp;
					cardScript.GetComponent<tk2dUIItem> ().OnUpUIItem += OnCardUp;
					cardScript.GetComponent<tk2dUIItem> ().OnClickUIItem -= OnCardClick;
					cardScript.GetComponent<tk2dUIItem> ().OnClickUIItem += OnCardClick;

					if (CardRarityPrefabs[cardData.Stats.Rarity] != null) {
						GameObject rarityCardEffect = GameObject.Instantiate (CardRarityPrefabs [cardData.Stats.Rarity]) as GameObject;
						rarityCardEffect.name = "RarityEffect";
						rarityCardEffect.transform.SetParent (go.transform, false);
						rarityCardEffect.transform.localPosition = new Vector3 (0f, 0f, -0.1f);
						// Copies the scale of the child named "Card", so the card prefab must
						// contain a child with that name.
						rarityCardEffect.transform.localScale = go.transform.Find ("Card").transform.localScale;
						// Kept hidden until Coroutine_ShowResults finds it by the name
						// "RarityEffect" and turns it on.
						rarityCardEffect.SetActive (false);
					}

					AddItem (go);

				}
			}

		} else if (!response.rewards.Items.IsNullOrEmpty()) {

			foreach (ServiceUserItemData rewardItemData in response.rewards.Items) {
				ServiceItemData item = Managers.Items.GetItem (rewardItemData.ItemID);

				if (item.IsMythicFragment) {
					GameObject go = GameObject.Instantiate (MythicFragmentPrefab) as GameObject;
					MythicFragmentReward reward = go.GetComponent<MythicFragmentReward> ();

					// For a mythic fragment, the item's ItemID is used directly as the card ID.
					Card card = Managers.Card.GetCardByID (item.ItemID);
					reward.Init (card, rewardItemData.Number);
					reward.Card.GetComponent<tk2dUIItem> ().OnDownUIItem -= OnCardDown;
					reward.Card.GetComponent<tk2dUIItem> ().OnDownUIItem += OnCardDown;
					reward.Card.GetComponent<tk2dUIItem> ().OnUpUIItem -= OnCardUp;
					reward.Card.GetComponent<tk2dUIItem> ().OnUpUIItem += OnCardUp;
					reward.Card.GetComponent<tk2dUIItem> ().OnClickUIItem -= OnCardClick;
					reward.Card.GetComponent<tk2dUIItem> ().OnClickUIItem += OnCardClick;

					if (CardRarityPrefabs[card.Rarity] != null) {
						GameObject rarityCardEffect = GameObject.Instantiate (CardRarityPrefabs [card.Rarity]) as GameObject;
						rarityCardEffect.name = "RarityEffect";
						rarityCardEffect.transform.SetParent (go.transform, false);
						rarityCardEffect.transform.localPosition = new Vector3 (go.transform.Find ("Card").transform.localPosition.x,go.transform.Find ("Card").transform.localPosition.y, -0.1f);
						rarityCardEffect.transform.localScale = go.transform.Find ("Card").transform.localScale;
						rarityCardEffect.SetActive (false);
					}

					AddItem (go);
				} else if (item.IsMasteryShard) {
					GameObject go = GameObject.Instantiate (ComboMasteryTokenPrefab) as GameObject;
					ComboMasteryToken token = go.GetComponentInChildren<ComboMasteryToken> ();

					// Mastery shard item IDs are card IDs plus 2000000; for example item 2000123
					// maps to card 123. OnMasteryClick adds the offset back.
					Card card = Managers.Card.GetCardByID (item.ItemID - 2000000);
					token.initialize (card);

					TextMeshPro text = go.GetComponentInChildren<TextMeshPro> ();
					text.text = "+" + rewardItemData.Number;

					go.GetComponent<tk2dUIItem> ().OnClickUIItem -= OnMasteryClick;
					go.GetComponent<tk2dUIItem> ().OnClickUIItem += OnMasteryClick;

					AddItem (go);
				} else {
					GameObject go = GameObject.Instantiate (ItemPrefab) as GameObject;
					ItemView itemView = go.GetComponent<ItemView> ();

					itemView.initialize (item);

					itemView.GetComponent<tk2dUIItem> ().OnClickUIItem -= OnItemClick;
					itemView.GetComponent<tk2dUIItem> ().OnClickUIItem += OnItemClick;

					// The item prefab must contain the child path Scale/Text for the count label.
					go.transform.Find ("Scale").Find ("Text").GetComponent<TMPro.TextMeshPro> ().text = "+" + rewardItemData.Number;
					AddItem (go);
				}


			}



		}
	}

	/// <summary>
	/// Places each tile at x = i * 3.3 and centres the scroll at 0.5 with swiping off. It then
	/// builds one preview per option and attaches it to that option's tile. Touch is enabled again
	/// at the end.
	/// </summary>
	IEnumerator Coroutine_ShowChoices() {
		
		ScrollArea.ContentLength = scrollerChoices.Count * SCROLLER_ITEM_LENGTH;
		ScrollArea.VisibleAreaLength = SCROLLER_ITEM_LENGTH;

		ScrollArea.Value = .5f;
		ScrollArea.allowSwipeScrolling = false;

		for (int i = 0; i < scrollerChoices.Count; i++) {
			GameObject item = scrollerChoices [i];
			item.transform.localPosition = new Vector3 (i * SCROLLER_ITEM_LENGTH, 0, -.5f);
			item.SetActive (true);
			item.name = "Choice";
			OnScroll ();
		}

		GameObject go = null;
		foreach (ServiceRewardChoiceOptionData option in rewardData.Options) {

			if (!option.CardIDs.IsNullOrEmpty ()) {

				// The preview shows the lowest-rarity card of the option, because the sort is
				// ascending and First is taken.
				ServiceCardRewardData cardReward = option.CardIDs.OrderBy (x => Managers.Card.GetCardByID (x.ID).Rarity).First ();

				if (cardReward != null) {

					go = GameObject.Instantiate (CardPrefab) as GameObject;

					ServiceCardData cardData = new ServiceCardData (cardReward.ID, 1);
					if (cardData != null) {					
						CardViewFull cardScript = go.GetComponentInChildren<PrefabProxy> ().LoadPrefab ().GetComponent<CardViewFull>();
						cardScript.initialize (cardData, CardView.CardStatus.offScreen, 0);
					}
				}

			} else if (!option.Items.IsNullOrEmpty ()) {

				// Only the first entry of the option's Items is previewed.
				ServiceItemData item = Managers.Items.GetItem (option.Items [0].ItemID);

				if (item != null) {
					if (item.IsMasteryShard) {
						
						go = GameObject.Instantiate (ComboMasteryTokenPrefab) as GameObject;
						ComboMasteryToken token = go.GetComponentInChildren<ComboMasteryToken> ();

						Card card = Managers.Card.GetCardByID (item.ItemID - 2000000);
						token.initialize (card);

						TextMeshPro text = go.GetComponentInChildren<TextMeshPro> ();
						text.text = "+" + option.Items [0].Number;
					} else {

						go = GameObject.Instantiate (ItemPrefab) as GameObject;
						ItemView itemView = go.GetComponent<ItemView> ();

						itemView.initialize (item);

						go.transform.Find ("Scale").Find ("Text").GetComponent<TMPro.TextMeshPro> ().text = "+" + option.Items [0].Number;

					}


				}			

			} else if (!option.MythicFragments.IsNullOrEmpty ()) {

				ServiceItemData item = Managers.Items.GetItem (option.MythicFragments [0].ID);

				if (item != null) {
					go = GameObject.Instantiate (MythicFragmentPrefab) as GameObject;
					MythicFragmentReward reward = go.GetComponent<MythicFragmentReward> ();

					Card card = Managers.Card.GetCardByID (item.ItemID);
					reward.InitWithoutAnimation (card, option.MythicFragments [0].Quantity);
				}



			}

			if (go != null) {
				go.gameObject.SetLayer (this.gameObject.layer, true);
				// Option IDs are treated as 1-based positions in scrollerChoices: ID 1 goes to the
				// first tile. This relies on Options being ordered to match their IDs.
				go.transform.SetParent (scrollerChoices[option.ID-1].transform, false);
				go.transform.localPosition = new Vector3 (0, 0, -.1f);
				// 0.55 is the same scale ShrinkChoice restores and GrowChoice enlarges from.
				go.transform.localScale = new Vector3 (.55f, .55f, 1f);
				go.SetActive (true);

				// The preview's own input is turned off, so the click handling stays with the
				// tile's OnChoiceClick handler.
				go.GetComponentInChildren<tk2dUIItem> ().enabled = false;
				go.GetComponentInChildren<BoxCollider> ().enabled = false;
			}
		}

		if (!BannerAsset.gameObject.activeSelf) {
			Title.gameObject.SetActive (true);
		}

		IsTouchEnabled = true;

		yield return null;
	}

	/// <summary>
	/// Reveals results in order. For each one it activates it, scrolls to it, places it at i * 3.3,
	/// registers it with the tutorial, rescales via OnScroll and turns on its rarity effect. For a
	/// mythic fragment it then waits for its animation to finish. The close control appears only
	/// after every item is shown.
	/// </summary>
	IEnumerator Coroutine_ShowResults() {

		ScrollArea.ContentLength = scrollerItems.Count * SCROLLER_ITEM_LENGTH;
		ScrollArea.VisibleAreaLength = SCROLLER_ITEM_LENGTH;

		ScrollArea.Value = 0f;
		ScrollArea.allowSwipeScrolling = true;

		ScrollArea.enabled = true;

		for (int i = 0; i < scrollerItems.Count; i++) {

			scrollerItems[i].SetActive (true);

			// With n items the target is i / (n - 1); 4 items give 0, 1/3, 2/3, 1. A single item
			// skips the tween because that denominator would be zero.
			if (scrollerItems.Count > 1) {
				// Scroll up to next card
				Go.addTween (new GoTween(ScrollArea, 0.3f, new GoTweenConfig().floatProp ("Value", (float)i / ((float)scrollerItems.Count - 1f)).setEaseType (GoEaseType.QuadOut)));
				// Waits exactly the tween's duration before placing the item.
				yield return new WaitForSeconds (0.3f);
			}
			
			scrollerItems[i].transform.localPosition = new Vector3 (i * SCROLLER_ITEM_LENGTH, 0, -.5f);

			scrollerItems [i].name = "Reward Item";
			Managers.Tutorial.SetHighlightable (scrollerItems [i]);

			OnScroll ();

			Transform rarity = scrollerItems[i].transform.Find("RarityEffect");
			if (rarity != null) {
				rarity.gameObject.SetActive (true);
			}

			if (scrollerItems [i].GetComponent<MythicFragmentReward> () != null) {
				// Yielding on StartCoroutine makes the loop wait until the fragment animation
				// completes.
				yield return StartCoroutine (scrollerItems [i].GetComponent<MythicFragmentReward> ().AnimateRoutine ());
			}
		}

		CloseContainer.SetActive (true);

	}

	/// <summary>
	/// Hides the card's rarity effect while the shared InfoPopup is open, and turns it back on from
	/// the hide callback.
	/// </summary>
	void OnCardClick(tk2dUIItem item) {
		Transform rarityEffect = item.transform.parent.Find ("RarityEffect");
		if (rarityEffect != null) {
			rarityEffect.gameObject.SetActive (false);
		}

		InfoPopup.Init (item.GetComponent<CardViewFull> ().CardData, item.GetComponent<CardViewFull> ());
		InfoPopup.setOnHide ((Popup a) => {
			if (rarityEffect != null) {
				rarityEffect.gameObject.SetActive (true);
			}
		});
		InfoPopup.Show ();
	}

	/// <summary>
	/// Pressing a card shows its traits (OnCardDown) and releasing hides them again.
	/// </summary>
	void OnCardUp(tk2dUIItem item) {
		item.GetComponent<CardViewFull> ().HideTraits();
	}

	void OnCardDown(tk2dUIItem item) {
		item.GetComponent<CardViewFull> ().ShowTraits();
	}

	void OnItemClick(tk2dUIItem item) {
		ServiceItemData itemData = item.GetComponent<ItemView> ().model;
		// Uses the plural name when Quantity is above 1, then adds the description on a new line.
		string text = itemData.Quantity > 1 ? itemData.NamePlural : itemData.Name;
		text = text + "\n" + itemData.Description;
		
		Managers.Popup.Message (text, null, null, 4f, 0f, 600f, 208f, false);
	}

	void OnMasteryClick(tk2dUIItem item) {
		// Adds the 2000000 offset back to the token's card ID to find the shard item.
		ServiceItemData itemData = Managers.Items.GetItem (item.GetComponentInChildren<ComboMasteryToken> ().model.ID + 2000000);
		string text = itemData.Description;

		Managers.Popup.Message (text, null, null, 4f, 0f, 600f, 208f, false);
	}

	/// <summary>
	/// Scales active results by their distance d, in item units, from the scroll position: cf =
	/// clamp(1.3 - 0.3d, 0.8, 1.1) * 0.7. With 3 items at Value 0.5 the centre is index 1, giving
	/// 0.77 there and 0.7 at d = 1; from d of about 1.67 onward the scale stays at 0.56. Inactive,
	/// not yet revealed items are skipped.
	/// </summary>
	public void OnScroll() {
		float bMaxVS = 0f;
		int maxIndex = 0;
		for (int i = 0; i < scrollerItems.Count; i++) {
			if (!scrollerItems [i].activeSelf)
				continue;
			
			float d = Mathf.Abs (i - ScrollArea.Value * (scrollerItems.Count - 1));
			float cf = Mathf.Clamp (1.3f - .3f * d, .8f, 1.1f) * .7f;

			if (cf > bMaxVS) {
				bMaxVS = cf;
				maxIndex = i;
			}

			scrollerItems [i].transform.localScale = Vector3.one * cf;
			// z = min(0, -0.5 + round(d) / 10), so the centred item gets -0.5, its neighbours
			// -0.4, and items further away move toward 0.
			scrollerItems [i].transform.localPosition = new Vector3 (scrollerItems[i].transform.localPosition.x, scrollerItems[i].transform.localPosition.y, Mathf.Min (0, -0.5f + Mathf.Round(d) / 10));
		}
	}

	/// <summary>
	/// Opens card info only for cards that are not upgrade boosts. Unlike OnCardClick, it hides the
	/// rarity effect when the popup shows rather than straight away.
	/// </summary>
	public void OnCardTap (tk2dUIItem item) {
		CardViewFull cardView = item.GetComponent<CardViewFull> ();

		if (!cardView.CardData.IsUpgradeBoost) {
			InfoPopup.Init (cardView.CardData, cardView);

			Transform rarityEffect = item.transform.parent.Find ("RarityEffect");

			InfoPopup.setOnShow ((Popup a) => {
				if (rarityEffect != null) {
					rarityEffect.gameObject.SetActive (false);
				}
			});

			InfoPopup.setOnHide ((Popup a) => {
				if (rarityEffect != null) {
					rarityEffect.gameObject.SetActive (true);
				}
			});

			InfoPopup.Show ();
		}
	}

	public void OnShowCardpoolClick() {
		CardpoolPopup popup = Managers.Popup.Load<CardpoolPopup> ();
		popup.Init (storeItem);
		popup.Show ();
	}

	/// <summary>
	/// Clicking a new tile shrinks the previously selected one, grows the new one and shows Accept.
	/// Clicking the selected tile again deselects it and hides Accept.
	/// </summary>
	void OnChoiceClick(tk2dUIItem item) {
		RewardChoice option = item.GetComponent<RewardChoice> ();

		if (option != null) {
			if (option != selectedChoice) {
				if (selectedChoice != null) {
					ShrinkChoice (selectedChoice);
				}

				GrowChoice (option);

				AcceptContainer.SetActive (true);
				selectedChoice = option;	
			} else {
				AcceptContainer.SetActive (false);

				ShrinkChoice (selectedChoice);

				selectedChoice = null;	
			}
		}
	}

	/// <summary>
	/// Does nothing unless a tile is selected. It hides the tiles and Accept, shows the loading
	/// wheel and sends the chosen ID. On success it hides the title and plays the results. On
	/// failure it restores the tiles and Accept so the player can choose again.
	/// </summary>
	public void OnAcceptClick() {
		if (selectedChoice != null) {
			
			foreach (GameObject go in scrollerChoices) {
				go.SetActive (false);
				
			}

			AcceptContainer.SetActive (false);
			LoadingWheel.SetActive (true);

			if (rewardData != null) {
				Managers.Items.SelectRewardChoice (rewardData, selectedChoice.ID, (RewardChoiceResponse response) => {
					if (response.Response.Result) {

						LoadingWheel.SetActive (false);
						Title.gameObject.SetActive (false);

						CreateRewardItems (response);
						StartCoroutine (Coroutine_ShowResults ());
					} else {
						LoadingWheel.SetActive (false);
						foreach (GameObject choice in scrollerChoices) {
							choice.SetActive (true);
						}
						AcceptContainer.SetActive (true);
					}
				});
			}
		}
	}

	/// <summary>
	/// The pop animation is None while the popup shows, then set to PopSettle once showing is done.
	/// </summary>
	public override void OnShow() {
		base.OnShow ();
		this.PopAnimation = TPopAnimation.None;
	}

	public override void OnAfterShow() {
		base.OnAfterShow ();
		this.PopAnimation = TPopAnimation.PopSettle;

		if (isFirstShow) {
			isFirstShow = false;
			StartCoroutine (Coroutine_ShowChoices ());
		}
	}

	/// <summary>
	/// Tweens the tile's second child to 0.7 scale over 0.3 s and turns on the glow; ShrinkChoice
	/// tweens it back to 0.55 and turns the glow off.
	/// </summary>
	void GrowChoice(RewardChoice choice) {
		Transform main = choice.transform.GetChild (1);

		if (main != null) {
			Go.addTween (new GoTween (choice.transform.GetChild (1), 0.3f, new GoTweenConfig().vector3Prop ("localScale", new Vector3(.7f,.7f,1f)).setEaseType (GoEaseType.QuadOut)));
		}

		choice.SetGlow (true);
	}

	void ShrinkChoice(RewardChoice choice) {
		Transform main = choice.transform.GetChild (1);

		if (main != null) {
			Go.addTween (new GoTween (choice.transform.GetChild (1), 0.3f, new GoTweenConfig().vector3Prop ("localScale", new Vector3(.55f,.55f,1f)).setEaseType (GoEaseType.QuadOut)));
		}

		choice.SetGlow (false);
	}

	/// <summary>
	/// The info popup survives its own hides because of DontDestroyOnHide, so it is destroyed here.
	/// The backing field is checked so that no new popup gets loaded during teardown.
	/// </summary>
	void OnDestroy () {
		if (_InfoPopup != null) {
			Object.Destroy (_InfoPopup.gameObject);
		}
	}
}
