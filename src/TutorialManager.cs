/*
 * Runs tutorials defined by web-service data: it loads tutorial definitions, tracks which step
 * each unfinished tutorial is waiting on, and starts a step when a game event matches that step's
 * trigger. EventTriggered picks at most one tutorial per event. The ShowStep coroutine creates the
 * overlay container through Activate, then clears and shows messages, highlights, arrows and
 * actions. After the last step it starts CompleteTutorial, which saves completion to PlayerPrefs,
 * raises a completion event that other tutorials can chain from, and tears the overlay down.
 * Startup must run first to register for scene events, and those handlers do nothing until
 * OnAPIResponse has loaded tutorial data.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using DorvaDex.Data;

using LanviMex.Data;
using LanviMex.Utils;

public class TutorialManager : GameManager {

	private const bool IS_TUTORIAL_ACTIVE = true;
	
	/// <summary>
	/// Tutorial definitions keyed by tutorial ID, filled from the "tutorial_data" field; a
	/// tutorial's entry is removed when it completes.
	/// </summary>
	private Dictionary<int, Tutorial> _Tutorials = new Dictionary<int, Tutorial>();
	/// <summary>
	/// Maps a tutorial ID to the index of the step whose trigger is awaited next. Only tutorials
	/// present here can be advanced by EventTriggered. ShowStep sets the value to StepIndex + 1 as
	/// soon as a step starts.
	/// </summary>
	private Dictionary<int, int> _TutorialProgress = new Dictionary<int, int>();

	/// <summary>
	/// Overlay root, created on demand by Activate and destroyed by Deactivate. ContainerFadeIn,
	/// ContainerFadeOut, ShowAction and the highlight code dereference it, so they must run only
	/// after Activate.
	/// </summary>
	private GameObject Container;
	/// <summary>
	/// Becomes true only when a fade-in chain finishes, so a tap during the fade does not raise the
	/// "tap" event.
	/// </summary>
	private bool ContainerIsActive = false;
	private TutorialMessageView MessageView;
	
    /// <summary>
    /// Zero means no tutorial is active, so tutorial IDs must be positive for IsActive to work.
    /// </summary>
    private int ActiveTutorialID = 0;
    /// <summary>
    /// Index of the most recently started step, shared by all tutorials; a running ShowStep
    /// compares it to its own index to notice that a newer step has started.
    /// </summary>
    private int ActiveTutorialStep = 0;

	public bool IsActive {
		get { return ActiveTutorialID > 0; }
	}

	/// <summary>
	/// True only when the active step shows something: a message, or at least one highlight or
	/// arrow. It returns false once the active tutorial's definition has been removed on
	/// completion.
	/// </summary>
	public bool IsVisible {
		get { 
			if(!IsActive)
				return false;
			
			Tutorial activeTut;
			if(!_Tutorials.TryGetValue(ActiveTutorialID, out activeTut))
				return false;

			TutorialStep ts = activeTut.Steps[ActiveTutorialStep];
			if(ts.Message != null)
				return true;

			if(ts.Highlights != null && ts.Highlights.Count > 0)
				return true;

			if(ts.Arrows != null && ts.Arrows.Count > 0)
				return true;

			return false;
		}
	}


    //--------------------------------------

    public override void Startup() {

        // Shutdown removes both of these registrations, so calls must be paired.
        Messenger.AddListener("SCENE_READY", OnSceneReady);
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    public override void Shutdown() {

        Messenger.RemoveListener("SCENE_READY", OnSceneReady);
        SceneManager.sceneLoaded -= OnSceneLoaded;
        
        _status = TManagerStatus.Shutdown;
    }

    /// <summary>
    /// Handles Callbacks from the WebService
    /// </summary>
    /// <param name="json"></param>
    public override void OnAPIResponse(JSONObject json) {

		base.OnAPIResponse(json);

		if(json.HasField("tutorial_data")) {
			
			Debug.Log("loading tutorial data...");

			JSONObjectExtension_ServiceData.DeserializeField<Dictionary<int, Tutorial>>(json, "tutorial_data", ref _Tutorials);
            // Progress is rebuilt from scratch, and every loaded tutorial that is not already
            // complete and passes the A/B filter starts at step 0. A tutorial left out here stays
            // in _Tutorials but can never trigger.
            _TutorialProgress = new Dictionary<int, int>();

            foreach(Tutorial tut in _Tutorials.Values) {
                if(IsTutorialComplete(tut.ID))
                    continue;
                
                // Tutorials tagged with this A/B test are offered only to players whose
                // UsingBattlefieldCombos flag is set.
                if(tut.ABTest == "battlefieldCombos" && !Managers.Player.UsingBattlefieldCombos)
                    continue;

                _TutorialProgress[tut.ID] = 0;
            }

			Debug.Log("tutorials loaded");
						
			// This is the only place that sets the status to Started, which opens the gates in
			// OnSceneLoaded and OnSceneReady.
			_status = TManagerStatus.Started;
		}
	}

    void OnSceneLoaded(Scene scene, LoadSceneMode mode) {

        if(_status != TManagerStatus.Started)
            return;
        
        // Any scene load hides the active tutorial and destroys the overlay. Progress is kept, so
        // the next step's trigger can still fire in the new scene.
        Deactivate();
    }

    // used by gates to wait for an active tutorial to end
    public IEnumerator WaitWhileActive() {

        // Yields one frame at a time until ActiveTutorialID returns to 0.
        while(IsActive)
            yield return null;
    }
	
    // we want to see when a new scene is loaded but don't want to be
    // dependent on ordering of OnSceneLoaded callbacks
    void OnSceneReady() {

        if(_status != TManagerStatus.Started)
            return;
        
        // Passing the scene name as the value lets a trigger match a specific scene's opening.
        EventTriggered("sceneOpen", SceneManager.GetActiveScene().name);
    }
	

    // ------------------------------------------
	
	private bool TriggerMatch(TutorialTrigger t, string eventName, string eventValue) {

        // A step without a trigger matches the very next event of any name. Each non-null field of
        // a trigger must match exactly, and null fields act as wildcards; for example, a trigger
        // with only Event = "tap" matches EventTriggered("tap") in any scene with any value.
        if(t == null)
            return true;

		if(t.Scene != null)
		if(t.Scene != SceneManager.GetActiveScene().name)
			return false;
		
		if(t.Event != null && t.Event != eventName)
			return false;

        if(t.Value != null && t.Value != eventValue)
            return false;

		return true;
	}

	/// <summary>
	/// Restarts the tutorial at step 0 and shows that step directly, bypassing its trigger, saved
	/// progress and any currently active tutorial.
	/// </summary>
	public void ActivateTutorial(int tutorialID) {
        _TutorialProgress[tutorialID] = 0;
        ActiveTutorialStep = _TutorialProgress[tutorialID];
        StartCoroutine(ShowStep(tutorialID, ActiveTutorialStep));
	}

	/// <summary>
	/// Returns true when an event started a step. Tutorials are scanned in dictionary order and the
	/// loop stops at the first match, so one event advances at most one tutorial.
	/// </summary>
	public bool EventTriggered(string name, string value = null) {
        bool ret = false;

        Debug.Log("Tutorial Event: " + name + " " + value);

        TutorialTrigger t = null;
 
        foreach(Tutorial tut in _Tutorials.Values) {
			
            // enforce one active tutorial at a time
            if(IsActive && tut.ID != ActiveTutorialID && name != "turorialComplete") {
                continue;
            }

			if(!_TutorialProgress.ContainsKey(tut.ID))
				continue;
			
			// Progress reaches Steps.Count while the last step shows, before CompleteTutorial
			// removes it, so such a tutorial has no trigger to match.
			if(_TutorialProgress[tut.ID] >= tut.Steps.Count)
				continue;
			// Trigger of the step this tutorial is waiting on.
			t = tut.Steps[_TutorialProgress[tut.ID]].Trigger;
			if(TriggerMatch(t, name, value)) {
                // Tracking runs before ShowStep, because ShowStep increments the progress
                // synchronously when the coroutine starts and would shift the step being reported.
                trackTutorialAction(tut);
				// Set before the coroutine starts so that an earlier ShowStep still waiting on a
				// yield sees the change and does not complete its tutorial.
				ActiveTutorialStep = _TutorialProgress[tut.ID];
				StartCoroutine(ShowStep(tut.ID, ActiveTutorialStep));
                ret = true;
                break;
			}
		}
        return ret;
	}
    
    private void trackTutorialAction(Tutorial tutorial) {
        int tutorialStepProgress =_TutorialProgress[tutorial.ID];
        TutorialStep ts = tutorial.Steps[tutorialStepProgress];
        
        // if the step doesn't need to be tracked don't send it
        if(ts.TrackingStep == string.Empty || ts.TrackingDescription == string.Empty)
            return;
            
        // Reports the step's tracking fields under the event "tutorial_step_ends".
        var eventParams = new Dictionary<string, object> { 
            { "tutorial_type", tutorial.Name }, 
            { "is_final", ts.TrackingFinal }, 
            { "description", ts.TrackingDescription }, 
            { "step_number", ts.TrackingStep } 
        };
            
        Managers.Analytics.SendBasicEvent("tutorial_step_ends", eventParams);
        
        // Final tracked steps also send a separate event through a second analytics API.
        if(ts.TrackingFinal) {
            KongregateAPI.GetAPI().Analytics.AddEvent("adjust.YOUR_EVENT_TOKEN", new Dictionary<string, object>());
        }
    }
    
    private IEnumerator CheckTrigger(string name, string value) {

        yield return null;
    }

	// Activate tutorial, this should be based on the state of the client

	private void Activate(int TutorialID) {

		// The ID is set on every step, but the container, the tap handler, the message view and
		// the TUTORIAL_ACTIVATED broadcast are created or sent only while no container exists.
		ActiveTutorialID = TutorialID;

		if(Container == null) {
			Container = (GameObject) GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/Tutorial/TutorialContainer") );
			ContainerIsActive = false;
			// Taps on the overlay feed back into EventTriggered as "tap", but only once a fade-in
			// has finished.
			Container.GetComponent<tk2dUIItem>().OnClick += (() => {
                if(ContainerIsActive) {
                    EventTriggered("tap");
				}
			});
			
			// Parented under the container, so it is destroyed along with the container in
			// Deactivate.
			MessageView = ((GameObject) GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/Tutorial/Message"))).GetComponent<TutorialMessageView>();
			MessageView.transform.SetParent(Container.transform);
			MessageView.transform.localPosition = Vector3.zero;

            Messenger.Broadcast("TUTORIAL_ACTIVATED");
		}
	}

	private void Deactivate(int TutorialID = 0) {
        
		// A nonzero ID that is not the active one leaves everything untouched; 0 clears whatever
		// is active.
		if( TutorialID > 0 && TutorialID != ActiveTutorialID )
			return;
        
        ActiveTutorialID = 0;
		if (Container != null) {
			GameObject.Destroy(Container);
			Container = null;
            
            // Sent only when an overlay actually existed, matching the single TUTORIAL_ACTIVATED
            // broadcast.
            Messenger.Broadcast("TUTORIAL_DEACTIVATED");
        }
	}
	
	// Display message from tutorial step
	private IEnumerator ShowStep(int TutorialID, int StepIndex) {
		
		Activate(TutorialID);

        // Advancing here, before the first yield, means another event in the same frame already
        // sees the next step. For example, showing step index 2 of 3 sets progress to 3 =
        // Steps.Count, so the completion check below passes.
        _TutorialProgress[TutorialID] = StepIndex + 1;
		
		yield return null;
		
		// Each step starts transparent and non-blocking. A message, highlight, arrow or UI action
		// fades the container back in, so a step with none of these leaves input open.
		ContainerFadeOut();

		Debug.Log(string.Format("Tutorial #{0} Step {1}/{2}", TutorialID, StepIndex + 1, _Tutorials[TutorialID].Steps.Count));
		
		TutorialStep step = _Tutorials[TutorialID].Steps[StepIndex];

		// When the new step has its own message, the old one must finish hiding first; otherwise
		// it hides in the background.
		if(MessageView.IsVisible) {
			if(step.Message == null) {
				StartCoroutine(MessageView.HideMessage());
			} else {
				yield return StartCoroutine(MessageView.HideMessage());
			}
		}
        
		if(step.Unhighlight != null) {
			// "all" is a reserved value; any other string is treated as a highlight target name.
			if(step.Unhighlight == "all") {
				ClearAllHighlights();
			} else {
				ClearHighlight(step.Unhighlight);
			}
		}
        
		ClearArrows();

		// The largest Delay among the step's highlights and arrows. For example, highlights
		// delayed 0.5 and 1.2 give 1.2. It is used only for showDragHint, which looks up highlight
		// views and therefore has to wait until they exist.
		float delay = 0f;
		
		if( step.Highlights != null ) {
			foreach(TutorialHighlight th in step.Highlights) {
				delay = Mathf.Max(th.Delay, delay);
				StartCoroutine(ShowHighlight(th));
			}
		}
		
		if( step.Arrows != null ) {
			foreach(TutorialArrow th in step.Arrows) {
				delay = Mathf.Max(th.Delay, delay);
				StartCoroutine(ShowArrow(th));
			}
		}

		if( step.Message != null ) {
			ShowMessage(step.Message);
		}

		if( step.Action != null ) {
			// delay action by highlight animation time
			if( step.Action.Name == "showDragHint" )
				yield return new WaitForSeconds(delay);
			ShowAction(step.Action);
		}

        // exit here if another step has been activated
        if(ActiveTutorialStep != StepIndex)
            yield break;
        
        // if finished, remove tutorial from active tutorials
		if( _Tutorials[TutorialID].Steps.Count <= _TutorialProgress[TutorialID] ) {
			StartCoroutine(CompleteTutorial(TutorialID));
		}
	}

	/// <summary>
	/// The completion event is raised while ActiveTutorialID still names this tutorial. If it
	/// chains into another tutorial, Activate switches the active ID, and the Deactivate call after
	/// 0.5 s returns early and keeps the overlay.
	/// </summary>
	private IEnumerator CompleteTutorial(int TutorialID) {

		Debug.Log(string.Format("Tutorial #{0} Complete", TutorialID));

		_Tutorials.Remove(TutorialID);
		_TutorialProgress.Remove(TutorialID);
		// Read back by IsTutorialComplete, so the tutorial is skipped on later data loads.
		PlayerPrefs.SetInt("TutorialComplete_"+TutorialID, 1);
		
		EventTriggered("turorialComplete", TutorialID.ToString());
		
		ContainerFadeOut();
		
		yield return new WaitForSeconds(0.5f);
		
		Deactivate(TutorialID);
    }

	// Message Handling

	void ShowMessage(TutorialMessage message) {

		// The message's own Delay also delays when the overlay starts accepting taps.
		ContainerFadeIn(message.Delay);

		MessageView.ShowMessage(message);
	}

	// Actions

	private void ShowAction(TutorialAction action) {

		// Built-in action names add prefabs under the container; any other name is broadcast as
		// TUTORIAL_ACTION for other listeners to handle.
		switch(action.Name) {

		case "selectLeader" : {

				Managers.IAP.CheckAndQueueDeferredPayment();

				ContainerFadeIn();
				GameObject go = (GameObject)GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/Tutorial/LeaderSelect") );
				go.transform.SetParent(Container.transform, false);
                go.GetComponent<LeaderSelectView>().Show();
			}
			break;

		case "enterName" : {
				ContainerFadeIn();
				
				// When a real name already exists, the prompt is skipped and "nameEntered" is
				// raised directly so the tutorial still advances.
				if(Managers.Player.PlayerName == string.Empty || Managers.Player.PlayerName == "Player") {
					GameObject go = (GameObject)GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/Tutorial/NameInput") );
					go.transform.SetParent(Container.transform, false);
                    
                    go.GetComponent<NameInputView>().Show();
				} else {
					EventTriggered("nameEntered");
				}
			}
			break;

		case "startMission" : {
				// Touch stays disabled while the mission request is pending and is re-enabled here
				// only on failure. On success it is left to the combat screen.
				Managers.Screen.TouchEnabled = false;

				// int.Parse throws if missionId is missing or not numeric.
				Managers.Mission.StartMission(int.Parse(action["missionId"]), delegate(StartMissionResponse x) {
				
					if(x.Response.Result) {
					
						Managers.Screen.NavigateTo(TScreen.Combat);
					
					} else {
						// don't block buttons
						Managers.Screen.TouchEnabled = true;
						
						this.Deactivate();

						CallToActionPopup popup = Managers.Popup.Load<CallToActionPopup>();
						popup.Init(LocalizationUtil.LocalizeUI("Invalid Deck"), LocalizationUtil.LocalizeUI("Your active deck is not valid."), LocalizationUtil.LocalizeUI("Edit Deck"), "icon_pack1", null, false, false, string.Empty);
						// Navigation to deck editing happens when the popup hides after its
						// action, not at the moment of the action.
						popup.setOnAction(delegate(CallToActionPopup obj) {
							popup.setOnHide((a) => {
								Managers.Screen.NavigateTo(TScreen.EditDeck);
							});
						});
						popup.Show();
						
					}

				});
            }
			break;

		case "showDragHint": {

				GameObject go;
				
				TutorialHighlightView dragObject = null;
				TutorialHighlightView destObject = null;
				
				// When a dragObjectTag key is present, the tag is tried before the dragObject
				// name. A later match overwrites an earlier one, and if either end is missing no
				// hint is shown.
				foreach(TutorialHighlightView th in GameObject.FindObjectsOfType(typeof(TutorialHighlightView))) {
					
					if(action.ContainsKey("dragObjectTag") && th.tag == action["dragObjectTag"])
						{
						dragObject = th;
						}
					else if(th.TargetName == action["dragObject"])
						{
						dragObject = th;
						}

					if(th.TargetName == action["destinationObject"])
						{
						destObject = th;
						}
				}

				if(dragObject != null && destObject != null) {
					go = (GameObject)GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/Tutorial/DragHint") );
					go.transform.SetParent(Container.transform, false);
					go.GetComponent<DragHintView>().Show(dragObject, destObject, action["closeOnAction"]);
				}

			}
			break;

        case "showIPIntro": {
                ContainerFadeIn(0);
                GameObject go = (GameObject)GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/Tutorial/IPIntro"));
                go.transform.SetParent(Container.transform, false);
                go.GetComponent<IPIntroView>().SetIP(action["ip"]);
                go.GetComponent<IPIntroView>().Show(3f);
            }
            break;

        case "showSiegeIntro": {
                ContainerFadeIn(0);
                GameObject go = (GameObject)GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/Popups/GuildSiegeIntroPopup") );
                go.transform.SetParent(Container.transform, false);
                go.GetComponent<GuildSiegeIntroPopup>().Show();
            }
            break;

        case "showHeroSquadIntro": {
                ContainerFadeIn(0);
                GameObject go = (GameObject)GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/Popups/HeroSquadIntroPopup"));
                go.transform.SetParent(Container.transform, false);
                go.GetComponent<HeroSquadIntroPopup>().Init().Show();
            }
            break;

        default : 

            Messenger<TutorialAction>.Broadcast("TUTORIAL_ACTION", action);
				
			break;

		}
	}

	// Highlight Gameobjects

	private void ClearHighlight(string targetName) {
		
		// Removes every highlight view whose target has this name, not just the first one.
		foreach(TutorialHighlightView th in GameObject.FindObjectsOfType(typeof(TutorialHighlightView))) {
			if(th.TargetName == targetName) {
				GameObject.Destroy(th.gameObject);
			}
		}
	}
	
	private void ClearAllHighlights() {
			
		foreach(TutorialHighlightView th in GameObject.FindObjectsOfType(typeof(TutorialHighlightView))) {
			GameObject.Destroy(th.gameObject);
		}
	}

	private IEnumerator ShowHighlight(TutorialHighlight th) {

		// The fade chain and the wait below use the same delay, so the overlay darkens as the
		// highlight appears. If ShowHighlight is false, the chain holds only the delay: the
		// overlay stays clear, but it still blocks input and accepts taps afterwards.
		ContainerFadeIn(th.Delay, th.ShowHighlight);

		yield return new WaitForSeconds(th.Delay);

		TutorialHighlightView obj = null;
		
		// Reuses an existing view for the same target so that its settings are updated instead of
		// a duplicate being created.
		foreach(TutorialHighlightView t in GameObject.FindObjectsOfType(typeof(TutorialHighlightView))) {
			if(t.TargetName == th.Name) {
				obj = t;
				break;
			}
		}

		// The tag defaults to "Highlight", as set by SetHighlightable; a null Name matches every
		// object carrying that tag.
		foreach(GameObject go in GameObject.FindGameObjectsWithTag( (th.Tag == null ? "Highlight" : th.Tag) )) {
			if(th.Name == null || th.Name == go.name) {
				if(obj == null) {
					obj = ((GameObject) GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/Tutorial/TutorialHighlight"))).GetComponent<TutorialHighlightView>();
					obj.Init(go, Container.transform, th.OnTap, th.OnDrag, th.DragTarget, th.Order, th.ShowHighlight);
				} else {
					obj.Init(th.OnTap, th.OnDrag, th.DragTarget, th.Order, th.ShowHighlight);
				}
			}
		}
	}
	
	// Arrow Indicators
	
	private void ClearArrows() {

		// Arrows are hidden on every highlight view; the views themselves are kept.
		foreach(TutorialHighlightView th in GameObject.FindObjectsOfType(typeof(TutorialHighlightView))) {
			th.HideArrow();
		}
    }

	private IEnumerator ShowArrow(TutorialArrow arrow) {
		
		ContainerFadeIn(arrow.Delay, arrow.ShowHighlight);
		
		yield return new WaitForSeconds(arrow.Delay);

		// The sound plays once per arrow after its delay, even if no view matches ObjectID.
		Managers.Audio.PlaySound("Tutorial/cardbabies_tutorial_help_arrow");

		foreach(TutorialHighlightView t in GameObject.FindObjectsOfType(typeof(TutorialHighlightView))) {
			if(t.TargetName == arrow.ObjectID) {
				t.ShowArrow(arrow.Position, arrow.OffsetX, arrow.OffsetY);
			}
		}
	}
	
	// Container Animation

	void ContainerFadeIn(float delay = 0, bool isVisible = true) {
		// The collider is enabled immediately so the overlay blocks input during the delay.
		// Killing earlier tweens keeps a pending fade-out from fighting this one.
		Container.GetComponent<BoxCollider>().enabled = true;
		Go.killAllTweensWithTarget(Container.GetComponent<tk2dSlicedSprite>());
		GoTweenChain chain = new GoTweenChain();
		ContainerIsActive = false;
		chain.setOnCompleteHandler((x) => { 
			ContainerIsActive = true;
		});
		chain.autoRemoveOnComplete = true;
		if(delay > 0)
			chain.appendDelay(delay);
        if(isVisible) {
            // Fades to black at 0.8 alpha over 0.25 s. When isVisible is false, the chain holds
            // only the delay and still marks the container active when it completes.
            GoTween t = new GoTween(Container.GetComponent<tk2dSlicedSprite>(), 0.25f, (new GoTweenConfig()).colorProp("color", new Color(0,0,0,0.8f), false).setEaseType(GoEaseType.QuadOut));
            chain.append(t);	
        }
        chain.play();
	}

	void ContainerFadeOut(float delay = 0) {
		// Input and taps are cut off immediately, before the 0.25 s fade to clear begins.
		ContainerIsActive = false;
		Container.GetComponent<BoxCollider>().enabled = false;
		Go.killAllTweensWithTarget(Container.GetComponent<tk2dSlicedSprite>());
		GoTweenChain chain = new GoTweenChain();
		chain .autoRemoveOnComplete = true;
		if(delay > 0)
			chain.appendDelay(delay);
		GoTween t = new GoTween(Container.GetComponent<tk2dSlicedSprite>(), 0.25f, (new GoTweenConfig()).colorProp("color", Color.clear, false).setEaseType(GoEaseType.QuadIn));
		chain.append(t);	
		chain.play();
	}



	// validate gameobject tag for inspector, this could be a list
	public void SetHighlightable(GameObject o) {
		// Makes the object a candidate for highlights that use the default tag.
		o.tag = "Highlight";
	}

	public void SetLastCard(GameObject o) {
		// unset highlight gameobject with tag "LastCard" if exists
		foreach(GameObject go in GameObject.FindGameObjectsWithTag("LastCard")) {
			// Only one object carries the "LastCard" tag at a time.
			go.tag = "Untagged";
		}
		o.tag = "LastCard";
	}

	public string FormattedMessage(string msg) {
		// The leader placeholders are replaced with fixed strings; only the player name comes from
		// live data.
		return msg
			.Replace("{PlayerName}", Managers.Player.PlayerName)
			.Replace("{LeaderIP}", "Family Guy")
			.Replace("{LeaderName}", "Peter");
	}

	// PlayerPrefs,

	public bool IsTutorialComplete(int TutorialID) {
		// PlayerPrefs.GetInt returns 0 for a missing key, so a tutorial counts as complete only
		// when it was saved or the game state implies it.
		bool done = 
            PlayerPrefs.GetInt("TutorialComplete_"+TutorialID) > 0 ||
            CheckBreakingTutorials(TutorialID);

        return done;
	}

    /// <summary>
    /// Derives completion from game state for specific IDs; for example, ID 2 counts as complete
    /// once mission 1 is complete. Every other ID counts as complete when the player's
    /// TutorialSetting equals 1.
    /// </summary>
    public bool CheckBreakingTutorials(int TutorialID)
    {
        switch (TutorialID)
        {
            case 1:
                {
                    return Managers.Deck.GetStartingCommanderID() != 0;
                }
            case 2:
                {
                    return Managers.Mission.CheckMissionCompletion(1);
                }
            case 3:
            case 10001:
                {
                    return Managers.Mission.CheckMissionCompletion(2);
                }

            case 20001:
                {
                    return Managers.Mission.CheckMissionCompletion(3);
                }
            case 30001:
                {
                    return Managers.Mission.CheckMissionCompletion(4);
                }
            case 40001:
                {
                    return Managers.Mission.CheckMissionCompletion(5); 
                }
            case 50001:
                {
                    return Managers.Mission.CheckMissionCompletion(6); 
                }

            default:
                return Managers.Player.TutorialSetting == 1;
        }
    }

	// dont show specific tutorials
	public void AutoCompleteTutorial(int TutorialID) {
		
        if(IsTutorialComplete(TutorialID))
            return;
        
        // CompleteTutorial fades the container, so it runs only for the active tutorial.
        // Otherwise only the bookkeeping runs.
        if(IsActive && TutorialID == ActiveTutorialID) {
			// This is the same path as normal completion, including the fade and the delayed
			// Deactivate.
			StartCoroutine(CompleteTutorial(TutorialID));
		} else {
            
			Debug.Log(string.Format("Tutorial #{0} Complete", TutorialID));
			
			// Repeats CompleteTutorial's bookkeeping without touching the overlay.
			_Tutorials.Remove(TutorialID);
			_TutorialProgress.Remove(TutorialID);
			PlayerPrefs.SetInt("TutorialComplete_"+TutorialID, 1);
			
			// Still raised so that tutorials chained to this one can start.
			EventTriggered("turorialComplete", TutorialID.ToString());
		}
	}

    public void SetFirstCombatTutorialComplete()
    {
        // A flag separate from the per-ID completion keys, so IsTutorialComplete does not see it.
        PlayerPrefs.SetInt("first_combat_tutorial_complete", 1);
    }

    public bool IsFirstCombatTutorialComplete()
    {
        return PlayerPrefs.GetInt("first_combat_tutorial_complete", 0) == 1 ? true : false;
    }

    public void DisableContainer()
    {
        // Hides the overlay without destroying it. Container is null until a tutorial has been
        // activated.
        Container.SetActive(false);
    }

    public void EnabledContainer()
    {
        Container.SetActive(true);
    }
}
