/*
 * Shows one guild siege result at a time, stepping through Managers.GuildSiege.SiegeHistory by
 * index with the left and right arrows. OnShow resets the header and hides the result view.
 * OnAfterShow then draws the entry at the current index, which is kept between shows.
 */
using System;
using UnityEngine;

public class GuildSiegeHistoryPopup : Popup {
	public tk2dSprite BadgeIcon;
	public TMPro.TextMeshPro GuildNameText;
	public TMPro.TextMeshPro MessageText;
	public tk2dUIScrollableArea GuildListScroller;
	public tk2dUILayoutContainerSizer GuildListContainer;

	public GameObject Loading;

	public GameObject NoEntriesMessage;
	public GuildSiegeVictoryDefeat VictoryDefeat;
	public GameObject LeftScroller;
	public GameObject RightScroller;
	public GameObject GuildEntryPrefab;

	private int _currentHistoryIndex;

	public override void OnShow() {
		base.OnShow();
		IsTouchEnabled = true;

		VictoryDefeat.gameObject.SetActive(false);
		LeftScroller.SetActive(false);
		RightScroller.SetActive(false);

		BadgeIcon.gameObject.SetActive(true);
		int icon = Managers.Guild.Guild.Icon;
		BadgeIcon.SetSprite(Managers.Guild.GetIcon(icon).Name);
		GuildNameText.text = Managers.Guild.Guild.Name + " Siege History";
		MessageText.text = string.Empty;

		Loading.SetActive(true);

		NoEntriesMessage.SetActive(false);
		GuildListContainer.Clear();
	}


	public override void OnAfterShow() {
		base.OnAfterShow();
		Loading.SetActive(false);
		updateHistory();
	}

	private void updateHistory() {
		// An out-of-range index, including any index when the history is empty, shows the
		// no-entries message.
		if (Managers.GuildSiege.SiegeHistory.Count > _currentHistoryIndex && _currentHistoryIndex >= 0) {
			VictoryDefeat.gameObject.SetActive(true);
			VictoryDefeat.Init(Managers.GuildSiege.SiegeHistory[_currentHistoryIndex], _currentHistoryIndex);
			NoEntriesMessage.SetActive(false);
		} else {
			NoEntriesMessage.SetActive(true);
		}

		// With 3 entries, index 0 shows only the left arrow and index 2 shows only the right
		// arrow.
		LeftScroller.SetActive(Managers.GuildSiege.SiegeHistory.Count - 1 > _currentHistoryIndex);
		RightScroller.SetActive(_currentHistoryIndex > 0);
	}

	/// <summary>
	/// Left moves to a higher index, clamped to the last entry; with no history the index settles
	/// at 0.
	/// </summary>
	public void scrollLeft() {
		_currentHistoryIndex++;
		if (_currentHistoryIndex >= Managers.GuildSiege.SiegeHistory.Count) {
			_currentHistoryIndex = Math.Max(Managers.GuildSiege.SiegeHistory.Count - 1, 0);
		}
		updateHistory();
	}

	public void scrollRight() {
		_currentHistoryIndex--;
		if (_currentHistoryIndex < 0) {
			_currentHistoryIndex = 0;
		}
		updateHistory();
	}
}
