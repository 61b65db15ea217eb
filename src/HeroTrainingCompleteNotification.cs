using LanviMex.Data;
using System.Collections.Generic;
using UnityEngine;

public class HeroTrainingCompleteNotification : MonoBehaviour {
    bool _trainingPending;
    float _trainingTimeRemaining;

    void Awake() {
        _trainingPending = false;
        _trainingTimeRemaining = 0;

        Refresh();
    }
    void Update() {
        if(_trainingTimeRemaining > 0) {
            if(_trainingTimeRemaining > 0) {
                _trainingTimeRemaining -= Time.deltaTime;

                if(_trainingTimeRemaining <= 0) {
                    //training is ready, so show the notification
                    Refresh();
                }
            }
        }
    }

    /// <summary>
    /// Hides the notification first, then shows it only if the first current training task has
    /// already ended. Other tasks in the list are not checked.
    /// </summary>
    public void Refresh() {
        gameObject.SetActive(false);

        List<ServiceUserTaskData> tasks = Managers.HeroTraining.GetCurrentTrainingTasks();
        if(tasks.Count > 0) {
            _trainingPending = true;
            // Seconds left on the first task. For example, end time 1000 at game time 940 gives
            // 60, which is then counted down before Refresh runs again.
            _trainingTimeRemaining = tasks[0].EndTime - DorvaDex.AbstractManagers.GameTime.seconds;
            if(_trainingPending && _trainingTimeRemaining <= 0) {
                gameObject.SetActive(true);
            } else {
                CancelInvoke(nameof(Refresh));
                Invoke(nameof(Refresh), _trainingTimeRemaining);
            }
        }
    }
}
