/*
 * Shows a sliding toast for each newly completed achievement. Achievement update messages queue
 * ids that are still new, and each message or scene load starts ShowUpdated, which the isActive
 * flag limits to one pass at a time. A pass waits while popups are open and stops on combat, intro
 * and none screens. For each queued id it slides the quest view in, marks the achievement old,
 * holds the view, then slides it out, until the queue is empty. Tapping the view's info broadcasts
 * a request to open the achievements popup for that quest.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class QuestToastNotification : MonoBehaviour
{
	[SerializeField]
	private QuestView						questView;

	[SerializeField]
	private float							displayDuration = 4f;

	[SerializeField]
	private float							animationDuration = 0.25f;

	[SerializeField]
	private Transform						hiddenTransform;

	[SerializeField]
	private Transform						activeTransform;

	// new achievements to display
	private List< int >						achievementsToDisplay;

	// is this component currently processing achievements?
	private bool							isActive;

	private void OnEnable()
	{
		Messenger<int>.AddListener( "ACHIEVEMENT_PROGRESS_UPDATED", OnAchievementUpdated );
		SceneManager.sceneLoaded += OnSceneLoaded;
	}

	private void OnDisable()
	{
		Messenger<int>.RemoveListener( "ACHIEVEMENT_PROGRESS_UPDATED", OnAchievementUpdated );
		SceneManager.sceneLoaded -= OnSceneLoaded;
	}

	private void Start()
	{
		// OnEnable subscribes before Start runs, so a message can arrive first; both paths create
		// the list lazily through SetupAchievementList.
		SetupAchievementList();

		isActive = false;
		questView.gameObject.SetActive( false );

		questView.SetOnShowInfo( ( int questID ) =>
			{
				Messenger< int >.Broadcast( "DISPLAY_ACHIEVEMENTS_POPUP", questID );
			} );
	}

	private void OnSceneLoaded( Scene scene, LoadSceneMode mode )
	{
		// A scene load cancels any tween in mid-slide and parks the view hidden before trying the
		// queue again.
		Go.killAllTweensWithTarget(questView.transform);
		questView.transform.position = hiddenTransform.position;
		questView.gameObject.SetActive(false);

		StartCoroutine( ShowUpdated() );
	}

	private void SetupAchievementList()
	{
		if( achievementsToDisplay == null )
		{
			achievementsToDisplay = new List< int >();
		}
	}

	// fired when the achievement manager updates an achievement
	private void OnAchievementUpdated( int achievement_id )
	{
		SetupAchievementList();

		// The Contains check keeps an id queued only once even if several progress messages arrive
		// for it.
		if( achievementsToDisplay.Contains( achievement_id ) == false )
		{
			if( Managers.Achievement.IsNewAchievement( achievement_id ) == true )
			{
				achievementsToDisplay.Add( achievement_id );
			}
		}

		// Called even when nothing was added; ShowUpdated ends at once if a pass is running or the
		// queue is empty.
		StartCoroutine( ShowUpdated() );
	}

	// display updated achievement queue
	private IEnumerator ShowUpdated()
	{
		if( isActive == true )
		{
			yield break;
		}
		else
		{
			// process all our new achievements
			if( (achievementsToDisplay != null) && (achievementsToDisplay.Count > 0) )
			{
				isActive = true;
				yield return new WaitForSeconds( 0.5f );
				// If the screen becomes combat, none or intro, the loop ends with ids still
				// queued, and a later pass started by a message or scene load picks them up.
				while( achievementsToDisplay.Count > 0 && Managers.Screen.CurrentScreen != TScreen.Combat && 
					Managers.Screen.CurrentScreen != TScreen.None &&  
					Managers.Screen.CurrentScreen != TScreen.Intro )
				{

					if( Managers.Popup.popupIsOpen == true )
					{
						// Open popups are checked once a second, and the toast waits instead of
						// showing over them.
						yield return new WaitForSeconds( 1f );
					}
					else
					{
						// get the achievement id
						int achievement_id = achievementsToDisplay[ 0 ];
						achievementsToDisplay.RemoveAt( 0 );

						// load saved data
						ServiceAchievementData achievementData = Managers.Achievement.GetAchievement( achievement_id );

						// The id was already removed, so an achievement with no data is dropped.
						if( achievementData == null )
						{
							continue;
						}

						// completed achievement
						questView.initialize( achievementData, true );
						questView.gameObject.SetActive( true );

						Show();

						// Marked old when shown, so a later progress message for it is not queued
						// again.
						Managers.Achievement.MarkOldAchievement( achievement_id );
						// With the defaults, a 0.25 s slide plus 4 s display gives 4.25 s before
						// sliding out, then 0.25 s more before the next toast.
						yield return new WaitForSeconds( animationDuration + displayDuration );
						Hide();
						yield return new WaitForSeconds( animationDuration );
					}
				}
				isActive = false;
			}
		}
	}

	private void Show()
	{
		questView.transform.position = hiddenTransform.position;
		questView.TitleText.text = questView.TitleText.text;

		Go.addTween( new GoTween( questView.transform, animationDuration, new GoTweenConfig()
				.position( activeTransform.position )
				.setEaseType( GoEaseType.CircIn ) ) );

		questView.AnimateProgress();

		Managers.Audio.PlaySound( "UI/cardbabies_quest_progress" );
	}

	private void Hide()
	{
		Go.addTween( new GoTween( questView.transform, animationDuration, new GoTweenConfig()
				.position( hiddenTransform.position )
				.setEaseType( GoEaseType.CircOut ) ) );
	}
}
