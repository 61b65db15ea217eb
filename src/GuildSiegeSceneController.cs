/*
 * Runs the guild siege screen. It listens for screen and siege messages, and on each status or
 * history update it hides every widget, then shows only the ones that fit the current siege phase,
 * whether the guild is taking part, and the player's guild rank. When the screen transitions in, a
 * timer checks the phase once a second. If the phase has changed and no popup is open, it fetches
 * the status again behind a loading popup. Popups are loaded once in Start and kept after they
 * hide. Button handlers open them or call the siege, deck and guild managers, and they lock touch
 * until the manager's callback returns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LanviMex.Utils;
using UnityEngine;
using Newtonsoft.Json;

public class GuildSiegeSceneController : MonoBehaviour
{
  public GuildSiegeMatchDisplay CurrentMatchDisplay;
  public GuildSiegeVictoryDefeat VictoryDefeat;

  public GameObject PlayerIslandsContainer;
  public GameObject OpponentIslandsContainer;
  public GuildSiegeIsland[] PlayerIslands;
  public GuildSiegeIsland[] OpponentIslands;

  public GameObject OpponentWaitingText;
  public GameObject OfficerWaitingText;

  public tk2dUIProgressBar EnergyBar;
  public GameObject JoinPic;
  public tk2dUIItem JoinButton;
  public tk2dUIItem ChangeButton;
  public tk2dUIItem DeckButton;

  public GameObject PopupButtons;
  public GameObject PlayerRankingsTab;
  public GameObject OpponentRankingsTab;

  public GuildChatButton GuildChatButton;

  public TMPro.TextMeshPro PlayerGuildName;
  public tk2dSprite PlayerGuildFlag;
  public TMPro.TextMeshPro OppGuildName;
  public tk2dSprite OppGuildFlag;

  /// <summary>
  /// Wraps the screen manager's global flag, so setting it false blocks input for the whole screen;
  /// each path that clears it must set it back.
  /// </summary>
  bool touchEnabled
  {
    get
    {
      return Managers.Screen.TouchEnabled;
    }
    set
    {
      Managers.Screen.TouchEnabled = value;
    }
  }

  /// <summary>
  /// _eventData and _siegeData are read from the siege manager on each render; _eventPhase holds
  /// the last phase seen, by the render or by EventTimer.
  /// </summary>
  ServiceEventData _eventData;
  ServiceSiegeStatusData _siegeData;
  TSiegePhase _eventPhase;

  /// <summary>
  /// The status and history messages both lead to the same full re-render.
  /// </summary>
  void Awake()
  {
    Messenger.AddListener("SCREEN_TRANSITION_IN", ScreenTransitionIn);
    Messenger.AddListener("SCREEN_TRANSITION_OUT", ScreenTransitionOut);

    Messenger.AddListener("SCREEN_INITIALIZED", OnScreenInitialized);
    Messenger.AddListener("SCREEN_LOADED", OnScreenLoaded);

    Messenger.AddListener("GUILD_SIEGE_STATUS_UPDATED", OnGuildSiegeStatusUpdated);
    Messenger.AddListener("GUILD_SIEGE_HISTORY_UPDATED", OnGuildSiegeStatusUpdated); // and the history was updated, re-render the display now


    Messenger.AddListener("BACK_BUTTON_PRESSED", GoBack);
  }

  /// <summary>
  /// Removes every listener added in Awake, so Messenger does not call into a destroyed controller.
  /// </summary>
  void OnDestroy()
  {
    Messenger.RemoveListener("SCREEN_TRANSITION_IN", ScreenTransitionIn);
    Messenger.RemoveListener("SCREEN_TRANSITION_OUT", ScreenTransitionOut);

    Messenger.RemoveListener("SCREEN_INITIALIZED", OnScreenInitialized);
    Messenger.RemoveListener("SCREEN_LOADED", OnScreenLoaded);

    Messenger.RemoveListener("GUILD_SIEGE_STATUS_UPDATED", OnGuildSiegeStatusUpdated);
    Messenger.RemoveListener("GUILD_SIEGE_HISTORY_UPDATED", OnGuildSiegeStatusUpdated);

    Messenger.RemoveListener("BACK_BUTTON_PRESSED", GoBack);
  }

  // Use this for initialization
  void Start()
  {
    // Starts with everything hidden, so nothing shows until the first status update decides what
    // fits.
    CurrentMatchDisplay.gameObject.SetActive(false);
    VictoryDefeat.gameObject.SetActive(false);

    PlayerIslandsContainer.SetActive(false);
    OpponentIslandsContainer.gameObject.SetActive(false);
    OpponentWaitingText.SetActive(false);
    OfficerWaitingText.SetActive(false);
    EnergyBar.gameObject.SetActive(false);
    JoinButton.gameObject.SetActive(false);
    ChangeButton.gameObject.SetActive(false);
    PopupButtons.SetActive(false);
    PlayerRankingsTab.SetActive(false);
    OpponentRankingsTab.SetActive(false);

    

    // Each popup is loaded once here and reused by the handlers below, so these fields stay null
    // until Start has run.
    _infoPopup = Managers.Popup.Load<EventInfoPopup>();
    _infoPopup.DontDestroyOnHide = true; // the reward popup has to persist longer to show it's post popup

    _deckPopup = Managers.Popup.Load<DeckSelectPopup>().Init();
    // OnDeckPopupHide saves the chosen deck when this popup closes.
    _deckPopup.setOnHide(OnDeckPopupHide);
    _deckPopup.DontDestroyOnHide = true;

    _islandPopup = Managers.Popup.Load<GuildSiegeIslandPopup>();
    _islandPopup.DontDestroyOnHide = true;

    GuildChatButton.SetOnAction(ShowGuildChatPopup);

    if (Managers.GuildSiege.SiegeEvent != null)
      Managers.GuildSiege.MarkGuildSiegeAsSeen(Managers.GuildSiege.SiegeEvent.EventID);
  }

  void OnScreenInitialized()
  {
    StartCoroutine(StartRoutine());
  }

  void OnScreenLoaded()
  {

  }

  /// <summary>
  /// Finishes in one frame: it turns touch back on and tells listeners the scene is ready.
  /// </summary>
  IEnumerator StartRoutine()
  {
    touchEnabled = true;

    Messenger.Broadcast("SCENE_READY");

    yield break;
  }

  void ScreenTransitionIn()
  {
    // Touch is cleared here, but TransitionInAnimation turns it back on at once.
    touchEnabled = false;
    StartCoroutine(TransitionInAnimation());
  }

  void ScreenTransitionOut()
  {
    touchEnabled = false;
    StartCoroutine(TransitionOutAnimation());
  }

  IEnumerator TransitionInAnimation()
  {
    touchEnabled = true;

    // Requests history only when the manager has none cached.
    if (Managers.GuildSiege.SiegeHistory.Count == 0)
      Managers.GuildSiege.GetGuildSiegeHistory();

    // Starts the phase poll, which loops until this component stops running its coroutines.
    StartCoroutine(EventTimer());

    yield break;
  }

  IEnumerator TransitionOutAnimation()
  {
    yield break;
  }

  void RefreshSiegeStatus()
  {
    StartCoroutine(RefreshRoutine());
  }

  /// <summary>
  /// Keeps touch locked and the loading popup up until every request has finished; when the siege
  /// is Over, the cycling challenges are updated first and the status is fetched after.
  /// </summary>
  IEnumerator RefreshRoutine()
  {
    touchEnabled = false;
    LoadingPopup loading = Managers.Popup.Loading("", null, null, true);

    if (Managers.GuildSiege.GetSiegePhase() == TSiegePhase.Over)
    { // update cycling event info, new rewards should be waiting for us
      yield return Managers.Events.UpdateCyclingChallenges();
    }

    yield return Managers.GuildSiege.GetGuildSiegeStatus();

    touchEnabled = true;
    loading.Hide();
  }

  /// <summary>
  /// Rebuilds the view from scratch: it hides everything first so that nothing shown for an earlier
  /// phase is left on screen.
  /// </summary>
  void OnGuildSiegeStatusUpdated()
  {
    CurrentMatchDisplay.gameObject.SetActive(false);
    VictoryDefeat.gameObject.SetActive(false);
    OpponentWaitingText.SetActive(false);
    OfficerWaitingText.SetActive(false);
    EnergyBar.gameObject.SetActive(false);
    JoinButton.gameObject.SetActive(false);
    PlayerIslandsContainer.SetActive(false);
    OpponentIslandsContainer.SetActive(false);
    ChangeButton.gameObject.SetActive(false);
    PlayerRankingsTab.SetActive(false);
    OpponentRankingsTab.SetActive(false);
    PopupButtons.SetActive(false);
    JoinPic.gameObject.SetActive(false);

    // Leaders count as officers for joining and for changing islands.
    bool isOfficer = (Managers.Guild.PlayerIsOfficer || Managers.Guild.PlayerIsLeader);
    _eventData = Managers.GuildSiege.SiegeEvent;
    _siegeData = Managers.GuildSiege.SiegeStatus;

    // With no event or status, every widget stays hidden, including PopupButtons.
    if (_siegeData == null || _eventData == null)
    {
      return;
    }

    CurrentMatchDisplay.gameObject.SetActive(true);
    CurrentMatchDisplay.initialize(_eventData, _siegeData, 0, 0);
    PopupButtons.SetActive(true);

    _eventPhase = Managers.GuildSiege.GetSiegePhase();
    // Islands can be edited only outside Battle, Scoring and Ended; for example, in OptIn
    // modifiable is true, and in Battle it is false.
    bool modifiable = (_eventPhase != TSiegePhase.Battle && _eventPhase != TSiegePhase.Scoring && _eventPhase != TSiegePhase.Ended);

    // Guild name panels are shown only in Matchmaking and OptIn, because the results carry this
    // information later.
    PlayerGuildName.transform.parent.gameObject.SetActive(false);
    OppGuildName.transform.parent.gameObject.SetActive(false);

    if (_eventPhase == TSiegePhase.Matchmaking || _eventPhase == TSiegePhase.OptIn)
    { // info will be sent along with results so we'll just look at _eventPhase until then to determine what to display
      PlayerGuildName.transform.parent.gameObject.SetActive(true);
      PlayerGuildName.text = Managers.Guild.Guild.Name;
      PlayerGuildFlag.SetSprite(Managers.Guild.GetIcon(Managers.Guild.Guild.Icon).Name);

      // An OpponentGuildID of 0 means there is no opponent yet, so only the player's own guild is
      // shown.
      if (_siegeData.IsParticipating && _siegeData.OpponentGuildID != 0)
      { // display your own guild icon and opponent guild icon
        OppGuildName.transform.parent.gameObject.SetActive(true);
        OppGuildName.text = _siegeData.OpponentGuildName;
        OppGuildFlag.SetSprite(Managers.Guild.GetIcon(_siegeData.OpponentGuildIcon).Name);
      }
    }

    // Three exclusive cases: a finished event (win/loss for participants), an open opt-in the
    // guild has not joined, and all other phases.
    if (_eventPhase == TSiegePhase.Ended || _eventPhase == TSiegePhase.Scoring )
    { // event ended, show win/loss
      if (_siegeData.IsParticipating)
      {
        VictoryDefeat.gameObject.SetActive(true);
        VictoryDefeat.Init(_siegeData);
      }
    }
    else if (_eventPhase == TSiegePhase.OptIn && _siegeData.IsParticipating == false)
    { // you're not in the event
      // Only officers can join; other members see a waiting message instead.
      if (isOfficer)
      {
        JoinButton.gameObject.SetActive(true);
      }
      else
      {
        OfficerWaitingText.SetActive(true);
      }

      JoinPic.SetActive(true);
    }
    else
    {
      if (_siegeData.IsParticipating)
      { // display your islands on left, theirs on right
        PlayerIslandsContainer.SetActive(true);

        // Bounded by both the island array and the location list; islands past the last location
        // are not initialised.
        for (int i = 0; i < PlayerIslands.Length; ++i)
        {
          if (i < _siegeData.Locations.Count)
          {
            PlayerIslands[i].Init(_siegeData.Locations[i], false, modifiable);
          }
        }

        EnergyBar.gameObject.SetActive(true);
        // For example, NumAttacks 3 and MaxAttacks 5 fill the bar to three fifths.
        EnergyBar.Value = _siegeData.NumAttacks;
        EnergyBar.MaxValue = _siegeData.MaxAttacks;

        // participants can select their defense deck
        DeckButton.gameObject.SetActive(true);

        if (_siegeData.IsMatched)
        { // we have an opponent
          OpponentIslandsContainer.gameObject.SetActive(true);

          // Enemy islands are passed true for the opponent flag, which OnIslandClick later reads
          // back through IsOpponent.
          for (int i = 0; i < OpponentIslands.Length; ++i)
          {
            if (i < _siegeData.EnemyLocations.Count)
            {
              OpponentIslands[i].Init(_siegeData.EnemyLocations[i], true, modifiable);
            }
          }
        }
        else
        {
          OpponentWaitingText.SetActive(true);
        }

        // officers can change their islands
        if (_eventPhase != TSiegePhase.Battle && isOfficer)
        {
          ChangeButton.gameObject.SetActive(true);
        }
      }
    }

    // Shown for any guild not taking part, whatever the phase, including after the branches above.
    if (_siegeData.IsParticipating == false) JoinPic.SetActive(true);

    if (_siegeData.IsParticipating == false)
    {
      // History updates re-enter this method through the same listener, so the flag limits the
      // request to once per controller; without it, each update could start another request.
      if (_historyUpdated == false)
      {
        _historyUpdated = true;
        Managers.GuildSiege.GetGuildSiegeHistory(); // refresh history info as well
      }
    }

    // Rankings appear during Battle for participants, and for everyone once the event is Scoring
    // or Ended.
    if ((_siegeData.IsParticipating && _eventPhase == TSiegePhase.Battle) || _eventPhase == TSiegePhase.Ended || _eventPhase == TSiegePhase.Scoring)
    { // show rankings
      PlayerRankingsTab.SetActive(true);
      OpponentRankingsTab.SetActive(true);
    }
  }

  public void GoBack()
  {
    Managers.Screen.NavigateTo(TScreen.Home);
  }

  public void ShowGuildChatPopup()
  {
    KongregateAPI kapi = KongregateAPI.GetAPI();
    kapi.Mobile.OpenKongregateWindow("guild_chat");
  }

  public void ShowHistoryPopup()
  {
    GuildSiegeHistoryPopup popup = Managers.Popup.Load<GuildSiegeHistoryPopup>();
    popup.Init();
    popup.Show();
  }

  public void OnIslandClick(tk2dUIItem button)
  {
    GuildSiegeIsland island = button.GetComponent<GuildSiegeIsland>();
    // The clicked item must carry a GuildSiegeIsland component, whose data and opponent flag set
    // up the shared island popup.
    _islandPopup.Init(_eventData, island.LocationData, island.IsOpponent).Show();
  }

  public void OnOptInClick(tk2dUIItem button)
  {
    touchEnabled = false;
    LoadingPopup loading = Managers.Popup.Loading("", null, null, false);

    // Touch and the loading popup are restored in the callback, whatever the join result.
    Managers.GuildSiege.JoinGuildSiege((x) =>
    {
      touchEnabled = true;
      loading.Hide();
    });
  }

  public void ShowRewardsPopup()
  {
    // Init comes before Show and SelectTab, so the popup reflects the current event before a tab
    // is chosen.
    _infoPopup.Init(Managers.GuildSiege.SiegeEvent);
    _infoPopup.Show();
    _infoPopup.SelectTab(EventInfoPopup.PopupTabs.Rewards);
  }

  public void ShowEventPopup()
  {
    _infoPopup.Init(Managers.GuildSiege.SiegeEvent);
    _infoPopup.Show();
    _infoPopup.SelectTab(EventInfoPopup.PopupTabs.Rankings);
  }

  public void ShowSelectDeckPopup()
  {
    // Opens with the current defense deck preselected; the result is handled in OnDeckPopupHide.
    _deckPopup.Init(Managers.Deck.CurrentSiegeDefenseDeckID, "Defense Deck Selection".LocalizeUI()).Show();
  }

  void OnDeckPopupHide(Popup popup)
  {
    // If the deck is unchanged, the method returns without a server request or a touch lock.
    if (_deckPopup.SelectedDeckID == Managers.Deck.CurrentSiegeDefenseDeckID) return;

    touchEnabled = false;
    LoadingPopup loading = Managers.Popup.Loading("", null, null, true);

    Managers.Deck.SetSiegeDefenseDeck(_deckPopup.SelectedDeckID, (x) =>
    {
      loading.Hide();
      touchEnabled = true;
    });
  }

  public void ShowIslandSelectPopup()
  {
    Managers.Popup.Load<SiegeIslandsSelectPopup>().Init(_siegeData).Show();
  }

  IEnumerator EventTimer()
  {
    // Example: _eventPhase is OptIn and the manager reports Battle. If a popup is open, the check
    // simply runs again a second later; otherwise _eventPhase becomes Battle and a refresh starts.
    TSiegePhase phase = TSiegePhase.None;

    while (true)
    {
      phase = Managers.GuildSiege.GetSiegePhase();

      // _eventPhase is updated before the refresh, so one phase change starts at most one refresh.
      if (phase != _eventPhase && Managers.Popup.popupIsOpen == false)
      {
        _eventPhase = phase;
        RefreshSiegeStatus();
      }

      yield return new WaitForSeconds(1f);
    }
  }

  public GameObject GuildSiegeMatchRankingsPopupPrefab;
  public void ShowMatchRankings()
  {
    // Loaded from the assigned prefab on each click; the field keeps the most recently opened
    // popup.
    _rankingsPopup = Managers.Popup.Load<GuildSiegeMatchRankingsPopup>(GuildSiegeMatchRankingsPopupPrefab);
    // false selects the player's guild rankings and true the opponent's; the matching tab object
    // is passed along.
    _rankingsPopup.Init(Managers.GuildSiege.SiegeEvent, false, PlayerRankingsTab).Show();
  }

  public void ShowOpponentMatchRankings()
  {
    _rankingsPopup = Managers.Popup.Load<GuildSiegeMatchRankingsPopup>(GuildSiegeMatchRankingsPopupPrefab);
    _rankingsPopup.Init(Managers.GuildSiege.SiegeEvent, true, OpponentRankingsTab).Show();
  }

  /// <summary>
  /// The guild siege tutorial's ID in the server's tutorial data.
  /// </summary>
  enum TutorialStep { GuildSiege = 780 }

  public void ShowSiegeTutorial()
  {
    // Passes the enum's numeric value as the tutorial ID.
    Managers.Tutorial.ActivateTutorial((int)TutorialStep.GuildSiege);
  }

  EventInfoPopup _infoPopup = null;
  DeckSelectPopup _deckPopup = null;
  GuildSiegeMatchRankingsPopup _rankingsPopup = null;
  GuildSiegeIslandPopup _islandPopup = null;
  /// <summary>
  /// Set once a history request has been made from the render, so non-participants trigger it only
  /// once.
  /// </summary>
  bool _historyUpdated = false;
}
