/*
 * Runs a tabbed popup that describes one event. Init or InitRewardTiersOnly stores the event data
 * and works out what kind of event it is: challenge, hero-squad challenge, guild challenge, guild
 * war or guild siege. It then computes the player's rank and points, places them against the tier
 * and milestone reward lists, and builds those lists before a tab is chosen. Tab changes go
 * through OnTabChange, which resets every panel and then shows one; leaderboard tabs fetch their
 * rows on first view and keep a loading indicator on until a successful response arrives. Fight
 * handling checks timing, hero requirements and energy before asking the server to start combat,
 * while a per-frame countdown and an event-update listener run for as long as the popup lives.
 */
using System;
using System.Linq;
using LanviMex.Utils;
using DorvaDex;
using TMPro;
using UnityEngine;
using static DorvaDex.AbstractManagers;

public class EventInfoPopup : Popup
{
    /// <summary>
    /// Subtracted from the overview requirement rows' y in SelectTier, so the tier-detail
    /// requirement rows sit 0.06 units above those rows.
    /// </summary>
    private const float REQUIREMENT_OBJECT_OFFSET   = -0.06f;
    /// <summary>
    /// TopPanel y on every tab after ResetAllTabs; the Rankings and Rewards tabs then lower it to
    /// TOP_PANEL_LOWER_Y.
    /// </summary>
    private const float TOP_PANEL_UPPER_Y           = 3.4f;
    /// <summary>
    /// Y used by ShowRankingsTab and ShowRewardsTab, 0.69 units below the upper position.
    /// </summary>
    private const float TOP_PANEL_LOWER_Y           = 2.71f;

    [Header("Prefabs")]
    public GameObject LeaderboardEntryPrefab;
    public GameObject LeaderboardGuildEntryPrefab;
    public GameObject WarLogGuildEntryPrefab;
    public GameObject RewardPrefab;
    public GameObject MaxFusionPreviewPopupPrefab;
    public GameObject RewardTierPrefab1;
    public GameObject RewardTierPrefab2;

    [Header("Core Panels")]
    public Transform MainPanel;
    public Transform TopPanel;
    public GameObject OverviewPanel;
    public GameObject RankingsPanel;
    public GameObject GuildPanel;
    public GameObject WarLogPanel;
    public GameObject RewardsPanel;

    [Header("Tabs")]
    public tk2dUIToggleButtonGroup Tabs;
    public tk2dUIToggleButton OverviewTab;
    public tk2dUIToggleButton RankingsTab;
    public tk2dUIToggleButton GuildTab;
    public tk2dUIToggleButton WarLogTab;
    public tk2dUIToggleButton RewardsTab;

    [Header("Subtabs")]
    public tk2dUIToggleButtonGroup RankingsSubTabGroup;
    public tk2dUIToggleButtonGroup RewardsSubTabGroup;

    [Header("Top Details")]
    public Transform TimeRemainingFrame;
    public TextMeshPro TimeRemainingText;
    public EventPointsDisplay PointsDisplay;
    public EventRankDisplay RankDisplay;
    public TextMeshPro HighScoreText;
    public TextMeshPro CurrentScoreText;
    public ChallengeEnergyBar EnergyBar;

    [Header("Overview Panel")]
    public TextMeshPro TitleText;
    public TextMeshPro DescriptionText;
    public ChallengeRewardDisplay BattleRewards;
    public tk2dUIScrollableArea TierRewardsScroller;
    public tk2dUILayoutContainerSizer TierRewardsContainer;
    public tk2dUIScrollableArea MilestoneRewardsScroller;
    public tk2dUILayoutContainerSizer MilestoneRewardsContainer;
    public GameObject RankRequirement;
    public TextMeshPro RankRequirementText;
    public AssetPrefab RankRequirementIcon;
    public tk2dSprite RankRequirementBadge;
    public GameObject RankRequirementBadgeFrame;
    public GameObject PointsRequirement;
    public tk2dUIProgressBar PointsRequirementProgress;
    public AssetPrefab PointsRequirementIcon;
    public TextMeshPro NextRewardTitleText;
    public AssetPrefab ImageAsset;
    public AssetPrefab[] EnergyIconAssets;
    public TextMeshPro[] EnergyCostTexts;
    public BattlegroundEffectStripView BgeStrip;
    public GameObject GuildWarInfoButton;
    public GameObject FightButton;
    public GameObject HeroSquadFightButton;
    public GameObject DifficultySelectionPanel;
    public GameObject GuildSiegeCloseButton;
    public TextMeshPro LevelText;
    public GameObject PreviousLevelButton;
    public GameObject NextLevelButton;
    public ShopAsset ShopItem;

    [Header("Rankings Panel (Matching)")]
    public GameObject MatchingSubTabPanel;
    public GameObject RankingsLoading;
    public tk2dUIScrollableArea RankingsScroller;
    public tk2dUILayoutContainerSizer RankingsContainer;
    public LeaderboardEntryView PlayerEntry;
    public LeaderboardEntryView PlayerGuildEntry;
    public TextMeshPro RankingsEmptyText;
    public TextMeshPro RankingsMessageText;

    [Header("Points Panel")]
    public GameObject PointsSubTabPanel;
    public GameObject PointsLoading;
    public tk2dUIScrollableArea PointsScroller;
    public tk2dUILayoutContainerSizer PointsContainer;
    public LeaderboardEntryView PlayerGuildPointsEntry;
    public TextMeshPro PointsEmptyText;
    public TextMeshPro PointsMessageText;

    [Header("Guild Panel")]
    public GameObject GuildLoading;
    public tk2dUIScrollableArea GuildRankingsScroller;
    public tk2dUILayoutContainerSizer GuildRankingsContainer;

    [Header("War Log Panel")]
    public GameObject WarLogLoading;
    public tk2dUIScrollableArea WarLogScroller;
    public tk2dUILayoutContainerSizer WarLogContainer;
    public TextMeshPro WarLogEmptyText;

    [Header("Event Rewards")]
    public GameObject RewardDetailsContainer;
    public tk2dUILayoutContainerSizer RewardsContainer;
    public tk2dUILayoutContainerSizer RewardTiersContainer;
    public tk2dUIScrollableArea RewardTiersScroller;
    public tk2dUIScrollableArea RewardsScroller;
    public tk2dUILayoutContainerSizer MilestoneTiersContainer;
    public tk2dUIScrollableArea MilestoneTiersScroller;
    public GameObject TierRankRequirement;
    public tk2dUIProgressBar TierPointsRequirementProgress;
    public AssetPrefab TierPointsRequirementIcon;
    public TextMeshPro TierRankRequirementText;
    public TextMeshPro TierMessageText;
    public TextMeshPro TierTitleText;
    public GameObject RewardDetailsPanel;
    public GameObject TiersSubTabPanel;
    public GameObject MilestonesSubTabPanel;
    public AssetPrefab TierRankRequirementIcon;
    public tk2dSprite TierRankRequirementBadge;
    public GameObject TierRankRequirementBadgeFrame;

    /// <summary>
    /// Event being described; set by both Init methods and replaced by RefreshData when the event
    /// manager returns a newer copy. Most methods dereference it without a null check, so they need
    /// an Init call first.
    /// </summary>
    private ServiceEventData eventData;
    /// <summary>
    /// Seconds left, counted down by Update; for guild sieges it tracks ClaimEndTime instead of
    /// EndTime. Any value at or below zero stops the countdown.
    /// </summary>
    private float timeLeftInEvent;
    private bool _isChallenge;
    private bool _isGuildWar;
    private bool _isHeroSquadChallenge;
    private bool _isGuildChallenge;
    private bool _isGuildSiege;
    private bool _hasTierRewards;
    private bool _hasMilestoneRewards;
    /// <summary>
    /// Rank and points compared against every reward's MinRank and MinPoints; a rank of zero or
    /// less never satisfies a rank requirement.
    /// </summary>
    private int _rank;
    private int _points;
    private int _currentChallengeLevel;
    /// <summary>
    /// Filled by DetermineTierAndMilestonePlacement: the current entries are the best rewards the
    /// player already qualifies for, the next entries the one just out of reach, or the current one
    /// again when nothing better remains.
    /// </summary>
    private ServiceEventRewardData _currentTier;
    private ServiceEventRewardData _nextTier;
    private ServiceEventRewardData _currentMilestone;
    private ServiceEventRewardData _nextMilestone;
    /// <summary>
    /// Row currently marked selected in either rewards list; SelectTier uses it to unmark the
    /// previous row before marking a new one.
    /// </summary>
    private EventRewardTier _selectedTierOrMilestone;
    /// <summary>
    /// These hold Tier values, not list positions: ScrollToRewardTier and ScrollToMilestoneTier
    /// look rows up by model.Tier.
    /// </summary>
    private int _selectedTierIndex;
    private int _selectedMilestoneIndex;
    /// <summary>
    /// Optional override set by SetOnFight; when present OnFight runs it instead of any built-in
    /// fight flow.
    /// </summary>
    private Action _onFight;

    /// <summary>
    /// Compared against RankingsSubTabGroup.SelectedIndex, so the value order has to match the
    /// order of the buttons in that group.
    /// </summary>
    private enum RankingsSubTabs {
        MATCHING,
        POINTS
    }

    /// <summary>
    /// Compared against RewardsSubTabGroup.SelectedIndex, so the value order has to match the order
    /// of the buttons in that group.
    /// </summary>
    private enum RewardsSubTabs {
        TIERS,
        MILESTONES
    }

    /// <summary>
    /// Cast to and from Tabs.SelectedIndex, so the order here has to match the order of the buttons
    /// in the main tab group.
    /// </summary>
    public enum PopupTabs {
        Overview,
        Rankings,
        Guild,
        WarLog,
        Rewards
    }

    /// <summary>
    /// Registers for event updates as soon as the object exists; OnDestroy removes the same
    /// handler, so both must name RefreshData.
    /// </summary>
    private void Awake()
    {
        Messenger.AddListener("EVENTS_UPDATED", RefreshData);
    }

    /// <summary>
    /// When an Init call has already set eventData, the remaining time is recomputed from the
    /// current game time, using ClaimEndTime for guild sieges, and drawn once so the text is right
    /// before the first whole-second tick.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        if (eventData != null) {
            timeLeftInEvent = eventData.EndTime - GameTime.seconds;
            if (_isGuildSiege) {
                timeLeftInEvent = eventData.ClaimEndTime - GameTime.seconds;
            }

            ShowTimeRemaining();
        }
    }

    /// <summary>
    /// After the decrement, the countdown is redrawn only when one more frame of the same length
    /// would drop it to a lower whole second. For example, with 5.004 seconds left and a 0.016
    /// delta, floor(4.988) is 4 and floor(5.004) is 5, so the text updates; at 5.02 both floors are
    /// 5 and nothing is drawn.
    /// </summary>
    private void Update()
    {
        if (timeLeftInEvent <= 0)
        {
            return;
        }

        timeLeftInEvent -= Time.deltaTime;
        if (Mathf.Floor(timeLeftInEvent - Time.deltaTime) < Mathf.Floor(timeLeftInEvent))
        {
            ShowTimeRemaining();
        }
    }

    private void OnDestroy()
    {
        Messenger.RemoveListener("EVENTS_UPDATED", RefreshData);
    }

    /// <summary>
    /// Full setup for every tab. Order matters: rank and points must be known before tiers and
    /// milestones are placed, placement must finish before the reward lists and overview panel read
    /// _nextTier and _nextMilestone, and the challenge level must be set before OnTabChange shows
    /// the first tab. Returns itself so calls can be chained.
    /// </summary>
    public EventInfoPopup Init(ServiceEventData eventData)
    {
        base.Init();
        this.eventData = eventData;

        // Plain end time for now; Start and DetermineRankAndPoints switch guild sieges to
        // ClaimEndTime.
        timeLeftInEvent = this.eventData.EndTime - GameTime.seconds;
        _isChallenge = Managers.Events.IsChallengeEvent(this.eventData.EventID);
        _isHeroSquadChallenge = Managers.Events.IsHeroSquadChallengeEvent(this.eventData.EventID);
        _isGuildChallenge = Managers.Events.IsGuildChallengeEvent(this.eventData.EventID);
        _isGuildWar = Managers.Events.IsGuildWarEvent(this.eventData.EventID);
        _isGuildSiege = this.eventData.Type == (int)ServiceEventData.EventType.GUILD_SIEGE;
        _hasTierRewards = this.eventData.EventRewards.Count > 0;
        _hasMilestoneRewards = this.eventData.MilestoneRewards.Count > 0;

        // Configure tabs
        OverviewTab.gameObject.SetActive(true);
        GuildTab.gameObject.SetActive(_isGuildWar || _isGuildChallenge);
        WarLogTab.gameObject.SetActive(_isGuildWar);
        // Rankings appear when the event has its own rankings, or for guild wars in the GUILD_WARS
        // victory-point format, whose match rankings come from the guild war manager.
        RankingsTab.gameObject.SetActive(this.eventData.HasRankings || (_isGuildWar && eventData.GuildWarData.VictoryPointFormat == (int)ServiceGuildWarData.Format.GUILD_WARS) );
        // Rankings sub-tabs are needed only when both leaderboards exist; otherwise the group is
        // hidden and the single available one is preselected, MATCHING for events with rankings
        // and POINTS for the rest.
        if (this.eventData.HasRankings && _isGuildWar && eventData.GuildWarData.VictoryPointFormat == (int)ServiceGuildWarData.Format.GUILD_WARS)
        {
            RankingsSubTabGroup.gameObject.SetActive(true);
            RewardsSubTabGroup.SelectedIndex = (int)RewardsSubTabs.TIERS;
        }
        else
        {
            RankingsSubTabGroup.gameObject.SetActive(false);
            RankingsSubTabGroup.SelectedIndex = this.eventData.HasRankings ? (int)RankingsSubTabs.MATCHING : (int)RankingsSubTabs.POINTS;
        }
        RewardsTab.gameObject.SetActive(_hasMilestoneRewards || _hasTierRewards);
        // Same rule for the rewards sub-tabs: shown only when both tiers and milestones exist,
        // otherwise the one that has entries is preselected.
        if (_hasTierRewards && _hasMilestoneRewards)
        {
            RewardsSubTabGroup.gameObject.SetActive(true);
            RewardsSubTabGroup.SelectedIndex = (int)RewardsSubTabs.TIERS;
        }
        else
        {
            RewardsSubTabGroup.gameObject.SetActive(false);
            RewardsSubTabGroup.SelectedIndex = _hasTierRewards ? (int)RewardsSubTabs.TIERS : (int)RewardsSubTabs.MILESTONES;
        }

        // Configure panels (loading or not)
        PlayerGuildEntry.gameObject.SetActive(false);
        // Each loading indicator doubles as a fetch-needed flag: the Show methods request data
        // only while it is active and the matching response handler turns it off, so each list is
        // fetched once per Init unless a request fails.
        PlayerEntry.gameObject.SetActive(false);
        RankingsLoading.SetActive(true);
        RankingsMessageText.gameObject.SetActive(false);
        PlayerGuildPointsEntry.gameObject.SetActive(false);
        PointsLoading.SetActive(true);
        PointsMessageText.gameObject.SetActive(false);
        GuildLoading.SetActive(true);
        WarLogLoading.SetActive(true);

        // Configure challenge-specific things
        FightButton.SetActive(!_isHeroSquadChallenge);
        // Hero-squad challenges swap the normal fight button for their own button plus difficulty
        // selection; HandleOverviewRankAndPointElements later hides all of these for guild sieges.
        HeroSquadFightButton.SetActive(_isHeroSquadChallenge);
        DifficultySelectionPanel.SetActive(_isHeroSquadChallenge);
        GuildSiegeCloseButton.SetActive(false);
        // The info button only appears when there is a points description for ShowGuildWarInfo to
        // show.
        GuildWarInfoButton.SetActive(!string.IsNullOrEmpty(this.eventData.PointsDesc));
        HighScoreText.gameObject.SetActive(false);
        CurrentScoreText.gameObject.SetActive(false);
        RewardDetailsContainer.SetActive(false);

        // Display artwork
        ImageAsset.LoadAsset(this.eventData.ImagePrefab, "Prefabs/", "Prefabs/LoadWheel");

        // Check if there is a StoreItem/special deal for this event.
        if (this.eventData.StoreItem > 0) {
            // A store item ID that the store manager does not resolve skips the shop item setup
            // entirely.
            ServiceStoreItemData storeItemData = Managers.Store.GetStoreItemByID(this.eventData.StoreItem);
            if (storeItemData != null) {
                ShopItem.gameObject.SetActive(true);
                ShopItem.Init(storeItemData);
                // With a store item shown, the shop item is tilted 12 degrees and the battleground
                // strip is moved to x 0.95.
                ShopItem.transform.Rotate(0, 0, 12f);
                Vector3 pos = BgeStrip.transform.localPosition;
                pos.x = 0.95f;
                BgeStrip.transform.localPosition = pos;
            }
        }

        // Fills title, description and the top displays; it reads _isChallenge, _isGuildChallenge
        // and _isGuildSiege, so it has to run after those flags are set.
        LoadEventDetails();

        // Energy
        int energyCost = 1;
        // The cost texts only change for challenges, where the cost comes from the challenge data;
        // the starting value of 1 is not shown otherwise.
        if (_isChallenge)
        {
            EnergyBar.initialize(this.eventData.ChallengeData);
            energyCost = this.eventData.ChallengeData.BattleEnergyCost;
            Array.ForEach(EnergyCostTexts, x => x.text = energyCost.ToString());
        }

        // Battlegrounds/rewards
        if (this.eventData.ChallengeData != null)
        {
            BattleRewards.gameObject.SetActive(true);
            BgeStrip.gameObject.SetActive(true);
            BattleRewards.initialize(this.eventData);
            // The strip is initialised only for two or more effects; with one or none it is
            // hidden.
            if (this.eventData.ChallengeData.BattlegroundEffects.Count > 1)
            {
                BgeStrip.Init(this.eventData.ChallengeData.BattlegroundEffects);
            }
            else
            {
                BgeStrip.gameObject.SetActive(false);
            }
        }
        else
        {
            BattleRewards.gameObject.SetActive(false);
            BgeStrip.gameObject.SetActive(false);
        }

        // Load assets
        Array.ForEach(EnergyIconAssets, x => {
            // Each energy icon loads the challenge's or the guild war's energy asset, falling back
            // to the named PVP icon for other events.
            if (_isChallenge)
            {
                x.LoadAsset(this.eventData.ChallengeData.EnergyAsset, "Prefabs/", "Prefabs/LoadWheel");
            }
            else if (_isGuildWar)
            {
                x.LoadAsset(this.eventData.GuildWarData.EnergyAsset, "Prefabs/", "Prefabs/LoadWheel");
            }
            else
            {
                x.LoadAsset("PVPEnergyIcon", 0, "Prefabs/", "Prefabs/LoadWheel");
            }
        });
        // A null PointsAsset selects the default points icon.
        if (this.eventData.PointsAsset != null)
        {
            PointsRequirementIcon.LoadAsset(this.eventData.PointsAsset, "Prefabs/", "Prefabs/LoadWheel");
        }
        else
        {
            PointsRequirementIcon.LoadAsset("EventPointsIcon", 0, "Prefabs/", "Prefabs/LoadWheel");
        }

        // Placement reads _rank and _points, so DetermineRankAndPoints must come first.
        DetermineRankAndPoints();
        HandleOverviewRankAndPointElements();
        DetermineTierAndMilestonePlacement();
        // Cleared so the first SelectTier call after a rebuild does not try to unmark a row from
        // an earlier list.
        _selectedTierOrMilestone = null;
        if (_hasTierRewards) {
            InitTiersTab();
        }

        if (_hasMilestoneRewards) {
            InitMilestonesTab();
        }

        DisplayAppropriateRewardsPanel();

        // The chosen level is remembered per event in PlayerPrefs; a stored 0, or no stored value,
        // means the challenge's highest level, ChallengeData.Level.
        if (_isChallenge)
        {
            _currentChallengeLevel = PlayerPrefs.GetInt("ChallengeLevel_" + eventData.EventID, 0);
            if (_currentChallengeLevel == 0)
            {
                _currentChallengeLevel = this.eventData.ChallengeData.Level;
            }
        }
        else
        {
            _currentChallengeLevel = 0;
        }
        UpdateChallengeLevel();

        // Shows whichever tab the main group currently has selected.
        OnTabChange();

        return this;
    }

    /// <summary>
    /// Reduced setup that shows only the Rewards tab. It skips the overview rank elements, energy,
    /// assets and challenge level, but keeps the same ordering: rank and points, then placement,
    /// then the reward lists. The Rewards tab is moved into the Overview tab's slot because the
    /// other tabs are hidden.
    /// </summary>
    public EventInfoPopup InitRewardTiersOnly(ServiceEventData eventData)
    {
        base.Init();
        this.eventData = eventData;

        _hasTierRewards = this.eventData.EventRewards.Count > 0;
        _hasMilestoneRewards = this.eventData.MilestoneRewards.Count > 0;
        // Needs at least one tier or milestone reward for the lists built below.
        MilaNex.Assert(_hasTierRewards || _hasMilestoneRewards, "Tried to initialize the rewards-only event popup, and there are no rewards.");

        timeLeftInEvent = this.eventData.EndTime - GameTime.seconds;
        _isChallenge = Managers.Events.IsChallengeEvent(this.eventData.EventID);
        _isHeroSquadChallenge = Managers.Events.IsHeroSquadChallengeEvent(this.eventData.EventID);
        _isGuildChallenge = Managers.Events.IsGuildChallengeEvent(this.eventData.EventID);
        _isGuildWar = Managers.Events.IsGuildWarEvent(this.eventData.EventID);
        _isGuildSiege = this.eventData.Type == (int)ServiceEventData.EventType.GUILD_SIEGE;

        // Configure tabs
        OverviewTab.gameObject.SetActive(false);
        RankingsTab.gameObject.SetActive(false);
        GuildTab.gameObject.SetActive(false);
        WarLogTab.gameObject.SetActive(false);
        RewardsTab.gameObject.SetActive(_hasTierRewards || _hasMilestoneRewards);

        // Configure panels (loading or not)
        RewardDetailsContainer.SetActive(false);
        RewardsTab.transform.localPosition = OverviewTab.transform.localPosition;

        LoadEventDetails();

        DetermineRankAndPoints();
        DetermineTierAndMilestonePlacement();
        _selectedTierOrMilestone = null;
        if (_hasTierRewards) {
            InitTiersTab();
        }

        if (_hasMilestoneRewards) {
            InitMilestonesTab();
        }

        DisplayAppropriateRewardsPanel();

        // Forces the Rewards tab and shows it; the sub-tab group is configured afterwards.
        Tabs.SelectedIndex = (int)PopupTabs.Rewards;
        OnTabChange();

        // Same sub-tab rule as in Init: the group is visible only when both lists exist.
        if (_hasTierRewards && _hasMilestoneRewards)
        {
            RewardsSubTabGroup.gameObject.SetActive(true);
            RewardsSubTabGroup.SelectedIndex = (int)RewardsSubTabs.TIERS;
        }
        else
        {
            RewardsSubTabGroup.gameObject.SetActive(false);
            RewardsSubTabGroup.SelectedIndex = _hasTierRewards ? (int)RewardsSubTabs.TIERS : (int)RewardsSubTabs.MILESTONES;
        }

        return this;
    }

    /// <summary>
    /// Fills the title, description and top displays. The points display stays visible only for
    /// guild sieges, and non-guild challenges hide the rank frame and shift the rank display 0.5
    /// units left.
    /// </summary>
    private void LoadEventDetails()
    {
        TitleText.text = eventData.Name;
        DescriptionText.text = eventData.Desc;
        PointsDisplay.initialize(eventData);
        PointsDisplay.gameObject.SetActive(_isGuildSiege);
        RankDisplay.initialize(eventData);
        RankDisplay.transform.Find("Frame").gameObject.SetActive(!_isChallenge || _isGuildChallenge);
        // _rankPosition starts at zero and acts as a not-yet-captured marker: the first call
        // stores the rank display's position, later calls restore it before adding the shift, so
        // repeated Init calls do not move the display further each time.
        if (_rankPosition == new Vector3(0, 0, 0))
        {
            _rankPosition = RankDisplay.transform.localPosition;
        }
        else
        {
            RankDisplay.transform.localPosition = _rankPosition;
        }
        RankDisplay.transform.localPosition += new Vector3(_isChallenge && !_isGuildChallenge ? -0.5f : 0, 0, 0);
    }

    /// <summary>
    /// Tiers are walked from Tier 1 upward, lower numbers counting as better; the first qualifying
    /// entry becomes _currentTier and _nextTier is the entry just before it. Example: tiers 1, 2, 3
    /// with MinRank 10, 50, 100 and rank 40 give next tier 1 and current tier 2. If nothing
    /// qualifies, _nextTier ends on the last tier and _currentTier is not set here.
    /// </summary>
    private void DetermineTierAndMilestonePlacement()
    {
        foreach (ServiceEventRewardData rewardData in eventData.EventRewards.OrderBy(x => x.Tier))
        {
            // A MinRank of 0 means no rank requirement; otherwise the player needs a positive rank
            // no worse than MinRank, so rank 40 passes MinRank 50 but rank 0 never passes.
            bool highRankMeetsRequirement = rewardData.MinRank == 0 || (_rank > 0 && _rank <= rewardData.MinRank);
            if (highRankMeetsRequirement && _points >= rewardData.MinPoints)
            {
                _currentTier = rewardData;
                break;
            }
            _nextTier = rewardData;
        }

        // Milestones are walked from the highest Tier downward, so the first qualifying entry is
        // the highest milestone reached and _nextMilestone is the lowest one above it. Example:
        // tiers 1, 2, 3 needing 100, 200, 300 points, with 250 points, give next 3 and current 2.
        foreach (ServiceEventRewardData eventReward in eventData.MilestoneRewards.OrderBy(x => -x.Tier))
        {
            bool highRankMeetsRequirement = eventReward.MinRank == 0 || (_rank > 0 && _rank <= eventReward.MinRank);
            if (highRankMeetsRequirement && _points >= eventReward.MinPoints)
            {
                _currentMilestone = eventReward;
                break;
            }
            _nextMilestone = eventReward;
        }

        // Take care of special cases.
        if (_nextTier == null || (_isGuildSiege && _currentTier != null))
        {
            _nextTier = _currentTier;
        }

        if (_nextMilestone == null)
        {
            _nextMilestone = _currentMilestone;
        }
    }

    /// <summary>
    /// Guild-ranking events take the guild's rank with the player's personal points. Sieges ask the
    /// siege manager and also move the countdown to ClaimEndTime. All other events use the rank and
    /// points stored on the event.
    /// </summary>
    private void DetermineRankAndPoints()
    {
        if (eventData.Type == (int)ServiceEventData.EventType.GUILD_RANKING)
        {
            _rank = eventData.GuildWarData.GuildRank;
            _points = eventData.GuildWarData.PersonalPoints;
        }
        else if (_isGuildSiege)
        {
            _rank = Managers.GuildSiege.GetSiegeRank();
            _points = Managers.GuildSiege.SiegeStatus.Points;
            timeLeftInEvent = eventData.ClaimEndTime - GameTime.seconds;
        }
        else
        {
            _rank = eventData.Rank;
            _points = eventData.Points;
        }
    }

    /// <summary>
    /// Sets up the overview's rank requirement: the guild badge for guild ranking events, the event
    /// rank icon or its default for the rest. Sieges also replace every fight control with the
    /// close button and set the badge sprite without changing its visibility.
    /// </summary>
    private void HandleOverviewRankAndPointElements()
    {
        if (eventData.Type == (int)ServiceEventData.EventType.GUILD_RANKING)
        {
            RankRequirementBadge.gameObject.SetActive(true);
            RankRequirementBadge.SetSprite(Managers.Guild.GetIcon(Managers.Guild.Guild.Icon).Name);
            RankRequirementBadgeFrame.SetActive(true);
            RankRequirementIcon.gameObject.SetActive(false);
        }
        else if (_isGuildSiege)
        {
            FightButton.SetActive(false);
            HeroSquadFightButton.SetActive(false);
            DifficultySelectionPanel.SetActive(false);
            GuildSiegeCloseButton.SetActive(true);
            RankRequirementBadge.SetSprite(Managers.Guild.GetIcon(Managers.Guild.Guild.Icon).Name);
        }
        else
        {
            RankRequirementBadge.gameObject.SetActive(false);
            RankRequirementBadgeFrame.SetActive(false);
            RankRequirementIcon.gameObject.SetActive(true);
            if (eventData.RankAsset != null)
            {
                RankRequirementIcon.LoadAsset(eventData.RankAsset, "Prefabs/", "Prefabs/LoadWheel");
            }
            else
            {
                RankRequirementIcon.LoadAsset("EventRankIcon", 0, "Prefabs/", "Prefabs/LoadWheel");
            }
        }
    }

    /// <summary>
    /// Picks what the overview's next-reward area shows. Milestones are shown when there are no
    /// tiers, or when _nextTier's Tier is no higher than the Tier of the first entry stored in
    /// EventRewards, for example both at Tier 1. Otherwise the tier panel is shown; with neither
    /// list, the title and both requirement rows are hidden.
    /// </summary>
    private void DisplayAppropriateRewardsPanel()
    {
        ServiceEventRewardData rewardData = null;

        if (_hasMilestoneRewards && (!_hasTierRewards || _nextTier.Tier <= eventData.EventRewards[0].Tier))
        {
            rewardData = _nextMilestone;
            // The title says Current when the player already holds the top milestone, since
            // _nextMilestone then equals _currentMilestone.
            NextRewardTitleText.text = _nextMilestone == _currentMilestone ? "Current Milestone".LocalizeUI() : "Next Milestone".LocalizeUI();

            MilestoneRewardsScroller.gameObject.SetActive(true);
            TierRewardsScroller.gameObject.SetActive(false);
            PointsRequirement.SetActive(true);
            RankRequirement.SetActive(false);
            // Progress toward the milestone's point requirement, for example 250 of 300.
            PointsRequirementProgress.MaxValue = rewardData.MinPoints;
            PointsRequirementProgress.Value = _points;
        }
        else if (_hasTierRewards || _isGuildSiege)
        {
            rewardData = _nextTier;
            // Sieges show the tier already reached rather than the next one; _currentTier may be
            // null, which hides the rank requirement below.
            if (_isGuildSiege)
            {
                rewardData = _currentTier;
                NextRewardTitleText.text = "Siege Victory Rewards".LocalizeUI();
            }
            else if (_nextTier == _currentTier)
            {
                NextRewardTitleText.text = "Current Tier Rewards".LocalizeUI();
            }
            else
            {
                NextRewardTitleText.text = "Next Tier Rewards".LocalizeUI();
            }

            MilestoneRewardsScroller.gameObject.SetActive(false);
            TierRewardsScroller.gameObject.SetActive(true);
            RankRequirement.SetActive(rewardData != null);
            PointsRequirement.SetActive(false);

            if (rewardData != null)
            {
                // A rank band is written as a range only when MaxRank is set and better than
                // MinRank: MaxRank 11 and MinRank 50 give #11-50, while MaxRank 0 gives #50.
                string rankRange = "#" + rewardData.MinRank.ToString();
                if (rewardData.MaxRank > 0 && rewardData.MaxRank < rewardData.MinRank)
                {
                    rankRange = string.Format("#{0}-{1}", rewardData.MaxRank, rewardData.MinRank);
                }
                RankRequirementText.text = rankRange;
            }
        }
        else
        {
            RankRequirement.SetActive(false);
            PointsRequirement.SetActive(false);
            NextRewardTitleText.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Finds the row whose model has the given Tier, optionally selects it, then scrolls so that
    /// row sits at the top. The offset is the row's depth below the container minus the top margin,
    /// clamped between 0 and the scrollable overflow: a row at y -4.5 with margin 0.5 gives 4.0,
    /// and with content 10 and visible area 7 it is clamped to 3. A Tier with no row does nothing.
    /// </summary>
    private void ScrollToRewardTier(int tier, bool selectTier = false)
    {
        foreach (tk2dUILayoutItem item in RewardTiersContainer.layoutItems)
        {
            if (item.gameObj.GetComponent<EventRewardTier>().model.Tier == tier)
            {
                if (selectTier)
                {
                    SelectTier(item.gameObj.GetComponent<EventRewardTier>());
                }

                float contentOffset = -item.gameObj.transform.localPosition.y - RewardTiersContainer.margin.y;
                float maxVisibleContent = Mathf.Max(RewardTiersScroller.ContentLength - RewardTiersScroller.VisibleAreaLength, 0f);
                contentOffset = Mathf.Min(Mathf.Max(contentOffset, 0f), maxVisibleContent);
                // An offset of 0 leaves the current scroll position untouched.
                if (contentOffset > 0)
                {
                    Vector3 p = RewardTiersScroller.contentContainer.transform.localPosition;
                    p.y = contentOffset;
                    RewardTiersScroller.contentContainer.transform.localPosition = p;
                }
                break;
            }
        }
    }

    /// <summary>
    /// Same lookup and clamped scroll as ScrollToRewardTier, applied to the milestone list.
    /// </summary>
    private void ScrollToMilestoneTier(int tier, bool selectTier = false)
    {
        foreach (tk2dUILayoutItem item in MilestoneTiersContainer.layoutItems)
        {
            if (item.gameObj.GetComponent<EventRewardTier>().model.Tier == tier)
            {
                if (selectTier)
                {
                    SelectTier(item.gameObj.GetComponent<EventRewardTier>());
                }

                float contentOffset = -item.gameObj.transform.localPosition.y - MilestoneTiersContainer.margin.y;
                float maxVisibleContent = Mathf.Max(MilestoneTiersScroller.ContentLength - MilestoneTiersScroller.VisibleAreaLength, 0f);
                contentOffset = Mathf.Min(Mathf.Max(contentOffset, 0f), maxVisibleContent);
                if (contentOffset > 0)
                {
                    Vector3 p = MilestoneTiersScroller.contentContainer.transform.localPosition;
                    p.y = contentOffset;
                    MilestoneTiersScroller.contentContainer.transform.localPosition = p;
                }
                break;
            }
        }
    }

    /// <summary>
    /// Opens a given tab from outside; the enum value is used directly as the group index.
    /// </summary>
    public void SelectTab(PopupTabs tab)
    {
        Tabs.SelectedIndex = (int)tab;
        OnTabChange();
    }

    /// <summary>
    /// Dispatches on the main tab group's index; an index outside PopupTabs does nothing.
    /// </summary>
    public void OnTabChange()
    {
        switch (Tabs.SelectedIndex)
        {
            case (int)PopupTabs.Overview:
                ShowOverviewTab();
                break;
            case (int)PopupTabs.Rankings:
                ShowRankingsTab();
                break;
            case (int)PopupTabs.Guild:
                ShowGuildRankingsTab();
                break;
            case (int)PopupTabs.WarLog:
                ShowWarLogTab();
                break;
            case (int)PopupTabs.Rewards:
                ShowRewardsTab();
                break;
        }
    }

    /// <summary>
    /// Dispatches the rankings sub-tab group's index to the matching panel.
    /// </summary>
    public void OnRankingsTabChange()
    {
        switch (RankingsSubTabGroup.SelectedIndex)
        {
            case (int)RankingsSubTabs.POINTS:
                ShowPointsSubTab();
                break;
            case (int)RankingsSubTabs.MATCHING:
                ShowMatchingSubTab();
                break;
        }
    }

    /// <summary>
    /// Dispatches the rewards sub-tab group's index to the matching panel.
    /// </summary>
    public void OnRewardsTabChange()
    {
        switch (RewardsSubTabGroup.SelectedIndex)
        {
            case (int)RewardsSubTabs.TIERS:
                ShowTiersSubTab();
                break;
            case (int)RewardsSubTabs.MILESTONES:
                ShowMilestonesSubTab();
                break;
        }
    }

    /// <summary>
    /// Stops every coroutine on this popup, including the auto-hide started by ShowGuildWarInfo.
    /// </summary>
    public void StopAutoToggleRewards()
    {
        StopAllCoroutines();
    }

    /// <summary>
    /// An unset event or a permanent one never draws a countdown; otherwise the remaining seconds
    /// are rounded and passed with the localized Ended text.
    /// </summary>
    private void ShowTimeRemaining()
    {
        if (eventData == null || eventData.Permanent)
        {
            return;
        }

        ScreenUtil.ShowCountdown(TimeRemainingText, Mathf.RoundToInt(timeLeftInEvent), "Ended".LocalizeUI());
    }

    /// <summary>
    /// Each Show method starts from ResetAllTabs and enables only what its tab needs. The overview
    /// adds the current score and energy bar for challenges and shifts the time frame to x -1.
    /// </summary>
    private void ShowOverviewTab()
    {
        ResetAllTabs();

        OverviewPanel.SetActive(true);
        if (_isChallenge)
        {
            CurrentScoreText.gameObject.SetActive(true);
            EnergyBar.gameObject.SetActive(true);
            TimeRemainingFrame.localPosition = new Vector3(-1, TimeRemainingFrame.localPosition.y, TimeRemainingFrame.localPosition.z);
        }

        RankDisplay.showMatchRank = false;

        if (_isGuildSiege)
        {
            PointsDisplay.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Lowers the top panel and reopens whichever rankings sub-tab is selected.
    /// </summary>
    private void ShowRankingsTab()
    {
        ResetAllTabs();

        RankingsPanel.SetActive(true);
        TopPanel.localPosition = new Vector3(TopPanel.localPosition.x, TOP_PANEL_LOWER_Y, TopPanel.localPosition.z);

        if (RankingsSubTabGroup.SelectedIndex == (int)RankingsSubTabs.POINTS)
        {
            ShowPointsSubTab();
        }
        else if (RankingsSubTabGroup.SelectedIndex == (int)RankingsSubTabs.MATCHING)
        {
            ShowMatchingSubTab();
        }
    }

    /// <summary>
    /// Requests rankings only while the points loading indicator is active, so coming back after a
    /// successful load reuses the built list.
    /// </summary>
    private void ShowPointsSubTab()
    {
        PointsSubTabPanel.SetActive(true);
        MatchingSubTabPanel.SetActive(false);

        if (PointsLoading.activeSelf)
        {
            Managers.Events.GetEventRankings(eventData.EventID, OnPointsUpdated);
        }

        RankDisplay.showMatchRank = false;
    }

    private void ShowMatchingSubTab()
    {
        MatchingSubTabPanel.SetActive(true);
        PointsSubTabPanel.SetActive(false);

        // Challenges replace rank and points in the top area with the high score while the match
        // list is shown.
        if (_isChallenge)
        {
            RankDisplay.gameObject.SetActive(false);
            PointsDisplay.gameObject.SetActive(false);
            HighScoreText.gameObject.SetActive(true);
        }

        if (_isGuildSiege)
        {
            PointsDisplay.gameObject.SetActive(false);
        }

        // The source of match rankings depends on the event: the siege manager for sieges, the
        // guild war manager for GUILD_WARS-format wars, and the event manager otherwise. All three
        // report through OnRankingsUpdated.
        if (RankingsLoading.activeSelf)
        {
            if (_isGuildSiege)
            {
                Managers.GuildSiege.GetGlobalGuildSiegeRankings(OnRankingsUpdated);
            }
            else if (_isGuildWar && eventData.GuildWarData.VictoryPointFormat == (int)ServiceGuildWarData.Format.GUILD_WARS)
            {
                Managers.GuildWar.GetGuildWarMatchRankings(OnRankingsUpdated);
            }
            else
            {
                Managers.Events.GetEventRankings(eventData.EventID, OnRankingsUpdated);
            }
        }

        RankDisplay.showMatchRank = true;
    }

    /// <summary>
    /// Guild tab: the member list for this event, fetched once through the guild war manager;
    /// challenges show the high score here as on the match list.
    /// </summary>
    private void ShowGuildRankingsTab()
    {
        ResetAllTabs();

        GuildPanel.SetActive(true);
        if (_isChallenge)
        {
            RankDisplay.gameObject.SetActive(false);
            PointsDisplay.gameObject.SetActive(false);
            HighScoreText.gameObject.SetActive(true);
        }

        if (GuildLoading.activeSelf)
        {
            Managers.GuildWar.GetGuildEventRankings(eventData.EventID, OnGuildRankingsUpdated);
        }

        RankDisplay.showMatchRank = false;
    }

    /// <summary>
    /// War log history, fetched once; the match rank is shown in the top area on this tab.
    /// </summary>
    private void ShowWarLogTab()
    {
        ResetAllTabs();

        WarLogPanel.SetActive(true);
        if (WarLogLoading.activeSelf)
        {
            Managers.GuildWar.GetGuildWarHistory(OnWarLogUpdated);
        }

        RankDisplay.showMatchRank = true;
    }

    /// <summary>
    /// Lowers the top panel, reopens the selected rewards sub-tab and shows the details panel.
    /// </summary>
    private void ShowRewardsTab()
    {
        ResetAllTabs();

        RewardsPanel.SetActive(true);
        TopPanel.localPosition = new Vector3(TopPanel.localPosition.x, TOP_PANEL_LOWER_Y, TopPanel.localPosition.z);

        if (_isGuildSiege)
        {
            PointsDisplay.gameObject.SetActive(false);
        }

        if (RewardsSubTabGroup.SelectedIndex == (int)RewardsSubTabs.TIERS)
        {
            ShowTiersSubTab();
        }
        else if (RewardsSubTabGroup.SelectedIndex == (int)RewardsSubTabs.MILESTONES)
        {
            ShowMilestonesSubTab();
        }
        RewardDetailsPanel.SetActive(true);
        RankDisplay.showMatchRank = false;
    }

    /// <summary>
    /// Scrolls to and selects the tier chosen by InitTiersTab before the panel is made visible.
    /// </summary>
    private void ShowTiersSubTab()
    {
        ScrollToRewardTier(_selectedTierIndex, true);
        TiersSubTabPanel.SetActive(true);
        MilestonesSubTabPanel.SetActive(false);
    }

    private void ShowMilestonesSubTab()
    {
        ScrollToMilestoneTier(_selectedMilestoneIndex, true);
        MilestonesSubTabPanel.SetActive(true);
        TiersSubTabPanel.SetActive(false);
    }

    /// <summary>
    /// Common base state for every tab: top panel up, time frame at x 0, every panel and sub-panel
    /// hidden, rank and points displays shown, and score, high score and energy bar hidden. Show
    /// methods that need something else change it afterwards.
    /// </summary>
    private void ResetAllTabs()
    {
        TopPanel.localPosition = new Vector3(TopPanel.localPosition.x, TOP_PANEL_UPPER_Y, TopPanel.localPosition.z);
        TimeRemainingFrame.localPosition = new Vector3(0, TimeRemainingFrame.localPosition.y, TimeRemainingFrame.localPosition.z);
        OverviewPanel.SetActive(false);
        RankingsPanel.SetActive(false);
        GuildPanel.SetActive(false);
        WarLogPanel.SetActive(false);
        RewardsPanel.SetActive(false);

        MatchingSubTabPanel.SetActive(false);
        PointsSubTabPanel.SetActive(false);
        TiersSubTabPanel.gameObject.SetActive(false);
        MilestonesSubTabPanel.gameObject.SetActive(false);
        RewardDetailsPanel.gameObject.SetActive(false);

        RankDisplay.gameObject.SetActive(true);
        PointsDisplay.gameObject.SetActive(true);
        CurrentScoreText.gameObject.SetActive(false);
        HighScoreText.gameObject.SetActive(false);
        EnergyBar.gameObject.SetActive(false);
    }

    /// <summary>
    /// Builds the match leaderboard. A failed response returns early and leaves the loading
    /// indicator on, so the next visit asks again.
    /// </summary>
    private void OnRankingsUpdated(GetRankingsResponse response)
    {
        if (!response.Response.Result)
        {
            return;
        }

        // Comparing this to null catches a popup that Unity destroyed while the request was
        // pending, because Unity overrides == for destroyed objects.
        if (this == null || this.gameObject == null)
        {
            return;
        }

        RankingsLoading.SetActive(false);
        RankingsEmptyText.gameObject.SetActive(response.Rankings.Count == 0);
        // The server note is used unless it is an empty string; the {x} placeholder in either text
        // is replaced by the configured guild update interval in minutes.
        string msg = (response.Note != String.Empty) ? response.Note : LocalizationUtil.LocalizeMessage("Rankings update every {x} minutes.", "Rankings Update Frequency Message");
        msg = msg.Replace("{x}", Managers.Player.ConfigData.GuildUpdateMinutes.ToString());
        RankingsMessageText.gameObject.SetActive(true);
        RankingsMessageText.text = msg;

        // Guild wars, sieges and guild challenges rank guilds, so the pinned row, the row prefab
        // and the IsPlayer match all switch to the guild. The victory-point format is passed only
        // for guild wars, and 0 otherwise.
        bool isGuildLeaderboard = _isGuildWar || _isGuildSiege || _isGuildChallenge;
        if (isGuildLeaderboard)
        {
            PlayerGuildEntry.gameObject.SetActive(true);
            PlayerGuildEntry.initializeForPlayerGuild(eventData, _isGuildWar ? eventData.GuildWarData.VictoryPointFormat : 0);
        }
        else
        {
            PlayerEntry.gameObject.SetActive(true);
            PlayerEntry.initializeForPlayer(eventData);
        }

        // Old rows are cleared before rebuilding; each row is added to the layout and parented
        // with worldPositionStays false so it keeps its local layout position.
        RankingsContainer.Clear();
        foreach (ServiceRankLeaderboardData rankData in response.Rankings)
        {
            GameObject obj = (isGuildLeaderboard) ? LeaderboardGuildEntryPrefab : LeaderboardEntryPrefab;
            LeaderboardEntryView entry = Instantiate(obj).GetComponent<LeaderboardEntryView>();
            int victoryPointFormat = _isGuildWar ? eventData.GuildWarData.VictoryPointFormat : 0;
            entry.initialize(rankData, eventData, false, _isGuildSiege, victoryPointFormat);
            if (isGuildLeaderboard)
            {
                entry.IsPlayer = Managers.Guild.Guild.GuildID == rankData.GuildID;
            }
            else
            {
                entry.IsPlayer = Managers.Player.UserID == rankData.UserId;
            }
            RankingsContainer.AddLayout(entry.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
            entry.transform.SetParent(RankingsContainer.transform, false);
        }
        // Scroll length is the vertical size of the built list.
        RankingsScroller.ContentLength = RankingsContainer.GetInnerSize().y;
    }

    /// <summary>
    /// Points leaderboard: always guild rows in POINTS format, with the player's guild pinned
    /// above; failure and destroyed-popup handling are the same as in OnRankingsUpdated.
    /// </summary>
    private void OnPointsUpdated(GetRankingsResponse response)
    {
        if (!response.Response.Result)
        {
            return;
        }

        if (this == null || this.gameObject == null)
        {
            return;
        }

        PointsLoading.SetActive(false);
        PointsEmptyText.gameObject.SetActive(response.Rankings.Count == 0);
        string msg = (response.Note != String.Empty) ? response.Note : LocalizationUtil.LocalizeMessage("Rankings update every {x} minutes.", "Rankings Update Frequency Message");
        msg = msg.Replace("{x}", Managers.Player.ConfigData.GuildUpdateMinutes.ToString());
        PointsMessageText.gameObject.SetActive(true);
        PointsMessageText.text = msg;

        PlayerGuildPointsEntry.gameObject.SetActive(true);
        PlayerGuildPointsEntry.initializeForPlayerGuild(eventData, (int)ServiceGuildWarData.Format.POINTS);

        PointsContainer.Clear();
        foreach (ServiceRankLeaderboardData rankData in response.Rankings)
        {
            LeaderboardEntryView entry = Instantiate(LeaderboardGuildEntryPrefab).GetComponent<LeaderboardEntryView>();
            entry.initialize(rankData, eventData, false, false, (int)ServiceGuildWarData.Format.POINTS);
            entry.IsPlayer = Managers.Guild.Guild.GuildID == rankData.GuildID;
            PointsContainer.AddLayout(entry.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
            entry.transform.SetParent(PointsContainer.transform, false);
        }
        PointsScroller.ContentLength = PointsContainer.GetInnerSize().y;
    }

    /// <summary>
    /// Guild tab rows are individual player rows, marked by user ID and rebuilt from scratch on
    /// each successful response.
    /// </summary>
    private void OnGuildRankingsUpdated(GetRankingsResponse response)
    {
        if (!response.Response.Result)
        {
            return;
        }

        if (this == null || this.gameObject == null)
        {
            return;
        }

        GuildLoading.SetActive(false);

        GuildRankingsContainer.Clear();
        foreach (ServiceRankLeaderboardData rankData in response.Rankings)
        {
            LeaderboardEntryView entry = Instantiate(LeaderboardEntryPrefab).GetComponent<LeaderboardEntryView>();
            entry.initialize(rankData, eventData, false, false, 0);
            entry.IsPlayer = Managers.Player.UserID == rankData.UserId;
            GuildRankingsContainer.AddLayout(entry.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
            entry.transform.SetParent(GuildRankingsContainer.transform, false);
        }
        GuildRankingsScroller.ContentLength = GuildRankingsContainer.GetInnerSize().y;
    }

    /// <summary>
    /// War log rows use their own prefab; entries with Rank 0 are skipped, while the empty text is
    /// based on the full response count.
    /// </summary>
    private void OnWarLogUpdated(GetRankingsResponse response)
    {
        if (!response.Response.Result)
        {
            return;
        }

        if (this == null || this.gameObject == null)
        {
            return;
        }

        WarLogLoading.SetActive(false);
        WarLogEmptyText.gameObject.SetActive(response.Rankings.Count == 0);

        WarLogContainer.Clear();
        foreach (ServiceRankLeaderboardData rankData in response.Rankings)
        {
            if (rankData.Rank == 0)
            {
                continue;
            }
            LeaderboardEntryView entry = Instantiate(WarLogGuildEntryPrefab).GetComponent<LeaderboardEntryView>();
            entry.initialize(rankData, eventData, false, false, 0);
            entry.transform.SetParent(WarLogContainer.transform, false);
            WarLogContainer.AddLayout(entry.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
        }
        WarLogScroller.ContentLength = WarLogContainer.GetInnerSize().y;
    }

    /// <summary>
    /// Builds the tier list, the default selection and the tier-detail requirement icons, and fills
    /// the overview tier scroller with _nextTier's rewards.
    /// </summary>
    private void InitTiersTab()
    {
        PopulateRewardsScroller(_nextTier, TierRewardsScroller, TierRewardsContainer);
        // Starts above any expected Tier and keeps the smallest Tier the player qualifies for,
        // capped at the largest Tier present. Example: tiers 1 to 5 with qualification only for 3,
        // 4 and 5 selects 3; with no qualification it stays 1000 and is capped to 5.
        _selectedTierIndex = 1000;
        int maxTier = 1;
        for (int i = 0; i < eventData.EventRewards.Count; i++)
        {
            ServiceEventRewardData reward = eventData.EventRewards[i];
            bool highEnough = reward.MinRank == 0 || (_rank > 0 && _rank <= reward.MinRank);
            bool meetsPoints = highEnough && _points >= reward.MinPoints;
            if (maxTier < reward.Tier)
            {
                maxTier = reward.Tier;
            }

            if (meetsPoints && _selectedTierIndex > reward.Tier)
            {              
                _selectedTierIndex = reward.Tier;
            }
        }
        _selectedTierIndex = Mathf.Min(_selectedTierIndex, maxTier);

        // Guild ranking and siege events show the guild badge in the tier details; others load the
        // rank icon or its default.
        if (eventData.Type == (int)ServiceEventData.EventType.GUILD_RANKING ||
            eventData.Type == (int)ServiceEventData.EventType.GUILD_SIEGE)
        {
            TierRankRequirementBadge.gameObject.SetActive(true);
            TierRankRequirementBadge.SetSprite(Managers.Guild.GetIcon(Managers.Guild.Guild.Icon).Name);
            TierRankRequirementBadgeFrame.SetActive(true);
            TierRankRequirementIcon.gameObject.SetActive(false);
        }
        else
        {
            TierRankRequirementBadge.gameObject.SetActive(false);
            TierRankRequirementBadgeFrame.SetActive(false);
            TierRankRequirementIcon.gameObject.SetActive(true);
            if (eventData.RankAsset != null)
            {
                TierRankRequirementIcon.LoadAsset(eventData.RankAsset, "Prefabs/", "Prefabs/LoadWheel");
            }
            else
            {
                TierRankRequirementIcon.LoadAsset("EventRankIcon", 0, "Prefabs/", "Prefabs/LoadWheel");
            }
        }

        if (eventData.PointsAsset != null)
        {
            TierPointsRequirementIcon.LoadAsset(eventData.PointsAsset, "Prefabs/", "Prefabs/LoadWheel");
        }
        else
        {
            TierPointsRequirementIcon.LoadAsset("EventPointsIcon", 0, "Prefabs/", "Prefabs/LoadWheel");
        }

        RewardTiersContainer.Clear();
        bool selected = false;
        // Rows are built in ascending Tier order. Rows with both a rank and a points requirement
        // use RewardTierPrefab2, all others RewardTierPrefab1.
        foreach (ServiceEventRewardData eventReward in eventData.EventRewards.OrderBy(x => x.Tier))
        {
            GameObject prefab = (eventReward.MinRank > 0 && eventReward.MinPoints > 0) ? RewardTierPrefab2 : RewardTierPrefab1;
            EventRewardTier rewardTier = Instantiate(prefab).GetComponent<EventRewardTier>();
            rewardTier.init(eventReward, false);
            // The lambda captures this row, so a tap selects exactly it.
            rewardTier.SetOnTap(rewardData =>
            {
                SelectTier(rewardTier);
            });

            // Only the first qualifying row, the best tier reached, is highlighted; once one is
            // highlighted, later rows are left unhighlighted.
            if (!selected)
            {
                bool highRankMeetsRequirement = eventReward.MinRank == 0 || (_rank > 0 && _rank <= eventReward.MinRank);
                rewardTier.IsHighlighted = highRankMeetsRequirement && _points >= rewardTier.model.MinPoints;
                selected = rewardTier.IsHighlighted;
            }

            RewardTiersContainer.AddLayout(rewardTier.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
        }
        RewardTiersScroller.ContentLength = RewardTiersContainer.GetInnerSize().y;
    }

    /// <summary>
    /// Milestone version of InitTiersTab. The default selection is the largest qualifying Tier,
    /// starting from 1: with milestones 1 to 3 and qualification for 1 and 2 it is 2, and with none
    /// it stays 1. Rows keep the stored list order, and every qualifying row is highlighted, not
    /// just one.
    /// </summary>
    private void InitMilestonesTab()
    {
        PopulateRewardsScroller(_nextMilestone, MilestoneRewardsScroller, MilestoneRewardsContainer);
        _selectedMilestoneIndex = 1;
        for (int i = 0; i < eventData.MilestoneRewards.Count; i++)
        {
            ServiceEventRewardData reward = eventData.MilestoneRewards[i];
            bool highEnough = reward.MinRank == 0 || (_rank > 0 && _rank <= reward.MinRank);
            bool meetsPoints = highEnough && _points >= reward.MinPoints;
            if (meetsPoints && _selectedMilestoneIndex < reward.Tier)
            {
                _selectedMilestoneIndex = reward.Tier;
            }
        }

        MilestoneTiersContainer.Clear();
        foreach (ServiceEventRewardData eventReward in eventData.MilestoneRewards)
        {
            GameObject prefab = (eventReward.MinRank > 0 && eventReward.MinPoints > 0) ? RewardTierPrefab2 : RewardTierPrefab1;
            EventRewardTier rewardTier = Instantiate(prefab).GetComponent<EventRewardTier>();
            rewardTier.init(eventReward, true);
            rewardTier.SetOnTap(rewardData =>
            {
                SelectTier(rewardTier);
            });

            bool highRankMeetsRequirement = eventReward.MinRank == 0 || (_rank > 0 && _rank <= eventReward.MinRank);
            rewardTier.IsHighlighted = highRankMeetsRequirement && _points >= rewardTier.model.MinPoints;
            MilestoneTiersContainer.AddLayout(rewardTier.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
        }
        MilestoneTiersScroller.ContentLength = MilestoneTiersContainer.GetInnerSize().y;
    }

    /// <summary>
    /// Marks one row selected and shows its details: title, status message, requirement rows and
    /// reward list. Tapping the already selected row does nothing.
    /// </summary>
    private void SelectTier(EventRewardTier tier)
    {
        if (_selectedTierOrMilestone == tier)
        {
            return;
        }

        if (_selectedTierOrMilestone != null)
        {
            _selectedTierOrMilestone.IsSelected = false;
        }
        _selectedTierOrMilestone = tier;
        _selectedTierOrMilestone.IsSelected = true;

        RewardDetailsContainer.SetActive(true);
        TierTitleText.text = tier.TitleText.text + " " + "Rewards".LocalizeUI();
        string tierInfo = string.Empty;
        // Status text appears only for highlighted rows; the tier message depends on whether the
        // event has ended and whether rewards were claimed, while the milestone message is fixed.
        if (tier.IsHighlighted)
        {
            if (RewardsSubTabGroup.SelectedIndex == (int)RewardsSubTabs.TIERS)
            {
                if (timeLeftInEvent <= 0f)
                {
                    tierInfo = eventData.HasClaimed ? "Event Rewards Claimed!".LocalizeUI() : "Rewards will be given out soon!".LocalizeUI();
                }
                else
                {
                    tierInfo = "Claim Rewards When the Event Ends!".LocalizeUI();
                }
            }
            else if (RewardsSubTabGroup.SelectedIndex == (int)RewardsSubTabs.MILESTONES)
            {
                tierInfo = "Milestone Rewards Claimed!".LocalizeUI();
            }
        }
        TierMessageText.text = tierInfo;

        // Counts the shown requirements so the rows can be placed: with two, rank sits at x -2.2
        // and points at 0.25; with one they sit at -0.7 and -0.85.
        int requirements = 0;

        if (tier.model.MinRank > 0)
        {
            TierRankRequirement.SetActive(true);
            string rankRange = "#" + tier.model.MinRank;
            if (tier.model.MaxRank > 0 && tier.model.MaxRank < tier.model.MinRank)
            {
                rankRange = string.Format("#{0}-{1}", tier.model.MaxRank, tier.model.MinRank);
            }
            TierRankRequirementText.text = rankRange;

            requirements++;
        }
        else
        {
            TierRankRequirement.SetActive(false);
        }

        if (tier.model.MinPoints > 0)
        {
            TierPointsRequirementProgress.gameObject.SetActive(true);
            TierPointsRequirementProgress.MaxValue = tier.model.MinPoints;
            TierPointsRequirementProgress.Value = _points;

            requirements++;
        }
        else
        {
            TierPointsRequirementProgress.gameObject.SetActive(false);
        }

        // The y comes from the overview's requirement rows minus REQUIREMENT_OBJECT_OFFSET, so an
        // overview row at y 1.0 puts the detail row at 1.06.
        TierRankRequirement.transform.localPosition = new Vector3(requirements > 1 ? -2.2f : -0.7f, RankRequirement.transform.localPosition.y - REQUIREMENT_OBJECT_OFFSET, RankRequirement.transform.localPosition.z);
        TierPointsRequirementProgress.transform.localPosition = new Vector3(requirements > 1 ? 0.25f : -0.85f, PointsRequirement.transform.localPosition.y - REQUIREMENT_OBJECT_OFFSET, PointsRequirement.transform.localPosition.z);

        RewardsContainer.Clear();
        // Rewards follow the model's Ordered list. Card rewards open a max-fusion preview built
        // from the card view inside the reward; other rewards show their description.
        foreach (ServiceEventRewardData.RewardOrder order in tier.model.Ordered)
        { 
            EventRewardView eventReward = Instantiate(RewardPrefab).GetComponent<EventRewardView>();
            eventReward.init(tier.model, order.Type, order.Index);
            RewardsContainer.AddLayout(eventReward.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());

            if (order.Type == EventRewardView.RewardType.Card)
            {
                eventReward.SetOnTap(a => 
                {
                    CardViewFull c = eventReward.RewardContainer.GetComponentInChildren<CardViewFull>();
                    ServiceCardData cardData = new ServiceCardData(c.cardID, c.level);
                    MaxFusionPreviewPopup popup = Managers.Popup.Load<MaxFusionPreviewPopup>(MaxFusionPreviewPopupPrefab);
                    popup.Init(cardData, c).Show();
                });
            }
            else
            {
                eventReward.SetOnTap(a =>
                {
                    Managers.Popup.Message(eventReward.Description);
                });
            }
        }
        // This list scrolls horizontally, so its length is the x size and the scroll is reset to
        // the start.
        RewardsScroller.ContentLength = RewardsContainer.GetInnerSize().x;
        Vector3 p = RewardsScroller.contentContainer.transform.localPosition;
        p.x = 0;
        RewardsScroller.contentContainer.transform.localPosition = p;
    }

    /// <summary>
    /// Once set to a non-null callback, the built-in challenge and guild war flows are bypassed on
    /// fight.
    /// </summary>
    public void SetOnFight(Action callback)
    {
        _onFight = callback;
    }

    /// <summary>
    /// Without an override, the challenge flow and the guild war flow each run when their flag is
    /// set, in that order; with neither flag nothing happens.
    /// </summary>
    private void OnFight()
    {
        if (_onFight != null)
        {
            _onFight();
            return;
        }

        if (_isChallenge)
        {
            OnFightChallenge();
        }
        if (_isGuildWar)
        {
            OnFightGuildWar();
        }
    }

    /// <summary>
    /// Gate checks run in order, and each failure shows a message and stops: not started, ended,
    /// hero requirement, energy. Only after all pass does the one-time dialog or StartChallenge
    /// run.
    /// </summary>
    private void OnFightChallenge()
    {
        if (eventData.StartTime > GameTime.seconds)
        {
            Managers.Popup.Message(LocalizationUtil.LocalizeMessage("Challenge starts soon!"));
            return;
        }
        if (eventData.EndTime < GameTime.seconds)
        {
            Managers.Popup.Message(LocalizationUtil.LocalizeMessage("Challenge has ended."));
            return;
        }

        // needsHero and needsIP are true when the event has no such requirement. A block happens
        // when one requirement is set and unmet while the other is absent, or when both are set
        // and both unmet. Example: hero requirement 5, type requirement 3, commander card 5 of
        // type 7 passes, because the hero requirement is met.
        bool needsHero = eventData.HeroRequirement == 0;
        bool needsHeroDoesntMeet = eventData.HeroRequirement != 0 && eventData.HeroRequirement != Managers.Deck.CurrentDeckCommander.CardID;
        bool needsIP = eventData.HeroIPRequirement == 0;
        bool needsIPDoesntMeet = eventData.HeroIPRequirement != 0 && eventData.HeroIPRequirement != Managers.Deck.CurrentDeckCommander.BaseCard.Type;
        if ((needsHeroDoesntMeet && needsIP) || (needsIPDoesntMeet && needsHero) || (needsHeroDoesntMeet && needsIPDoesntMeet))
        {
            string reqMsg = string.Empty;
            int reqID = 0;
            bool isIP = false;
            // An unmet hero requirement takes precedence in the message; otherwise the unit type
            // requirement is reported.
            if (needsHeroDoesntMeet)
            {
                reqMsg = LocalizationUtil.LocalizeMessage("You must set your hero to {x} for this challenge!", "Hero Req Message");
                reqMsg = reqMsg.Replace("{x}", Managers.Card.GetCardByID(eventData.HeroRequirement).Name);
                reqID = eventData.HeroRequirement;
                isIP = false;
            }
            else
            {
                reqMsg = LocalizationUtil.LocalizeMessage("You must use a {x} hero for this challenge!", "Hero IP Req Message");
                reqMsg = reqMsg.Replace("{x}", Managers.Card.GetUnitTypeByID(eventData.HeroIPRequirement).Name);
                reqID = eventData.HeroIPRequirement;
                isIP = true;
            }
            EventRequirementPopup p = Managers.Popup.Load<EventRequirementPopup>();
            p.Init(reqMsg, reqID, isIP).Show();
            return;
        }

        // Too little energy offers a paid refill when the refill has a cost, or tells the player
        // to wait for the named energy when the cost is 0 or less.
        if (eventData.ChallengeData.Energy < eventData.ChallengeData.BattleEnergyCost)
        {
            int refillCost = eventData.ChallengeData.EnergyRefillCost;
            string energyName = eventData.ChallengeData.EnergyName;
            if (refillCost > 0)
            {
                RechargePopup popup = Managers.Popup.Load<RechargePopup>();
                popup.Init(refillCost, energyName,
                    () =>
                    {
                        Managers.Store.RechargeChallengeEnergy(eventData.ChallengeData.ChallengeID);
                    }).Show();
            }
            else
            {
                string msg = LocalizationUtil.LocalizeMessage("Wait for {x} to refill!", "Challenge Wait Message");
                msg = msg.Replace("{x}", energyName);
                Managers.Popup.Message(msg);
            }
            return;
        }

        // The speech is marked as shown before it opens, so it appears once per challenge; the
        // battle starts when the speech popup hides.
        if (!Managers.Challenge.HasDisplayedDialog(eventData.ChallengeData.ChallengeID))
        {
            if (eventData.ChallengeData.Speech != null)
            {
                Managers.Challenge.SetDisplayedDialog(eventData.ChallengeData.ChallengeID);
                CharacterSpeechPopup popup = Managers.Popup.Load<CharacterSpeechPopup>().Init(eventData.ChallengeData.Speech.Lines, false);
                popup.setOnHide(_ =>
                {
                    StartChallenge();
                });
                popup.Show();
            }
            else
            {
                StartChallenge();
            }
        }
        else
        {
            StartChallenge();
        }
    }

    /// <summary>
    /// Starts the challenge at _currentChallengeLevel. On success all popups are hidden before the
    /// combat screen opens; screen touch is re-enabled in either case.
    /// </summary>
    private void StartChallenge()
    {
        // Input is blocked while the server starts the battle. On failure the loading popup
        // closes and input is enabled again.
        IsTouchEnabled = false;
        Managers.Screen.TouchEnabled = false;
        LoadingPopup loading = Managers.Popup.Loading("Loading...".LocalizeUI("Loading..."));
        Managers.Challenge.StartChallenge(eventData.ChallengeData.ChallengeID, _currentChallengeLevel, res => {
            if (res.Response.Result)
            {
                Managers.Popup.HideAllPopups();
                Managers.Screen.NavigateTo(TScreen.Combat);
            }
            else
            {
                loading.Hide();
                IsTouchEnabled = true;
            }
            Managers.Screen.TouchEnabled = true;
        });
    }

    /// <summary>
    /// Does nothing without guild war data or with zero energy. A failed start is reported as an
    /// invalid deck; choosing the action registers a hide handler, so the deck editor opens only
    /// after the popup closes.
    /// </summary>
    private void OnFightGuildWar()
    {
        ServiceGuildWarData guildWarData = eventData.GuildWarData;
        if (guildWarData == null || guildWarData.Energy == 0)
        {
            return;
        }

        IsTouchEnabled = false;
        LoadingPopup loading = Managers.Popup.Loading("Loading...".LocalizeUI("Loading..."));
        Managers.GuildWar.FightGuildWar(res => {
            loading.Hide();
            if (res.Response.Result)
            {
                Managers.Screen.NavigateTo(TScreen.Combat);
            }
            else
            {
                IsTouchEnabled = true;
                CallToActionPopup popup = Managers.Popup.Load<CallToActionPopup>();
                popup.Init("Invalid Deck".LocalizeUI(), "Your active deck is not valid.".LocalizeUI(), "Edit Deck".LocalizeUI(), "icon_pack1");
                popup.setOnAction(y =>
                {
                    popup.setOnHide(_ =>
                    {
                        Managers.Screen.NavigateTo(TScreen.EditDeck);
                    });
                });
                popup.Show();
            }
        });
    }

    /// <summary>
    /// Rebuilds a horizontal reward strip in a fixed order: cards, packs, leader token, coins,
    /// gems, salvage, then items. Currency-style rewards appear only when their amount is above
    /// zero. Every tap shows the reward's description except cards, which open the max-fusion
    /// preview. rewardData must be non-null, which placement ensures for non-empty lists.
    /// </summary>
    private void PopulateRewardsScroller(ServiceEventRewardData rewardData, tk2dUIScrollableArea scroller, tk2dUILayoutContainerSizer container)
    {
        container.Clear();
        for (int i = 0; i < rewardData.Cards.Count; i++)
        {
            EventRewardView eventReward = Instantiate(RewardPrefab).GetComponent<EventRewardView>();
            eventReward.init(rewardData, EventRewardView.RewardType.Card, i);
            container.AddLayout(eventReward.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
            eventReward.SetOnTap(a => 
                {
                    CardViewFull c = eventReward.RewardContainer.GetComponentInChildren<CardViewFull>();
                    ServiceCardData cardData = new ServiceCardData(c.cardID, c.level);
                    MaxFusionPreviewPopup popup = Managers.Popup.Load<MaxFusionPreviewPopup>(MaxFusionPreviewPopupPrefab);
                    popup.Init(cardData, c).Show();
                });
        }
        for (int i = 0; i < rewardData.Packs.Count; i++)
        {
            EventRewardView eventReward = Instantiate(RewardPrefab).GetComponent<EventRewardView>();
            eventReward.init(rewardData, EventRewardView.RewardType.Pack, i);
            container.AddLayout(eventReward.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
            eventReward.SetOnTap(a => 
                {
                    Managers.Popup.Message(eventReward.Description);
                });
        }
        if (rewardData.LeaderXP > 0)
        {
            EventRewardView eventReward = Instantiate(RewardPrefab).GetComponent<EventRewardView>();
            eventReward.init(rewardData, EventRewardView.RewardType.LeaderToken, 0);
            container.AddLayout(eventReward.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
            eventReward.SetOnTap(a => 
                {
                    Managers.Popup.Message(eventReward.Description);
                });
        }

        if (rewardData.SoftCurrency > 0)
        {
            EventRewardView eventReward = Instantiate(RewardPrefab).GetComponent<EventRewardView>();
            eventReward.init(rewardData, EventRewardView.RewardType.Coins, 0);
            container.AddLayout(eventReward.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
            eventReward.SetOnTap(a => 
                {
                    Managers.Popup.Message(eventReward.Description);
                });
        }
        if (rewardData.HardCurrency > 0)
        {
            EventRewardView eventReward = Instantiate(RewardPrefab).GetComponent<EventRewardView>();
            eventReward.init(rewardData, EventRewardView.RewardType.Gems, 0);
            container.AddLayout(eventReward.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
            eventReward.SetOnTap(a => 
                {
                    Managers.Popup.Message(eventReward.Description);
                });
        }
        if (rewardData.SalvagePoints > 0)
        {
            EventRewardView eventReward = Instantiate(RewardPrefab).GetComponent<EventRewardView>();
            eventReward.init(rewardData, EventRewardView.RewardType.Salvage, 0);
            container.AddLayout(eventReward.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
            eventReward.SetOnTap(a => 
                {
                    Managers.Popup.Message(eventReward.Description);
                });
        }
        for (int i = 0; i < rewardData.Items.Count; i++)
        {
            EventRewardView eventReward = Instantiate(RewardPrefab).GetComponent<EventRewardView>();
            eventReward.init(rewardData, EventRewardView.RewardType.Item, i);
            container.AddLayout(eventReward.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
            eventReward.SetOnTap(a => 
                {
                    Managers.Popup.Message(eventReward.Description);
                });
        }
        // Horizontal strip: the length comes from the x size, and the scroll is reset to the first
        // reward.
        scroller.ContentLength = container.GetInnerSize().x;
        Vector3 p = scroller.contentContainer.transform.localPosition;
        p.x = 0f;
        scroller.contentContainer.transform.localPosition = p;
    }

    /// <summary>
    /// Runs on EVENTS_UPDATED. Only the stored data is replaced; nothing already built is redrawn
    /// here, and the swap is skipped when the lookup for this event ID does not evaluate true.
    /// </summary>
    private void RefreshData()
    {
        if (eventData == null)
        {
            return;
        }

        ServiceEventData newEvent = Managers.Events.GetEvent(eventData.EventID);

        if (newEvent)
        {
            this.eventData = newEvent;
        }
    }

    /// <summary>
    /// Each of the three effect handlers guards its index by the effect count; an effect with
    /// affected cards opens the card list, otherwise its description is shown.
    /// </summary>
    private void ShowBGEffect1Info()
    {
        if (eventData.ChallengeData != null && eventData.ChallengeData.BattlegroundEffects.Count > 0)
        {
            if (!AssetUtils.IsNullOrEmpty(eventData.ChallengeData.BattlegroundEffects[0].AffectedCards))
            {
                BGEAffectedCardsPopup popup = Managers.Popup.Load<BGEAffectedCardsPopup>();
                popup.Init(eventData.ChallengeData.BattlegroundEffects[0]).Show();
            }
            else
            {
                Managers.Popup.Message(eventData.ChallengeData.BattlegroundEffects[0].Description);
            }
        }
    }

    private void ShowBGEffect2Info()
    {
        if (eventData.ChallengeData != null && eventData.ChallengeData.BattlegroundEffects.Count > 1)
        {
            if (!AssetUtils.IsNullOrEmpty(eventData.ChallengeData.BattlegroundEffects[1].AffectedCards))
            {
                BGEAffectedCardsPopup popup = Managers.Popup.Load<BGEAffectedCardsPopup>();
                popup.Init(eventData.ChallengeData.BattlegroundEffects[1]).Show();
            }
            else
            {
                Managers.Popup.Message(eventData.ChallengeData.BattlegroundEffects[1].Description);
            }
        }
    }

    private void ShowBGEffect3Info()
    {
        if (eventData.ChallengeData != null && eventData.ChallengeData.BattlegroundEffects.Count > 2)
        {
            if (!AssetUtils.IsNullOrEmpty(eventData.ChallengeData.BattlegroundEffects[2].AffectedCards))
            {
                BGEAffectedCardsPopup popup = Managers.Popup.Load<BGEAffectedCardsPopup>();
                popup.Init(eventData.ChallengeData.BattlegroundEffects[2]).Show();
            }
            else
            {
                Managers.Popup.Message(eventData.ChallengeData.BattlegroundEffects[2].Description);
            }
        }
    }

    /// <summary>
    /// GUILD_WARS-format wars get the rules popup, hidden automatically after 5 seconds; every
    /// other event shows PointsDesc as a plain message.
    /// </summary>
    private void ShowGuildWarInfo()
    {
        if (_isGuildWar && eventData.GuildWarData.VictoryPointFormat == (int)ServiceGuildWarData.Format.GUILD_WARS)
        {
            GuildWarInfoPopup popup = Managers.Popup.Load<GuildWarInfoPopup>();
            popup.Init(eventData.PointsDesc, "New Rules for Rumble".LocalizeUI(), Managers.Player.ConfigData.GuildWarForumPostURL);
            popup.Show();
            StartCoroutine(Managers.Popup.AutoHidePopup(popup, 5f));
        }
        else
        {
            Managers.Popup.Message(eventData.PointsDesc);
        }
    }

    /// <summary>
    /// Previous is offered above level 1 and Next below ChallengeData.Level, so the buttons keep
    /// the level between 1 and that level.
    /// </summary>
    private void UpdateChallengeLevel()
    {
        if (!_isChallenge)
        {
            return;
        }

        LevelText.text = "Level:".LocalizeUI() + " " + _currentChallengeLevel;
        BattleRewards.UpdateLevel();
        PreviousLevelButton.SetActive(_currentChallengeLevel > 1);
        NextLevelButton.SetActive((_currentChallengeLevel < eventData.ChallengeData.Level));
    }

    /// <summary>
    /// The exact level is stored; Init treats a stored 0 as the highest level.
    /// </summary>
    public void PreviousChallengeLevel()
    {
       _currentChallengeLevel--;
       PlayerPrefs.SetInt("ChallengeLevel_" + eventData.EventID, _currentChallengeLevel);
       UpdateChallengeLevel();
    }

    public void NextChallengeLevel()
    {
        _currentChallengeLevel++;
        // Reaching the highest level stores 0 instead of the number, so a later Init follows
        // ChallengeData.Level even if it has grown. Example: moving to level 4 of 4 stores 0; if
        // the challenge later reports level 5, the popup opens at 5.
        PlayerPrefs.SetInt("ChallengeLevel_" + eventData.EventID, _currentChallengeLevel == eventData.ChallengeData.Level ? 0 : _currentChallengeLevel);
        UpdateChallengeLevel();
    }

    /// <summary>
    /// Names ChallengeData.Level as the level to beat.
    /// </summary>
    public void ShowLevelSelectionInfo()
    {
        if (!_isChallenge)
        {
            return;
        }

        string message = LocalizationUtil.LocalizeMessage("Beat level {x} to unlock the next level.", "Unlock Next Challenge Level Message");
        message = message.Replace("{x}", eventData.ChallengeData.Level.ToString());
        Managers.Popup.Message(message);
    }

    /// <summary>
    /// Picks help text by event type, then by tab: guild ranking events vary by tab, sieges have
    /// one text, and other events have text only on the Rewards tab. Any other case passes an empty
    /// message on.
    /// </summary>
    public void OnInfoTap()
    {
        string message = string.Empty;
        if (eventData.Type == (int)ServiceEventData.EventType.GUILD_RANKING)
        {
            switch (Tabs.SelectedIndex)
            {
                case (int)PopupTabs.Overview:
                    message = LocalizationUtil.LocalizeMessage("Earn the most points and the highest ranking with your guild to unlock the best rewards at the end of the event! Once your rankings turn white, it means you’re eligible for that reward tier, but make sure to keep your Guild placements as!", "Guild Reward Info Message");
                    break;
                case (int)PopupTabs.Rankings:
                    message = LocalizationUtil.LocalizeMessage("Earn extra rewards along the way just for competing in the Rumble. For each tier you unlock, you’ll be rewarded with a new set of prizes.", "Guild Milestone Info Message");
                    break;
            }
        }
        else if (eventData.Type == (int)ServiceEventData.EventType.GUILD_SIEGE)
        {
            message = LocalizationUtil.LocalizeMessage("Earn the highest ranking with your guild to unlock the best rewards! Once your rankings turn white, it means you’re eligible for that reward tier if you win!", "Guild Siege Info Message");
        }
        else if (Tabs.SelectedIndex == (int)PopupTabs.Rewards)
        {
            switch (RewardsSubTabGroup.SelectedIndex)
            {
                case (int)RewardsSubTabs.TIERS:
                    message = LocalizationUtil.LocalizeMessage("Earn special rewards depending on your Rank in this challenge. Make sure to keep fighting to keep your rank high!", "Challenge Reward Info Message");
                    break;
                case (int)RewardsSubTabs.MILESTONES:
                    message = LocalizationUtil.LocalizeMessage("Use your event currency to trade for great prizes and special packs!", "Challenge Prize Info Message");
                    break;
            }
        }
        Managers.Popup.Message(message, null, null, 0f);
    }

    /// <summary>
    /// Broadcasts a request to show this event's store item, tagged with the thumbnail source name.
    /// </summary>
    public void OnStoreItemTap()
    {
        Messenger<int, string>.Broadcast("DISPLAY_STORE_ITEM", eventData.StoreItem, "store_thumbnail");
    }

    /// <summary>
    /// Zero means the rank display's base position has not been captured yet; LoadEventDetails
    /// fills it on first use.
    /// </summary>
    private Vector3 _rankPosition = new Vector3(0, 0, 0);
}
