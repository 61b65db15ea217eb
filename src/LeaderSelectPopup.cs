using System.Collections.Generic;
using LanviMex.Utils;

/// <summary>
/// Choose the leader of the current deck from every attainable leader. A leader the player may
/// have but does not own yet is bought for gems first; a locked one only explains how to get it.
/// </summary>
public class LeaderSelectPopup : Popup
{
    public LeaderList Leaders;
    public LeaderStatsScroller Stats;

    public LeaderSelectPopup Init()
    {
        base.Init();
        Leaders.SetOnSelect(SelectLeader);
        Leaders.SetOnPurchase(PurchaseLeader);
        Leaders.UpdateLeaders();
        return this;
    }

    /// <summary>
    /// Makes the leader at index the current deck's leader and saves the deck's leader on the
    /// server when it changed.
    /// </summary>
    public void SelectLeader(int index)
    {
        LeaderCard leader = Leaders.GetLeader(index);
        if (leader == null)
        {
            return;
        }

        if (!IsOwned(leader.model.ID))
        {
            if (leader.IsLocked)
            {
                // Reward-only leaders come from events; the others unlock with arena rank.
                string key = leader.unlockData.IsReward ? "Messages/Leader Reward Message" : "Messages/Leader Locked Message";
                string text = leader.unlockData.IsReward ? "This leader is a special reward!" : "Reach a higher arena rank to unlock this leader!";
                Managers.Popup.Message(LocalizationUtil.getLocalizedString(key, text));
            }
            else
            {
                PurchaseLeader(index);
            }
            return;
        }

        int deckID = Managers.Deck.CurrentDeckID;
        bool changed = Managers.Deck.CurrentDeckCommander == null || Managers.Deck.CurrentDeckCommander.CardID != leader.model.ID;
        if (Managers.Deck.SetDeckCommander(deckID, leader.model.ID) && changed)
        {
            Managers.Deck.SaveDeckCommander(deckID);
        }

        Leaders.SelectedIndex = index;
        if (Stats != null)
        {
            Stats.UpdateLeader();
        }
    }

    /// <summary>
    /// Asks before spending gems; the leader is selected once the server has sold it.
    /// </summary>
    private void PurchaseLeader(int index)
    {
        LeaderCard leader = Leaders.GetLeader(index);
        int cost = leader.unlockData.RegularCost;

        if (Managers.Player.HardCurrency < cost)
        {
            Managers.Popup.Message(LocalizationUtil.getLocalizedString("Messages/Not Enough Gems", "Not Enough Gems"));
            return;
        }

        string message = LocalizationUtil.LocalizeMessage("Unlock {0} for {1} gems?", "Unlock Leader Message").Replace("{0}", leader.model.Name).Replace("{1}", cost.ToString());
        Managers.Popup.Load<ConfirmPopup>().Init(LocalizationUtil.LocalizeUI("Unlock Leader"), message, (bool yes) => {
            if (!yes)
            {
                return;
            }

            IsTouchEnabled = false;
            LoadingPopup loading = Managers.Popup.Loading(LocalizationUtil.LocalizeUI("Loading..."));
            Managers.Deck.UnlockCommander(leader.model.ID, (UnlockCommanderResponse response) => {
                loading.Hide();
                IsTouchEnabled = true;
                if (response.Response.Result)
                {
                    Leaders.UpdateLeaders();
                    SelectLeader(index);
                }
                else
                {
                    Managers.Popup.Message(response.Response.ResultMessage);
                }
            });
        }).Show();
    }

    private bool IsOwned(int cardID)
    {
        List<ServiceDeckCommanderData> owned = Managers.Deck.GetUnlockedCommanders();
        return owned.Exists(x => x.CardID == cardID);
    }
}
