/*
 * Runs a horizontally scrolling campaign map. A small pool of MapCampaignView objects is placed
 * under Container at CampaignWidth spacing and reassigned to the campaigns around the current
 * index whenever a scroll settles. Init picks the starting campaign, then OnScrollEnd rebuilds
 * views, node links, lock states and mastery states. Drag callbacks and ScrollToIndex move
 * Container and call OnScrollUpdate at each step to cross-fade two alternating odd/even sets of
 * sky, background and title frame. OnScrollEnd also records which node or campaign was just
 * unlocked or gained mastery, and UnlockRoutine, run afterwards, plays those animations and then
 * clears the flags in Managers.Mission.
 */
using UnityEngine;
using LanviMex.Data;
using System.Collections;
using System.Collections.Generic;
using LanviMex.Utils;

public class MapScroller : MonoBehaviour {
	/// <summary>
	/// Depth values for the sky and background layers. OnScrollUpdate puts the campaign at
	/// CurrentCampaignIndex at z -3 (background) and -2 (sky), and the other parity at -1 and 0, so
	/// the current campaign's layers always have the lower z values.
	/// </summary>
	private const float CURRENT_SKY_POS_Z = 0;
	private const float CURRENT_BG_POS_Z = -1;
	private const float DESTINATION_SKY_POS_Z = 2;
	private const float DESTINATION_BG_POS_Z = 1;
	
	public Transform Container;
	
	public CampaignTitleFrame OddTitleFrame;
	public tk2dSlicedSprite OddSky;
	public MapBackground OddBackgroundContainer;
	
	public CampaignTitleFrame EvenTitleFrame;
	public tk2dSlicedSprite EvenSky;
	public MapBackground EvenBackgroundContainer;
	
	public Transform PreviousButton;
	public Transform NextButton;
	
	public float CampaignWidth = 10.0f;
	public float TitleFrameOffsetY = 0.1f;
	
	/// <summary>
	/// List order is map order: a campaign's index here is its slot along the x axis.
	/// </summary>
	public List<Campaign> Campaigns { get; private set; }
	
	/// <summary>
	/// Pool of reusable views. View i shows the campaign whose index equals i modulo the pool
	/// length, and the Prev/Next/Current properties rely on that mapping.
	/// </summary>
	public MapCampaignView[] CampaignViews;
	
	public int CurrentCampaignIndex { get; private set; }
	public int CurrentUnlockedCampaignIndex { get; private set; }
	public int CurrentCampaignID { get { return Campaigns[CurrentCampaignIndex].ID; } }

	/// <summary>
	/// Null at either end of the list; otherwise it is the pool slot one before or after the
	/// current one.
	/// </summary>
	public MapCampaignView PrevCampaignView { get { return (CurrentCampaignIndex == 0) ? null : CampaignViews[(CurrentCampaignIndex - 1) % CampaignViews.Length]; } }
	public MapCampaignView NextCampaignView { get { return (CurrentCampaignIndex == Campaigns.Count - 1) ? null : CampaignViews[(CurrentCampaignIndex + 1) % CampaignViews.Length]; } }
	public MapCampaignView CurrentCampaignView { get { return CampaignViews[CurrentCampaignIndex % CampaignViews.Length]; } }
	
	/// <summary>
	/// Even campaign indices use the Even* layer set and odd ones use the Odd* set, so two adjacent
	/// campaigns never share a sky or background.
	/// </summary>
	public MapBackground CurrentBackground { get { return (CurrentCampaignIndex % 2 == 0) ? EvenBackgroundContainer : OddBackgroundContainer; } }
	
	public tk2dSlicedSprite CurrentSky { get { return (CurrentCampaignIndex % 2 == 0) ? EvenSky : OddSky; } }
	
	private System.Action<Mission, bool> _OnPlayCutscene;
	private System.Action<int, int> _OnMapNodeTap;

	// Initialization
	public void Init (List<Campaign> campaigns, int CurrentCampaignID) {
		Campaigns = campaigns;

		// Cleared before OnScrollEnd so that UnlockRoutine only animates nodes found during this
		// rebuild.
		_unlockedNode = null;
		_masteryNode = null;
		_unlockedCampaign = null;
		
		CurrentCampaignIndex = -1;
		int UnlockedMissionID = Managers.Mission.UnlockedMissionID;
		if (UnlockedMissionID > 0) {
			// FindIndex gives -1 when no campaign holds the mission, which falls through to the
			// fallbacks below.
			CurrentCampaignIndex = campaigns.FindIndex(x=>x.Missions.Contains(UnlockedMissionID));
			if (CurrentCampaignIndex > 0) {
				// When the newly unlocked mission is the first of its campaign, the map starts on
				// the campaign before it so UnlockRoutine can scroll across to the new one. For
				// example, unlocking the first mission of campaign 3 starts the map on campaign 2.
				if (Campaigns[CurrentCampaignIndex].Missions.IndexOf(UnlockedMissionID) == 0) {
					CurrentCampaignIndex--;
				}
			}
		}
		else if (Managers.Mission.IncreasedMissionMastery > 0) {
			CurrentCampaignIndex = campaigns.FindIndex(x=>x.Missions.Contains(Managers.Mission.IncreasedMissionMastery));
		}
		
		// Fallback order: unlocked mission, then increased-mastery mission, then the requested
		// campaign ID, then the first campaign.
		if (CurrentCampaignIndex < 0) {
			CurrentCampaignIndex = campaigns.FindIndex(x=>x.ID == CurrentCampaignID);
		}
		
		if (CurrentCampaignIndex < 0) {
			CurrentCampaignIndex = 0;
		}
		
		OnScrollEnd();
	}
	
	public void Refresh () {
		OnScrollEnd();
	}

	private void OnScrollEnd (int oldIndex = -1) {
		// With a pool of 3 and current index 5, start is 4, and the double modulo maps views 0, 1
		// and 2 to campaigns 6, 4 and 5. Each view gets the one index in 4..6 that equals its slot
		// modulo 3; the added Length keeps C#'s negative remainders in range.
		int startCampaignIndex = CurrentCampaignIndex - CampaignViews.Length / 2;
		for (int i = 0; i < CampaignViews.Length; i++) {
			int campaignIndex = startCampaignIndex + ((((-startCampaignIndex + i) % CampaignViews.Length) + CampaignViews.Length) % CampaignViews.Length);
			MapCampaignView campaignView = CampaignViews[i];
			
			// Positions are in Container space; Container is later offset by -CurrentCampaignIndex
			// * CampaignWidth, so the current campaign ends up at x 0.
			campaignView.transform.localPosition = new Vector3(CampaignWidth * campaignIndex, 0, 0);
			
			// Slots whose index falls past either end are hidden, such as the slot for -1 when the
			// current index is 0.
			if (campaignIndex < 0 || campaignIndex >= Campaigns.Count) {
				campaignView.gameObject.SetActive(false);
			}
			else {
				campaignView.gameObject.SetActive(true);
				campaignView.Initialize(Campaigns[campaignIndex]);
				campaignView.name = "Campaign " + Campaigns[campaignIndex].ID;
				campaignView.IsLocked = Managers.Mission.IsCampaignLocked(Campaigns[campaignIndex].ID);
				
				for (int j = 0; j < campaignView.Nodes.Length; j++) {
					MapNodeView node = campaignView.Nodes[j];
					
					// Nodes chain across the whole map. A campaign's first node links to the last
					// node of the pool slot before this one, and the very first campaign's first
					// node has no predecessor.
					if (j > 0) {
						node.PreviousNode = campaignView.Nodes[j-1];
					}
					else {
						if (campaignIndex > 0) {
							MapCampaignView prevCampaignView = CampaignViews[(i - 1 + CampaignViews.Length) % CampaignViews.Length];
							node.PreviousNode = prevCampaignView.Nodes[prevCampaignView.Nodes.Length-1];
						}
						else {
							node.PreviousNode = null;
						}
					}
					
					ServiceMissionData missionData = Managers.Mission.UnlockedMissionData(node.MissionID);
					// A null record means the mission is not unlocked. The stored Level is shifted
					// down by one into Mastery, so Level 4 gives Mastery 3.
					node.IsLocked = (missionData == null);
					node.Mastery = (missionData == null) ? 0 : (missionData.Level - 1);
					// The just-unlocked node is drawn locked here and remembered so UnlockRoutine
					// can animate it opening. If it starts its campaign, the whole campaign view
					// is held locked and remembered for the scroll-and-unlock sequence.
					if (node.gameObject.activeSelf && node.MissionID == Managers.Mission.UnlockedMissionID) {
						node.IsLocked = true;
						_unlockedNode = node;
						if (node.IsFirstMissionInCampaign) {
							campaignView.IsLocked = true;
							_unlockedCampaign = campaignView;
						}
					}
					
					if (node.gameObject.activeSelf && node.MissionID == Managers.Mission.IncreasedMissionMastery) {
						// Mastery values 3, 6, 9 and 12 put the node in its look from before the
						// last mastery step, matching the tweens UnlockRoutine plays for the same
						// values. Values 10 and 11, like any other value, change nothing.
						switch (node.Mastery) {
						case 10:
						case 11:
							break;
						case 3:
							node.SetStateBeforeMasteryBronzeToSilver ();
							_masteryNode = node;
							break;
						case 6:
							node.SetStateBeforeMasterySilverToGold ();
							_masteryNode = node;
							break;
						case 9:
							if (Managers.Player.ConfigData.OnyxMasteryEnabled)
								node.SetStateBeforeMasteryGoldToOnyx ();
							else
								node.SetStateBeforeMasteryGoldComplete ();
							_masteryNode = node;
							break;
						case 12:
							node.SetStateBeforeMasteryOnyxComplete ();
							_masteryNode = node;
							break;
						}
					}
					
					// The lambda calls mapNodeTap, which reads _OnMapNodeTap at tap time, so a
					// callback set after this rebuild still applies.
					node.SetOnAction(
						(int missionID, int campaignID) => {
							mapNodeTap(missionID, campaignID);
						}
					);
				}
			}
		}
		
		// Snaps Container so the current campaign sits at local x 0 (index 2 with width 10 puts
		// Container at -20), then refreshes the layers for that resting position.
		Container.localPosition = new Vector3(-CurrentCampaignIndex * CampaignWidth, 0, 0);
		OnScrollUpdate();
		
		updateCampaignDisplay();
		updateMapUI();
		
		// The collider center is in Container space, so moving it to the current campaign's x
		// keeps it over the visible campaign after the offset.
		Container.GetComponent<BoxCollider>().center = new Vector3(CampaignWidth * CurrentCampaignIndex, 0, 0);
		
		// When the player scrolls onto a locked campaign, this keeps the last unlocked index.
		if (!Managers.Mission.IsCampaignLocked(CurrentCampaignID)) {
			CurrentUnlockedCampaignIndex = CurrentCampaignIndex;
		}
		
		// Init and Refresh pass the default -1, which never matches a valid index, so they always
		// unload unused assets. A scroll that lands back on the same campaign does not unload.
		if (oldIndex != CurrentCampaignIndex) {
			Resources.UnloadUnusedAssets();
		}
	}
	
	private void OnScrollUpdate () {
		// A Container x of -15 with width 10 gives index 1.5, so campaigns 1 (odd) and 2 (even)
		// are in view with alpha 0.5 each. At a whole index such as 2, both bounds are 2, the odd
		// slot stays -1 and its set is hidden.
		float index = -Container.localPosition.x / CampaignWidth;
		int index1 = Mathf.Clamp(Mathf.FloorToInt(index), 0, Campaigns.Count-1);
		int index2 = Mathf.Clamp(Mathf.CeilToInt(index), 0, Campaigns.Count-1);
		
		_oddIndex = -1;
		_evenIndex = -1;
		
		if (index1 % 2 == 0) 
			_evenIndex = index1;
		else 
			_oddIndex = index1;
		
		if (index2 % 2 == 0) 
			_evenIndex = index2;
		else 
			_oddIndex = index2;
		
		updateCampaignDisplay();
		
		float oddAlpha = (_oddIndex < 0) ? 0 : (1 - Mathf.Abs(index - _oddIndex));
		float evenAlpha = (_evenIndex < 0) ? 0 : (1 - Mathf.Abs(index - _evenIndex));
		
		// At rest one alpha is 0, and the other is forced to 1 so the lone visible set is fully
		// shown.
		if (oddAlpha == 0) {
			evenAlpha = 1;
		}
		
		if (evenAlpha == 0) {
			oddAlpha = 1;
		}
		
		// frameOffsetValue is negative. clamp(f * (4 - 4a), f, 0) is 0 at alpha 1 and reaches f by
		// alpha 0.75, so each title frame slides fully down during the first quarter of the fade
		// and stays there.
		float frameOffsetValue = -OddTitleFrame.dimensions.y * 0.01f - TitleFrameOffsetY;
		float oddOffsetY = Mathf.Clamp(frameOffsetValue * (4 - 4 * oddAlpha), frameOffsetValue, 0);
		OddTitleFrame.transform.localPosition = new Vector3(0, oddOffsetY, 0);
		
		frameOffsetValue = -EvenTitleFrame.dimensions.y * 0.01f - TitleFrameOffsetY;
		float evenOffsetY = Mathf.Clamp(frameOffsetValue * (4 - 4 * evenAlpha), frameOffsetValue, 0);;
		EvenTitleFrame.transform.localPosition = new Vector3(0, evenOffsetY, 0);
		
		// True when the current campaign is odd, so the even set belongs to the neighbour being
		// scrolled toward.
		bool evenIsDestination = (CurrentCampaignIndex % 2 == 1);
		
		// The neighbour's sky stays opaque, while the current sky's alpha follows 2a - 0.5: 1.5 at
		// a = 1, 1.0 at a = 0.75 and 0 at a = 0.25.
		EvenSky.color = (evenIsDestination) ? Color.white : new Color(1, 1, 1, 2 * evenAlpha - 0.5f);
		EvenSky.transform.localPosition = new Vector3(0, 0, (!evenIsDestination) ? -DESTINATION_SKY_POS_Z : CURRENT_SKY_POS_Z);
		OddSky.color = (!evenIsDestination) ? Color.white : new Color(1, 1, 1, 2 * oddAlpha - 0.5f);
		OddSky.transform.localPosition = new Vector3(0, 0, (evenIsDestination) ? -DESTINATION_SKY_POS_Z : CURRENT_SKY_POS_Z);
		
		// Background alpha is 4a - 2 for both sets: 0 at a = 0.5 and 1 at a = 0.75, so a
		// background only shows while its campaign is the closer one.
		OddBackgroundContainer.alpha = (evenIsDestination) ? 4 * oddAlpha - 2 : 4 * oddAlpha - 2;
		OddBackgroundContainer.transform.localPosition = new Vector3(0, 0, (evenIsDestination) ? CURRENT_BG_POS_Z - DESTINATION_SKY_POS_Z : CURRENT_BG_POS_Z);
		EvenBackgroundContainer.alpha = (!evenIsDestination) ? 4 * evenAlpha - 2 : 4 * evenAlpha - 2;
		EvenBackgroundContainer.transform.localPosition = new Vector3(0, 0, (!evenIsDestination) ? CURRENT_BG_POS_Z - DESTINATION_SKY_POS_Z : CURRENT_BG_POS_Z);
	}

	// Map node tap callback
	public void SetOnMapNodeTap(System.Action<int, int> callback)
	{
		_OnMapNodeTap = callback;
	}
	
	private void mapNodeTap(int missionID, int campaignID)
	{
		if(_OnMapNodeTap != null)
		{
			_OnMapNodeTap(missionID, campaignID);
		}
	}
	
	// Unlocking a new node has its own animation
	private MapNodeView _unlockedNode;
	private MapNodeView _masteryNode;
	private MapCampaignView _unlockedCampaign;
	/// <summary>
	/// Must run after OnScrollEnd has filled _unlockedNode, _unlockedCampaign and _masteryNode. It
	/// plays the unlock sequence first, then the mastery tween, then clears the manager flags so a
	/// later rebuild does not stage them again.
	/// </summary>
	public IEnumerator UnlockRoutine () {
		if (_unlockedNode != null) {
			if (_unlockedCampaign) {	//Unlocking a new campaign
				// The outgoing path starts from the last active node of the current campaign,
				// which Init placed just before the new one.
				MapNodeView previousNode = System.Array.FindLast(CurrentCampaignView.Nodes, x => x.gameObject.activeSelf);
				yield return StartCoroutine (previousNode.ShowOutPathRoutine());
				int index = Campaigns.FindIndex(x=>x.ID == _unlockedCampaign.CampaignID);
				// The unlock tween is built before scrolling but only played once ScrollToIndex
				// has finished and rebuilt the views.
				var tween = _unlockedCampaign.UnlockTween();
				yield return StartCoroutine (ScrollToIndex(index));
				tween.play();
				yield return new WaitForSeconds (tween.duration);
				_unlockedCampaign = null;
				StartCoroutine (Managers.Audio.PlaySoundWithDelay("Map/cardbabies_adventure_level_unlock", false, 0.2f));
			}
			else {	//Unlocking a new node in the campaign
				if (_unlockedNode.PreviousNode) {
					yield return StartCoroutine (_unlockedNode.PreviousNode.ShowOutPathRoutine());
				}
				StartCoroutine (Managers.Audio.PlaySoundWithDelay("Map/cardbabies_adventure_level_unlock", false, 0.6f));
			}
			
			// Both branches end with the path into the new node and then its own unlock animation.
			yield return StartCoroutine (_unlockedNode.ShowInPathRoutine());
			yield return StartCoroutine (_unlockedNode.UnlockRoutine());
			_unlockedNode = null;
		}
		
		// Increase mastery at the end of the mission
		if (_masteryNode != null) {
			AbstractGoTween tween = null;
			// Picks the tween by the same mastery values OnScrollEnd used. Any other value leaves
			// tween null, which skips the wait.
			switch (_masteryNode.Mastery) {
			case 3:
				tween = _masteryNode.MasteryBronzeToSilverTween ();
				break;
			case 6:
				tween = _masteryNode.MasterySilverToGoldTween ();
				break;
			case 9:
				if (Managers.Player.ConfigData.OnyxMasteryEnabled)
					tween = _masteryNode.MasteryGoldToOnyxTween ();
				else
					tween = _masteryNode.MasteryGoldCompleteTween ();
				break;
			case 12:
				tween = _masteryNode.MasteryOnyxCompleteTween ();
				break;
			}
			
			if (tween != null) {
				tween.play();
				yield return new WaitForSeconds (tween.duration);
			}
			
			_masteryNode = null;
		}
		
		Managers.Mission.IncreasedMissionMastery = 0;
		
		// The unlocked mission becomes LastMissionID and is cleared, so the next Init does not
		// treat it as new.
		if (Managers.Mission.UnlockedMissionID != 0) {
			Managers.Mission.LastMissionID = Managers.Mission.UnlockedMissionID;
			Managers.Mission.UnlockedMissionID = 0;
		}
	}

	// Scrolling and drag controls
	public void OnDragStart () {
		
	}
	
	public void OnDragEnd () {
		// A negative swipe x goes to the previous campaign, a positive one to the next, and zero
		// snaps to the nearest campaign.
		Vector2 v = Container.GetComponent<tk2dUIDragItem>().swipeVector;
		if (v.x < 0) {
			StartCoroutine (ScrollLeft());
		}
		else if (v.x > 0) {
			StartCoroutine (ScrollRight());
		}
		else {
			StartCoroutine (ScrollToClosest());
		}
	}

	public void OnDragMove () {
		// Limits dragging to half a campaign past each end. With width 10 and 4 campaigns, x stays
		// between -35 and 5.
		if (Container.localPosition.x > CampaignWidth * 0.5f) {
			Container.localPosition = new Vector3(CampaignWidth * 0.5f, 0, 0);
		}
		else if (Container.localPosition.x < -CampaignWidth * (Campaigns.Count - 0.5f)) {
			Container.localPosition = new Vector3(-CampaignWidth * (Campaigns.Count - 0.5f), 0, 0);
		}
		
		OnScrollUpdate();
	}
	
	//Used by the Parent CampaignMap
	public void ScrollToNextCampaign(System.Action callback = null) {
		StartCoroutine (ScrollRight(callback));
	}
	
	//Used by the Parent CampaignMap
	public void ScrollToPreviousCampaign(System.Action callback = null) {
		StartCoroutine (ScrollLeft(callback));
	}
	
	private IEnumerator ScrollLeft (System.Action callback = null) {
		return ScrollToIndex(CurrentCampaignIndex - 1, callback);
	}
	
	private IEnumerator ScrollRight (System.Action callback = null) {
		return ScrollToIndex(CurrentCampaignIndex + 1, callback);
	}
	
	private IEnumerator ScrollToClosest (System.Action callback = null) {
		return ScrollToIndex(Mathf.RoundToInt(-Container.localPosition.x / CampaignWidth), callback);
	}
	
	private IEnumerator ScrollToIndex (int index, System.Action callback = null) {
		// Clamping means ScrollLeft at index 0 just settles back on 0. Duration is distance / 25
		// with a 0.1 s floor, so one campaign of width 10 takes 0.4 s.
		index = Mathf.Clamp(index, 0, Campaigns.Count-1);
		
		float targetPosX = -(CampaignWidth * index);
		float currentPosX = Container.localPosition.x;
		float duration = Mathf.Max(Mathf.Abs(targetPosX - currentPosX) / 25f, 0.1f);
		
		// Container's UI item is off during the tween so drags cannot move it mid-scroll. It is
		// re-enabled after the fixed wait, before the index changes.
		Container.GetComponent<tk2dUIItem>().enabled = false;
		GoTween tween = new GoTween(Container, duration
		                             , new GoTweenConfig()
		                             .setEaseType(GoEaseType.QuadInOut)
		                             .localPosition(new Vector3(targetPosX, 0)));
		
		
		tween.setOnUpdateHandler( (x) => {
			OnScrollUpdate();
		} );
		
		Go.addTween(tween);
		yield return new WaitForSeconds(duration);
		
		Container.GetComponent<tk2dUIItem>().enabled = true;
		
		int oldIndex = CurrentCampaignIndex;
		// The index only changes after the animation, so during a scroll the Prev/Next/Current
		// properties still refer to the starting campaign.
		CurrentCampaignIndex = index;
		OnScrollEnd(oldIndex);

		if (callback != null) callback();
	}
	
	//Used only the tutorial.
	public void GoToIndex (int targetIndex) {
		if (targetIndex < 0 || targetIndex > Campaigns.Count-1) {
			return;
		}
		
		// Stops any running scroll tween on Container before jumping without animation.
		Go.killAllTweensWithTarget(Container);
		
		int oldIndex = CurrentCampaignIndex;
		CurrentCampaignIndex = targetIndex;
		OnScrollEnd(oldIndex);
	}
	
	//For debugging & cheat codes
	public void GoToCampaign (int CampaignID) {
		Go.killAllTweensWithTarget(Container);
		int tempIndex = Campaigns.FindIndex(x=>x.ID == CampaignID);
		if (tempIndex >= 0) {
			GoToIndex(tempIndex);
		}
	}
	
	//Scrolling for the Tutorial, used by CPTutMap1Script
	public AbstractGoTween ScrollLeftTween () {
		// Starts the real scroll and returns a separate one-second tween. Its config sets only an
		// ease type, so it changes no property of Container, and it is not added to Go here.
		StartCoroutine (ScrollLeft());
		return new GoTween(Container.transform, 1f
		                   , new GoTweenConfig().setEaseType(GoEaseType.QuadInOut)
		                   );
	}
	
	//Scrolling for the Tutorial, used by CPTutMap1Script
	public AbstractGoTween ScrollRightTween () {
		StartCoroutine (ScrollRight());
		return new GoTween(Container.transform, 1f
		                   , new GoTweenConfig().setEaseType(GoEaseType.QuadInOut)
		                   );
	}
	
	private void updateMapUI () {
		// Each button is hidden at its end of the list.
		PreviousButton.gameObject.SetActive(CurrentCampaignIndex > 0);
		NextButton.gameObject.SetActive(CurrentCampaignIndex < Campaigns.Count - 1);
	}
	
	private int _oddIndex;
	private int _evenIndex;
	
	/// <summary>
	/// Shows or hides each layer set depending on whether OnScrollUpdate found a campaign of that
	/// parity. Title, sky and background are reloaded only when the campaign ID differs from the
	/// one the title frame already holds, so the per-frame calls during a drag do not reload
	/// sprites.
	/// </summary>
	private void updateCampaignDisplay () {
		if (_oddIndex < 0) {
			OddTitleFrame.gameObject.SetActive(false);
			OddBackgroundContainer.gameObject.SetActive(false);
			OddSky.gameObject.SetActive(false);
		}
		else {
			OddTitleFrame.gameObject.SetActive(true);
			OddBackgroundContainer.gameObject.SetActive(true);
			OddSky.gameObject.SetActive(true);
			
			if (Campaigns[_oddIndex].ID != OddTitleFrame.CampaignID) {
				OddTitleFrame.Init(Campaigns[_oddIndex]);
				setBackground(OddSky, OddBackgroundContainer, Campaigns[_oddIndex], Campaigns[_oddIndex].SkyImage);
			}
		}
		
		if (_evenIndex < 0) {
			EvenTitleFrame.gameObject.SetActive(false);
			EvenBackgroundContainer.gameObject.SetActive(false);
			EvenSky.gameObject.SetActive(false);
		}
		else {
			EvenTitleFrame.gameObject.SetActive(true);
			EvenBackgroundContainer.gameObject.SetActive(true);
			EvenSky.gameObject.SetActive(true);
			
			if (Campaigns[_evenIndex].ID != EvenTitleFrame.CampaignID) {
				EvenTitleFrame.Init(Campaigns[_evenIndex]);
				setBackground(EvenSky, EvenBackgroundContainer, Campaigns[_evenIndex], Campaigns[_evenIndex].SkyImage);
			}
		}
	}
	
	private void setBackground (tk2dSlicedSprite skySprite, MapBackground backgroundContainer, Campaign campaign, string skyImage) {
		int bundleId = campaign.BundleID;
		// Only the first letter is lowered: "Forest" becomes "sky_forest". skyImage needs at least
		// one character or Substring throws.
		string skyImg = "sky_" + skyImage.Substring(0,1).ToLower() + skyImage.Substring (1);
		
		// A sky named "default" or "Default" loads from bundle 0 instead of the campaign's bundle.
		if(skyImage.Substring (0,1).ToLower() + skyImage.Substring (1) == "default")
		{
			Managers.Sprite.LoadSprite(skySprite, skyImg, 0);
		}
		else
		{
			Managers.Sprite.LoadSprite(skySprite, skyImg, bundleId);
		}
		backgroundContainer.Init(campaign);
	}
}
