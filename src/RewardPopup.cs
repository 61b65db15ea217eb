/*
 * Builds a reward reveal popup and plays it item by item. The Init overloads turn card IDs or a
 * single reward into a list of reward records. The main Init creates one view per reward entry and
 * wraps each in a hidden drop container through AddItem, which also fills a matching title list.
 * Once the popup has shown, ShowRoutine waits for the opening animation asset to load, plays it,
 * and then reveals the items in order with scrolling, drop animations, sounds and tutorial hooks.
 * OnScroll sizes the items by how far each sits from the scroll position. When the reveal ends,
 * the routine picks the buttons to show and turns touch on.
 */
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using LanviMex;
using LanviMex.Data;
using LanviMex.Utils;
using TMPro;
using Prime31;
using UnityEngine;
using Spine;
using Spine.Unity;
using SpineObject = Spine.Unity;

public class RewardPopup : Popup
{
	public tk2dCameraAnchor RightAnchor;
	public TextMeshPro Title;
	public tk2dUIUpDownButton SkipButton;
	public AssetPrefab BannerAsset;
	public tk2dUIScrollableArea ScrollArea;
	public AssetPrefab OpenAnimationContainer;
	public GameObject ContinueContainer;
	public GameObject BuyContinueContainer;
	public GameObject CloseContainer;
	public GameObject OpenBoxPrefab;
	public GameObject ItemDropPrefab;
	public GameObject CardPrefab;
	public GameObject ItemPrefab;
	public GameObject XPPrefab;
	public GameObject SalvagePrefab;
	public GameObject SoftCurrencyPrefab;
	public GameObject HardCurrencyPrefab;
	public GameObject ArenaRatingPrefab;
	public GameObject EventPointsPrefab;
	public GameObject LeaderTokenPrefab;
	public GameObject MythicFragmentPrefab;
	public GameObject ComboMasteryTokenPrefab;
	public GameObject CardInfoPopupPrefab;
	/// <summary>
	/// Created on first use by the InfoPopup getter and kept across hides through
	/// DontDestroyOnHide, so OnDestroy has to remove it.
	/// </summary>
	private CardInfoPopup _InfoPopup;
	public CardInfoPopup InfoPopup 
	{
		get 
		{
			if (_InfoPopup == null) 
			{
				_InfoPopup = Managers.Popup.Load<CardInfoPopup>(CardInfoPopupPrefab);
				_InfoPopup.DontDestroyOnHide = true;
			}
			
			return _InfoPopup;
		}
		private set { _InfoPopup = value;}
	}
	
	public GameObject[] CardRarityPrefabs;

	/// <summary>
	/// Init resets this to false, so callers must set it after Init and before the reveal ends,
	/// because ShowRoutine reads it when choosing the final buttons.
	/// </summary>
	public bool isTutorialFlow { get; set; }
	/// <summary>
	/// Init resets this as well; when true, OnHide skips the leader unlock step.
	/// </summary>
	public bool isPostBattleFlow { get; set; }
	/// <summary>
	/// Cleared in OnShow and set by OnBuyMoreClick; when true, OnHide skips the leader unlock step.
	/// </summary>
	public bool buyMoreClicked { get; private set; }

	private ServiceStoreItemData _storeItem;
	private ServiceAnimatedPrefabData _openEffect;
	private bool _spawnBox;
	private string _boxOpenSound;
	private bool _closeOnContinue;
	private bool _showOpenEffect;
	/// <summary>
	/// Spacing between items in scroll units. ShowRoutine uses it for both the content length and
	/// each item's x position, and the visible area is one item wide.
	/// </summary>
	private float _itemLength = 3.3f;
	/// <summary>
	/// Init sets this to true so that only the first OnAfterShow after each Init starts
	/// ShowRoutine.
	/// </summary>
	private bool _isFirstShow = true;
	private string _defaultTitle;
	/// <summary>
	/// Set only by the OpenAnimationContainer load callback registered in Init; ShowRoutine waits
	/// on it.
	/// </summary>
	private bool _openBoxPrefabLoaded = false;
	/// <summary>
	/// Parallel lists: _itemTitles[i] is the title shown while _items[i] is the largest item.
	/// </summary>
	private List<GameObject> _items = new List<GameObject>();
	private List<string> _itemTitles = new List<string>();
	/// <summary>
	/// Set by SkipAnimation and cleared at the start of the reveal loop; while true, ShowRoutine
	/// skips its pauses and tweens.
	/// </summary>
	private bool _skipAnimation = false;

	void OnDestroy(){

		if (_InfoPopup != null)
			GameObject.Destroy (_InfoPopup.gameObject);
	}

	/// <summary>
	/// Wraps each ID as a level-1 card in one reward record and forwards it to the list overload.
	/// An empty list yields a record with no cards.
	/// </summary>
	public RewardPopup Init (List<int> CardIDs, ServiceStoreItemData StoreItem = null, bool SpawnBox = true, string BoxOpenSound = null, string TitleText="", bool CloseOnContinue = true, bool ShowOpenEffect = true)
	{
		ServiceRewardData rewardData = new ServiceRewardData();
		foreach(int id in CardIDs)
		{
			ServiceRewardUnitData unitData = new ServiceRewardUnitData();
			unitData.ID = id;
			unitData.Level = 1;
			rewardData.Cards.Add(unitData);
		}

		return Init(rewardData, StoreItem, SpawnBox, BoxOpenSound, TitleText, CloseOnContinue, ShowOpenEffect);
	}
	
	/// <summary>
	/// Wraps the single reward in a one-element list for the main overload.
	/// </summary>
	public RewardPopup Init (ServiceRewardData rewardData, ServiceStoreItemData StoreItem = null, bool SpawnBox = true, string BoxOpenSound = null, string TitleText="", bool CloseOnContinue = true, bool ShowOpenEffect = true)
	{
		List<ServiceRewardData> rewardDataList = new List<ServiceRewardData>();
		rewardDataList.Add(rewardData);
		
		return Init(rewardDataList, StoreItem, SpawnBox, BoxOpenSound, TitleText, CloseOnContinue, ShowOpenEffect);
	}

	/// <summary>
	/// Main setup. The list must have at least one element, because index 0 is read for the open
	/// effect. The method returns this so that Show can be chained.
	/// </summary>
	public RewardPopup Init (List<ServiceRewardData> rewardDataList, ServiceStoreItemData StoreItem = null, bool SpawnBox = true, string BoxOpenSound = null, string TitleText="", bool CloseOnContinue = true, bool ShowOpenEffect = true)
	{
		base.Init();

		ShowSound = string.Empty;
		HideSound = string.Empty;
		// Callers that need the tutorial or post-battle flow flags must set them again after this
		// call.
		isTutorialFlow = false;
		isPostBattleFlow = false;
		_storeItem = StoreItem;
		_spawnBox = SpawnBox;
		_boxOpenSound = BoxOpenSound;
		_isFirstShow = true;
		_closeOnContinue = CloseOnContinue;
		_showOpenEffect = ShowOpenEffect;

		Title.text = TitleText;
		_defaultTitle = TitleText;

		// Open effect priority is the first reward's effect, then the store item's effect, then
		// none. With none, the default OpenBoxPrefab is loaded instead.
		if(rewardDataList[0].OpenEffect != null)
		{
			_openEffect = rewardDataList[0].OpenEffect;
		}
		else if(_storeItem != null && _storeItem.OpenEffect != null)
		{
			_openEffect = _storeItem.OpenEffect;
		}
		else
		{
			_openEffect = null;
		}

		// Cleared before the callback is registered so that ShowRoutine waits for this load and
		// not a previous one.
		_openBoxPrefabLoaded = false;
		OpenAnimationContainer.SetCallback(delegate(GameObject a) { _openBoxPrefabLoaded = true; });
		
		if (_openEffect != null)
		{
			OpenAnimationContainer.LoadAsset(_openEffect.PrefabName, _openEffect.BundleID, "Prefabs/", "Prefabs/LoadWheel" );
		}
		else
		{
			OpenAnimationContainer.LoadAsset(OpenBoxPrefab);
		}

		// New lists and removal of old children keep a repeated Init from adding to the items of a
		// previous reward.
		_items = new List<GameObject>();
		_itemTitles = new List<string>();
		foreach (Transform child in ScrollArea.contentContainer.transform)
		{
			GameObject.Destroy(child.gameObject);
		}
		
		// Views are added per reward in this order: XP, soft currency, hard currency, salvage,
		// event points, leader tokens, items, then cards. The reveal follows the same order.
		foreach(ServiceRewardData rewardData in rewardDataList)
		{
			if(rewardData.XP > 0)
			{
				var xpReward = GameObject.Instantiate( XPPrefab ).GetComponent<XPReward>();
				xpReward.init(rewardData.XP, Managers.Player.UserData) ;
				// Removing the handler before adding it leaves this popup subscribed once.
				xpReward.GetComponent<tk2dUIItem>().OnClickUIItem -= onXPClick;
				xpReward.GetComponent<tk2dUIItem>().OnClickUIItem += onXPClick;
				AddItem(xpReward.gameObject, rewardData.Title);
			}
			
			// One variable is reused for every currency-like view in this reward; each block hands
			// its instance to AddItem before the next block overwrites it.
			GameObject currencyPrefab = null;
			if(rewardData.SoftCurrency > 0)
			{
				currencyPrefab = GameObject.Instantiate( SoftCurrencyPrefab );
				currencyPrefab.transform.Find("Scale").Find("Text").GetComponent<TextMeshPro>().text = "+" + rewardData.SoftCurrency;
				currencyPrefab.GetComponent<tk2dUIItem>().OnClickUIItem -= onCoinClick;
				currencyPrefab.GetComponent<tk2dUIItem>().OnClickUIItem += onCoinClick;
				AddItem(currencyPrefab, rewardData.Title);
			}

			if(rewardData.HardCurrency > 0)
			{
				currencyPrefab = GameObject.Instantiate( HardCurrencyPrefab );
				currencyPrefab.transform.Find("Scale").Find("Text").GetComponent<TextMeshPro>().text = "+" + rewardData.HardCurrency;
				currencyPrefab.GetComponent<tk2dUIItem>().OnClickUIItem -= onGemClick;
				currencyPrefab.GetComponent<tk2dUIItem>().OnClickUIItem += onGemClick;
				AddItem(currencyPrefab, rewardData.Title);
			}

			if (rewardData.SalvagePoints > 0) {
				currencyPrefab = GameObject.Instantiate (SalvagePrefab);
				currencyPrefab.transform.Find("Scale").Find("Text").GetComponent<TextMeshPro>().text = "+" + rewardData.SalvagePoints;
				currencyPrefab.GetComponent<tk2dUIItem>().OnClickUIItem -= onSalvagePointsClick;
				currencyPrefab.GetComponent<tk2dUIItem>().OnClickUIItem += onSalvagePointsClick;

				AddItem (currencyPrefab, rewardData.Title);
			}

			// Event points appear only for a positive amount, a non-challenge event, and an event
			// that GetEvent can find.
			if(rewardData.EventPoints != null && rewardData.EventPoints.Number > 0 && !Managers.Events.IsChallengeEvent( rewardData.EventPoints.ID ) )
			{
				ServiceEventData eventData = Managers.Events.GetEvent( rewardData.EventPoints.ID );
				if( eventData != null )
				{
					currencyPrefab = GameObject.Instantiate( EventPointsPrefab );
					EventPointsView eventPointView = currencyPrefab.GetComponent<EventPointsView>();
					eventPointView.initialize(eventData, rewardData.EventPoints.Number);
					eventPointView.GetComponent<tk2dUIItem>().OnClickUIItem -= onEventPointsClick;
					eventPointView.GetComponent<tk2dUIItem>().OnClickUIItem += onEventPointsClick;
					
					AddItem(currencyPrefab, rewardData.Title);
				}
			}
			
			// Called once per reward, so when there are several rewards, the banner of the last
			// one decides whether the banner or the title is visible.
			SetBanner(rewardData.BannerPrefab);
			
			for(int i = 0; i < rewardData.LeaderTokens.Count; i++)
			{
				// Each token ID is looked up as a commander first and then as a card. Tokens that
				// match neither are skipped.
				ServiceDeckCommanderData leaderData = Managers.Deck.GetCommander( rewardData.LeaderTokens[i].ID );
				if( leaderData != null )
				{
					LeaderTokenReward leaderTokenReward = GameObject.Instantiate(LeaderTokenPrefab).GetComponent<LeaderTokenReward>();
					leaderTokenReward.init( leaderData, rewardData.LeaderTokens[i].Number );
					AddItem(leaderTokenReward.gameObject, rewardData.Title);
					
				}
				else
				{
					Card card = Managers.Card.GetCardByID(rewardData.LeaderTokens[i].ID);
					if( card != null )
					{
						LeaderTokenReward leaderTokenReward = GameObject.Instantiate(LeaderTokenPrefab).GetComponent<LeaderTokenReward>();
						leaderTokenReward.init( card, rewardData.LeaderTokens[i].Number );
						AddItem(leaderTokenReward.gameObject, rewardData.Title);
					}
				}
				
			}

			if(rewardData.Items != null)
			{
				foreach (ServiceUserItemData serviceItemData in rewardData.Items)
				{
					ServiceItemData itemData = Managers.Items.GetItem(serviceItemData.ItemID);
					// Items take one of three views: a mythic fragment card, a mastery token, or a
					// generic item view. Every branch ends in AddItem.
					if(itemData.IsMythicFragment)
					{
						currencyPrefab = GameObject.Instantiate(MythicFragmentPrefab);
						MythicFragmentReward mythicFragmentPrefab = currencyPrefab.GetComponent<MythicFragmentReward>();
						Card cardModel = Managers.Card.GetCardByID( itemData.ItemID );
						mythicFragmentPrefab.Init(cardModel,  serviceItemData.Number);

						mythicFragmentPrefab.Card.GetComponent<tk2dUIItem>().OnDownUIItem -= onCardDown;
						mythicFragmentPrefab.Card.GetComponent<tk2dUIItem>().OnDownUIItem += onCardDown;
						mythicFragmentPrefab.Card.GetComponent<tk2dUIItem>().OnUpUIItem -= onCardUp;
						mythicFragmentPrefab.Card.GetComponent<tk2dUIItem>().OnUpUIItem += onCardUp;
						mythicFragmentPrefab.Card.GetComponent<tk2dUIItem>().OnClickUIItem -= onCardClick;
						mythicFragmentPrefab.Card.GetComponent<tk2dUIItem>().OnClickUIItem += onCardClick;

						// The rarity effect is placed at the inner Card's x and y, slightly in
						// front at z -0.1, with the Card's scale. It stays hidden until
						// ShowRoutine reveals this item.
						if(CardRarityPrefabs[cardModel.Rarity] != null)
						{
							GameObject effect = GameObject.Instantiate(CardRarityPrefabs[cardModel.Rarity]);
							effect.name = "RarityEffect";
							effect.transform.SetParent(currencyPrefab.transform, false);
							effect.transform.localPosition = new Vector3(currencyPrefab.transform.Find("Card").transform.localPosition.x, currencyPrefab.transform.Find("Card").transform.localPosition.y, -0.1f);
							effect.transform.localScale = currencyPrefab.transform.Find("Card").transform.localScale;
							effect.SetActive(false);
						}

						
					}
					else if (itemData.IsMasteryShard)
					{
						currencyPrefab = GameObject.Instantiate(ComboMasteryTokenPrefab);
						ComboMasteryToken comboMastery = currencyPrefab.GetComponentInChildren<ComboMasteryToken>();
						// Mastery shard item IDs are card IDs offset by 2000000; for example, item
						// 2000123 maps to card 123. onMasteryClick adds the offset back.
						Card card = Managers.Card.GetCardByID(itemData.ItemID - 2000000);
						comboMastery.initialize(card);
						
						TextMeshPro text = currencyPrefab.GetComponentInChildren<TextMeshPro>();
						text.text = "+" + serviceItemData.Number;
											
						
						currencyPrefab.GetComponent<tk2dUIItem>().OnClickUIItem -= onMasteryClick;
						currencyPrefab.GetComponent<tk2dUIItem>().OnClickUIItem += onMasteryClick;
					}
					else
					{					
						currencyPrefab = GameObject.Instantiate(ItemPrefab);
						ItemView itemView = currencyPrefab.GetComponent<ItemView>();
						itemView.initialize(itemData);
						
						
						itemView.GetComponent<tk2dUIItem>().OnClickUIItem -= onItemClick;
						itemView.GetComponent<tk2dUIItem>().OnClickUIItem += onItemClick;
						
						TextMeshPro priceText = currencyPrefab.transform.Find("Scale").Find("Text").GetComponent<TextMeshPro>();
						priceText.text = "+" + serviceItemData.Number;
					}

					AddItem(currencyPrefab, rewardData.Title);
				}
			}
			
			// Cards are sorted by ascending rarity, so higher rarities are revealed last. OrderBy
			// keeps the original order among equal rarities.
			foreach(ServiceRewardUnitData data in rewardData.Cards.OrderBy(a=>Managers.Card.GetCardByID(a.ID).Rarity))
			{
				GameObject gameObj;
				gameObj = GameObject.Instantiate(CardPrefab);
				ServiceCardData serviceCardData = new ServiceCardData( data.ID, data.Level );
				
				if(serviceCardData != null)
				{					
					// The card view comes from the prefab that the PrefabProxy inside CardPrefab
					// loads.
					CardViewFull card = gameObj.GetComponentInChildren<PrefabProxy>().LoadPrefab().GetComponent<CardViewFull>();
					card.initialize( serviceCardData, CardView.CardStatus.offScreen, 0 );

					card.GetComponent<tk2dUIItem>().OnDownUIItem -= onCardDown;
					card.GetComponent<tk2dUIItem>().OnDownUIItem += onCardDown;
					card.GetComponent<tk2dUIItem>().OnUpUIItem -= onCardUp;
					card.GetComponent<tk2dUIItem>().OnUpUIItem += onCardUp;
					card.GetComponent<tk2dUIItem>().OnClickUIItem -= onCardClick;
					card.GetComponent<tk2dUIItem>().OnClickUIItem += onCardClick;

					if(CardRarityPrefabs[serviceCardData.Stats.Rarity] != null)
					{
						GameObject effect = GameObject.Instantiate(CardRarityPrefabs[serviceCardData.Stats.Rarity]);
						effect.name = "RarityEffect";
						effect.transform.SetParent(gameObj.transform, false);
						effect.transform.localPosition = new Vector3(0f, 0f, -0.1f);
						effect.transform.localScale = gameObj.transform.Find("Card").transform.localScale;
						effect.SetActive(false);
					}

					
					AddItem(gameObj, rewardData.Title);
				}				
			}
		}

		// Everything starts hidden with touch off; ShowRoutine switches things back on as the
		// reveal goes on.
		ScrollArea.Value = 0;
		RightAnchor.AnchorCamera = Managers.Popup.V2Camera;
		Title.gameObject.SetActive(false);
		ContinueContainer.SetActive(false);
		BuyContinueContainer.SetActive(false);
		CloseContainer.SetActive(false);
		OpenAnimationContainer.gameObject.SetActive(false);
		// Puts the loaded open animation on this popup's layer so it renders with the popup.
		LanviMex.Utils.ScreenUtil.SetLayer(OpenAnimationContainer.gameObject, this.gameObject.layer, true);
		IsTouchEnabled = false;
		return this;
	}

	/// <summary>
	/// Hides the RarityEffect found under the card's parent while the info popup is open, and shows
	/// it again when that popup hides.
	/// </summary>
	private void onCardClick( tk2dUIItem item ){
		Transform rarityEffect = item.transform.parent.Find("RarityEffect");
		if(rarityEffect != null){
			rarityEffect.gameObject.SetActive (false);
		}
		InfoPopup.Init(item.GetComponent<CardViewFull>().CardData, item.GetComponent<CardViewFull>());
		InfoPopup.setOnHide(delegate(Popup a)
		{
			if(rarityEffect != null){
				rarityEffect.gameObject.SetActive (true);
			}
		});
		InfoPopup.Show ();
	}

	/// <summary>
	/// Together with onCardDown, this shows card traits only while the card is held.
	/// </summary>
	private void onCardUp( tk2dUIItem item){
		item.GetComponent<CardViewFull>().HideTraits();
	}

	private void onCardDown( tk2dUIItem item){
		item.GetComponent<CardViewFull>().ShowTraits();
	}

	/// <summary>
	/// Uses the plural name when Quantity is above 1, followed by a line break and the description.
	/// </summary>
	private void onItemClick( tk2dUIItem item)
	{
		ServiceItemData itemData = item.GetComponent<ItemView>().model;
		string description = itemData.Quantity > 1 ? itemData.NamePlural : itemData.Name;

		description = description + "\n" + itemData.Description;
		
		Managers.Popup.Message(description, null, null, 4f);
	}

	private void onMasteryClick( tk2dUIItem item)
	{
		// Adds the 2000000 offset back to the card ID to find the item record that Init mapped
		// from.
		Card card = item.GetComponentInChildren<ComboMasteryToken>().model;

		int itemId = card.ID + 2000000;

		ServiceItemData itemData = Managers.Items.GetItem( itemId );
		
		string description = itemData.Description;
		
		Managers.Popup.Message(description, null, null, 4f);
	}
		
	private void onEventPointsClick( tk2dUIItem item)
	{
		string description = item.GetComponent<EventPointsView>().model.Name;
		description = description + " " + LocalizationUtil.LocalizeUI( "Points" );
		
		Managers.Popup.Message(description, null, null, 4f);
	}
	
	private void onLeaderTokenClick( tk2dUIItem item)
	{
		ServiceDeckCommanderData data = item.GetComponent<LeaderTokenReward>().LeaderData;
		string description = data.BaseCard.Name + " " + LocalizationUtil.LocalizeUI("Hero Tokens");
		
		Managers.Popup.Message(description, null, null, 4f);
	}
	
	private void onCoinClick( tk2dUIItem item)
	{	
		string description = LocalizationUtil.LocalizeUI( "Coins" );
		
		Managers.Popup.Message(description, null, null, 4f);
	}
	
	private void onGemClick( tk2dUIItem item)
	{	
		string description = LocalizationUtil.LocalizeUI( "Gems" );
		
		Managers.Popup.Message(description, null, null, 4f);
	}

	private void onSalvagePointsClick( tk2dUIItem item )
	{
		string description = LocalizationUtil.LocalizeUI( "Salvage" );

		Managers.Popup.Message (description, null, null, 4f);
	}

	private void onXPClick( tk2dUIItem item)
	{	
		string description = LocalizationUtil.LocalizeUI( "XP" );
		
		Managers.Popup.Message(description, null, null, 4f);
	}
	
	/// <summary>
	/// Does nothing when no BannerAsset is assigned. Otherwise the banner and the title are made
	/// mutually exclusive.
	/// </summary>
	private void SetBanner(ServiceAssetPrefabData banner)
	{
		if(BannerAsset == null)
		{
			return;
		}
		
		if(banner == null)
		{
			BannerAsset.gameObject.SetActive(false);
			Title.gameObject.SetActive(true);
		}
		else
		{
			BannerAsset.LoadAsset(banner.assetName, banner.assetBundleID, "Prefabs/", "Prefabs/LoadWheel" );
			BannerAsset.gameObject.SetActive(true);
			Title.gameObject.SetActive(false);
		} 
		
	}

	/// <summary>
	/// Parents the view into slot Objects[0] of a new drop container and resets its scale and
	/// position. It then hides the container, sets its layer, and adds it to the scroll content.
	/// ShowRoutine reads the view back as the slot's first child. Only an empty string falls back
	/// to the default title; a null title is stored as null.
	/// </summary>
	private void AddItem(GameObject item, string title)
	{
		SkeletonObjectContainer propBox = (GameObject.Instantiate( ItemDropPrefab ) as GameObject).GetComponent<SkeletonObjectContainer>();
		item.transform.SetParent(propBox.Objects[0], false );
		item.SetActive(true);
		item.transform.localScale = Vector3.one;
		item.transform.localPosition = new Vector3(0f, 0f, -0.1f);
		propBox.gameObject.SetActive(false);
		LanviMex.Utils.ScreenUtil.SetLayer(propBox.gameObject, this.gameObject.layer, true);
		propBox.transform.SetParent(ScrollArea.contentContainer.transform, false );
		_items.Add(propBox.gameObject);
		_itemTitles.Add( title == string.Empty ? _defaultTitle : title );
	}
	
	public override void OnShow()
	{
		base.OnShow();
		// The pop animation is None during OnShow; OnAfterShow sets it back to PopSettle.
		PopAnimation = Popup.TPopAnimation.None;
		this.buyMoreClicked = false;
	}
	
	public override void OnAfterShow()
	{
		base.OnAfterShow();
		PopAnimation = Popup.TPopAnimation.PopSettle;
		if(_isFirstShow)
		{
			_isFirstShow = false;
			// Runs once per Init, so reshowing the same popup does not replay the reveal.
			StartCoroutine(ShowRoutine());
		}
	}
	
	/// <summary>
	/// Reset at the start because SkipAnimation disables the button and greys it out on an earlier
	/// run.
	/// </summary>
	IEnumerator ShowRoutine()
	{
		// Reset the skip button from our previous show
		SkipButton.enabled = true;
		SkipButton.GetComponent<tk2dUIItem>().enabled = true;
		SkipButton.upStateGO.transform.Find("Frame").GetComponent<tk2dSlicedSprite>().SetSprite("btn_green");
		SkipButton.gameObject.SetActive(false);

		// Wait till the open box prefab is loaded
		while(!_openBoxPrefabLoaded)
		{
			yield return null;
		}

		_skipAnimation = false;
		// For example, 5 items give a content length of 16.5 with 3.3 visible, so one item fills
		// the view.
		ScrollArea.ContentLength = _items.Count * _itemLength;
		ScrollArea.VisibleAreaLength = _itemLength;
		ScrollArea.Value = 0f;

		SkeletonAnimation skeleton = null;
		Animator anim = null;

		for (int index = 0; index < _items.Count; index++)
		{
			GameObject item =  _items[index].GetComponent<SkeletonObjectContainer>().Objects[0].GetChild(0).gameObject;

			// The first item may wait for the opening animation. A Spine skeleton is tried first,
			// then an Animator, and with neither a fixed 1.1 s pause is used.
			if (index == 0 && _showOpenEffect)
			{
				OpenAnimationContainer.gameObject.SetActive(true);
				skeleton = OpenAnimationContainer.transform.GetComponentInChildren<SkeletonAnimation>();
				anim = OpenAnimationContainer.transform.GetComponentInChildren<Animator>();

				if (skeleton != null)
				{

					skeleton.timeScale = Managers.Player.RewardPopupSpeed;
					
					if(_openEffect != null)
					{
						if(_boxOpenSound != null)
						{ 
							Managers.Audio.PlaySound(_boxOpenSound);
						}
						yield return StartCoroutine( ScreenUtil.Play(skeleton, _openEffect.AnimationName ) );
					}
	
					// Start with box animations
					else
					{
						// Default crate path: the spawn animation is awaited only when _spawnBox
						// is set, and the opening animation is not awaited. With a sound the wait
						// is 0.3 s plus 1.0 s; without one it is 1.0 s.
						if(_spawnBox)
						{
							yield return StartCoroutine(ScreenUtil.Play(skeleton, "Crate_V2_Spawn" ));
						}

						StartCoroutine( ScreenUtil.Play(skeleton, "Crate_V2_Opening" ) );
						if(_boxOpenSound != null)
						{ 
							yield return new WaitForSeconds(0.3f);
							Managers.Audio.PlaySound(_boxOpenSound);
						}
						yield return new WaitForSeconds(1.0f);
					}
				}
				else if(anim != null)
				{
					anim.speed = Managers.Player.RewardPopupSpeed;

					if(_boxOpenSound != null)
					{ 
						Managers.Audio.PlaySound(_boxOpenSound);
					}
					anim.SetTrigger(_openEffect.AnimationName);
					// Waits for the current clip length divided by speed; for example, a 2 s clip
					// at speed 2 waits 1 s.
					yield return new WaitForSeconds(anim.GetCurrentAnimatorClipInfo(0)[0].clip.length / anim.speed);
				}
				else
				{
					OpenAnimationContainer.gameObject.SetActive(false);
					yield return new WaitForSeconds(1.1f);
				}
				
				
				// The skip button appears only when there are more than two items, and only after
				// the opening animation.
				SkipButton.gameObject.SetActive(_items.Count > 2);
			}
			else if(index == 0)
			{
				if(!_skipAnimation)
				{
					yield return new WaitForSeconds(0.3f);
				}
			}
			else
			{
				if(!_skipAnimation)
				{
					// Animate to this card
					Go.addTween(new GoTween(ScrollArea, 0.3f, new GoTweenConfig().floatProp("Value", ((float)index) / (_items.Count - 1), false).setEaseType(GoEaseType.QuadOut)));
					yield return new WaitForSeconds(0.3f);
				}
				else
				{
					ScrollArea.Value = ((float)index) / (_items.Count - 1);
				}

				// Only the newest revealed container is named LastItemDrop; earlier ones are
				// renamed ItemDrop.
				_items[ index - 1 ].name = "ItemDrop";
			}

			// Play Item drop animation
			_items[ index ].transform.localPosition = new Vector3(index * _itemLength, -1.5f, -0.5f);
			_items[ index ].SetActive(true);
			_items[ index ].name = "LastItemDrop";

			Managers.Tutorial.SetHighlightable(_items[ index ]);

			OnScroll();

			// Defaults apply to non-card items and to any card rarity outside 1 to 5. A
			// CardFragment view always takes the Yellow animation with the legendary sound.
			string itemDropAnimName = "Card-Reward Animation Light Blue";
			string itemDropSoundName = "Store/cardbabies_reveal_reward";
			if(item.GetComponentInChildren<CardViewFull>() != null)
			{
				switch(item.GetComponentInChildren<CardViewFull>().cardRarity)
				{
					case 1:
						itemDropAnimName = "Card-Reward Animation Light Blue";
						itemDropSoundName = "Store/cardbabies_pack_open_common";
						break;
					case 2:
						itemDropAnimName = "Card-Reward Animation Green";
						itemDropSoundName = "Store/cardbabies_pack_open_rare";
						break;
					case 3:
						itemDropAnimName = "Card-Reward Animation Blue";
						itemDropSoundName = "Store/cardbabies_pack_open_epic";
						break;
					case 4:
						itemDropAnimName = "Card-Reward Animation Purple";
						itemDropSoundName = "Store/cardbabies_pack_open_legendary";
						break;
					case 5:
						itemDropAnimName = "Card-Reward Animation Yellow";
						itemDropSoundName = "Store/cardbabies_pack_open_legendary";
						break;
				}
			}
			if(item.GetComponent<CardFragment>() != null)
			{
				itemDropAnimName = "Card-Reward Animation Yellow";
				itemDropSoundName = "Store/cardbabies_pack_open_legendary";
			}
			Managers.Audio.PlaySound(itemDropSoundName);
			SkeletonAnimation itemSkeleton = _items[ index ].GetComponent<SkeletonAnimation>();
			itemSkeleton.timeScale = Managers.Player.RewardPopupSpeed;
			
			StartCoroutine( ScreenUtil.Play(itemSkeleton, itemDropAnimName ) );
			// When skipping, the drop animation's track time jumps to 1; the completion wait below
			// still applies.
			if(_skipAnimation)
			{
				_items[index].GetComponent<SkeletonAnimation>().state.GetCurrent(0).Time = 1f;
			}
			else
			{
				yield return new WaitForSeconds(0.4f);
			}

			// The rarity effect created hidden in Init is switched on once the drop animation has
			// started.
			Transform rarity = item.transform.Find("RarityEffect");
			if(rarity != null)
			{
				rarity.gameObject.SetActive(true);
			}


			// Every item waits for its drop animation to finish, even when skipping.
			yield return new WaitForSpineAnimationComplete(_items[ index ].GetComponent<SkeletonAnimation>().state.GetCurrent(0));

			// Type-specific animations run one after another, and each is awaited before the next
			// item.
			if(item.GetComponent<RatingReward>() != null)
			{
				yield return StartCoroutine(item.GetComponent<RatingReward>().AnimateRoutine());
			}
			if(item.GetComponent<XPReward>() != null)
			{
				yield return StartCoroutine(item.GetComponent<XPReward>().AnimateRoutine());
			}

			if(item.GetComponent<LeaderTokenReward>() != null)
			{
				yield return StartCoroutine(item.GetComponent<LeaderTokenReward>().AnimateRoutine());
			}	
			
			if(item.GetComponent<MythicFragmentReward>() != null)
			{
				yield return StartCoroutine(item.GetComponent<MythicFragmentReward>().AnimateRoutine());
			}

			// During a hero squad event, only the item that matches the level-1 training
			// ingredient triggers a tutorial. Otherwise the first matching item kind, in this
			// order, triggers its event. Each trigger waits while the tutorial is active.
			if(item.GetComponent<ItemView>() != null)
			{
				if(Managers.Events.CurrentHeroSquadEvent != null)
				{
					if(item.GetComponent<ItemView>().model.ItemID == Managers.HeroTraining.GetTrainingReqForLevel( 1 ).IngredientID) // hero squad
					{
						Managers.Tutorial.EventTriggered("rewardDropHeroSquadItem");
						yield return StartCoroutine( Managers.Tutorial.WaitWhileActive() );
					}
				}
				else
				{
					if(item.GetComponent<ItemView>().model.IsStone)
					{
						Managers.Tutorial.EventTriggered("rewardDropStones");
						yield return StartCoroutine( Managers.Tutorial.WaitWhileActive() );
					}
					else if(item.GetComponent<ItemView>().model.IsMythicFragment)
					{
						Managers.Tutorial.EventTriggered("rewardDropMythicFragments");
						yield return StartCoroutine( Managers.Tutorial.WaitWhileActive() );
					}
					else if(item.GetComponent<ItemView>().model.IsDeckSlot)
					{
						Managers.Tutorial.EventTriggered("rewardDropDeckSlot");
						yield return StartCoroutine( Managers.Tutorial.WaitWhileActive() );
					}
					else if(item.GetComponent<ItemView>().model.IsMetaCurrency)
					{
						Managers.Tutorial.EventTriggered("rewardDropMetaCurrency");
						yield return StartCoroutine( Managers.Tutorial.WaitWhileActive() );
					}
					else if(item.GetComponent<ItemView>().model.IsMasteryShard)
					{
						Managers.Tutorial.EventTriggered("rewardDropMasteryToken");
						yield return StartCoroutine( Managers.Tutorial.WaitWhileActive() );
					}
				}
			}
		}
		
		Title.text = _defaultTitle;
		// The title comes back only when no banner is active, matching SetBanner's rule.
		if(BannerAsset == null || !BannerAsset.gameObject.activeSelf)
		{
			Title.gameObject.SetActive(true);
		}

		// With no store item, Continue shows and the popup can close. Tutorial flow, a discount
		// box, or a step box below its max tier (for example tier 2 of 3) shows only Close and
		// leaves CanClose unchanged. Any other case shows Buy/Continue.
		if(_storeItem == null)
		{
			CanClose = true;
			ContinueContainer.SetActive(true);
		}
		else if( isTutorialFlow || _storeItem.BoxDiscountID != 0 || 
			(_storeItem.StepBoxId > 0 && _storeItem.CurrentStepBoxTier < _storeItem.MaxStepBoxTier) )
		{
			CloseContainer.SetActive(true);
		}
		else
		{
			CanClose = true;
			BuyContinueContainer.SetActive(true);
		}

		SkipButton.gameObject.SetActive(false);

		// Touch comes last, which also lets OnScroll start updating the title.
		IsTouchEnabled = true;
	}
	
	/// <summary>
	/// Gives each active item a scale of clamp(1.3 − 0.3 × diff, 0.8, 1.1) × 0.7, where diff is its
	/// distance in items from the scroll centre. For example, diff 0 gives 0.77, diff 1 gives 0.7,
	/// and diff 2 or more gives 0.56. The z value is min(0, −0.5 + round(diff) / 10), which puts
	/// the centre item in front. On ties the earlier index keeps the title.
	/// </summary>
	public void OnScroll()
	{
		float maxScale = 0f;
		int maxIndex = 0;
		for (int index = 0; index < _items.Count; index++)
		{
			GameObject item = _items[ index ];
			if(!item.activeSelf)
			{
				continue;
			}

			float diff = Mathf.Abs(index - ScrollArea.Value * (_items.Count - 1));
			float scale = Mathf.Clamp(1.3f - 0.3f * diff, 0.8f, 1.1f) * 0.7f;
			if(scale > maxScale)
			{
				maxScale = scale;
				maxIndex = index;
			}

			item.transform.localScale = Vector3.one * scale;
			item.transform.localPosition = new Vector3(item.transform.localPosition.x, item.transform.localPosition.y, Mathf.Min(0f, -0.5f + (Mathf.Round(diff) / 10)));
		}
		if(IsTouchEnabled)
		{
			Title.text = _itemTitles[ maxIndex ];
		}
	}
	
	/// <summary>
	/// Upgrade boosts open nothing. For other cards, the rarity effect hides when the info popup
	/// shows and comes back when it hides.
	/// </summary>
	public void OnCardTap(tk2dUIItem item)
	{
		CardViewFull card = item.GetComponent<CardViewFull>();
		if(!card.CardData.IsUpgradeBoost)
		{
			InfoPopup.Init(card.CardData, card);
			Transform rarityEffect = item.transform.parent.Find("RarityEffect");
			InfoPopup.setOnShow(delegate(Popup a)
			{
				if(rarityEffect != null)
				{
					rarityEffect.gameObject.SetActive(false);
				}
			});
			InfoPopup.setOnHide(delegate(Popup a)
			{
				if(rarityEffect != null)
				{
					rarityEffect.gameObject.SetActive(true);
				}
			});
			InfoPopup.Show();
		}
	}
	
	/// <summary>
	/// Setting the flag before Hide makes OnHide skip the leader unlock. The same store item is
	/// then bought again with the "buy_more" tag.
	/// </summary>
	public void OnBuyMoreClick()
	{
		IsTouchEnabled = false;
		this.buyMoreClicked = true;
		Managers.Store.BuyItem(_storeItem, "buy_more");
		Hide();
	}

	public void OnShowCardpoolClick()
	{
		Managers.Popup.Load<CardpoolPopup>().Init(_storeItem).Show();
	}
	
	/// <summary>
	/// When _closeOnContinue is false, only the OnHide logic runs and Hide is not called.
	/// </summary>
	public void OnContinue()
	{
		if(_closeOnContinue)
		{
			Hide();
		}
		else
		{
			OnHide();
		}
	}
	
	/// <summary>
	/// Disables the skip button and shows it greyed out; ShowRoutine reads the flag on each
	/// remaining item.
	/// </summary>
	public void SkipAnimation()
	{	
		SkipButton.enabled = false;
		SkipButton.GetComponent<tk2dUIItem>().enabled = false;
		SkipButton.upStateGO.transform.Find("Frame").GetComponent<tk2dSlicedSprite>().SetSprite("btn_green_dis");
		_skipAnimation = true;
	}
	
	/// <summary>
	/// Outside tutorials, buy more and post-battle flows, base.OnHide is delayed until the leader
	/// unlock step calls back.
	/// </summary>
	public override void OnHide()
	{
		if(Managers.Tutorial.IsActive)
		{
			Managers.Tutorial.EventTriggered("rewardsScreenClosed");
		}

		if(!this.buyMoreClicked && !Managers.Tutorial.IsActive && !this.isPostBattleFlow)
		{
			Managers.Deck.ShowLeaderUnlockAndWait(() =>
			{
				base.OnHide();
			});
		}
		else
		{
			base.OnHide();
		}
	}
}
