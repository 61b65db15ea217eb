using System;
using TMPro;

/// <summary>
/// A leader offered in the store: the leader's card at the level shown, the offer's text and its
/// price. Buying goes through OnBuyClick, which the opener sets.
/// </summary>
public class LeaderSalePopup : Popup
{
    public LeaderCard Leader;
    public TextMeshPro TitleText;
    public TextMeshPro DescriptionText;
    public ShopCostDisplay Cost;

    /// <summary>
    /// Called with the store item when the buy button is tapped and the offer is not locked.
    /// </summary>
    public Action<ServiceStoreItemData> OnBuyClick;

    private ServiceStoreItemData _item;
    private string _lockedMessage;

    /// <summary>
    /// A non-empty lockedMessage marks the offer as not yet buyable; the buy button then shows the
    /// message instead.
    /// </summary>
    public LeaderSalePopup Init(ServiceCardData leaderData, ServiceStoreItemData item, string lockedMessage = null)
    {
        base.Init();

        _item = item;
        _lockedMessage = lockedMessage;
        OnBuyClick = null;

        Leader.Init(leaderData.BaseCard, leaderData.Level);
        TitleText.text = item.Name;
        DescriptionText.text = item.Desc;
        Cost.ShowCost(item);

        return this;
    }

    /// <summary>
    /// Button handler.
    /// </summary>
    public void OnBuy()
    {
        if (!string.IsNullOrEmpty(_lockedMessage))
        {
            Managers.Popup.Message(_lockedMessage);
        }
        else if (OnBuyClick != null)
        {
            OnBuyClick(_item);
        }
    }
}
