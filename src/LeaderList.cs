/*
 * Builds a horizontally scrolling row of LeaderCard objects in Awake, one per attainable commander
 * card, sorted by unlock Order. UpdateLeaders then syncs each card's lock state, level and uid
 * with the deck manager and highlights the current deck commander. Selection and purchase taps on
 * a card reach the callbacks set through SetOnSelect and SetOnPurchase as the card's index in the
 * row.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class LeaderList : MonoBehaviour {
	public tk2dUIScrollableArea ScrollPane;
	public float ItemWidth = 1.9f;
	public float ItemSpacing = 0.2f;

	public int SelectedIndex {
		get { return _selectedIndex;  }
		set { SetSelectedIndex(value); }
	}

	public LeaderCard SelectedLeader {
		get { return leaders[SelectedIndex]; }
	}

	public List<LeaderCard> Leaders {
		get { return leaders; }
	}

	private int _selectedIndex;
	private List<LeaderCard> leaders = new List<LeaderCard>();
	private System.Action<int> _OnSelect;
	private System.Action<int> _OnPurchase;


	void Awake() {
		List<LanviMex.Data.Card> cards = Managers.Card.GetAttainableCommanderCards().OrderBy(x => Managers.Card.GetCommanderUnlockData(x.ID).Order).ToList();
		for (int i = 0; i < leaders.Count; i ++) {
			UnityEngine.Object.Destroy(leaders[i].gameObject);
		}
		leaders.Clear();

		// Card centres start half a width plus one spacing from the left and step by width plus
		// spacing. With the defaults this gives 1.15, 3.25, 5.35 and so on.
		float cur = ItemSpacing + ItemWidth * 0.5f;
		for (int i = 0; i < cards.Count; i ++) {
			// A C# for loop shares one variable across iterations, so each closure needs its own
			// copy of the index.
			int j = i;
			ServiceDeckCommanderData deckLeaderData = Managers.Deck.GetCommander(cards[i].ID);

			// Cards with no deck record start at level 1.
			LeaderCard leader = LeaderCard.Instantiate(cards[i], deckLeaderData ? deckLeaderData.Level : 1);
			leader.GetComponent<tk2dUISoundItem>().enabled = false;
			leader.transform.name = "Leader " + i;

			if (Managers.Tutorial.IsActive) {
				Managers.Tutorial.SetHighlightable(leader.gameObject);
			}

			leader.transform.SetParent(this.transform, false);

			leader.transform.localPosition = new Vector3(cur, 0, 0);
			leader.SetOnSelect(delegate {
				OnSelect(j);
			});
			leader.SetOnPurchase(delegate {
				OnPurchase(j);
			});
			cur += ItemSpacing + ItemWidth;
			leaders.Add(leader);
		}
		// Content is never shorter than the visible area, and one trailing spacing is added after
		// the last card.
		ScrollPane.ContentLength = Mathf.Max(ScrollPane.VisibleAreaLength, ScrollPane.MeasureContentLength() + ItemSpacing);
		UpdateLeaders();

		// Scrolls toward a card showing a new-item badge. The loop does not stop early, so the
		// last flagged card wins; with 10 cards and the last badge at index 3 the value is 4/10 =
		// 0.4.
		if (!leaders [1].IsLocked && !Managers.Tutorial.IsActive) {
			for (int i = 0; i < leaders.Count; i++) {
				if (leaders [i].NewNotification.gameObject.activeSelf) {
					ScrollPane.Value = (float)(i + 1) / leaders.Count;
				}
			}
		}
	}

	public void UpdateLeaders() {
		List<ServiceDeckCommanderData> ls = Managers.Deck.GetUnlockedCommanders();

		for (int i = 0; i < leaders.Count; i++) {
			ServiceDeckCommanderData ownedLeaderData = ls.Find(x => x.CardID == leaders[i].model.ID);
			if (ownedLeaderData != null) {
				leaders[i].IsLocked = false;
				leaders[i].UpdateLevel(ownedLeaderData.Level);
				leaders[i].UpdateUID(ownedLeaderData.UnitIndex);

				// Highlights the card of the commander in the current deck.
				if (leaders[i].model.ID == Managers.Deck.CurrentDeckCommander.CardID) {
					SelectedIndex = i;
				}
			} else {
				// An unowned card stays locked while the player's PvP level is below its
				// requirement, and always if it is reward-only.
				leaders[i].IsLocked = Managers.Arena.PlayerPvPData.Level < leaders[i].unlockData.PVPLevelReq || leaders[i].unlockData.IsReward;
			}
		}
	}

	/// <summary>
	/// Matches by card ID and returns -1 when no card matches.
	/// </summary>
	public int FindLeaderIndex(LanviMex.Data.Card c) {
		for (int i = 0; i < leaders.Count; i++) {
			if (leaders[i].model.ID == c.ID) {
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Indices at or past the end give null.
	/// </summary>
	public LeaderCard GetLeader(int index) {
		if (index < leaders.Count) {
			return leaders[index];
		}
		return null;
	}

	public void SetOnSelect(System.Action<int> callback) {
		this._OnSelect = callback;
	}

	public void SetOnPurchase(System.Action<int> callback) {
		this._OnPurchase = callback;
	}

	private void OnSelect(int index) {
		if (this._OnSelect != null) {
			this._OnSelect(index);
		}
	}

	private void OnPurchase(int index) {
		if (this._OnPurchase != null) {
			this._OnPurchase(index);
		}
	}

	/// <summary>
	/// The previous card loses its highlight before the new index is stored.
	/// </summary>
	private void SetSelectedIndex(int index) {
		leaders[_selectedIndex].IsHighlighted = false;
		this._selectedIndex = index;
		leaders[index].IsHighlighted = true;
	}
}
