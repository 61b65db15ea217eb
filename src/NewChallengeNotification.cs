/*
 * Shows a new-challenge badge while a challenge has started, has not ended and has not yet had its
 * dialog shown. With ChallengeID set it tracks that single challenge; otherwise it shows when any
 * challenge event qualifies. Refresh runs on Awake, on each ID change and on EVENTS_UPDATED.
 */
using UnityEngine;

public class NewChallengeNotification : MonoBehaviour
{
    ServiceEventData _challengeData;

    int _challengeID;

	public int ChallengeID
	{
		get
		{
			return _challengeID;
		}
		set
		{
			_challengeID = value;
			// The challenge data is looked up only here, so EVENTS_UPDATED refreshes reuse this
			// cached object.
			_challengeData = Managers.Challenge.GetChallenge(_challengeID);
			Refresh();
		}
	}

	void Awake()
	{
		Refresh();
		Messenger.AddListener("EVENTS_UPDATED", Refresh);
	}

	void OnDestroy()
	{
		Messenger.RemoveListener("EVENTS_UPDATED", Refresh);
	}

	void Refresh()
	{
        // Hidden first; each branch only turns the badge back on when its conditions hold.
        gameObject.SetActive(false);
        if (_challengeID != 0 && _challengeData != null )
        {
            bool HasDisplayedDialog = Managers.Challenge.HasDisplayedDialog(ChallengeID);
            // Both time comparisons are strict, so a challenge counts as started only after
            // StartTime, and at exactly EndTime it still counts as running.
            bool Started = DorvaDex.AbstractManagers.GameTime.seconds > _challengeData.StartTime;
            bool Ended = DorvaDex.AbstractManagers.GameTime.seconds > _challengeData.EndTime;
            gameObject.SetActive(!HasDisplayedDialog && Started && !Ended);
        }
        else
        {
            // The first qualifying event is enough to show the badge.
            foreach(ServiceEventData data in Managers.Challenge.GetChallengeEvents())
            {
                bool HasDisplayedDialog = Managers.Challenge.HasDisplayedDialog(data.ChallengeData.ChallengeID);
                bool Started = DorvaDex.AbstractManagers.GameTime.seconds > data.StartTime;
                bool Ended = DorvaDex.AbstractManagers.GameTime.seconds > data.EndTime;
                if(!HasDisplayedDialog && Started && !Ended)
                {
                    gameObject.SetActive(true);
                    break;
                }
            }
        }
	}
}
