/*
 * Drives a card list's search-and-sort bar: it keeps the current sort order and search text, and
 * raises OnChange only when one of them actually changes. Awake caches the child objects by name
 * and can move the mask and sort menu under SortMenuContainer. Opening the sort menu calls
 * OnTouchDisabled and shows the mask and menu. Closing happens a quarter second later through a
 * delayed HideSortMenu, which calls OnTouchEnabled. Each sort method highlights its button,
 * updates the order, then toggles the menu.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using System;

public class CardScrollerSearchBarView : MonoBehaviour {
	/// <summary>
	/// Subscribers get the bar itself plus the current order and text, not just what changed.
	/// </summary>
	public delegate void ChangeHandler(CardScrollerSearchBarView searchBar, TSortOrder sortOrder, string searchText);
	public enum TSortOrder { Unsorted, Alpha, Attack, Defense }
	public TSortOrder sortOrder { get; private set; }
	public string searchText { get; private set; }

	public event ChangeHandler OnChange;

	public Button SortButton;
	public Transform SortMenuContainer;

	public Action OnTouchEnabled;
	public Action OnTouchDisabled;

	// Private cached references
	GameObject modalMask;
	GameObject sortMenu;
	GameObject searchInputField;
	
	// Use this for initialization
	void Awake () {
		// Transform.Find returns null for a missing child, so a renamed child makes these lines
		// throw before the fields are set.
		modalMask = transform.Find("ModalMask").gameObject;
		sortMenu = transform.Find("SortMenuPanel").gameObject;
		searchInputField = transform.Find("SearchInputField").gameObject;
		sortOrder = TSortOrder.Unsorted;
		searchText = string.Empty;

		
		if(SortMenuContainer != null) {
			// Passing true keeps the world position, so the mask and menu stay where they are on
			// screen while leaving this bar's hierarchy. The cached references still reach them
			// after the move.
			modalMask.transform.SetParent(SortMenuContainer, true);
			sortMenu.transform.SetParent(SortMenuContainer, true);
		}
	}

	void TriggerChange() {
		// Without subscribers the event is null, so it is checked before it is raised.
		if(OnChange != null) {
			OnChange(this, sortOrder, searchText);
		}
	}

	public void HideModal() {
		// The hide runs by method name after 0.25 seconds rather than at once.
		Invoke("HideSortMenu", .25f);
	}

	public void ToggleSortMenuOpen() {
		if(sortMenu.gameObject.activeSelf) {
			Invoke("HideSortMenu", .25f);
		} else {
			if(OnTouchDisabled != null) {
				OnTouchDisabled();
			}
			
			// The sort button's own component is enabled again while the menu is open.
			SortButton.enabled = true;
			modalMask.SetActive(true);
			sortMenu.SetActive(true);
		}
	}

	void HideSortMenu() {
		if(OnTouchEnabled != null) {
			OnTouchEnabled();
		}
		
		modalMask.SetActive(false);
		sortMenu.SetActive(false);
	}

	public void SortByAlpha() {
		Button b = sortMenu.transform.Find("AlphabeticalButton").GetComponent<Button>();
		// ColorBlock is a struct, so cb is a copy. It must be assigned back, and it is then reused
		// as the template for the other two buttons.
		ColorBlock cb = b.colors;
		cb.normalColor = Color.white;
		cb.highlightedColor = Color.white;
		b.colors = cb;
		
		b = sortMenu.transform.Find("AttackButton").GetComponent<Button>();
		cb.normalColor = Color.clear;
		cb.highlightedColor = Color.clear;
		b.colors = cb;
		
		b = sortMenu.transform.Find("DefenseButton").GetComponent<Button>();
		cb.normalColor = Color.clear;
		cb.highlightedColor = Color.clear;
		b.colors = cb;

		// Picking the order already in force only restyles the buttons and closes the menu,
		// without raising OnChange.
		if(sortOrder != TSortOrder.Alpha) {
			sortOrder = TSortOrder.Alpha;
			TriggerChange();
		}
		
		// The menu is open while its buttons are pressed, so this toggle schedules the delayed
		// hide.
		ToggleSortMenuOpen();
	}

	public void SortByAttack() {
		Button b = sortMenu.transform.Find("AttackButton").GetComponent<Button>();
		// The alphabetical button's colors are the template, so every button shares its other
		// color settings.
		ColorBlock cb = sortMenu.transform.Find("AlphabeticalButton").GetComponent<Button>().colors;
		cb.normalColor = Color.white;
		cb.highlightedColor = Color.white;
		b.colors = cb;
		
		b = sortMenu.transform.Find("AlphabeticalButton").GetComponent<Button>();
		cb.normalColor = Color.clear;
		cb.highlightedColor = Color.clear;
		b.colors = cb;
		
		b = sortMenu.transform.Find("DefenseButton").GetComponent<Button>();
		cb.normalColor = Color.clear;
		cb.highlightedColor = Color.clear;
		b.colors = cb;
		
		if(sortOrder != TSortOrder.Attack) {
			sortOrder = TSortOrder.Attack;
			TriggerChange();
		}

		ToggleSortMenuOpen();
	}
	
	public void SortByDefense() {
		Button b = sortMenu.transform.Find("DefenseButton").GetComponent<Button>();
		ColorBlock cb = sortMenu.transform.Find("AlphabeticalButton").GetComponent<Button>().colors;
		cb.normalColor = Color.white;
		cb.highlightedColor = Color.white;
		b.colors = cb;
		
		b = sortMenu.transform.Find("AlphabeticalButton").GetComponent<Button>();
		cb.normalColor = Color.clear;
		cb.highlightedColor = Color.clear;
		b.colors = cb;
		
		b = sortMenu.transform.Find("AttackButton").GetComponent<Button>();
		cb.normalColor = Color.clear;
		cb.highlightedColor = Color.clear;
		b.colors = cb;
		
		if(sortOrder != TSortOrder.Defense) {
			sortOrder = TSortOrder.Defense;
			TriggerChange();
		}

		ToggleSortMenuOpen();
	}

	public void SearchCards() {
		string newSearchText = searchInputField.GetComponent<InputField>().text;
		// The comparison is exact, so only a real change in the text raises OnChange.
		if(searchText != newSearchText) {
			searchText = newSearchText;
			TriggerChange();
		}	
	}
	
	public void ResetSearchAndSort() {
		// This method may get called after the CardScroller is destroyed
		if(searchInputField == null) {
			return;
		}
		
		searchInputField.GetComponent<InputField>().text = string.Empty;
		// The state is reset without raising OnChange, so subscribers are not told about it.
		sortOrder = TSortOrder.Unsorted;
		searchText = string.Empty;
		Button b = sortMenu.transform.Find("AlphabeticalButton").GetComponent<Button>();
		ColorBlock cb = b.colors;
		// This is white with zero alpha. Only normalColor is cleared, so highlightedColor keeps
		// its last value.
		cb.normalColor = new Color(1,1,1,0); // Clear
		b.colors = cb;
		
		b = sortMenu.transform.Find("AttackButton").GetComponent<Button>();
		cb = b.colors;
		cb.normalColor = new Color(1,1,1,0); // Clear
		b.colors = cb;
		
		b = sortMenu.transform.Find("DefenseButton").GetComponent<Button>();
		cb = b.colors;
		cb.normalColor = new Color(1,1,1,0); // Clear
		b.colors = cb;
	}
}
