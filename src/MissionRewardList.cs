/*
 * Lays out a horizontal scrolling strip of MissionReward views, reusing layout slots and creating
 * new ones from the prefab only when more are needed. SetRewards fills each slot, wires card input
 * back to the public callbacks, hides leftover slots and resets the scroll to the start.
 * ScrollToReward later centers the slot for a given level using the stored reward list, so it must
 * run after SetRewards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LanviMex.Utils;
public class MissionRewardList : MonoBehaviour
{
    public tk2dUIScrollableArea ScrollPane;						// The scroll pane
    public tk2dUILayoutContainerSizer ItemContainer;			// The item container
    public GameObject MissionRewardPrefab;						// The reward prefab; must have a MissionReward component

    /// <summary>
    /// Each callback receives the reward and its slot index, which matches its index in the list
    /// given to SetRewards. If a callback is left null, that input is ignored.
    /// </summary>
    public System.Action<MissionReward, int> OnRewardClick { get; set; }
    public System.Action<MissionReward, int> OnRewardDown { get; set; }
    public System.Action<MissionReward, int> OnRewardUp { get; set; }

	/// <summary>
	/// Kept so ScrollToReward can find the slot for a level.
	/// </summary>
	List<ServiceMissionRewardData> _rewards; // The rewards being displayed

	/// Sets the displayed rewards for a given trouble
	public void SetRewards(List<ServiceMissionRewardData> rewardList, int level, bool levelLocked)
	{
        _rewards = rewardList;

		for(int i = 0;i < rewardList.Count;i++)
		{
			MissionReward reward;
            // Reuse an existing reward, or allocate a new one
			if(i < ItemContainer.ItemCount)
			{
				// Reward i always sits in layout slot i, so slot indexes and list indexes stay
				// aligned.
				reward = ItemContainer.layoutItems[i].gameObj.GetComponent<MissionReward>();
			}
			else
			{
				reward = Instantiate(MissionRewardPrefab).GetComponent<MissionReward>();
				ItemContainer.AddLayout(reward.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
			}

			reward.gameObject.SetActive(true);
            // Puts the reward on this list's layer, which matters for freshly instantiated
            // prefabs.
            ScreenUtil.SetLayer(reward.gameObject, this.gameObject.layer, true);

            reward.initialize(rewardList[i], level, levelLocked);

			// Rewards that built no card view, such as item rewards, get no input handlers.
			if(reward.CardSprite != null)
			{
                // Add events to the cards so we can detect clicks
				reward.CardSprite.GetComponent<tk2dUIItem>().OnDownUIItem -= _OnRewardUIItemDown;
				// Removing each handler before adding it keeps a reused slot from firing twice
				// after repeated SetRewards calls.
				reward.CardSprite.GetComponent<tk2dUIItem>().OnDownUIItem += _OnRewardUIItemDown;
                reward.CardSprite.GetComponent<tk2dUIItem>().OnUpUIItem -= _OnRewardUIItemUp;
                reward.CardSprite.GetComponent<tk2dUIItem>().OnUpUIItem += _OnRewardUIItemUp;
                reward.CardSprite.GetComponent<tk2dUIItem>().OnClickUIItem -= _OnRewardUIItemClick;
				reward.CardSprite.GetComponent<tk2dUIItem>().OnClickUIItem += _OnRewardUIItemClick;
			}
		}

		// Turn off unused rewards
		for(int i = rewardList.Count;i < ItemContainer.ItemCount;i++)
		{
			// Surplus slots are kept for reuse rather than destroyed.
			ItemContainer.layoutItems[i].gameObj.SetActive(false);
		}

		// Update ScrollPane
        ItemContainer.ForceRefresh();
		// The content length comes from the container's refreshed inner width, and the strip snaps
		// back to its left edge.
		ScrollPane.ContentLength = ItemContainer.GetInnerSize().x;
		Vector3 ScrollPos = ScrollPane.contentContainer.transform.localPosition;
		ScrollPos.x = 0f;
		ScrollPane.contentContainer.transform.localPosition = ScrollPos;
	}

	public IEnumerator ScrollToReward(int Level)
	{
		// Takes the last reward whose MinLevel is at or below Level. With MinLevels 1, 4, 7 and
		// Level 5 that gives index 1. When none match, FindLastIndex returns -1 and the result is
		// clamped to 0.
		int index = Mathf.Max(0, _rewards.FindLastIndex(x => x.MinLevel <= Level));
		tk2dUILayoutItem item = ItemContainer.layoutItems[index];
		float posX = -item.gameObj.transform.localPosition.x;
		float ItemWidth =  (item.layout.bMax - item.layout.bMin).x;
		// Offsets the content so the item's center sits mid-view. With the item at x 20, width 2
		// and visible length 10, posX = -20 + 5 - 1 = -16.
		posX += ScrollPane.VisibleAreaLength * 0.5f - ItemWidth * 0.5f;

		float minPosX = ScrollPane.VisibleAreaLength - ScrollPane.ContentLength;
		// Clamped between VisibleAreaLength - ContentLength and 0. A visible length of 10 with
		// content 30 allows -20 to 0, so -16 stays.
		posX = Mathf.Max(Mathf.Min(posX, 0), minPosX);
		// A result of 0 means the strip is already at its start, so the routine ends at once.
		// Otherwise it waits out the 0.5 s tween.
		if(posX < 0)
		{
			Vector3 localPos = ScrollPane.contentContainer.transform.localPosition;
			localPos.x = posX;
            Go.addTween(new GoTween(ScrollPane.contentContainer.transform, 0.5f, new GoTweenConfig().localPosition(localPos, false).setEaseType(GoEaseType.QuadInOut)));
			yield return new WaitForSeconds(0.5f);
		}
	}

    void _OnRewardUIItemClick(tk2dUIItem item)
    {
        if (OnRewardClick != null)
        {
            // Maps the touched card back to its reward by matching each slot's CardSprite object,
            // then finds that slot's index.
            MissionReward reward = ItemContainer.layoutItems.Find(x => x.gameObj.GetComponent<MissionReward>().CardSprite.gameObject == item.gameObject).gameObj.GetComponent<MissionReward>();
            int index = ItemContainer.layoutItems.FindIndex(x => x.gameObj == reward.gameObject );
            OnRewardClick(reward, index);
        }
    }

    void _OnRewardUIItemDown(tk2dUIItem item)
    {
        if (OnRewardDown != null)
        {
            MissionReward reward = ItemContainer.layoutItems.Find(x => x.gameObj.GetComponent<MissionReward>().CardSprite.gameObject == item.gameObject).gameObj.GetComponent<MissionReward>();
            int index = ItemContainer.layoutItems.FindIndex(x => x.gameObj == reward.gameObject);
            OnRewardDown(reward, index);
        }
    }

    void _OnRewardUIItemUp(tk2dUIItem item)
    {
        if (OnRewardUp != null)
        {
            MissionReward reward = ItemContainer.layoutItems.Find(x => x.gameObj.GetComponent<MissionReward>().CardSprite.gameObject == item.gameObject).gameObj.GetComponent<MissionReward>();
            int index = ItemContainer.layoutItems.FindIndex(x => x.gameObj == reward.gameObject);
            OnRewardUp(reward, index);
        }
    }
}
