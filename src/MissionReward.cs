/*
 * Shows one mission reward, either an item or a set of cards, with lock and star indicators tied
 * to the reward's minimum level. The three-argument initialize is the entry point. When V2 is off
 * it hands off to the two-argument form, which picks lock animations by level tier and flips the
 * single card through IsLocked. When V2 is on it switches between the item and card views and
 * colors the stars by the player's level. model keeps the data last passed to either form.
 */
using TMPro;
using UnityEngine;
using LanviMex.Utils;
using System;

public class MissionReward : MonoBehaviour {
    public Transform CardContainer;
	public tk2dSpriteAnimator LockSprite;
	public PrefabProxy CardProxy;
	public bool V2;
	public PrefabProxy[] CardProxys;
	public TextMeshPro CardCountText;
	public GameObject Lock;
	public tk2dSprite[] Stars;
	public ItemView ItemView;
	private bool _locked;
	private string lockAnimName;
	private string unlockAnimName;

	public CardViewFull CardSprite { get; private set; }	// The card view
    public CardViewFull[] CardSprites { get; private set; }	// The card view
	public bool IsLocked
	{
		get { return _locked; }
		set { SetLocked(value); }
	}
	public ServiceMissionRewardData model { get; private set; }	// The model it was initialized with; for data access

	public void initialize(ServiceMissionRewardData data, int level, bool levelLocked)
	{
		if(!V2)
		{
			// In the older layout the reward counts as locked while MinLevel is at or above the
			// player's level.
			initialize(data, data.MinLevel >= level);
			return;
		}
		model = data;
		if(data.Type == "item")
		{
			ItemView.gameObject.SetActive(true);
            CardContainer.gameObject.SetActive(false);
			ItemView.initialize(data.Value);
			ItemView.SetOnShowInfo((x) =>
				{
					Managers.Popup.Message(x.Description);
				}
			);
		}
		else
		{
			ItemView.gameObject.SetActive(false);
			CardContainer.gameObject.SetActive(true);

			// Card views are built from the proxies only on the first card reward and reused after
			// that; CardSprite points at the first of them.
			if(CardSprites == null)
			{
				CardSprites = new CardViewFull[CardProxys.Length];
				for(int i = 0;i < CardSprites.Length;i++)
				{
					CardSprites[i] = CardProxys[i].LoadPrefab().GetComponent<CardViewFull>();
				}
				CardSprite = CardSprites[0];
			}
			CardCountText.text = data.Quantity.ToString();
			for(int i = 0;i < CardSprites.Length ;i++)
			{
				// One card view is shown per unit of Quantity, up to the number of proxies, and
				// the rest are hidden. Any larger quantity appears only in CardCountText.
				if(i < data.Quantity)
				{
					CardSprites[i].gameObject.SetActive(true);
					CardSprites[i].initialize(new ServiceCardData(data.Value, 1), CardView.CardStatus.offScreen, 0);
				}
				else
				{
					CardSprites[i].gameObject.SetActive(false);
				}
			}
		}

		if(levelLocked)
		{
			Lock.gameObject.SetActive(level <= data.MinLevel);
			// Integer division picks a star tier, capped at 3. With 3 stars and MinLevel 5, (5 -
			// 1) / 3 = 1, so the first star counts as 4 and the sprite is icon_star02. At level 6,
			// stars 4 and 5 are white and star 6 is gray.
			int starsPerSprite = Mathf.Min(3, (data.MinLevel -1 ) / Stars.Length);
			int startStarValue = starsPerSprite * Stars.Length + 1;
			string spriteName = "icon_star0" + (starsPerSprite + 1);
			for(int i = 0;i < Stars.Length;i++)
			{
				Stars[i].gameObject.SetActive(true);
				Stars[i].SetSprite(spriteName);
				Stars[i].color = startStarValue + i < level ? Color.white: Color.gray;
			}
		}
		else
		{
			Lock.gameObject.SetActive(false);
			Array.ForEach<tk2dSprite>(Stars, x => x.gameObject.SetActive(false));
		}
	}
	public void initialize(ServiceMissionRewardData data, bool locked)
	{
        model = data;

        if (CardProxy != null && CardSprite == null)
		{
            // The card view we're using
			CardSprite = CardProxy.LoadPrefab().GetComponent<CardViewFull>();
		}
        CardSprite.initialize(new ServiceCardData(data.Value, 1), CardView.CardStatus.offScreen, 0);
		// MinLevel 0-3, as well as anything outside 0-9, uses bronze. 4-6 uses silver and 7-9 uses
		// gold.
		switch(model.MinLevel)
		{
		case 0:
		case 1:
		case 2:
		case 3:
			lockAnimName = "bronze_lock_idle";
			unlockAnimName = "bronze_lock_explode";
			break;
		case 4:
		case 5:
		case 6:
			lockAnimName = "silver_lock_idle";
			unlockAnimName = "silver_lock_explode";
			break;
		case 7:
		case 8:
		case 9:
			lockAnimName = "gold_lock_idle";
			unlockAnimName = "gold_lock_explode";
			break;
		default:
			lockAnimName = "bronze_lock_idle";
			unlockAnimName = "bronze_lock_explode";
			break;
		}
		// Display - locked?
		IsLocked = locked;
	}

    /// <summary>
    /// Plays lockAnimName, so the lock names must already be chosen by the two-argument initialize.
    /// A locked card is turned 180 degrees on Y to show its back.
    /// </summary>
    private void SetLocked(bool locked)
	{
		_locked = locked;
		LockSprite.gameObject.SetActive(_locked);
		LockSprite.Play(lockAnimName);
		CardSprite.transform.localRotation = Quaternion.Euler(new Vector3(0f, _locked ? 180f : 0f, 0f));

		return;
	}
}
