/*
 * Lists every achievement as a scrollable stack of quest rows, lets a multi-quest row expand in
 * place to show its sub-quests, and routes taps to quest navigation. Init loads and sorts the
 * list, builds the rows, optionally scrolls to and highlights one quest, then marks all as seen.
 * Listeners for tutorial actions and DISPLAY_MULTI_QUEST are added in OnAfterShow and removed in
 * OnHide, so expansion requests arrive only while the popup is shown. Navigation for most quests
 * hides the popup first and runs the start dialog or the quest jump from the hide callback. Type
 * 13 jumps immediately.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using LanviMex.Data;

public class QuestsPopup : Popup
{
	#region Public Variables
	public tk2dUIScrollableArea QuestsScroller;
	public tk2dUILayoutContainerSizer QuestsContainer;
	public GameObject QuestPrefab;
	public GameObject SubQuestPrefab;
	/// <summary>
	/// Assumed height of one top-level row. ShowQuestDetails multiplies it by the row index to get
	/// the scroll target, e.g. row 4 gives 9.2.
	/// </summary>
	public float QuestViewHeight = 2.3f;
	#endregion
	
	#region Private Properties
	/// <summary>
	/// Sorted once in Init; its order is the row order and gives the parent index used when
	/// inserting sub-quests.
	/// </summary>
	private List<ServiceAchievementData> achievementList;
	/// <summary>
	/// -1 means no quest is expanded.
	/// </summary>
	private int currentExpandedQuestID;
	#endregion
	
	#region Init
	public QuestsPopup Init(int highlightedQuestID = -1)
	{
		base.Init ();
		currentExpandedQuestID = -1;
		achievementList = Managers.Achievement.GetAllAchievements();
		// The key is Order*10000+ID. For example, Order 2 with ID 15 gives 20015, while Order 1
		// with ID 9000 gives 19000 and sorts first. Order dominates only while IDs stay below
		// 10000.
		achievementList = achievementList.OrderBy(x => (x.Order * 10000) + x.ID).ToList(); // AchievementOrder first and then by the ID
		
		refreshQuestList();
		
		// -1 is the default meaning no highlight.
		if (highlightedQuestID != -1)
			HighlightQuest(highlightedQuestID);
		
		Managers.Achievement.MarkSeenAllAchievements();
		Managers.Achievement.SetProgressCheckpointForAllAchievements();
		
		return this;
	}
	#endregion
	
	#region Popup Overrides
	public override void OnAfterShow ()
	{
		base.OnAfterShow ();

		// Register tutorial events
		Messenger<TutorialAction>.AddListener("TUTORIAL_ACTION", OnTutorialAction);
		// The int payload is a quest ID whose sub-quest rows are toggled.
		Messenger<int>.AddListener("DISPLAY_MULTI_QUEST", ShowQuestDetails);
		
		// Send event do Notify that the QuestScreen is open
		if (Managers.Tutorial.IsActive) {
			Managers.Tutorial.EventTriggered("questsOpened");
		}
	}
	
	public override void OnHide()
	{
		base.OnHide();
		
		// Mirrors the registrations in OnAfterShow.
		Messenger<TutorialAction>.RemoveListener("TUTORIAL_ACTION", OnTutorialAction);
		Messenger<int>.RemoveListener("DISPLAY_MULTI_QUEST", ShowQuestDetails);
	}
	#endregion
	
	#region Public Methods
	public void HighlightQuest(int questID)
	{
		// Uses the first row whose QuestView matches. The offset is the row's y negated minus the
		// container's top margin, clamped to [0, content - visible]. For example, y -6, margin
		// 0.5, content 20 and visible 8 give 5.5. If no row matches, nothing changes.
		foreach (tk2dUILayoutItem layoutItem in QuestsContainer.layoutItems)
		{
			if (layoutItem.gameObj.GetComponent<QuestView>().questID == questID)
			{
				float localPosition = -layoutItem.gameObj.transform.localPosition.y - QuestsContainer.margin.y;
				float maxY = Mathf.Max(QuestsScroller.ContentLength - QuestsScroller.VisibleAreaLength, 0);
				
				localPosition = Mathf.Min(Mathf.Max(localPosition, 0), maxY);
				
				// A clamped offset of 0 leaves the scroller where it is.
				if (localPosition > 0)
				{
					Vector3 position = QuestsScroller.contentContainer.transform.localPosition;
					position.y = localPosition;
					QuestsScroller.contentContainer.transform.localPosition = position;
				}
				
				// The yellow frame marks the highlight until refreshQuestList rebuilds the rows.
				layoutItem.gameObj.GetComponent<QuestView>().Frame.SetSprite("btn_yellow");
				break;
			}
		}
	}	
	#endregion
	
	#region TutorialEvent
	private void OnTutorialAction(TutorialAction action)
	{
		switch (action.Name)
		{
		case "goToQuest":
			// The tutorial's goToQuest action always targets quest 1002.
			HandleQuestAction(1002);
			break; 
		}
	}
	#endregion
	
	#region Private Methods
	/// <summary>
	/// Always rebuilds the list first, which drops any previously inserted sub-quest rows. The same
	/// ID then just collapses (-1); a different ID inserts its sub-quest rows directly below the
	/// parent row and scrolls to it.
	/// </summary>
	public void ShowQuestDetails(int questID)
	{
		refreshQuestList();
		
		if (questID != currentExpandedQuestID)
		{
			currentExpandedQuestID = questID;
			
			// Show the sub-quests
			int addIndex = achievementList.FindIndex(x => x.ID == currentExpandedQuestID);
			// Insertion starts at the row right after the parent.
			int index = addIndex + 1;
			List<ServiceAchievementData> subQuests = achievementList[addIndex].SubQuests;
			
			// Order the subQuests by progress status
			subQuests = subQuests.OrderBy(x => x.Status).ToList();
			
			// Create the ui element for each subquest and then add all to the list
			foreach (ServiceAchievementData subQuest in subQuests)
			{
				if (subQuest != null)
				{
					QuestView subQuestView = ((GameObject)Instantiate(SubQuestPrefab)).GetComponent<QuestView>();
					subQuestView.initialize(subQuest, false);
					subQuestView.SubQuestIndicator.gameObject.SetActive(true);
					
					// Cap the last item differently
					subQuestView.SubQuestIndicator.dimensions = new Vector2(29, index == addIndex + subQuests.Count ? 75 : 175);
		
					// Works like HandleQuestAction, except that unknown or type-13 sub-quests do
					// nothing.
					subQuestView.SetOnShowInfo(delegate (int subQuestID){
						// Find the subquest
						ServiceAchievementData nextQuest = Managers.Achievement.GetAchievement(subQuestID);
		
						// Navigate to the quest screen if present
						if (nextQuest != null && nextQuest.Type != 13)
						{
							// View the appropriate quest popup
							setOnHide(delegate(Popup a) {
								// When DisplayDialog returns true, the jump happens from the
								// dialog's delegate without analytics. Otherwise GoToQuest jumps
								// directly and tracks the navigation.
								if (Managers.Achievement.DisplayDialog(nextQuest.AchievementID, "start", 
									delegate() 
									{
										Managers.Achievement.GoToQuest(nextQuest);
									}))
								{
									// Wait for the delegate to run it goes to the quest
								}
								else 
									GoToQuest(nextQuest.AchievementID);
								});
							Hide();
						}
					});
					
					QuestsContainer.AddLayoutAtIndex(subQuestView.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem(), index);
					subQuestView.transform.localPosition+= new Vector3(0.3f, 0, 0); // Add x offset so shadow looks good
					index++;
				}
			}
			
			// Update the content length of the scroller
			QuestsScroller.ContentLength = QuestsContainer.GetInnerSize().y;
		
			// Tween the quest container to the correct position
			float localPosition = addIndex * QuestViewHeight;
			// The target is addIndex*QuestViewHeight, clamped. For example, index 4 with height
			// 2.3 gives 9.2; with content 30 and visible 10 the maximum is 20, so 9.2 stands and
			// is tweened to over 0.25 s.
			float maxY = Mathf.Max(QuestsScroller.ContentLength - QuestsScroller.VisibleAreaLength, 0);
			
			localPosition = Mathf.Min(Mathf.Max(localPosition, 0), maxY);
			
			if (localPosition > 0)
			{
				Vector3 endValue = QuestsScroller.contentContainer.transform.localPosition;
				endValue.y = localPosition;
				
				Go.addTween(new GoTween(QuestsScroller.contentContainer.transform, 0.25f, 
					new GoTweenConfig().localPosition(endValue).setEaseType(GoEaseType.QuadInOut)));
			}
		}
		else
		{
			// Collapsing needs no removal, because the rebuild above already dropped the sub-quest
			// rows.
			currentExpandedQuestID = -1;
		}
	}
	
	/// <summary>
	/// Logs and returns for an unknown ID. Other quests, except type 13, hide the popup before
	/// navigating. Type 13 navigates at once while the popup stays open.
	/// </summary>
	public void HandleQuestAction(int questID)
	{
		// Find the quest
		ServiceAchievementData questData = Managers.Achievement.GetAchievement(questID);
		
		if (questData == null)
		{
			Debug.LogError("Cannot find Quest ID=" + questID);
			return;
		}

		// Navigate to the quest screen if present
		if (questData.Type != 13)
		{
			// View the appropriate quest popup
			setOnHide(delegate(Popup a) {
				if (Managers.Achievement.DisplayDialog(questData.AchievementID, "start", 
					delegate() 
					{
						Managers.Achievement.GoToQuest(questData);
					}))
				{
					// Wait for the delegate to run it goes to the quest
				}
				else 
					GoToQuest(questData.AchievementID);
			});
		
			Hide();
		}
		else
		{
			GoToQuest(questData.AchievementID);
		}
	}
		
	/// <summary>
	/// Sends the navigation analytics event, then hands the quest to the achievement manager.
	/// </summary>
	public void GoToQuest(int questID)
	{
		// Find the quest
		ServiceAchievementData questData = Managers.Achievement.GetAchievement(questID);
		
		// Redirect to game screen
		trackNavAction(questID);
		Managers.Achievement.GoToQuest(questData);
	}
	
	private void NavigateTo(TScreen nextScreen, Dictionary<string, string> screenParams = null)
	{
		Managers.Screen.NavigateTo(nextScreen, screenParams);
	}
	
	private void trackNavAction(int questID)
	{
		// The origin is always reported as home_screen.
		Dictionary<string, object> data = new Dictionary<string, object>(){
			{ "nav_element_name", "quest" }, 
			{ "sub_nav_element_name", questID.ToString() }, 
			{"origin", "home_screen"}
		};
		Managers.Analytics.SendBasicEvent("nav_actions", data);
	}
	
	/// <summary>
	/// Clears the container and rebuilds one row per entry in achievementList, discarding sub-quest
	/// rows and the highlight frame. The content length is then recomputed from the container's
	/// inner height.
	/// </summary>
	private void refreshQuestList(bool showPreviousProgress = false)
	{
		QuestsContainer.Clear();
		
		// Create the instances of the Quests and then add them to the scroller
		foreach (ServiceAchievementData data in achievementList)
		{
			QuestView questView = ((GameObject)Instantiate(QuestPrefab)).GetComponent<QuestView>();
			questView.initialize(data, showPreviousProgress);
			
			questView.SetOnShowInfo(delegate(int questID) {
				HandleQuestAction(questID);
			});
			
			questView.name = "Quest" + data.ID;
			
			// Rows become tutorial-highlightable only if the tutorial is active when they are
			// built.
			if(Managers.Tutorial.IsActive) 
			{
				Managers.Tutorial.SetHighlightable(questView.gameObject);
			}
						
			QuestsContainer.AddLayout(questView.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
		}
		
		QuestsScroller.ContentLength = QuestsContainer.GetInnerSize().y;
	}
	#endregion
}
