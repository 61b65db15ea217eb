/*
 * Shows a badge with the total of unseen achievements plus unseen progress. It is hidden when that
 * total is zero and refreshed on Awake and on ACHIEVEMENTS_UPDATED.
 */
using UnityEngine;
using TMPro;

public class NewQuestNotificationView : MonoBehaviour
{
	void Awake()
	{
		Refresh();
		Messenger.AddListener("ACHIEVEMENTS_UPDATED", OnAchievementsUpdated);
	}

	void OnDestroy()
	{
		Messenger.RemoveListener("ACHIEVEMENTS_UPDATED", OnAchievementsUpdated);
	}

	void OnAchievementsUpdated()
	{
		Refresh();
	}

	public void Refresh()
	{
		int unseenCount = Managers.Achievement.UnseenAchievementCount() + Managers.Achievement.UnseenProgressCount();
		if(unseenCount == 0)
		{
			gameObject.SetActive(false);
			return;
		}

		gameObject.SetActive(true);
		// Looks for a child named Text and writes the count only if that child has a TextMeshPro.
		var text = transform.Find("Text").GetComponent<TextMeshPro>();
		
		if(text != null)
		{
			text.text = unseenCount.ToString();
		}
	}
}
