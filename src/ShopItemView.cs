/*
 * Builds one shop tile for a store item and routes its buy button. Instantiate clones the cached
 * prefab and calls Init. Init fills the name, frame, asset, description and cost, builds the
 * locked message and sets the lock. UpdateLockDisplay runs again on EVENTS_UPDATED while the tile
 * is enabled. BuyClicked passes the item to OnBuyClick, or explains the requirement instead while
 * the tile is locked.
 */
using LanviMex.Utils;
using TMPro;
using UnityEngine;

public class ShopItemView : MonoBehaviour
{
    public TextMeshPro ItemNameText;

    public tk2dSlicedSprite ItemNameFrame;

    public ShopAsset ShopItemAsset;

    public ShopCostDisplay CostDisplay;

    public TextMeshPro ItemDescription;

    public GameObject Lock;

    public GameObject InfoButton;

    public GameObject LimitedBanner;

    public TextMeshPro LimitedText;

    private tk2dUILayout _layout;

    private GameObject _prefab;

    private string _lockedMessage;

    private Animator _chancePackAnimator;

    private string _chancePackAnimName;

    public ServiceStoreItemData Model { get; private set; }

    public System.Action<ServiceStoreItemData> OnBuyClick { get; set; }

    public bool IsLocked { get; private set; }

    private void Awake()
    {
        _layout = GetComponent<tk2dUILayout>();
    }

    private void Start()
    {
        if (_chancePackAnimator != null && _chancePackAnimName != string.Empty)
        {
            _chancePackAnimator.Play(_chancePackAnimName);
        }
    }

    private void OnEnable()
    {
        Messenger.AddListener("EVENTS_UPDATED", UpdateLockDisplay);
    }

    private void OnDisable()
    {
        Messenger.RemoveListener("EVENTS_UPDATED", UpdateLockDisplay);
    }

    public static ShopItemView Instantiate(ServiceStoreItemData item)
    {
        GameObject gameObject = ResourceCache.Instantiate<GameObject>("Prefabs/ShopItem");
        gameObject.GetComponent<ShopItemView>().Init(item);
        return gameObject.GetComponent<ShopItemView>();
    }

    public void Init(ServiceStoreItemData item)
    {
        Model = item;
        ItemNameText.text = Model.Name;
        ItemNameText.ForceMeshUpdate();
        // The frame is sized to the first name line plus the left and right margins, times 100,
        // with a floor of 105. For example, 1.2 plus margins of 0.1 and 0.1 gives 140, while a
        // total of 0.8 is clamped to 105.
        float nameWidth = ItemNameText.textInfo.lineInfo[0].lineExtents.max.x - ItemNameText.textInfo.lineInfo[0].lineExtents.min.x;
        nameWidth += ItemNameText.textContainer.margins.x + ItemNameText.textContainer.margins.z;
        ItemNameFrame.dimensions = new Vector2(Mathf.Max(nameWidth * 100f, 105f), ItemNameFrame.dimensions.y);
        ShopItemAsset.Init(item);
        ScreenUtil.SetLayer(ShopItemAsset.gameObject, "Popups");
        ItemDescription.text = Model.Desc;
        CostDisplay.ShowCost(Model);
        // The message is built only for an event requirement with a positive point threshold; an
        // event without challenge data leaves the name blank.
        if (Model.Requirements != null && Model.Requirements.EventID > 0 && Model.Requirements.EventMinPoints > 0)
        {
            ServiceEventData event2 = Managers.Events.GetEvent(Model.Requirements.EventID);
            _lockedMessage = LocalizationUtil.LocalizeMessage("Reach level {0} in the {1} to unlock this item.", "Challenge Reward Level Requirement Message");
            string arg = ((event2.ChallengeData != null) ? event2.ChallengeData.Name : string.Empty);
            _lockedMessage = string.Format(_lockedMessage, Model.Requirements.EventMinPoints, arg);
        }
        UpdateLockDisplay();
        InfoButton.SetActive(Model.PromoDesc != string.Empty);
        LimitedBanner.SetActive(Model.NumAvailable > 0);
        // The limit text is filled even when the banner is hidden.
        LimitedText.text = LocalizationUtil.LocalizeMessage("Limit {x} Per Player", "Quantity Available Message").Replace("{x}", Model.NumAvailable.ToString());
    }

    public void BuyClicked()
    {
        if (IsLocked)
        {
            // A locked item with a hero ID opens the sale popup, which gets this tile's buy
            // handler so a purchase there takes the same path. Any other locked item only shows
            // the message.
            if (Model.HeroXPID > 0)
            {
                LeaderSalePopup leaderSalePopup = Managers.Popup.Load<LeaderSalePopup>().Init(new ServiceCardData(Model.HeroXPID, 10), Model, _lockedMessage);
                leaderSalePopup.OnBuyClick = OnBuyClick;
                leaderSalePopup.Show();
            }
            else
            {
                Managers.Popup.Message(_lockedMessage, null, null, 4f, 0f, 600f, 208f, false);
            }
        }
        else if (OnBuyClick != null)
        {
            OnBuyClick(Model);
        }
    }

    /// <summary>
    /// The tile is locked only when an event requirement exists and the event's points fall below
    /// the minimum. For example, 40 points against a minimum of 50 locks it, and 50 unlocks it.
    /// </summary>
    private void UpdateLockDisplay()
    {
        if (Model.Requirements == null || Model.Requirements.EventID == 0)
        {
            IsLocked = false;
        }
        else
        {
            ServiceEventData event2 = Managers.Events.GetEvent(Model.Requirements.EventID);
            IsLocked = event2.Points < Model.Requirements.EventMinPoints;
        }
        Lock.SetActive(IsLocked);
    }

    public void ShowPromoDescription()
    {
        Managers.Popup.Message(Model.PromoDesc, null, null, 0f, 0f, 600f, 540f, true);
    }
}
