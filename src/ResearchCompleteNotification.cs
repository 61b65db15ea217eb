/*
 * A badge shown when research in slot 1 or 2 or a mastery has finished, or when no mastery is
 * running and one is available. Refresh runs on wake, on the inventory and research-started
 * messages, and when the shortest pending timer ends. It hides the badge first, then shows it at
 * the first finished entry it finds.
 */
using UnityEngine;



public class ResearchCompleteNotification : MonoBehaviour {

	private bool researchPending;
	/// <summary>
	/// Shortest time left among the running research and mastery timers, as set by Refresh.
	/// </summary>
	private float researchTimeRemaining;

	private void Awake()
	{
		researchPending = false;
		researchTimeRemaining = 0;
		
		Refresh();
		Messenger.AddListener("ITEM_INVENTORY_UPDATED", Refresh);
		Messenger.AddListener("COMBO_MASTERY_RESEARCH_STARTED", Refresh);
	}

	private void OnDestroy()
	{
		Messenger.RemoveListener("ITEM_INVENTORY_UPDATED", Refresh);
		Messenger.RemoveListener("COMBO_MASTERY_RESEARCH_STARTED", Refresh);
	}

	private void Update()
	{
		if (researchTimeRemaining > 0)
		{
			researchTimeRemaining -= Time.deltaTime;
			if (researchTimeRemaining <= 0)
			{
				Refresh();
			}
		}
	}
	
	public void Refresh()
	{
		gameObject.SetActive(false);
		researchTimeRemaining = 0;

		if (Managers.Combo.GetResearchedCombo(1) != null)
		{
			researchPending = true;
			researchTimeRemaining = Managers.Combo.GetResearchTimeLeft(1);
			if (researchPending == true && researchTimeRemaining == 0)
			{
				gameObject.SetActive(true);
				return;
			}

		}
		if (Managers.Combo.GetResearchedCombo(2) != null)
		{
			researchPending = true;
			// Zero counts as unset here, so the first running timer is taken as is and later ones
			// keep the minimum; 300 and 120 seconds leave 120.
			researchTimeRemaining = researchTimeRemaining == 0 ? Managers.Combo.GetResearchTimeLeft(2) : Mathf.Min(researchTimeRemaining, Managers.Combo.GetResearchTimeLeft(2));
			if (researchPending == true && researchTimeRemaining == 0)
			{
				gameObject.SetActive(true);
				return;
			}
		}
		if (Managers.Combo.GetMasteredCombo() != null)
		{
			researchPending = true;
			researchTimeRemaining = researchTimeRemaining == 0 ? Managers.Combo.GetMasteryTimeLeft() : Mathf.Min(researchTimeRemaining, Managers.Combo.GetMasteryTimeLeft());
			if (researchPending == true && researchTimeRemaining == 0)
			{
				gameObject.SetActive(true);
				return;
			}
		} 
		else if (Managers.Combo.MasteryAvailable()){
			gameObject.SetActive(true);
			return;
		}

		// The hidden badge gets no Update, so the shortest timer calls Refresh itself.
		if (researchTimeRemaining > 0)
		{
			CancelInvoke(nameof(Refresh));
			Invoke(nameof(Refresh), researchTimeRemaining);
		}
	}
}
