/*
 * Runs the slot machine pull screen, showing the premium balance, the jackpot reward, the pull
 * cost, today's pull count and two countdowns. Awake loads a prize pool popup that is kept for
 * reuse and subscribes RefreshCurrency to currency updates, which OnDestroy removes. OnShow calls
 * updateDisplay, which works out both countdowns from the absolute reset times in SlotInfo. Update
 * then refreshes the countdowns about once a second, and when the daily reset or a known jackpot
 * reset has passed it requests new slot data and redraws. A pull first checks the gem balance
 * against the pull cost, then sends the request and shows the rewards.
 */
using System.Linq;
using UnityEngine;
using LanviMex.Utils;
using static DorvaDex.AbstractManagers;
using TMPro;

public class SlotMachinePopup : Popup {

    public TextMeshPro PremiumBalance;
    public EventRewardView JackpotReward;
    public ShopCostDisplay[] CostDisplays;
    public tk2dSlicedSprite TitleFrame;
    public TextMeshPro TitleText;
    public TextMeshPro DescriptionText;
    public TextMeshPro[] BoxesOpenedTexts;
    public TextMeshPro[] TimeRemainingTexts;
    public TextMeshPro NextJackpotTimeRemainingText;
    public GameObject NextJackpotTimeRemainingFrame;
    public GameObject PrizePoolPopupPrefab;

    /// <summary>
    /// Seconds until SlotInfo.NextResetTime; Update does no work while this is zero or less.
    /// </summary>
    private int timeRemaining;
    /// <summary>
    /// Set only in updateDisplay, to whether a jackpot countdown was running at that moment, so a
    /// jackpot time that was already zero does not cause refreshes on every tick.
    /// </summary>
    private bool hasJackpotRefreshTime = false;
    private int nextJackpotTimeRemaining = 0;
    /// <summary>
    /// Frame time accumulated toward the next one-second tick.
    /// </summary>
    private float elapsedTime = 0;

    private PrizePoolPopup prizePoolPopup;

    private void Awake() {
        prizePoolPopup = Managers.Popup.Load<PrizePoolPopup>(PrizePoolPopupPrefab);
        // The same instance is shown again by each ShowPrizePool call.
        prizePoolPopup.DontDestroyOnHide = true;
        Messenger.AddListener("PLAYER_CURRENCY_UPDATED", RefreshCurrency);
    }

    private new void OnDestroy() {
        Messenger.RemoveListener("PLAYER_CURRENCY_UPDATED", RefreshCurrency);
    }

    private void Update() {
        if(gameObject.activeSelf && timeRemaining > 0) {
            elapsedTime += Time.deltaTime;

            if(elapsedTime > 1) {
                // Recomputed from the absolute reset times instead of being counted down, so
                // countdown error does not build up.
                timeRemaining = (int)(Managers.SlotMachine.SlotInfo.NextResetTime - GameTime.seconds);
                nextJackpotTimeRemaining = (int)(Managers.SlotMachine.SlotInfo.NextJackpotResetTime - GameTime.seconds);
                // Subtracting instead of resetting keeps the leftover fraction, e.g. 1.03 becomes
                // 0.03, so ticks stay about a second apart.
                elapsedTime -= 1;

                // Either expiry fetches fresh data, and updateSlotInfo's callback runs
                // updateDisplay, which resets both counters and the jackpot flag.
                if(timeRemaining <= 0 || (hasJackpotRefreshTime && nextJackpotTimeRemaining <= 0)) {
                    updateSlotInfo();
                } else {
                    showTimeRemaining();
                }
            }
        }
    }

    public override Popup Init() {
        base.Init();
        this.RefreshCurrency();
        return this;
    }

    public override void OnShow() {
        base.OnShow();
        this.RefreshCurrency();
        updateDisplay();

        Managers.SlotMachine.MarkJackpotAsSeen();
    }

    private void RefreshCurrency() {
        PremiumBalance.text = Managers.Player.HardCurrency.ToString();
    }

    private void showTimeRemaining() {
        foreach(TextMeshPro text in TimeRemainingTexts) {
            ScreenUtil.ShowCountdown(text, timeRemaining, string.Empty, LocalizationUtil.LocalizeUI("Resets in:") + " ", false, false);
        }

        ScreenUtil.ShowCountdown(NextJackpotTimeRemainingText, nextJackpotTimeRemaining, string.Empty, LocalizationUtil.LocalizeUI("New Jackpot in:") + " ", false, false);
        // The jackpot countdown frame is visible only while that countdown is positive.
        NextJackpotTimeRemainingFrame.SetActive((nextJackpotTimeRemaining > 0));

        // The reward container sits at y 0.05 when the jackpot frame shows and at -0.2 when it is
        // hidden.
        Vector3 newPos = new Vector3(0, nextJackpotTimeRemaining > 0 ? .05f : -.2f, -0.01f);
        // The child path Frame/RewardContainer must exist under JackpotReward.
        JackpotReward.transform.Find("Frame").Find("RewardContainer").localPosition = newPos;
    }

    public void ShowPrizePool() {
        prizePoolPopup.Init().Show();
    }

    public void ShowDropRates() {
        // Text drop rate data is shown in a message popup; with none, the prize pool popup is
        // shown instead.
        if(!string.IsNullOrEmpty(Managers.SlotMachine.SlotInfo.DropRateData)) {
            MessagePopup dropRatesPopup = Managers.Popup.Message(Managers.SlotMachine.SlotInfo.DropRateData, null, null, 4f, 0f, 600f, 208f, true);
        } else {
            ShowPrizePool();
        }
    }

    public void OnPullSlotMachine() {
        // With a balance below the pull cost, no request is sent and only the call-to-action popup
        // appears.
        if(Managers.Player.HardCurrency < Managers.SlotMachine.SlotInfo.NextPullCost) {
            string title = LocalizationUtil.LocalizeMessage("Not Enough Gems", "Not Enough Gems");
            string desc = LocalizationUtil.LocalizeMessage("Get more gems to buy this item.", "Not Enough Gems Message");
            string btnText = LocalizationUtil.LocalizeUI("Get Gems");

            CallToActionPopup popup = Managers.Popup.Load<CallToActionPopup>();
            popup.Init(title, desc, btnText, null, "HardCurrencyIconLarge");
            popup.setOnAction((CallToActionPopup x) => {
                // The hide handler is registered inside the action handler, so the shop opens only
                // after the button was used and the popup has closed.
                popup.setOnHide((Popup a) => {
                    Managers.Popup.Shop(2, "shop", "home_screen").Show();
                });
            });
            popup.Show();
            return;
        }
        LoadingPopup loadingPopup = Managers.Popup.Loading(LocalizationUtil.LocalizeUI("Processing..."), null);
        // The loading popup is hidden and the display redrawn whatever the result, so cost and
        // pull count follow the updated data; rewards appear only on success, with SlotInfo's open
        // effect copied onto them.
        Managers.SlotMachine.PullSlotMachine((SlotMachinePullResponse response) => {
            loadingPopup.Hide();
            updateDisplay();
            if(response.Response.Result) {
                response.rewards.OpenEffect = Managers.SlotMachine.SlotInfo.OpenEffect;
                RewardPopup popup = Managers.Popup.Load<RewardPopup>().Init(response.rewards);
                popup.Show();
            }
        });
    }

    private void updateDisplay() {
        timeRemaining = (int)(Managers.SlotMachine.SlotInfo.NextResetTime - GameTime.seconds);
        nextJackpotTimeRemaining = (int)(Managers.SlotMachine.SlotInfo.NextJackpotResetTime - GameTime.seconds);
        hasJackpotRefreshTime = (nextJackpotTimeRemaining > 0);
        showTimeRemaining();

        DescriptionText.text = Managers.SlotMachine.SlotInfo.Desc;
        TitleText.text = Managers.SlotMachine.SlotInfo.Name;
        TitleText.ForceMeshUpdate();
        // Width is the left plus right margins plus the horizontal extent of each laid-out line,
        // read after the first ForceMeshUpdate so textInfo is current.
        float width = TitleText.textContainer.margins.x + TitleText.textContainer.margins.z;
        for(int i = 0; i < TitleText.textInfo.lineCount; i++) {
            width += TitleText.textInfo.lineInfo[i].lineExtents.max.x - TitleText.textInfo.lineInfo[i].lineExtents.min.x;
        }
        // The container is at least 5 wide, and the second ForceMeshUpdate lays the text out again
        // at that width.
        TitleText.textContainer.width = Mathf.Max(width, 5f);
        TitleText.ForceMeshUpdate();
        // Frame width is the text width times 100 with a floor of 500: width 6.2 gives 620 and
        // width 3 gives 500.
        TitleFrame.dimensions = new Vector2(Mathf.Max(500f, width * 100f), TitleFrame.dimensions.y);

        // Only the first jackpot entry is shown, because of the break.
        foreach(ServiceEventRewardData reward in Managers.SlotMachine.SlotInfo.SlotPrizePool) {
            if(reward.IsJackpot) {
                // The type comes from the first non-empty field in the order below, defaulting to
                // Item; a reward with both coins and gems shows as Coins.
                EventRewardView.RewardType rewardType = EventRewardView.RewardType.Item;
                if(reward.Cards.Count > 0) {
                    rewardType = EventRewardView.RewardType.Card;
                } else if(reward.Packs.Count > 0) {
                    rewardType = EventRewardView.RewardType.Pack;
                } else if(reward.LeaderXP > 0) {
                    rewardType = EventRewardView.RewardType.LeaderToken;
                } else if(reward.SoftCurrency > 0) {
                    rewardType = EventRewardView.RewardType.Coins;
                } else if(reward.HardCurrency > 0) {
                    rewardType = EventRewardView.RewardType.Gems;
                } else if(reward.SalvagePoints > 0) {
                    rewardType = EventRewardView.RewardType.Salvage;
                } else if(reward.Items.Count > 0) {
                    rewardType = EventRewardView.RewardType.Item;
                } else if(reward.MythicFragmentQuantity > 0) {
                    rewardType = EventRewardView.RewardType.MythicFragment;
                }

                JackpotReward.init(reward, rewardType);
                break;
            }
        }

        foreach(TextMeshPro text in BoxesOpenedTexts) {
            text.text = LocalizationUtil.LocalizeUI("Opened:") + " " + Managers.SlotMachine.SlotInfo.PullsToday;
        }

        // A new store item carrying only the pull cost, so the shop cost displays can show it.
        ServiceStoreItemData costData = new ServiceStoreItemData();
        costData.PremiumCost = Managers.SlotMachine.SlotInfo.NextPullCost;

        foreach(ShopCostDisplay display in CostDisplays) {
            display.ShowCost(costData);
        }
    }

    private void updateSlotInfo() {
        // Called from Update when a countdown expires.
        LoadingPopup loadingPopup = Managers.Popup.Loading(LocalizationUtil.LocalizeUI("Loading...", "Loading..."), null);
        Managers.SlotMachine.UpdateSlotMachineData((GameServiceResponse response) => {
            loadingPopup.Hide();
            updateDisplay();
        });
    }
}
