/*
 * Drives the research pod for slot Index. Refresh asks the combo manager for that slot's research
 * and sets Status to locked, empty, inProgress or complete, switching the text, button, progress
 * bar and pod animation to match. While research is in progress, Update counts the time down and
 * calls Refresh each time the whole-second value drops, which redraws the countdown and progress.
 * OpenDoor and CloseDoor play the reveal and start animations as coroutines and call the callback
 * once the animator leaves that state.
 */
using LanviMex.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ResearchSlot : MonoBehaviour
{
	public enum ResearchStatus
	{
		locked = 0,
		empty = 1,
		inProgress = 2,
		complete = 3,
	}
	public ResearchStatus Status { get; private set; }
	public Animator PodAnimator;
	public TMPro.TextMeshPro StatusText;
	public GameObject Speedup;
	public TMPro.TextMeshPro TimeText;
	public tk2dSprite Lock;
	public tk2dSprite StatusButton;
	public tk2dSprite ProgressFill;
	public tk2dSprite ProgressEdge;
	public tk2dUIMask ProgressMask;
	/// <summary>
	/// Local x range of the progress mask and edge, from empty to full.
	/// </summary>
	public float ProgressMinPosX = -0.92f;
	public float ProgressMaxPosX = 0.93f;
	/// <summary>
	/// Slot number passed to the combo manager and compared with the player's maximum research
	/// slots.
	/// </summary>
	public int Index = 1;

	public Action<ResearchSlot> OnClick { get; set; }
	public bool touchEnabled
	{
		// Reads and writes the enabled flag of the tk2dUIItem on this object, which must exist.
		get { return GetComponent<tk2dUIItem>().enabled; }
		set { GetComponent<tk2dUIItem>().enabled = value; }
	}

	private float researchTimeRemaining;

	private void Start()
	{
		researchTimeRemaining = 0;
		Refresh();

		// Play inProgress animation if doing research
		if (Status == ResearchStatus.inProgress)
		{
			PodAnimator.Play("ResearchInProgress");
		}
	}

	private void Update()
	{
		if (Status == ResearchStatus.inProgress && researchTimeRemaining > 0)
		{
			if (Mathf.Floor(researchTimeRemaining - Time.deltaTime) < Mathf.Floor(researchTimeRemaining))
			{
				Refresh();
			}
			researchTimeRemaining -= Time.deltaTime;
		}
	}

	public void Refresh()
	{
		if (Managers.Combo.GetResearchedCombo(Index) != null)
		{
			researchTimeRemaining = Managers.Combo.GetResearchTimeLeft(Index);
			// Only exactly zero time left counts as finished; any other value takes the
			// in-progress branch.
			if (researchTimeRemaining == 0)
			{
				StatusText.gameObject.SetActive(true);
				StatusText.text = LocalizationUtil.getLocalizedString("UI Text/Research_Ready", string.Empty);
				Lock.gameObject.SetActive(false);
				Speedup.SetActive(false);
				StatusButton.SetSprite("Research_Menu_green_button");
				ProgressFill.gameObject.SetActive(false);
				ProgressEdge.gameObject.SetActive(false);
				Status = ResearchStatus.complete;

				PodAnimator.Play("ResearchComplete");
			}
			else
			{
				researchTimeRemaining = Managers.Combo.GetResearchTimeLeft(Index);
				StatusText.gameObject.SetActive(false);
				Speedup.SetActive(true);
				ScreenUtil.ShowCountdown(TimeText, Mathf.RoundToInt(researchTimeRemaining), string.Empty, string.Empty, false, false);
				Lock.gameObject.SetActive(false);
				StatusButton.SetSprite("Research_Menu_grey_button");
				ProgressFill.gameObject.SetActive(true);
				LanviMex.Data.Combo combo = Managers.Combo.GetResearchedCombo(Index);
				float totalResearchTime = Managers.Combo.GetResearchTime(combo);
				// For example, 600 s in total with 150 s left gives 0.75. With the default range
				// of 1.85, the mask moves to -0.92 + 1.3875, about 0.47.
				float progress = (totalResearchTime - researchTimeRemaining) / totalResearchTime;
				float progressLength = ProgressMaxPosX - ProgressMinPosX;
				float progressPosX = Mathf.Max(ProgressMinPosX + (progressLength * progress), ProgressMinPosX);
				// The edge sprite is hidden near empty and near full, below 5% and above 95%.
				ProgressEdge.gameObject.SetActive(progress > 0.05f && progress < 0.95f);
				ProgressMask.transform.localPosition = new Vector3(progressPosX, ProgressMask.transform.localPosition.y, ProgressMask.transform.localPosition.z);
				ProgressEdge.transform.localPosition = new Vector3(progressPosX, ProgressEdge.transform.localPosition.y, ProgressEdge.transform.localPosition.z);
				Status = ResearchStatus.inProgress;
			}
		}
		else
		{
			StatusText.gameObject.SetActive(true);
			Speedup.SetActive(false);
			bool isLocked = Index > Managers.Player.MaxResearchSlots;
			// A slot beyond the player's maximum is locked unless ad research is enabled in
			// config; in that case it shows as empty.
			isLocked = Index > Managers.Player.MaxResearchSlots && !Managers.Player.ConfigData.AdResearchEnabled;
			if (isLocked)
			{
				StatusText.text = string.Empty;
				Speedup.SetActive(false);
				Lock.gameObject.SetActive(true);
				StatusButton.SetSprite("Research_Menu_grey_button");
				ProgressFill.gameObject.SetActive(false);
				ProgressEdge.gameObject.SetActive(false);
				Status = ResearchStatus.locked;
				PodAnimator.Play("Locked");
			}
			else
			{
				StatusText.text = LocalizationUtil.getLocalizedString("UI Text/Research", string.Empty);
				Speedup.SetActive(false);
				Lock.gameObject.SetActive(false);
				StatusButton.SetSprite("Research_Menu_blue_button");
				ProgressFill.gameObject.SetActive(false);
				ProgressEdge.gameObject.SetActive(false);
				Status = ResearchStatus.empty;
				PodAnimator.Play("Empty");
			}
		}
	}

	public void OpenDoor(Action<ResearchSlot> callback = null)
	{
		StartCoroutine(EndResearch(callback));
	}
	
	private IEnumerator EndResearch(Action<ResearchSlot> callback = null)
	{
		PodAnimator.Play("RevealCard");

		AnimatorStateInfo stateInfo;
		// The do-while makes the first state check one frame after Play, and the loop continues
		// while layer 0 is still in RevealCard.
		do
		{
			yield return null;
			stateInfo = PodAnimator.GetCurrentAnimatorStateInfo(0);
		}
		while (stateInfo.IsName("Base.RevealCard"));
		//Wait half a second before notifying
		yield return new WaitForSeconds(0.5f);
		if (callback != null)
		{
			callback(this);
		}
	}

	public void CloseDoor(Action<ResearchSlot> callback = null)
	{
		StartCoroutine(StartResearch(callback));
	}
	
	private IEnumerator StartResearch(Action<ResearchSlot> callback = null)
	{
		// Pauses before the close animation, then waits frame by frame until the animator leaves
		// StartResearch.
		yield return new WaitForSeconds(0.5f);
		PodAnimator.Play("StartResearch");

		AnimatorStateInfo stateInfo;
		do
		{
			yield return null;
			stateInfo = PodAnimator.GetCurrentAnimatorStateInfo(0);
		}
		while (stateInfo.IsName("Base.StartResearch"));
		if (callback != null)
		{
			callback(this);
		}
	}

	/// <summary>
	/// Passes a tap to OnClick when one is set.
	/// </summary>
	private void OnClickHandler()
	{
		if (OnClick != null)
		{
			OnClick(this);
		}
	}
}
