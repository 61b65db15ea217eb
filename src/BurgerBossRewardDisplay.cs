/*
 * Shows the points and item rewards for the top reward level of an event challenge. Icons load
 * asynchronously, and each load callback reveals its display and redoes the layout. UpdateLevel
 * places whichever displays are active into fixed slots, taken from their first positions.
 * UpdateRewardQuantity refetches the event by ID and rewrites the quantity texts. It runs on each
 * "EVENTS_UPDATED" message while the object is enabled.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using TMPro;
using LanviMex.Utils;
using LanviMex.Data;

/// <summary>
/// Used in the BurgerBoss panel.
/// </summary>
public class BurgerBossRewardDisplay : MonoBehaviour
{
	public GameObject PointsDisplay;
	public AssetPrefab PointsIconAsset;
	public TextMeshPro PointsQuantityText;
	public GameObject ItemDisplay;
	public AssetPrefab ItemIconAsset;
	public TextMeshPro ItemQuantityText;
	public tk2dUIScrollableArea Scroller;
	public bool LeftAligned;

	private ServiceEventData model;
	private int currentLevel;
	
	private bool positionsInitialized = false;
	private float leftSlotPosX;
	private float midSlotPosX;
	private float itemSpacing;

	public void initialize(ServiceEventData data)
	{
		model = data;
		
		// Slot positions are read only once, before UpdateLevel moves these objects. Reading them
		// again on a later initialize would pick up positions already shifted by a layout.
		if (!positionsInitialized)
		{
			leftSlotPosX = PointsDisplay.transform.localPosition.x;
			midSlotPosX = ItemDisplay.transform.localPosition.x;
			
			// Spacing between slots. With the left slot at -2 and the middle at 1 it is 3.
			itemSpacing = Mathf.Abs(midSlotPosX - leftSlotPosX);
			
			positionsInitialized = true;
		}

		currentLevel = model.ChallengeData.BattleRewardLevels.Count - 1; // use the highest reward level instead of the current one
		ServiceChallengeRewardLevelData level = model.ChallengeData.BattleRewardLevels[currentLevel];
		
		// Hidden until the icon load callback runs, so a points display without an icon never
		// joins the layout.
		PointsDisplay.SetActive(false);
		if (level != null && model.PointsRewardAsset != null)
		{
			PointsIconAsset.SetCallback(delegate(GameObject go) {
				PointsDisplay.SetActive(true);
				UpdateLevel(currentLevel);
			});
			PointsIconAsset.LoadAsset(model.PointsRewardAsset, "Prefabs/", "Prefabs/LoadWheel");
			
		}
		
		ItemDisplay.SetActive(false);
		if (level.ItemID != 0)
		{
			ServiceItemData rewardItem = Managers.Items.GetItem(level.ItemID);
			if (rewardItem != null)
			{
				if (rewardItem.AssetPrefab != null)
				{
					ItemDisplay.SetActive(true);
					// Clears any callback left from an earlier initialize, so it cannot fire for
					// this load.
					ItemIconAsset.SetCallback(null);
					ItemIconAsset.LoadAsset(rewardItem.AssetPrefab, "Prefabs/", "Prefabs/LoadWheel");
				}
				else
				{
					// Without its own prefab, the item uses the generic "ItemIcon" prefab from the
					// item's icon bundle. Its sprite is set once that prefab arrives.
					ItemIconAsset.SetCallback(delegate(GameObject go) {
						if (go != null)
						{
							go.GetComponent<tk2dSprite>().SetSprite(rewardItem.Icon);
						}
						ItemDisplay.SetActive(true);
						UpdateLevel(currentLevel);
					});
					ItemIconAsset.LoadAsset("ItemIcon", rewardItem.IconBundleID, "Prefabs/", "Prefabs/LoadWheel");
				}
			}
		}
						  
		// The layout counts only displays active at this moment. A points icon whose load calls
		// back later redoes the layout.
		UpdateLevel(currentLevel);
		UpdateRewardQuantity();
	}
	
	private void OnEnable()
	{
		// The listener is registered only while enabled and removed in OnDisable, so a disabled
		// display gets no updates.
		Messenger.AddListener("EVENTS_UPDATED", UpdateRewardQuantity);
	}
	
	private void OnDisable()
	{
		Messenger.RemoveListener("EVENTS_UPDATED", UpdateRewardQuantity);
	}
	
	public void UpdateLevel(int level)
	{
		if (model.ChallengeData == null)
		{
			return;
		}
		
		currentLevel = level;
		
		List<GameObject> rewardIconList = new List<GameObject>();
		if (PointsDisplay.activeSelf)
		{
			rewardIconList.Add(PointsDisplay);
		}
		if (ItemDisplay.activeSelf)
		{
			rewardIconList.Add(ItemDisplay);
		}
		
		// Only the points and item displays can be listed, so there are at most two icons.
		for (int iconIndex = 0; iconIndex < rewardIconList.Count;iconIndex++)
		{
			if (rewardIconList.Count == 1) // only 1 icon to show
			{
				if (LeftAligned)
				{
					// A single left-aligned icon sits midway between the two slots. With slots at
					// -2 and 1 it lands at -0.5.
					rewardIconList[iconIndex].transform.localPosition = new Vector3((leftSlotPosX + midSlotPosX) * 0.5f, rewardIconList[iconIndex].transform.localPosition.y, rewardIconList[iconIndex].transform.localPosition.z);
				}
				else
				{
					rewardIconList[iconIndex].transform.localPosition = new Vector3(midSlotPosX, rewardIconList[iconIndex].transform.localPosition.y, rewardIconList[iconIndex].transform.localPosition.z);
				}
			}
			else if (rewardIconList.Count == 2) // 2 icons to show
			{
				if (iconIndex == 0) // first icon item
				{
					if (LeftAligned)
					{
						rewardIconList[iconIndex].transform.localPosition = new Vector3(leftSlotPosX, rewardIconList[iconIndex].transform.localPosition.y, rewardIconList[iconIndex].transform.localPosition.z);
					}
					else
					{
						// Centred layout puts the two icons symmetric about zero. A spacing of 3
						// places them at -1.5 and 1.5.
						rewardIconList[iconIndex].transform.localPosition = new Vector3(-itemSpacing * 0.5f, rewardIconList[iconIndex].transform.localPosition.y, rewardIconList[iconIndex].transform.localPosition.z);
					}
				}
				else // second icon
				{
					if (LeftAligned)
					{
						rewardIconList[iconIndex].transform.localPosition = new Vector3(midSlotPosX, rewardIconList[iconIndex].transform.localPosition.y, rewardIconList[iconIndex].transform.localPosition.z);
					}
					else
					{
						rewardIconList[iconIndex].transform.localPosition = new Vector3(itemSpacing * 0.5f, rewardIconList[iconIndex].transform.localPosition.y, rewardIconList[iconIndex].transform.localPosition.z);
					}
				}
			}
		}
		
		
				
		if (Scroller != null)
		{
			if (rewardIconList.Count < 3)
			{
				// Content as long as the visible area leaves nothing to scroll.
				Scroller.ContentLength = Scroller.VisibleAreaLength;
			}
			else
			{
				Scroller.ContentLength = Scroller.MeasureContentLength() + 0.5f;
			}
			// Resets the content's x to 0 so the row always starts at its origin.
			Scroller.contentContainer.transform.localPosition = new Vector3(0, Scroller.contentContainer.transform.localPosition.y, Scroller.contentContainer.transform.localPosition.z);
		}
		
		UpdateRewardQuantity();
	}
		
	public void UpdateRewardQuantity()
	{
		if (model == null)
			return;
		
		// Refetches the event so the texts reflect the data as it stands after an update.
		model = Managers.Events.GetEvent(model.EventID);
		
		ServiceChallengeRewardLevelData level = model.ChallengeData.BattleRewardLevels[currentLevel];
		ItemQuantityText.text = "x" + level.ItemQuantity;
		
		string pointsPrefix = "+";
		string pointsPreAmt = pointsPrefix + level.WinPoints;
		// Events without rankings prefix the points with the localized "Level". WinPoints 50 gives
		// "Level+50", otherwise "+50".
		PointsQuantityText.text = !model.HasRankings ? LocalizationUtil.LocalizeUI("Level") + pointsPreAmt : pointsPreAmt;
	}
}
