/*
 * Cycles an animator through randomly chosen screen states at jittered intervals. Each coroutine
 * run plays one screen, waits, then starts the next run and stores it so it can be stopped. Update
 * restarts the cycle when the animator reaches "ScreenOff", and OnDestroy stops it.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using LanviMex.Utils;
using LanviMex.Data;

public class CardPackScreen : MonoBehaviour
{
	public Animator ScreenAnimator;
	public int NumScreenImages;
	public float Duration;
	public float DurationRandomRange;
	
	private int currentScreenIndex;
	
	private IEnumerator showRandomScreenCoroutine;
	
	private void Update()
	{
		if (ScreenAnimator.GetCurrentAnimatorStateInfo(0).IsName("ScreenOff"))
		{
			// The running cycle is stopped first, so only one chain of coroutines runs after a
			// restart.
			if (showRandomScreenCoroutine != null) {StopCoroutine(showRandomScreenCoroutine);}
			ScreenAnimator.Play("Screen"+currentScreenIndex);
			showRandomScreenCoroutine = ShowRandomScreen();
			StartCoroutine(showRandomScreenCoroutine);
		}
	}
	
	private void OnDestroy()
	{
		if (showRandomScreenCoroutine != null) {StopCoroutine(showRandomScreenCoroutine);}
	}
	
	private IEnumerator ShowRandomScreen()
	{
		// The integer Range excludes its maximum, so indices run from 0 to NumScreenImages - 1.
		int randomScreenIndex = Mathf.FloorToInt(UnityEngine.Random.Range(0, NumScreenImages));
		// Rerolls until the screen differs from the current one, except when only one screen
		// exists.
		while (NumScreenImages > 1 && randomScreenIndex == currentScreenIndex)
		{
			randomScreenIndex = Mathf.FloorToInt(UnityEngine.Random.Range(0, NumScreenImages));
		}
		currentScreenIndex = randomScreenIndex;
		ScreenAnimator.Play("Screen"+currentScreenIndex);
		
		// The wait is Duration plus or minus half the range. Duration 5 and range 2 give 4 to 6
		// seconds.
		float duration = Duration - DurationRandomRange * 0.5f + UnityEngine.Random.Range(0, DurationRandomRange);
		yield return new WaitForSeconds(duration);
		
		showRandomScreenCoroutine = ShowRandomScreen();
		StartCoroutine(showRandomScreenCoroutine);
	}
}
