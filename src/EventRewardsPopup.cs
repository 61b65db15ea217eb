/*
 * Fills a popup that lists every prize of one event reward entry as separate EventRewardView
 * tiles. Init titles the popup by rank or by points, then adds one tile per card and per pack,
 * plus one tile each for token, coins, gems and salvage when present. Each tile is built with its
 * own RewardType, so it shows just that prize. Item and mythic fragment prizes get no tile here.
 */
using UnityEngine;
using TMPro;
using LanviMex.Utils;

public class EventRewardsPopup : Popup {

	public TextMeshPro TitleText;

	public tk2dUIScrollableArea RewardsScroller;
	public tk2dUILayoutContainerSizer RewardsContainer;

	public GameObject EventRewardPrefab;
	
	/// <summary>
	/// Returns the popup itself so the call can be chained after creating it.
	/// </summary>
	public EventRewardsPopup Init (ServiceEventRewardData rewardData)
	{
		base.Init ();

		//set up title text
		if (rewardData.MinRank > 0)
		{
			var title = LocalizationUtil.getLocalizedString ("Messages/Event Reward Title","Event Rewards: Rank #{x}");
			// Rank 1 shows as "1" and any other rank as "N+". With the default text, MinRank 5
			// gives "Event Rewards: Rank #5+".
			var rankString = (rewardData.MinRank == 1) ? "1" : rewardData.MinRank+"+";
			title = title.Replace("{x}",rankString);
			TitleText.text = title;
		}
		else
		{
			// Used whenever MinRank is 0 or below; MinPoints fills the template.
			var title = LocalizationUtil.getLocalizedString ("Messages/Milestone Reward Title","Milestone Rewards: {x} Points");
			title = title.Replace("{x}",rewardData.MinPoints.ToString());
			TitleText.text = title;
		}
		
		//cards
		for (int i=0; i<rewardData.Cards.Count; i++)
		{
			// Index i picks which card the tile shows. An empty Cards list adds no card tiles.
			var rewardView = ((GameObject)Instantiate (EventRewardPrefab)).GetComponent<EventRewardView>();
			rewardView.init (rewardData, EventRewardView.RewardType.Card, i);
			
			// Colliders are turned off so tiles in this list take no taps.
			rewardView.GetComponent<BoxCollider>().enabled = false;
			RewardsContainer.AddLayout(rewardView.GetComponent<tk2dUILayout>(),tk2dUILayoutItem.FixedSizeLayoutItem());
		}

		//packs
		for (int i=0; i<rewardData.Packs.Count; i++)
		{
			var rewardView = ((GameObject)Instantiate (EventRewardPrefab)).GetComponent<EventRewardView>();
			rewardView.init (rewardData, EventRewardView.RewardType.Pack, i);
			
			rewardView.GetComponent<BoxCollider>().enabled = false;
			RewardsContainer.AddLayout(rewardView.GetComponent<tk2dUILayout>(),tk2dUILayoutItem.FixedSizeLayoutItem());
		}
		
		// Each of these kinds gets at most one tile and is passed no index, since the view ignores
		// index for them.
		if (rewardData.LeaderXP > 0)
		{
			var rewardView = ((GameObject)Instantiate (EventRewardPrefab)).GetComponent<EventRewardView>();
			rewardView.init(rewardData, EventRewardView.RewardType.LeaderToken);
			
			rewardView.GetComponent<BoxCollider>().enabled = false;
			RewardsContainer.AddLayout(rewardView.GetComponent<tk2dUILayout>(),tk2dUILayoutItem.FixedSizeLayoutItem());
		}

		if (rewardData.SoftCurrency > 0)
		{
			var rewardView = ((GameObject)Instantiate (EventRewardPrefab)).GetComponent<EventRewardView>();
			rewardView.init(rewardData, EventRewardView.RewardType.Coins);
			
			rewardView.GetComponent<BoxCollider>().enabled = false;
			RewardsContainer.AddLayout(rewardView.GetComponent<tk2dUILayout>(),tk2dUILayoutItem.FixedSizeLayoutItem());
		}
		
		if (rewardData.HardCurrency > 0)
		{
			var rewardView = ((GameObject)Instantiate (EventRewardPrefab)).GetComponent<EventRewardView>();
			rewardView.init(rewardData, EventRewardView.RewardType.Gems);
			
			rewardView.GetComponent<BoxCollider>().enabled = false;
			RewardsContainer.AddLayout(rewardView.GetComponent<tk2dUILayout>(),tk2dUILayoutItem.FixedSizeLayoutItem());
		}

		if (rewardData.SalvagePoints > 0)
		{
			var rewardView = ((GameObject)Instantiate (EventRewardPrefab)).GetComponent<EventRewardView>();
			rewardView.init(rewardData, EventRewardView.RewardType.Salvage);
			
			rewardView.GetComponent<BoxCollider>().enabled = false;
			RewardsContainer.AddLayout(rewardView.GetComponent<tk2dUILayout>(),tk2dUILayoutItem.FixedSizeLayoutItem());
		}
		
		// Runs after every tile has been added, so the scroll length takes the x size of the full
		// row.
		RewardsScroller.ContentLength = RewardsContainer.GetInnerSize().x;

		return this;
	}
}
