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
		// The badge counts unseen achievements plus unseen progress. It requires a child named
		// Text.
		int num = Managers.Achievement.UnseenAchievementCount() + Managers.Achievement.UnseenProgressCount();
		if(num == 0)
		{
			gameObject.SetActive(false);
			return;
		}

		gameObject.SetActive(true);
		var text = transform.Find("Text").GetComponent<TextMeshPro>();
		
		if(text != null)
		{
			text.text = num.ToString();
		}
	}
}
