/*
 * Shows a countdown and progress bar for a training task, switching to a completed state at zero.
 * Init stores the task and total duration, optionally fills the leader card from the commander
 * named by TaskID1, and refreshes. Update counts down locally and refreshes only when the
 * whole-second value drops; reaching zero broadcasts HERO_TRAINING_UPDATED, which subscribed
 * instances, this one included, answer by taking the first current training task, or zero time,
 * and refreshing. Refresh recomputes remaining time from the task's end time and game time, so the
 * local countdown only decides when to redraw.
 */
using UnityEngine;
using System;
using DorvaDex;
using LanviMex.Data;
using LanviMex.Utils;

public class TrainingStatus : MonoBehaviour
{
    public LeaderCardSmall Leader;

    public TMPro.TextMeshPro TrainingCompleteText;
    public GameObject Speedup;
    public TMPro.TextMeshPro TimeText;

    public GameObject ProgressFill;
    public GameObject ProgressEdge;
    public tk2dUIMask ProgressMask;

    /// <summary>
    /// The mask and edge slide between these x positions; the defaults give a range of 3.5.
    /// </summary>
    public float ProgressMinPosX = -1.75f;
    public float ProgressMaxPosX = 1.75f;

    ServiceUserTaskData _task;
    float _timeRemaining;
    float _totalTrainingTime;

    public System.Action<TrainingStatus> OnClick { get; set; }
    public bool touchEnabled
    {
        get
        {
            return GetComponent<tk2dUIItem>().enabled;
        }

        set
        {
            GetComponent<tk2dUIItem>().enabled = value;
        }
    }

    void Awake()
    {
        Messenger.AddListener( "HERO_TRAINING_UPDATED", OnHeroTrainingUpdated );
    }

    void OnDestroy()
    {
        Messenger.RemoveListener( "HERO_TRAINING_UPDATED", OnHeroTrainingUpdated );
    }

    public void Init( ServiceUserTaskData task, float totalTime )
    {
        _task = task;

        if(Leader != null)
        {
            ServiceDeckCommanderData commander = Managers.Deck.GetCommander(_task.TaskID1);
            Leader.Init(Managers.Card.GetCardByID(commander.CardID), commander.Level);
        }

        _timeRemaining = Mathf.Max( _task.EndTime - DorvaDex.AbstractManagers.GameTime.seconds, 0.0f );
        _totalTrainingTime = totalTime;

        Refresh();
    }

    void Update()
    {
        if( _timeRemaining > 0 )
        {
            // A refresh happens when this frame crosses a whole second: 10.02 remaining with a
            // 0.05 step floors to 9 against 10.
            if( Mathf.Floor( _timeRemaining - Time.deltaTime ) < Mathf.Floor( _timeRemaining ) )
                Refresh();

            _timeRemaining -= Time.deltaTime;
            // Crossing zero broadcasts the update message once, since later frames skip this block
            // while the time stays at zero.
            if( _timeRemaining <= 0 )
                Messenger.Broadcast( "HERO_TRAINING_UPDATED" );
        }
    }

    void OnHeroTrainingUpdated()
    {
        System.Collections.Generic.List<ServiceUserTaskData> currentTrainingTasks = Managers.HeroTraining.GetCurrentTrainingTasks();
        if( currentTrainingTasks.Count > 0 )
        {
            _task = currentTrainingTasks[0];
            _timeRemaining = Mathf.Max( _task.EndTime - DorvaDex.AbstractManagers.GameTime.seconds, 0.0f );
        }
        else
        {
            _timeRemaining = 0;
        }

        Refresh();
    }

    public void Refresh()
    {
        if(_task == null)
        {
            _timeRemaining = 0;
        }
        else
        {
            _timeRemaining = Mathf.Max( _task.EndTime - DorvaDex.AbstractManagers.GameTime.seconds, 0.0f );
        }

        // An exact zero test works because the clamp above yields exactly 0 whenever the end time
        // has passed or there is no task.
        if( _timeRemaining == 0 )
        {
            TrainingCompleteText.gameObject.SetActive( true );
            Speedup.SetActive( false );
            ProgressMask.gameObject.SetActive(false);
            ProgressEdge.gameObject.SetActive( false );
        }
        else
        {
            _timeRemaining = _task.EndTime - DorvaDex.AbstractManagers.GameTime.seconds;

            TimeSpan ts = TimeSpan.FromSeconds( _timeRemaining );

            TrainingCompleteText.gameObject.SetActive( false );
            Speedup.SetActive( true );
            // Hours come from TotalHours so longer durations are not wrapped at a day: 90000
            // seconds shows "25:00:00".
            TimeText.text = string.Format( "{0:D2}:{1:D2}:{2:D2}", (int)ts.TotalHours, ts.Minutes, ts.Seconds );

            ProgressMask.gameObject.SetActive(true);
            // Example: total 3600 and 900 remaining give 0.75, so posX is -1.75 + 3.5 * 0.75 =
            // 0.875. If more time remains than the total, the percent is negative and posX is held
            // at the minimum.
            float percent = (_totalTrainingTime - _timeRemaining) / _totalTrainingTime;
            float progressRange = ProgressMaxPosX - ProgressMinPosX;
            float posX = Mathf.Max( ProgressMinPosX + (progressRange * percent), ProgressMinPosX );

            // The edge is hidden during the first and last 5 percent of progress.
            ProgressEdge.gameObject.SetActive( percent > 0.05f && percent < 0.95f );
            ProgressMask.transform.localPosition = new Vector3( posX, ProgressMask.transform.localPosition.y, ProgressMask.transform.localPosition.z );
            ProgressEdge.transform.localPosition = new Vector3( posX, ProgressEdge.transform.localPosition.y, ProgressEdge.transform.localPosition.z );
        }
    }

    /// <summary>
    /// The click is passed on only when a handler has been set, with this instance as argument.
    /// </summary>
    void OnClickHandler()
    {
        if( OnClick != null )
            OnClick( this );
    }
}
