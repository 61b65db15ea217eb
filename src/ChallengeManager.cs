/*
 * Thin layer over challenges: the list comes from the events manager, starting one runs the
 * service coroutine on this component, and per-challenge "dialog shown" flags persist in
 * PlayerPrefs. It is Started immediately.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("Tyrant/Managers/Challenge Manager")]
public class ChallengeManager : GameManager
{
	public override void Startup()
	{
		_status = TManagerStatus.Started;
	}
	
	public override void Shutdown()
	{
		_status = TManagerStatus.Shutdown;
	}

	public List<ServiceEventData> GetChallengeEvents()
	{
		return Managers.Events.GetChallenges();
	}
	
	public ServiceEventData GetChallenge(int ChallengeID)
	{
		// Returns null when no event matches the ID.
		return GetChallengeEvents().Find(x => x.ChallengeData.ChallengeID == ChallengeID);
	}

	public void StartChallenge(int challengeID, System.Action<StartChallengeResponse> callback)
	{
		// Passes level 0 when no level is given.
		StartCoroutine(Service.StartChallenge(challengeID, 0, callback));
	}

	public void StartChallenge(int challengeID, int level, System.Action<StartChallengeResponse> callback)
	{
		StartCoroutine(Service.StartChallenge(challengeID, level, callback));
	}

	public bool HasDisplayedDialog(int challengeID)
	{
		// Uses a key such as "challengeDialog.12"; a missing key defaults to 0, meaning not shown.
		return PlayerPrefs.GetInt("challengeDialog." + challengeID, 0) > 0;
	}
	
	public void SetDisplayedDialog(int challengeID)
	{
		PlayerPrefs.SetInt("challengeDialog." + challengeID, 1);
	}
}
