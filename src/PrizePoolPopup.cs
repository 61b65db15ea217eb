/*
 * Lists the slot machine's prize pool in a horizontal scroller. Each Init call rebuilds the list,
 * giving every prize a reward view, a type picked from its contents and a tap action. Card prizes
 * open a card preview popup on tap; all other prizes show their description as a message. A
 * jackpot prize is drawn into the JackpotReward view already in the popup instead of the scroller.
 */
using UnityEngine;

using LanviMex.Utils;

public class PrizePoolPopup : Popup
{
    public EventRewardView JackpotReward;
    public tk2dUIScrollableArea RewardsScroller;
    public tk2dUILayoutContainerSizer RewardsContainer;
    public GameObject RewardPrefab;
    public GameObject MaxFusionPreviewPopupPrefab;

    public override Popup Init()
    {
        base.Init();

        // Cleared first because Init adds every prize again.
        RewardsContainer.Clear();
        foreach (ServiceEventRewardData data in Managers.SlotMachine.SlotInfo.SlotPrizePool)
        {
            EventRewardView controller = data.IsJackpot ?
                JackpotReward : Instantiate(RewardPrefab).GetComponent<EventRewardView>();
            // The first non-empty field in this order picks the type, so a prize with 2 packs and
            // 500 coins is a Pack. A prize with none of these fields set stays Item.
            EventRewardView.RewardType type = EventRewardView.RewardType.Item;
            if (data.Cards.Count > 0)
            {
                type = EventRewardView.RewardType.Card;
            }
            else if (data.Packs.Count > 0)
            {
                type = EventRewardView.RewardType.Pack;
            }
            else if (data.LeaderXP > 0)
            {
                type = EventRewardView.RewardType.LeaderToken;
            }
            else if (data.SoftCurrency > 0)
            {
                type = EventRewardView.RewardType.Coins;
            }
            else if (data.HardCurrency > 0)
            {
                type = EventRewardView.RewardType.Gems;
            }
            else if (data.SalvagePoints > 0)
            {
                type = EventRewardView.RewardType.Salvage;
            }
            else if (data.Items.Count > 0)
            {
                type = EventRewardView.RewardType.Item;
            }
            else if (data.MythicFragmentQuantity > 0)
            {
                type = EventRewardView.RewardType.MythicFragment;
            }

            controller.init(data, type);

            if (type == EventRewardView.RewardType.Card)
            {
                controller.SetOnTap((ServiceEventRewardData a) =>
                {
                    // The card view is looked up at tap time, under the RewardContainer that
                    // controller.init filled. controller is declared inside the loop, so each tap
                    // handler uses its own entry.
                    CardViewFull card = controller.RewardContainer.GetComponentInChildren<CardViewFull>();
                    ServiceCardData cardData = new ServiceCardData(card.cardID, card.level);
                    MaxFusionPreviewPopup popup = Managers.Popup.Load<MaxFusionPreviewPopup>(MaxFusionPreviewPopupPrefab);
                    popup.Init(cardData, card).Show();
                });
            }
            else
            {
                controller.SetOnTap((ServiceEventRewardData a) =>
                {
                    Managers.Popup.Message(controller.Description);
                });
            }

            if (!data.IsJackpot)
            {
                RewardsContainer.AddLayout(controller.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
            }
        }

        // The list scrolls horizontally, so the container's width sets the content length.
        RewardsScroller.ContentLength = RewardsContainer.GetInnerSize().x;

        // Resets the content to x 0 so the list opens at its start.
        Vector3 tempPos = RewardsScroller.contentContainer.transform.localPosition;
        tempPos.x = 0.0f;
        RewardsScroller.contentContainer.transform.localPosition = tempPos;

        return this;
    }

    public override void OnShow()
    {
        base.OnShow();
    }
}
